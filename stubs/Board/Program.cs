// Stand-in for the control board's firmware: answers the Singlechips commands on the far end of a pty, from its own state.
using RJCP.IO.Ports;
using Singlechips;
using Singlechips.Entities;
using Singlechips.Enums;
using Singlechips.Structs;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace Board
{
    /// <summary>
    /// Usage: Board.exe &lt;pty&gt;. Prints "Ready", then one line per command received; a stdin
    /// line "click" sends the button packet.
    /// </summary>
    class Program
    {
        /// <summary>
        /// 电量每秒变化 (%)
        /// </summary>
        const double LevelPerSecond = 0.1;

        static SerialPortStream port;
        static readonly List<byte> buffer = new List<byte>();
        static EnumConnectionType link = EnumConnectionType.UART1;
        static EnumMotorMode motor = EnumMotorMode.相机模式;
        static bool charging;
        static double level = 80;
        static DateTime levelTime = DateTime.Now;
        static bool chargingLearned, dischargeLearned;
        static StructDeviceInfo record = DeviceInfo.Parse(new DeviceInfo()
        {
            DeviceCode = 1,
            InternalNumber = "IQ-0001",
            DisplayModel = "IQ-S",
            SerialNumber = "SN20240001",
            SoftwareVersion = "1.0.3",
            HardwareVersion = "HW2.1",
            EnableWavelength = true,
            EnableMotor = true
        });

        static void Main(string[] args)
        {
            Console.OutputEncoding = new UTF8Encoding(false);
            port = new SerialPortStream(args[0], 115200) { WriteTimeout = 500 };
            port.DataReceived += OnData;
            port.Open();
            Print("Ready");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "click")
                {
                    Write(CmdHelper.Pack(EnumCmd.Click));
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }

        static void OnData(object sender, SerialDataReceivedEventArgs e)
        {
            var data = new byte[port.BytesToRead];
            port.Read(data, 0, data.Length);
            buffer.AddRange(data);
            while (CmdHelper.Unpack(buffer, null, out var cmd, out var payload))
            {
                Write(CmdHelper.Pack(cmd, Handle(cmd, payload)));
            }
        }

        /// <summary>
        /// Applies a command and returns the reply payload: a setting is answered with the value
        /// now held.
        /// </summary>
        static byte[] Handle(EnumCmd cmd, byte[] payload)
        {
            switch (cmd)
            {
                case EnumCmd.Heartbeat:
                    Print("Heartbeat");
                    var reply = new List<byte> { (byte)EnumHeartbeatStatus.Success };
                    reply.AddRange(CmdHelper.ToBytes(record));
                    return reply.ToArray();
                case EnumCmd.MotorMode:
                    motor = (EnumMotorMode)payload[0];
                    Print("MotorMode " + motor);
                    return new[] { (byte)motor };
                case EnumCmd.ConnectionType:
                    link = (EnumConnectionType)payload[0];
                    Print("ConnectionType " + link);
                    return new[] { (byte)link };
                case EnumCmd.ReadConnectionType:
                    Print("ReadConnectionType");
                    return new[] { (byte)link };
                case EnumCmd.ReadBattery:
                    Print("ReadBattery");
                    UpdateLevel();
                    return new BatteryInfo()
                    {
                        ElectricityLevel = level,
                        State = charging ? EnumBatteryState.充电 : EnumBatteryState.放电,
                        ChargingLearningCompletion = chargingLearned,
                        DischargeLearningCompletion = dischargeLearned
                    }.ToBytes();
                case EnumCmd.Battery:
                    UpdateLevel();
                    charging = payload[0] == 1;
                    Print("Battery " + (charging ? "on" : "off"));
                    return new[] { (byte)(charging ? 1 : 0) };
                case EnumCmd.DeviceInfo:
                    record = CmdHelper.FromBytes<StructDeviceInfo>(payload);
                    Print("DeviceInfo " + CmdHelper.Bytes2String(record.SerialNumber));
                    return CmdHelper.ToBytes(record);
                default:
                    Print(cmd.ToString());
                    return payload;
            }
        }

        /// <summary>
        /// The level rises while charging and falls otherwise; reaching full (or empty) completes
        /// the charging (or discharge) learning.
        /// </summary>
        static void UpdateLevel()
        {
            var now = DateTime.Now;
            level += (charging ? 1 : -1) * LevelPerSecond * (now - levelTime).TotalSeconds;
            levelTime = now;
            level = Math.Max(0, Math.Min(100, level));
            chargingLearned |= level == 100;
            dischargeLearned |= level == 0;
        }

        static void Write(byte[] packet)
        {
            lock (port)
            {
                port.Write(packet, 0, packet.Length);
            }
        }

        static void Print(string line)
        {
            Console.WriteLine(line);
            Console.Out.Flush();
        }
    }
}
