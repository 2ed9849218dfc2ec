namespace Singlechips.Enums
{
    /// <summary>
    /// 心跳状态
    /// </summary>
    public enum EnumHeartbeatStatus : byte
    {
        Success = 0,
        Failure = 1
    }

    /// <summary>
    /// 电机模式
    /// </summary>
    public enum EnumMotorMode : byte
    {
        相机模式 = 0,
        扫描模式 = 1
    }

    /// <summary>
    /// 连接方式
    /// </summary>
    public enum EnumConnectionType : byte
    {
        UART1 = 0,
        USB接口 = 1
    }

    /// <summary>
    /// 电池状态
    /// </summary>
    public enum EnumBatteryState : byte
    {
        充电 = 0,
        放电 = 1,
        正在学习 = 2
    }

    /// <summary>
    /// Command byte of a packet (see CmdHelper). A reply carries the command byte of its request;
    /// Click is the board's unsolicited button packet.
    /// </summary>
    public enum EnumCmd : byte
    {
        Heartbeat = 0x01,
        MotorMode = 0x02,
        ConnectionType = 0x03,
        ReadConnectionType = 0x04,
        ReadBattery = 0x05,
        Battery = 0x06,
        DeviceInfo = 0x07,
        Stop = 0x08,
        Click = 0x10
    }
}
