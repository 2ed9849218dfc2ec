// Stand-in for the RJCP serial-port package: the SerialPortStream members Singlechips calls, over the port device itself through libc (Mono's SerialPort cannot open a pty).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace RJCP.IO.Ports
{
    /// <summary>
    /// 数据到达事件参数
    /// </summary>
    public class SerialDataReceivedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// A port opened with open(2) (O_RDWR|O_NOCTTY|O_NONBLOCK); a reader thread polls it, buffers what
    /// arrives and raises DataReceived. The baud rate is not applied (a pty has none).
    /// </summary>
    public unsafe class SerialPortStream : IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        struct PollFd
        {
            public int Fd;
            public short Events;
            public short Revents;
        }

        [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags);
        [DllImport("libc", SetLastError = true)] static extern IntPtr read(int fd, byte* buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern IntPtr write(int fd, byte* buf, IntPtr count);
        [DllImport("libc", SetLastError = true)] static extern int poll(ref PollFd fds, uint nfds, int timeout);
        [DllImport("libc")] static extern int close(int fd);

        const int O_RDWR = 2, O_NOCTTY = 0x100, O_NONBLOCK = 0x800, POLLIN = 1, POLLOUT = 4, EACCES = 13;

        private readonly string portName;
        private readonly List<byte> received = new List<byte>();
        private volatile int fd = -1;
        private Thread reader;

        public SerialPortStream(string port, int baud)
        {
            portName = port;
        }

        public int ReadTimeout { get; set; }
        public int WriteTimeout { get; set; }
        public bool IsOpen => fd >= 0;
        public event EventHandler<SerialDataReceivedEventArgs> DataReceived;

        public int BytesToRead
        {
            get { lock (received) return received.Count; }
        }

        public void Open()
        {
            int f = open(portName, O_RDWR | O_NOCTTY | O_NONBLOCK);
            if (f < 0)
            {
                int err = Marshal.GetLastWin32Error();
                if (err == EACCES)
                {
                    throw new UnauthorizedAccessException(portName);
                }
                throw new IOException($"open {portName} failed, errno {err}");
            }
            fd = f;
            reader = new Thread(ReadLoop) { IsBackground = true };
            reader.Start(f);
        }

        /// <summary>
        /// Serves from what the reader has buffered, waiting up to ReadTimeout when nothing is there.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            lock (received)
            {
                if (received.Count == 0)
                {
                    Monitor.Wait(received, ReadTimeout);
                }
                int n = Math.Min(count, received.Count);
                received.CopyTo(0, buffer, offset, n);
                received.RemoveRange(0, n);
                return n;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            var pfd = new PollFd { Fd = fd, Events = POLLOUT };
            while (count > 0)
            {
                long n;
                fixed (byte* p = buffer)
                {
                    n = (long)write(fd, p + offset, (IntPtr)count);
                }
                if (n > 0)
                {
                    offset += (int)n;
                    count -= (int)n;
                }
                else if (poll(ref pfd, 1, WriteTimeout) <= 0)
                {
                    throw new TimeoutException("write " + portName);
                }
                else if ((pfd.Revents & POLLOUT) == 0)
                {
                    throw new IOException("write " + portName);
                }
            }
        }

        public void Close()
        {
            int f = fd;
            fd = -1;
            if (f >= 0)
            {
                if (reader != Thread.CurrentThread)
                {
                    reader.Join();
                }
                close(f);
            }
        }

        public void Dispose()
        {
            Close();
        }

        private void ReadLoop(object state)
        {
            int f = (int)state;
            var buf = new byte[4096];
            var pfd = new PollFd { Fd = f, Events = POLLIN };
            while (fd == f)
            {
                if (poll(ref pfd, 1, 50) <= 0)
                {
                    continue;
                }
                long n;
                fixed (byte* p = buf)
                {
                    n = (long)read(f, p, (IntPtr)buf.Length);
                }
                if (n <= 0)
                {
                    // Hang-up or error (the far end is gone): wait instead of spinning.
                    Thread.Sleep(50);
                    continue;
                }
                lock (received)
                {
                    received.AddRange(new ArraySegment<byte>(buf, 0, (int)n));
                    Monitor.PulseAll(received);
                }
                DataReceived?.Invoke(this, new SerialDataReceivedEventArgs());
            }
        }
    }
}
