/*
 * Wraps one shared serial connection to the control board behind static calls that block until
 * each asynchronous command finishes. Open probes the serial ports, copies the board's identity
 * into the camera settings and switches the board to the mode in which the PC talks to the camera;
 * SetCamMode and SetScanMode release the camera and hand the board back to its own serial link.
 * GetBattery, called repeatedly, polls the board battery at most once a minute and sends charge
 * on/off commands from ApplySetting.ChargeState and the PC battery level, tracking the last
 * accepted command in ApplyInfo.IsStartCharging.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using BrireTo.IQ.Globals;
using Singlechips;
using Singlechips.Entities;
using Singlechips.Enums;

namespace BrireTo.IQ.Handles
{
    /// <summary>
    /// 单片机接口
    /// </summary>
    static class SinglechipHandler
    {

        public static bool IsOpen => singlechip.IsConnected;

        /// <summary>
        /// True after SetIQMode and false after SetCamMode or SetScanMode.
        /// </summary>
        public static bool PC_In = false;

        static Singlechip singlechip = new Singlechip { };

        /// <summary>
        /// 设备信息（控制板最近一次报告的内容）
        /// </summary>
        public static DeviceInfo Info => singlechip.Info;

        /// <summary>
        /// 写入设备信息，随后发送心跳，使 Info 为控制板现在报告的内容
        /// </summary>
        public static bool WriteDeviceInfo(DeviceInfo info)
        {
            // Only the device-info command decides the result; the heartbeat that follows
            // refreshes Info and its outcome is ignored.
            var result = Task.Run(() => singlechip.SendDeviceInfo(info)).GetAwaiter().GetResult();
            Task.Run(() => singlechip.SendHeartbeat()).GetAwaiter().GetResult();
            return result.Success && result.Value;
        }

        /// <summary>
        /// 打开
        /// </summary>
        /// <returns></returns>
        public static bool Open()
        {
            return Task.Run(async () =>
            {
                var coms = System.IO.Ports.SerialPort.GetPortNames().Distinct();
                foreach (var item in coms)
                {

                    // Each port is opened at 115200 baud; a port that opens but does not answer
                    // the heartbeat with Success is closed before the next one is tried.
                    if (await singlechip.Open(item, false, 115200, 1000))
                    {
                        var heartbeat = await singlechip.SendHeartbeat();
                        if (heartbeat.Success && heartbeat.Value == EnumHeartbeatStatus.Success)
                        {
                            GlobalSettings.CameraSetting.FXModel = singlechip.Info.DisplayModel;
                            GlobalSettings.CameraSetting.HardwareVersion = singlechip.Info.HardwareVersion;
                            GlobalSettings.CameraSetting.FirmwareVersion = singlechip.Info.SoftwareVersion;
                            GlobalSettings.CameraSetting.SerialNumber = singlechip.Info.InternalNumber;
                            // Copies the identity reported by the board into the camera settings
                            // and persists them before switching mode.
                            GlobalSettings.CameraSetting.Save();

                            SetIQMode();
                            return true;
                        }
                        else
                        {
                            singlechip.Close();
                        }
                    }
                }
                return false;
            }).GetAwaiter().GetResult();
        }
        /// <summary>
        /// 设置按键回调
        /// </summary>
        /// <param name="action"></param>
        public static void SetClickEvent(Action action)
        {
            // Each call adds another handler without removing earlier ones, so calling it twice
            // runs both actions on every click.
            singlechip.Click += () =>
            {
                action?.Invoke();
            };
        }
        /// <summary>
        /// 设置相机模式
        /// </summary>
        public static void SetCamMode()
        {
            // The camera is released before the board is switched away from the USB connection.
            if (CameraHandler.Camera?.IsOpen ?? false)
            {
                CameraHandler.Camera.Dispose();
            }
            // The command results are not checked; PC_In is cleared regardless.
            var flag = Task.Run(() => singlechip.SendMotorMode(EnumMotorMode.相机模式)).GetAwaiter().GetResult();
            var flag2 = Task.Run(() => singlechip.SendConnectionType(EnumConnectionType.UART1)).GetAwaiter().GetResult();
            PC_In = false;
        }

        /// <summary>
        /// 设置扫描模式
        /// </summary>
        public static void SetScanMode()
        {
            if (CameraHandler.Camera?.IsOpen ?? false)
            {
                CameraHandler.Camera.Dispose();
            }
            var flag = Task.Run(() => singlechip.SendMotorMode(EnumMotorMode.扫描模式)).GetAwaiter().GetResult();
            var flag2 = Task.Run(() => singlechip.SendConnectionType(EnumConnectionType.UART1)).GetAwaiter().GetResult();
            PC_In = false;
        }

        /// <summary>
        /// 设置IQ模式
        /// </summary>
        public static void SetIQMode()
        {
            // The switch to camera motor mode and USB connection is only sent when the board
            // currently reports UART1; if the read fails or reports another type nothing is sent,
            // yet PC_In still becomes true.
            var type = Task.Run(() => singlechip.ReadConnectionType().GetAwaiter().GetResult()).Result;

            if (type.Success && type.Value == EnumConnectionType.UART1)
            {
                var flag = Task.Run(() => singlechip.SendMotorMode(EnumMotorMode.相机模式)).GetAwaiter().GetResult();
                var flag2 = Task.Run(() => singlechip.SendConnectionType(EnumConnectionType.USB接口)).GetAwaiter().GetResult();
                Thread.Sleep(3000);
            }
            PC_In = true;
        }

        /// <summary>
        /// Time of the last successful battery read; starting at MinValue lets the first call pass
        /// the one-minute check.
        /// </summary>
        static DateTime LastTime = DateTime.MinValue;
        /// <summary>
        /// 获取电池状态
        /// </summary>
        public static void GetBattery()
        {
            var now = DateTime.Now;
            // Returns early when disconnected or when less than one minute has passed; LastTime
            // only advances on success, so a failed read is retried on the next call.
            if (!IsOpen || (now - LastTime).TotalMinutes < 1)
            {
                return;
            }

            var result = Task.Run(() => singlechip.ReadBattery()).GetAwaiter().GetResult();
            if (result.Success)
            {
                LastTime = now;
                var battery = result.Value;
                GlobalSettings.ApplyInfo.Battery = battery.ElectricityLevel.ToString("F0") + "%";

                // The PC level is scaled from 0..1 to 0..100 so it can be compared with the
                // board's percentage.
                var wBattery = PcBatteryLifePercent() * 100;
                var dBattery = battery.ElectricityLevel;

                GlobalSettings.ApplyInfo.ChargingLearningCompletion = battery.ChargingLearningCompletion;
                GlobalSettings.ApplyInfo.DischargeLearningCompletion = battery.DischargeLearningCompletion;

                // No charge command is sent while the board battery reports the learning state.
                if (battery.State != EnumBatteryState.正在学习)
                {
                    if (GlobalSettings.ApplySetting.ChargeState == 0)
                    {
                        // IsStartCharging starts as null, so the first automatic decision is
                        // always sent and later ones only when the decision changes; the stored
                        // value changes only if the board accepts the command, so a rejected
                        // command is repeated on the next poll.
                        var _isStartCharging = ShouldChargeBDevice(dBattery, battery.State, wBattery);
                        if (GlobalSettings.ApplyInfo.IsStartCharging != _isStartCharging)
                        {
                            if (Task.Run(() => singlechip.SendBattery(_isStartCharging)).GetAwaiter().GetResult())
                            {
                                GlobalSettings.ApplyInfo.IsStartCharging = _isStartCharging;
                            }
                        }
                    }
                    else if (GlobalSettings.ApplySetting.ChargeState == 1)
                    {
                        // Forced on: sends true unless the last accepted command was already true.
                        if (!(GlobalSettings.ApplyInfo.IsStartCharging ?? false))
                        {
                            if (Task.Run(() => singlechip.SendBattery(true)).GetAwaiter().GetResult())
                            {
                                GlobalSettings.ApplyInfo.IsStartCharging = true;
                            }
                        }
                    }
                    else if (GlobalSettings.ApplySetting.ChargeState == 2)
                    {
                        // Forced off: sends false when the last accepted command was true or none
                        // has been accepted yet.
                        if (GlobalSettings.ApplyInfo.IsStartCharging != false)
                        {
                            if (Task.Run(() => singlechip.SendBattery(false)).GetAwaiter().GetResult())
                            {
                                GlobalSettings.ApplyInfo.IsStartCharging = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 电脑电池电量(0..1)。Mono 的 WinForms 未实现 PowerStatus，此时读取 Linux 的
        /// /sys/class/power_supply/BAT*/capacity；没有电池的电脑按充满计。
        /// </summary>
        static float PcBatteryLifePercent()
        {
            try
            {
                return SystemInformation.PowerStatus.BatteryLifePercent;
            }
            catch (NotImplementedException)
            {
                var dir = "/sys/class/power_supply";
                // Takes the capacity file of the first BAT* directory that has one; without such a
                // file the PC counts as full, so a PC with no battery gives 100 and the automatic
                // decision does not charge while the board is at or below 100.
                var file = System.IO.Directory.Exists(dir) ? System.IO.Directory.GetDirectories(dir, "BAT*").Select(d => System.IO.Path.Combine(d, "capacity")).FirstOrDefault(System.IO.File.Exists) : null;
                return file == null ? 1f : float.Parse(System.IO.File.ReadAllText(file).Trim()) / 100;
            }
        }

        /// <summary>
        /// 判断是否应该对设备B进行充电（带迟滞保护）
        /// </summary>
        /// <param name="deBattery">设备A的电量(0-100%)</param>
        /// <param name="aStatus">设备A充电状态</param>
        /// <param name="pcBattery">设备B的电量(0-100%)</param>
        /// <returns>是否需要为设备B充电</returns>
        public static bool ShouldChargeBDevice(double deBattery, EnumBatteryState aStatus, double pcBattery)
        {
            // 计算电量差
            double batteryDifference = deBattery - pcBattery;

            // While the board battery discharges, charging continues only while the board is more
            // than 10 points above the PC: board 60 and PC 45 gives a difference of 15 and returns
            // true, PC 52 gives 8 and returns false.
            if (aStatus == EnumBatteryState.放电)
            {
                // 已经启动充电时检查停止条件
                // 设备B电量达到目标值或设备A电量不足时停止
                if (batteryDifference <= 10 || pcBattery >= deBattery)
                {
                    return false;
                }
                return true;
            }
            else  if (aStatus == EnumBatteryState.充电)
            {
                // 未启动充电时检查启动条件

                // 设备B电量已达到目标值，不充电
                if (pcBattery >= deBattery)
                {
                    return false;
                }

                // 设备A电量充足且电量差满足要求时启动
                if (batteryDifference > 5 && deBattery > 8)
                {
                    // While the board charges, charging starts when the board is more than 5
                    // points above the PC and above 8 percent: board 30 and PC 20 returns true,
                    // board 7 and PC 0 returns false.
                    return true;
                }
            }

            // Any other board state, including the learning state, yields false.
            return false;
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public static void Close()
        {
            singlechip.Close();
        }
    }
}
