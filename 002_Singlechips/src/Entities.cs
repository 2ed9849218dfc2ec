using Singlechips.Enums;
using System;

namespace Singlechips.Entities
{
    /// <summary>
    /// 电池信息
    /// </summary>
    public class BatteryInfo
    {
        /// <summary>
        /// 电量 0..100 (%)
        /// </summary>
        public double ElectricityLevel { get; set; }

        /// <summary>
        /// 电池状态
        /// </summary>
        public EnumBatteryState State { get; set; }

        /// <summary>
        /// 充电学习是否完成
        /// </summary>
        public bool ChargingLearningCompletion { get; set; }

        /// <summary>
        /// 放电学习是否完成
        /// </summary>
        public bool DischargeLearningCompletion { get; set; }

        /// <summary>
        /// Wire form, 4 bytes: level in tenths of a percent (uint16 LE), state, flags
        /// (bit 0 charging learning done, bit 1 discharge learning done).
        /// </summary>
        public byte[] ToBytes()
        {
            var level = BitConverter.GetBytes((ushort)Math.Round(ElectricityLevel * 10));
            int flags = (ChargingLearningCompletion ? 1 : 0) | (DischargeLearningCompletion ? 2 : 0);
            return new byte[] { level[0], level[1], (byte)State, (byte)flags };
        }

        /// <summary>
        /// Reads the wire form written by ToBytes.
        /// </summary>
        public static BatteryInfo FromBytes(byte[] data)
        {
            return new BatteryInfo()
            {
                ElectricityLevel = BitConverter.ToUInt16(data, 0) / 10.0,
                State = (EnumBatteryState)data[2],
                ChargingLearningCompletion = (data[3] & 1) != 0,
                DischargeLearningCompletion = (data[3] & 2) != 0
            };
        }
    }
}
