/*
 * Converts device information between the fixed-layout Structs.StructDeviceInfo record and a
 * DeviceInfo object that holds plain strings and booleans. The two Parse overloads mirror each
 * other: byte arrays become strings through CmdHelper, one-byte flags become booleans, and three
 * bits of Properties become BlackCalibrationShutter, EnableWavelength and EnableMotor.
 */
namespace Singlechips
{
    /// <summary>
    /// 设备信息对象
    /// </summary>
    public class DeviceInfo
    {
        /// <summary>
        /// 用于依靠不同的硬件进行逻辑控制
        /// </summary>
        public int DeviceCode { get; set; }

        /// <summary>
        /// 设备内部编号
        /// </summary>
        public string InternalNumber { get; set; }

        /// <summary>
        /// 设备用于显示的名称
        /// </summary>
        public string DisplayModel { get; set; }

        /// <summary>
        /// 设备的序列号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// 软件版本号
        /// </summary>
        public string SoftwareVersion { get; set; }

        /// <summary>
        /// 硬件版本号
        /// </summary>
        public string HardwareVersion { get; set; }

        /// <summary>
        /// 是否是样机
        /// </summary>
        public bool IsPrototype { get; set; }

        /// <summary>
        /// 是否是中性镜片
        /// </summary>
        public bool IsNeutral { get; set; }

        /// <summary>
        /// 去色调设备时，是否需要挡到黑色校准的挡板
        /// </summary>
        public bool BlackCalibrationShutter { get; set; }

        /// <summary>
        /// 是否启用内阶
        /// </summary>
        public bool EnableWavelength { get; set; }

        /// <summary>
        /// 是否启用步进电机
        /// </summary>
        public bool EnableMotor { get; set; }

        /// <summary>
        /// Bit 0 of Properties set means the shutter is used, but bits 1 and 2 are inverted, so a
        /// set bit turns the feature off. For example Properties = 5 gives BlackCalibrationShutter
        /// true, EnableWavelength true and EnableMotor false. A flag byte reads as true only when
        /// it is exactly 1.
        /// </summary>
        public static DeviceInfo Parse(Structs.StructDeviceInfo info)
        {
            return new DeviceInfo()
            {
                DeviceCode = info.DeviceCode,
                InternalNumber = CmdHelper.Bytes2String(info.InternalNumber),
                DisplayModel = CmdHelper.Bytes2String(info.DisplayModel),
                SerialNumber = CmdHelper.Bytes2String(info.SerialNumber),
                SoftwareVersion = CmdHelper.Bytes2String(info.SoftwareVersion),
                HardwareVersion = CmdHelper.Bytes2String(info.HardwareVersion),
                IsPrototype = (info.PrototypeFlag == 1),
                IsNeutral = (info.NeutralFlag == 1),
                BlackCalibrationShutter = ((info.Properties & 1) == 1),
                EnableMotor = ((info.Properties & 4) != 4),
                EnableWavelength = ((info.Properties & 2) != 2)
            };
        }

        public static Structs.StructDeviceInfo Parse(DeviceInfo info)
        {
            // Only bits 0 to 2 are rebuilt, with the same inversion as the other overload, so
            // EnableMotor false with the other two true gives 4. Other bits read from a device are
            // not carried back.
            uint pro = (uint)((info.BlackCalibrationShutter ? 1 : 0) |
                              (info.EnableWavelength ? 0 : 2) |
                              (info.EnableMotor ? 0 : 4));
            // Each string is encoded as UTF-8 with a length of 30 passed to CmdHelper.
            // ModelDisplayFlag and LimitTimes are always written as zero and Flag as 0x56.
            // DeviceCode is cast to ushort, so values above 65535 wrap.
            return new Structs.StructDeviceInfo()
            {
                Flag = 0x56,
                DeviceCode = (ushort)info.DeviceCode,
                InternalNumber = CmdHelper.String2Bytes(info.InternalNumber, 30, "utf-8"),
                DisplayModel = CmdHelper.String2Bytes(info.DisplayModel, 30, "utf-8"),
                SerialNumber = CmdHelper.String2Bytes(info.SerialNumber, 30, "utf-8"),
                SoftwareVersion = CmdHelper.String2Bytes(info.SoftwareVersion, 30, "utf-8"),
                HardwareVersion = CmdHelper.String2Bytes(info.HardwareVersion, 30, "utf-8"),
                ModelDisplayFlag = 0x0,
                PrototypeFlag = (byte)(info.IsPrototype ? 1 : 0),
                NeutralFlag = (byte)(info.IsNeutral ? 1 : 0),
                LimitTimes = 0x0,
                Properties = pro
            };
        }
    }
}
