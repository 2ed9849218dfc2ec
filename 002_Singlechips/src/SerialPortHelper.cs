/*
 * Runs request–reply exchanges over one RJCP SerialPortStream. SendCmd sends a command's packages
 * in order on a worker thread. For each package, SendAndWaitForResponse writes the bytes, then
 * waits on _olockReceiveds until SerialPort_DataReceived, which appends incoming bytes to
 * receiveDatas under _olockDatas, pulses it, and then lets the command parse the buffer. The
 * waitReply flag lets only one non-Async command run at a time, and bytes that arrive while it is
 * false go to PassiveCmd instead. Open must succeed before SendCmd, which otherwise fails and
 * calls Close.
 */
using RJCP.IO.Ports;
using Singlechips.Cmd;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace Singlechips
{
    class SerialPortHelper
    {
        private SerialPortStream serialPort;

        public bool IsOpen { get { return serialPort?.IsOpen ?? false; } }

        public int BaudRate { get; set; } = 115200;

        /// <summary>
        /// Shared buffer of received bytes, written by the data event and handed to commands and
        /// PassiveCmd together with _olockDatas, so readers must lock it too.
        /// </summary>
        private List<byte> receiveDatas = new List<byte>();
        public DateTime LastSendTime { get; set; }
        private readonly object _olockDatas = new object();
        private readonly object _olockReceiveds = new object();
        /// <summary>
        /// Measures the gap between data events. A gap over 3000 ms discards the old bytes before
        /// new ones are appended. It starts unstarted at 0 ms, so the first chunk never clears.
        /// </summary>
        private readonly Stopwatch stopwatch_DataReceived = new Stopwatch();

        private bool _waitReply = false;
        /// <summary>
        /// Setting this to true clears the receive buffer and stamps LastSendTime, so a new
        /// exchange never parses leftover bytes. The clear takes _olockDatas, as the data event does.
        /// </summary>
        private bool waitReply
        {
            get
            {
                return _waitReply;
            }
            set
            {
                if (value == true)
                {
                    lock (_olockDatas) { receiveDatas.Clear(); }
                    LastSendTime = DateTime.Now;
                }
                _waitReply = value;
            }
        }

        internal SerialPortHelper()
        {

        }
        /// <summary>
        /// Closes any previous port, then opens the new one on a worker thread. A timeout or a
        /// faulted open disposes the new port and returns false. The port and its handler are
        /// installed only on success.
        /// </summary>
        internal async Task<bool> Open(string portName, int baudRate, int timeout = 1000)
        {
            if (string.IsNullOrWhiteSpace(portName))
            {
                throw new ArgumentException("端口名称不能为空", nameof(portName));
            }

            if (baudRate <= 0)
            {
                throw new ArgumentException("波特率必须大于0", nameof(baudRate));
            }

            // 1. 确保先完全关闭之前的串口
            Close();

            // 2. 创建新的串口实例并设置参数
            var newSerialPort = new SerialPortStream(portName, baudRate)
            {
                ReadTimeout = 50,
                WriteTimeout = 50
            };

            // 3. 异步打开串口，并添加超时处理
            var openTask = Task.Run(() => newSerialPort.Open());
            // WhenAny yields whichever finishes first, so with timeout 1000 an open still running
            // after one second counts as failed.
            if (await Task.WhenAny(openTask, Task.Delay(timeout)) != openTask)
            {
                newSerialPort.Dispose();
                return false;
            }

            // 检查打开任务是否有异常
            if (openTask.IsFaulted)
            {
                newSerialPort.Dispose();
                return false;
            }

            // 4. 线程安全地更新serialPort实例和事件处理程序
            lock (_olockDatas)
            {
                // The buffer is cleared and the handler attached under the same lock the data
                // event takes, so no stale bytes remain for the new port.
                receiveDatas?.Clear();

                // 先添加事件处理程序
                newSerialPort.DataReceived += SerialPort_DataReceived;

                // 最后赋值给成员变量
                serialPort = newSerialPort;
            }

            return true;
        }

        /// <summary>
        /// Resets waitReply so later non-Async commands are not rejected. Exceptions from closing
        /// are rethrown wrapped.
        /// </summary>
        internal void Close()
        {
            try
            {
                if (serialPort != null)
                {
                    serialPort?.Close();
                    serialPort?.Dispose();
                    waitReply = false;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to close the serial port", e);
            }
        }
        /// <summary>
        /// Writes the package at sendPackagesIndex, then checks the buffer after each pulse or
        /// one-second wait until cmd.ReceivePackageCount checks succeed, which advances the index.
        /// On timeout it resends the same package, recursing with repeatCount minus one. With
        /// RepeatCount 3 that is at most three writes.
        /// </summary>
        bool SendAndWaitForResponse<T>(BaseCmd<T> cmd, int timeout, int repeatCount, List<byte[]> sendPackages, ref int sendPackagesIndex, out T result)
        {
            if (serialPort is null || !serialPort.IsOpen)
            {
                Close();
                result = default(T);
                return false;
            }

            try
            {
                var data = sendPackages[sendPackagesIndex];
                serialPort.Write(data, 0, data.Length);
            }
            catch (TimeoutException)
            {
                result = default(T);
                return false;
            }
            catch
            {
                result = default(T);
                return false;
            }
            DateTime start = DateTime.Now;
            int count = 0;

            try
            {

                do
                {
                    lock (_olockReceiveds)
                    {
                        // Wait releases the lock while blocked. A pulse that comes before the wait
                        // is lost, but the one-second limit still brings the loop back to check
                        // the buffer.
                        Monitor.Wait(_olockReceiveds, 1000);
                    }
                    if (cmd.CheckAndHandle(_olockDatas, receiveDatas, out result))
                    {
                        count++;
                        if (count >= cmd.ReceivePackageCount)
                        {
                            sendPackagesIndex++;
                            return true;
                        }
                    }
                    //如果此时串口被关闭了，就跳出循环
                    if (!(serialPort?.IsOpen ?? false))
                    {
                        // After a closed port the retry below starts with the open check, which
                        // fails at once.
                        break;
                    }
                } while ((DateTime.Now - start).TotalMilliseconds < timeout);
            }
            catch
            {
                result = default(T);
                return false;
            }

            if (repeatCount > 1)
            {
                return SendAndWaitForResponse(cmd, timeout, --repeatCount, sendPackages, ref sendPackagesIndex, out result);
            }

            // 超时退出（所有重试都失败）
            return false;
        }


        /// <summary>
        /// Non-Async commands are refused while another exchange is pending. Async commands skip
        /// the flag entirely, except that SendStop clears it when done.
        /// </summary>
        internal async Task<Result<T>> SendCmd<T>(BaseCmd<T> cmd)
        {
            if (!cmd.Async && waitReply)
            {
                return await Task.Run(() => new Result<T>(false, default(T)));
            }

            if (serialPort?.IsOpen != true)
            {
                Close();
                return await Task.Run(() => new Result<T>(false, default(T)));
            }

            if (!cmd.Async)
            {
                // Checked again and set under the lock, so two commands at once cannot both pass.
                lock (_olockDatas)
                {
                    if (waitReply) { return new Result<T>(false, default(T)); }
                    waitReply = true;
                }
            }

            // Each package must succeed in turn. The result value is whatever the last
            // CheckAndHandle produced.
            return await Task.Run(() =>
            {
                int sendPackagesIndex = 0;
                var sendPackages = cmd.Send();
                T result = default(T);
                // Packages are sent in order. The first package that exhausts its retries aborts
                // the rest; a port closed before all were sent is a failure too.
                while ((serialPort?.IsOpen ?? false) && sendPackagesIndex < sendPackages.Count)
                {
                    if (!SendAndWaitForResponse(cmd, cmd.Timeout, cmd.RepeatCount, sendPackages, ref sendPackagesIndex, out result))
                    {
                        if (!cmd.Async)
                        {
                            waitReply = false;
                        }

                        return new Result<T>(false, result);
                    }
                }

                if (cmd.Async && cmd is SendStop)//停止波长扫描这个异步指令需要修改状态
                {
                    waitReply = false;
                }
                else if (!cmd.Async)
                {
                    waitReply = false;
                }

                // Success is reported only if every package was acknowledged. A loop ended by a
                // closed port gives false.
                return new Result<T>(sendPackagesIndex >= sendPackages.Count, result);
            });

        }

        /// <summary>
        /// Reads every available byte, appends it under _olockDatas, then either wakes the waiting
        /// sender or passes the buffer to PassiveCmd, depending on waitReply.
        /// </summary>
        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            var port = (SerialPortStream)sender;

            int bytesToRead = port.IsOpen ? port.BytesToRead : 0;
            if (bytesToRead > 0)
            {
                byte[] data = new byte[bytesToRead];
                port.Read(data, 0, bytesToRead);

                lock (_olockDatas)
                {
                    // 检查是否超时
                    if (stopwatch_DataReceived.ElapsedMilliseconds > 3000)
                    {
                        // 清空数据
                        receiveDatas.Clear();
                    }

                    // 重置计时器
                    stopwatch_DataReceived.Restart();

                    // 添加数据
                    receiveDatas.AddRange(data);
                }

                // waitReply is read without a lock here, so a chunk that arrives just as a command
                // starts or ends may go the other way.
                if (!waitReply)
                {
                    PassiveCmd?.Invoke(_olockDatas, receiveDatas);
                }
                else
                {
                    lock (_olockReceiveds)
                    {
                        Monitor.Pulse(_olockReceiveds);
                    }
                }
            }
        }

        /// <summary>
        /// Receives the lock object and the shared buffer, so the handler must take that lock
        /// before touching the list.
        /// </summary>
        internal Action<object, List<byte>> PassiveCmd;
    }
}
