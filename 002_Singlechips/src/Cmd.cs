using Singlechips.Entities;
using Singlechips.Enums;
using Singlechips.Structs;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Singlechips.Cmd
{
    /// <summary>
    /// One board command: Send() gives its packets, CheckAndHandle takes its reply (same command
    /// byte, expected payload length) out of the shared receive buffer and parses it.
    /// </summary>
    abstract class BaseCmd<T>
    {
        private readonly EnumCmd code;

        protected BaseCmd(EnumCmd code)
        {
            this.code = code;
        }

        /// <summary>
        /// 异步指令不占用等待回复的状态
        /// </summary>
        public bool Async { get; protected set; }

        /// <summary>
        /// 每次发送等待回复的时间 (ms)
        /// </summary>
        public int Timeout { get; protected set; } = 1000;

        /// <summary>
        /// 每个包最多发送的次数
        /// </summary>
        public int RepeatCount { get; protected set; } = 3;

        /// <summary>
        /// 每个包需要的回复数
        /// </summary>
        public int ReceivePackageCount { get; protected set; } = 1;

        /// <summary>
        /// 最近一次发送的数据内容
        /// </summary>
        protected byte[] Sent { get; private set; }

        /// <summary>
        /// 生成要发送的数据包
        /// </summary>
        public abstract List<byte[]> Send();

        /// <summary>
        /// Takes this command's reply out of the buffer (under lockObj); true when a valid one was found.
        /// </summary>
        public bool CheckAndHandle(object lockObj, List<byte> buffer, out T result)
        {
            byte[] reply;
            lock (lockObj)
            {
                CmdHelper.Unpack(buffer, code, out _, out reply);
            }
            bool ok = reply != null && reply.Length == ReplyLength;
            result = ok ? Parse(reply) : default(T);
            return ok;
        }

        protected List<byte[]> Pack(params byte[] payload)
        {
            Sent = payload;
            return new List<byte[]> { CmdHelper.Pack(code, payload) };
        }

        /// <summary>
        /// Payload length of a valid reply; a setting command's reply echoes what was sent.
        /// </summary>
        protected virtual int ReplyLength => Sent.Length;

        /// <summary>
        /// 解析回复内容
        /// </summary>
        protected abstract T Parse(byte[] reply);
    }

    /// <summary>
    /// A setting command: the reply is the board's value after the change, so it succeeded when
    /// the board reports back the value it was sent.
    /// </summary>
    abstract class SetCmd : BaseCmd<bool>
    {
        protected SetCmd(EnumCmd code) : base(code)
        {
        }

        protected override bool Parse(byte[] reply) => reply.SequenceEqual(Sent);
    }

    /// <summary>
    /// 心跳: reply is the status byte followed by the device record.
    /// </summary>
    class SendHeartbeat : BaseCmd<EnumHeartbeatStatus>
    {
        public SendHeartbeat() : base(EnumCmd.Heartbeat)
        {
            Timeout = 500;
        }

        /// <summary>
        /// 回复中的设备信息
        /// </summary>
        public StructDeviceInfo Record { get; private set; }

        public override List<byte[]> Send() => Pack();

        protected override int ReplyLength => 1 + Marshal.SizeOf<StructDeviceInfo>();

        protected override EnumHeartbeatStatus Parse(byte[] reply)
        {
            Record = CmdHelper.FromBytes<StructDeviceInfo>(reply.Skip(1).ToArray());
            return (EnumHeartbeatStatus)reply[0];
        }
    }

    /// <summary>
    /// 设置电机模式
    /// </summary>
    class SendMotorMode : SetCmd
    {
        private readonly EnumMotorMode mode;

        public SendMotorMode(EnumMotorMode mode) : base(EnumCmd.MotorMode)
        {
            this.mode = mode;
        }

        public override List<byte[]> Send() => Pack((byte)mode);
    }

    /// <summary>
    /// 设置连接方式
    /// </summary>
    class SendConnectionType : SetCmd
    {
        private readonly EnumConnectionType type;

        public SendConnectionType(EnumConnectionType type) : base(EnumCmd.ConnectionType)
        {
            this.type = type;
        }

        public override List<byte[]> Send() => Pack((byte)type);
    }

    /// <summary>
    /// 读取连接方式
    /// </summary>
    class ReadConnectionType : BaseCmd<EnumConnectionType>
    {
        public ReadConnectionType() : base(EnumCmd.ReadConnectionType)
        {
        }

        public override List<byte[]> Send() => Pack();

        protected override int ReplyLength => 1;

        protected override EnumConnectionType Parse(byte[] reply) => (EnumConnectionType)reply[0];
    }

    /// <summary>
    /// 读取电池信息
    /// </summary>
    class ReadBattery : BaseCmd<BatteryInfo>
    {
        public ReadBattery() : base(EnumCmd.ReadBattery)
        {
        }

        public override List<byte[]> Send() => Pack();

        protected override int ReplyLength => 4;

        protected override BatteryInfo Parse(byte[] reply) => BatteryInfo.FromBytes(reply);
    }

    /// <summary>
    /// 开始或停止充电
    /// </summary>
    class SendBattery : SetCmd
    {
        private readonly bool startCharging;

        public SendBattery(bool startCharging) : base(EnumCmd.Battery)
        {
            this.startCharging = startCharging;
        }

        public override List<byte[]> Send() => Pack((byte)(startCharging ? 1 : 0));
    }

    /// <summary>
    /// 写入设备信息
    /// </summary>
    class SendDeviceInfo : SetCmd
    {
        private readonly StructDeviceInfo record;

        public SendDeviceInfo(StructDeviceInfo record) : base(EnumCmd.DeviceInfo)
        {
            this.record = record;
        }

        public override List<byte[]> Send() => Pack(CmdHelper.ToBytes(record));
    }

    /// <summary>
    /// 停止波长扫描 (asynchronous: it does not wait for the channel, and ends a running scan)
    /// </summary>
    class SendStop : SetCmd
    {
        public SendStop() : base(EnumCmd.Stop)
        {
            Async = true;
        }

        public override List<byte[]> Send() => Pack();
    }
}
