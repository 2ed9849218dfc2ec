using System.Runtime.InteropServices;

namespace Singlechips.Structs
{
    /// <summary>
    /// The board's device record as it lies in the firmware, packed, little-endian (162 bytes).
    /// Text fields are UTF-8, 30 bytes, zero-padded.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StructDeviceInfo
    {
        /// <summary>
        /// 记录标志
        /// </summary>
        public byte Flag;

        /// <summary>
        /// 设备代码
        /// </summary>
        public ushort DeviceCode;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] InternalNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] DisplayModel;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] SerialNumber;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] SoftwareVersion;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 30)]
        public byte[] HardwareVersion;

        public byte ModelDisplayFlag;

        public byte PrototypeFlag;

        public byte NeutralFlag;

        public ushort LimitTimes;

        /// <summary>
        /// 0x1 shutter, 0x2 wavelength off, 0x4 motor off (see DeviceInfo.Parse).
        /// </summary>
        public uint Properties;
    }
}
