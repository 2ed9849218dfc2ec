using Singlechips.Cmd;
using Singlechips.Entities;
using Singlechips.Enums;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Singlechips
{
    /// <summary>
    /// 单片机: the control board behind one serial port.
    /// </summary>
    public class Singlechip
    {
        private readonly SerialPortHelper port = new SerialPortHelper();
        private bool alive;
        private int outstanding;

        public Singlechip()
        {
            port.PassiveCmd = OnPassive;
        }

        /// <summary>
        /// Port open and the last exchange answered (a command refused because another one was
        /// waiting does not count as an exchange).
        /// </summary>
        public bool IsConnected => port.IsOpen && alive;

        /// <summary>
        /// 设备信息, from the record in the board's last heartbeat reply
        /// </summary>
        public DeviceInfo Info { get; private set; }

        /// <summary>
        /// 设备按键
        /// </summary>
        public event Action Click;

        /// <summary>
        /// Opens the port. With <paramref name="checkHeartbeat"/> it also sends a heartbeat and keeps
        /// the port only when the board answers Success (Info is then filled).
        /// </summary>
        public async Task<bool> Open(string portName, bool checkHeartbeat, int baudRate, int timeout)
        {
            alive = await port.Open(portName, baudRate, timeout);
            if (alive && checkHeartbeat)
            {
                var heartbeat = await SendHeartbeat();
                if (!heartbeat.Success || heartbeat.Value != EnumHeartbeatStatus.Success)
                {
                    Close();
                    return false;
                }
            }
            return alive;
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        public void Close()
        {
            port.Close();
            alive = false;
        }

        /// <summary>
        /// 心跳; a reply also refreshes Info
        /// </summary>
        public async Task<Result<EnumHeartbeatStatus>> SendHeartbeat()
        {
            var cmd = new Cmd.SendHeartbeat();
            var result = await Send(cmd);
            if (result.Success)
            {
                Info = DeviceInfo.Parse(cmd.Record);
            }
            return result;
        }

        /// <summary>
        /// 设置电机模式
        /// </summary>
        public Task<Result<bool>> SendMotorMode(EnumMotorMode mode) => Send(new Cmd.SendMotorMode(mode));

        /// <summary>
        /// 设置连接方式
        /// </summary>
        public Task<Result<bool>> SendConnectionType(EnumConnectionType type) => Send(new Cmd.SendConnectionType(type));

        /// <summary>
        /// 读取连接方式
        /// </summary>
        public Task<Result<EnumConnectionType>> ReadConnectionType() => Send(new Cmd.ReadConnectionType());

        /// <summary>
        /// 读取电池信息
        /// </summary>
        public Task<Result<BatteryInfo>> ReadBattery() => Send(new Cmd.ReadBattery());

        /// <summary>
        /// 开始或停止充电; true when the board confirms
        /// </summary>
        public async Task<bool> SendBattery(bool startCharging)
        {
            var result = await Send(new Cmd.SendBattery(startCharging));
            return result.Success && result.Value;
        }

        /// <summary>
        /// Writes DeviceInfo.Parse(info) to the board; its next heartbeat reports it.
        /// </summary>
        public Task<Result<bool>> SendDeviceInfo(DeviceInfo info) => Send(new Cmd.SendDeviceInfo(DeviceInfo.Parse(info)));

        private async Task<Result<T>> Send<T>(BaseCmd<T> cmd)
        {
            bool refused = Interlocked.Increment(ref outstanding) > 1;
            try
            {
                var result = await port.SendCmd(cmd);
                if (!refused)
                {
                    alive = result.Success;
                }
                return result;
            }
            finally
            {
                Interlocked.Decrement(ref outstanding);
            }
        }

        /// <summary>
        /// Data that arrives while no reply is awaited: each button packet raises Click.
        /// </summary>
        private void OnPassive(object lockObj, List<byte> buffer)
        {
            int clicks = 0;
            lock (lockObj)
            {
                while (CmdHelper.Unpack(buffer, EnumCmd.Click, out _, out _))
                {
                    clicks++;
                }
            }
            for (int i = 0; i < clicks; i++)
            {
                Click?.Invoke();
            }
        }
    }
}
