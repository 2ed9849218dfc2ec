using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace BrireToIQ.Tests
{
    /// <summary>
    /// Starts a socat pty pair (the app's end at /dev/ttyUSB0, the board's at /tmp/iq-board) and
    /// the board stand-in on it; ends both on Dispose.
    /// </summary>
    public class BoardFixture : IDisposable
    {
        private const string BoardEnd = "/tmp/iq-board";
        private readonly List<string> lines = new List<string>();
        private readonly Process socat, board;

        public BoardFixture()
        {
            socat = StartPair(PortName, BoardEnd);
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Board.exe");
            board = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {BoardEnd}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                StandardOutputEncoding = new UTF8Encoding(false)
            });
            board.OutputDataReceived += (s, e) =>
            {
                lock (lines)
                {
                    if (e.Data != null)
                    {
                        lines.Add(e.Data);
                        Monitor.PulseAll(lines);
                    }
                }
            };
            board.BeginOutputReadLine();
            if (!WaitFor("Ready", 0, 15000))
            {
                Dispose();
                throw new InvalidOperationException("the board stand-in did not start");
            }
        }

        /// <summary>
        /// The app's end of the pty pair.
        /// </summary>
        public string PortName => "/dev/ttyUSB0";

        /// <summary>
        /// Lines the board has printed so far.
        /// </summary>
        public string[] Lines
        {
            get { lock (lines) return lines.ToArray(); }
        }

        /// <summary>
        /// Writes a line to the board's standard input (e.g. "click").
        /// </summary>
        public void SendLine(string line)
        {
            board.StandardInput.WriteLine(line);
            board.StandardInput.Flush();
        }

        /// <summary>
        /// Waits until the board prints <paramref name="line"/> at index <paramref name="from"/> or later.
        /// </summary>
        public bool WaitFor(string line, int from, int timeout = 3000)
        {
            var end = DateTime.Now.AddMilliseconds(timeout);
            lock (lines)
            {
                while (lines.FindIndex(from, l => l == line) < 0)
                {
                    var left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }
                    Monitor.Wait(lines, left);
                }
                return true;
            }
        }

        /// <summary>
        /// Starts socat linking two pty ends at the given paths; returns once both links exist.
        /// </summary>
        public static Process StartPair(string a, string b)
        {
            File.Delete(a);
            File.Delete(b);
            var p = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={a} pty,raw,echo=0,link={b}") { UseShellExecute = false });
            for (int i = 0; i < 200 && !(File.Exists(a) && File.Exists(b)); i++)
            {
                Thread.Sleep(25);
            }
            return p;
        }

        /// <summary>
        /// Kills a process started here, waits for it and removes the links it made.
        /// </summary>
        public static void Stop(Process p, params string[] links)
        {
            if (!p.HasExited)
            {
                p.Kill();
            }
            p.WaitForExit();
            foreach (var link in links)
            {
                File.Delete(link);
            }
        }

        public void Dispose()
        {
            Stop(board);
            Stop(socat, PortName, BoardEnd);
        }
    }
}
