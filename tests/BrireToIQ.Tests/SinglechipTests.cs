/*
 * Exercises Singlechip's serial protocol against a BoardFixture reached through a pseudo-terminal
 * port. It covers opening with and without a heartbeat check, motor mode, connection type,
 * battery, device info, button clicks and the one-command-at-a-time rule. board.Lines records what
 * the board received, and WaitFor looks for a line logged after a given count, so tests note the
 * count before they send. One test builds its own silent port pair to count heartbeat retries. The
 * last tests check DeviceInfo's conversion to and from its fixed-size record.
 */
using RJCP.IO.Ports;
using Singlechips;
using Singlechips.Enums;
using Singlechips.Structs;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BrireToIQ.Tests
{
    /// <summary>
    /// Singlechip against the board stand-in over a pty.
    /// </summary>
    public class SinglechipTests : IClassFixture<BoardFixture>, System.IDisposable
    {
        private readonly BoardFixture board;
        /// <summary>
        /// A new Singlechip for each test, since xUnit creates a class instance per test; Dispose
        /// closes it. The board fixture is shared by the whole class.
        /// </summary>
        private readonly Singlechip chip = new Singlechip();

        public SinglechipTests(BoardFixture board)
        {
            this.board = board;
        }

        public void Dispose() => chip.Close();

        /// <summary>
        /// Opens at baud rate 115200 with 1000 as the last argument; the heartbeat check on open is
        /// off unless asked for.
        /// </summary>
        private Task<bool> Open(bool checkHeartbeat = false) => chip.Open(board.PortName, checkHeartbeat, 115200, 1000);

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Heartbeat_FillsInfo_AndOpenDoesItWhenAsked(bool checkHeartbeat)
        {
            Assert.True(await Open(checkHeartbeat));
            // Open fills Info only when it checks the heartbeat; the explicit heartbeat below
            // fills it in either case.
            Assert.Equal(checkHeartbeat, chip.Info != null);
            var heartbeat = await chip.SendHeartbeat();
            Assert.True(heartbeat.Success);
            Assert.Equal(EnumHeartbeatStatus.Success, heartbeat.Value);
            Assert.Equal("IQ-S", chip.Info.DisplayModel);
            Assert.Equal("HW2.1", chip.Info.HardwareVersion);
            Assert.True(chip.IsConnected);
        }

        [Theory]
        [InlineData(EnumMotorMode.扫描模式, EnumConnectionType.USB接口)]
        [InlineData(EnumMotorMode.相机模式, EnumConnectionType.UART1)]
        public async Task ModeAndLink_AreSetAndReadBack(EnumMotorMode mode, EnumConnectionType type)
        {
            Assert.True(await Open());
            // Counts the board lines before sending, so WaitFor only matches lines caused by the
            // commands below.
            int from = board.Lines.Length;
            var motor = await chip.SendMotorMode(mode);
            Assert.True(motor.Success && motor.Value);
            Assert.True(board.WaitFor("MotorMode " + mode, from));
            var set = await chip.SendConnectionType(type);
            Assert.True(set.Success && set.Value);
            var read = await chip.ReadConnectionType();
            Assert.True(read.Success);
            Assert.Equal(type, read.Value);
        }

        [Theory]
        [InlineData(true, EnumBatteryState.充电)]
        [InlineData(false, EnumBatteryState.放电)]
        public async Task Battery_ChargingSwitchesStateAndLevelMoves(bool charging, EnumBatteryState state)
        {
            Assert.True(await Open());
            Assert.True(await chip.SendBattery(charging));
            var first = await chip.ReadBattery();
            // The pause lets the board's level move between the two reads; the level must rise
            // only while charging.
            await Task.Delay(1200);
            var second = await chip.ReadBattery();
            Assert.True(first.Success && second.Success);
            Assert.Equal(state, second.Value.State);
            Assert.Equal(charging, second.Value.ElectricityLevel > first.Value.ElectricityLevel);
        }

        [Fact]
        public async Task DeviceInfo_WrittenIsReportedByNextHeartbeat()
        {
            Assert.True(await Open(true));
            var original = chip.Info;
            // A round trip through the record gives a separate DeviceInfo to edit, leaving
            // original unchanged for the restore in finally.
            var info = DeviceInfo.Parse(DeviceInfo.Parse(original));
            info.SerialNumber = "序列号-SN42";
            info.IsPrototype = true;
            int from = board.Lines.Length;
            try
            {
                Assert.True((await chip.SendDeviceInfo(info)).Value);
                Assert.True(board.WaitFor("DeviceInfo 序列号-SN42", from));
                await chip.SendHeartbeat();
                Assert.Equal("序列号-SN42", chip.Info.SerialNumber);
                Assert.True(chip.Info.IsPrototype);
            }
            finally
            {
                // Puts the board's device info back so the other tests in the class see the
                // original values.
                await chip.SendDeviceInfo(original);
            }
        }

        [Fact]
        public async Task ButtonPacket_RaisesClick()
        {
            Assert.True(await Open());
            var clicked = new ManualResetEventSlim();
            chip.Click += clicked.Set;
            // The board pushes a click packet without being asked, and Click must fire within
            // three seconds.
            board.SendLine("click");
            Assert.True(clicked.Wait(3000));
        }

        [Fact]
        public async Task SecondSynchronousCommand_FailsAtOnce()
        {
            Assert.True(await Open());
            // The first command is left running. A second command sent meanwhile must fail within
            // 500 ms and not wait; the first must still succeed, and the connection must stay up.
            var first = chip.ReadBattery();
            var watch = Stopwatch.StartNew();
            var second = await chip.SendMotorMode(EnumMotorMode.相机模式);
            Assert.False(second.Success);
            Assert.True(watch.ElapsedMilliseconds < 500);
            Assert.True((await first).Success);
            Assert.True(chip.IsConnected);
        }

        [Fact]
        public async Task SilentBoard_HeartbeatFailsAfterRepeatCount()
        {
            // A separate pty pair whose far end is opened but never answers.
            var socat = BoardFixture.StartPair("/tmp/iq-silent-a", "/tmp/iq-silent-b");
            var far = new SerialPortStream("/tmp/iq-silent-b", 115200);
            try
            {
                far.Open();
                var silent = new Singlechip();
                Assert.False(await silent.Open("/tmp/iq-silent-a", true, 115200, 1000));
                Assert.False(silent.IsConnected);
                // Gives the last sends time to reach the far end before its bytes are read.
                await Task.Delay(200);
                var received = new byte[far.BytesToRead];
                far.Read(received, 0, received.Length);
                var buffer = new List<byte>(received);
                int sends = 0;
                // Unpack takes heartbeat packets off the buffer one at a time. Their count must
                // equal the command's RepeatCount, so Open sent exactly that many before giving
                // up.
                while (CmdHelper.Unpack(buffer, EnumCmd.Heartbeat, out _, out _))
                {
                    sends++;
                }
                Assert.Equal(new Singlechips.Cmd.SendHeartbeat().RepeatCount, sends);
            }
            finally
            {
                far.Close();
                BoardFixture.Stop(socat, "/tmp/iq-silent-a", "/tmp/iq-silent-b");
            }
        }

        [Theory]
        [InlineData(false, true, true, 0u)]
        [InlineData(true, true, true, 1u)]
        [InlineData(false, false, true, 2u)]
        [InlineData(true, true, false, 5u)]
        [InlineData(true, false, false, 7u)]
        public void DeviceInfoParse_PropertiesBits(bool shutter, bool wavelength, bool motor, uint properties)
        {
            // Properties bits: 1 when the shutter flag is set, 2 when wavelength is disabled, 4
            // when the motor is disabled. For example, shutter on and motor off gives 1 + 4 = 5.
            var record = DeviceInfo.Parse(new DeviceInfo { BlackCalibrationShutter = shutter, EnableWavelength = wavelength, EnableMotor = motor });
            Assert.Equal(properties, record.Properties);
            var back = DeviceInfo.Parse(record);
            Assert.Equal(new[] { shutter, wavelength, motor }, new[] { back.BlackCalibrationShutter, back.EnableWavelength, back.EnableMotor });
        }

        [Theory]
        [InlineData("IQ-S", "IQ-S")]
        [InlineData("光谱相机光谱相机光谱", "光谱相机光谱相机光谱")]
        [InlineData("光谱相机光谱相机光谱相", "光谱相机光谱相机光谱")]
        [InlineData(null, "")]
        public void DeviceInfoParse_TextFieldsAre30BytesUtf8(string text, string expected)
        {
            // The ten-character text takes 3 UTF-8 bytes per character and fills all 30 bytes. The
            // eleven-character text loses its last character whole, and null reads back empty.
            var record = DeviceInfo.Parse(new DeviceInfo { DisplayModel = text });
            Assert.Equal(30, record.DisplayModel.Length);
            // Passes the record through raw bytes, so the 30-byte field layout is what gets read
            // back.
            var back = DeviceInfo.Parse(CmdHelper.FromBytes<StructDeviceInfo>(CmdHelper.ToBytes(record)));
            Assert.Equal(expected, back.DisplayModel);
        }

        [Theory]
        [InlineData(0, false)]
        [InlineData(1, true)]
        [InlineData(2, false)]
        public void DeviceInfoParse_FlagsAreTrueOnlyWhenOne(byte flag, bool expected)
        {
            var record = DeviceInfo.Parse(new DeviceInfo());
            // Only the value 1 reads back as true; 0 and 2 both read as false.
            record.PrototypeFlag = record.NeutralFlag = flag;
            var back = DeviceInfo.Parse(record);
            Assert.Equal(new[] { expected, expected }, new[] { back.IsPrototype, back.IsNeutral });
        }
    }
}
