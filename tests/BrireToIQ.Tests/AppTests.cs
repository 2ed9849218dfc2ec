using BrireTo.IQ.Globalization;
using BrireTo.IQ.Globals;
using BrireTo.IQ.Handles;
using BrireTo.IQ.Views;
using DevExpress.XtraEditors;
using DevExpress.XtraLayout;
using Newtonsoft.Json.Linq;
using Singlechips.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace BrireToIQ.Tests
{
    /// <summary>
    /// The app's languages, its device-settings window and its board handler against the board stand-in.
    /// </summary>
    public class AppTests : IClassFixture<AppTests.Board>, IDisposable
    {
        /// <summary>
        /// The board stand-in; the app's connection to it is closed before the board ends.
        /// </summary>
        public class Board : BoardFixture, IDisposable
        {
            /// <summary>
            /// Board lists IDisposable again, so its IDisposable.Dispose maps to this new method
            /// and not to the base's. The app's port is closed first, then base.Dispose kills the
            /// board and socat and deletes the pty links.
            /// </summary>
            public new void Dispose()
            {
                SinglechipHandler.Close();
                base.Dispose();
            }
        }

        /// <summary>
        /// Used for reflection on private fields (applySetting, cameraSetting, clickCount,
        /// lastClickTime, LastTime) and on the protected OnMouseUp.
        /// </summary>
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        private readonly Board board;
        /// <summary>
        /// Full path to the saved bytes, or null when the file did not exist, in which case Dispose
        /// deletes it. Tests take Keys.First() as ApplySetting.json and Keys.Last() as
        /// CameraSetting.json, following the order the constructor adds them in.
        /// </summary>
        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        public AppTests(Board board)
        {
            this.board = board;
            foreach (var name in new[] { "ApplySetting.json", "CameraSetting.json" })
            {
                var path = Path.Combine(GlobalSettings.ApplyInfo.CameraPath, name);
                files[path] = File.Exists(path) ? File.ReadAllBytes(path) : null;
            }
            // As the program's start: Chinese, also when nothing was saved yet.
            GlobalSettings.ApplySetting.Language = (int)EnumLanguage.ZH_CN;
            GlobalLanguage.Load(GlobalSettings.ApplySetting.Language);
        }

        public void Dispose()
        {
            foreach (var file in files)
            {
                if (file.Value == null)
                {
                    File.Delete(file.Key);
                }
                else
                {
                    File.WriteAllBytes(file.Key, file.Value);
                }
            }
            // Runs after the files are restored and nulls the private static fields behind
            // ApplySetting and CameraSetting, so values this test set are not left in them.
            typeof(GlobalSettings).GetField("applySetting", Hidden).SetValue(null, null);
            typeof(GlobalSettings).GetField("cameraSetting", Hidden).SetValue(null, null);
            GlobalSettings.ApplyInfo.IsStartCharging = null;
            GlobalLanguage.Load((int)EnumLanguage.ZH_CN);
        }

        [Theory]
        [InlineData(1033, "Device Settings", "Close", "Language", "Not read", "Export")]
        [InlineData(2052, "设备设置", "关闭", "简体中文", null, "导出")]
        public void LoadLanguage_TranslatesFormButtonLayoutItemPromptAndGridMenu(int lcid, string title, string button, string item, string prompt, string menu)
        {
            // The added entries go into whichever language is loaded. With 2052 the expected
            // prompt is still null and the menu keeps 导出, so in Chinese the form is expected to
            // keep its built-in texts.
            GlobalLanguage.Load(lcid);
            // The shipped data gives no editor a prompt and has no grid: entries are added to the form's.
            GlobalLanguage.LanguageLibrary.Forms.Find(f => f.Key == "DevicesSettingForm")?.Controls.AddRange(new[] {
                new Item { Key = "txtFirmwareVersion", Value = "Not read" }, new Item { Key = "mnuExport", Value = "Export" } });
            using (var form = new DevicesSettingForm())
            {
                // The separator comes ahead of the named item in the grid's context menu, so the
                // item is found only by going past another entry.
                var export = new ToolStripMenuItem("导出") { Name = "mnuExport" };
                form.Controls.Add(new DevExpress.XtraGrid.GridControl { ContextMenuStrip = new ContextMenuStrip { Items = { new ToolStripSeparator(), export } } });
                form.LoadLanguage(form);
                var layout = Find<LayoutControl>(form, "layoutControl1");
                Assert.Equal(new[] { title, button, item, prompt, menu }, new[] { form.Text, Find<Control>(form, "btnCancel").Text,
                    layout.Root.Items.Find(i => i.Name == "layoutControlItem3").Text, Find<TextEdit>(form, "txtFirmwareVersion").Properties.NullText, export.Text });
            }
        }

        [Theory]
        [InlineData(1033, "提示", "Tip")]
        [InlineData(1033, "没有译文", "没有译文")]
        [InlineData(2052, "提示", "提示")]
        public void MultiLanguage_TranslatesKnownTextInEnglishOnly(int lcid, string text, string expected)
        {
            // 1033 turns known text into English and leaves unknown text as given. 2052 returns
            // every text unchanged.
            GlobalLanguage.Load(lcid);
            Assert.Equal(expected, text.ToMultiLanguage());
        }

        [Fact]
        public void DevicesSettingForm_ShowsVersions_AndSavesChangedLanguageAfterAsking()
        {
            GlobalSettings.CameraSetting.HardwareVersion = "HW2.1";
            GlobalSettings.CameraSetting.FirmwareVersion = "1.0.3";
            var seen = new List<string>();
            // Answering No still leaves the new language saved. Only the restart is declined.
            using (Answer("MessageForm", DialogResult.No, seen))
            using (var form = Show())
            {
                // Showing the form asks nothing. The question comes only when the language
                // changes.
                Assert.Empty(seen);
                Assert.Equal(new[] { "V2.0.0.13", "HW2.1", "1.0.3", "简体中文" },
                    new[] { "txtSoftwareVersion", "txtHardwareVersion", "txtFirmwareVersion", "cmbLanguage" }.Select(n => Find<Control>(form, n).Text));
                // Index 1 is English: after the prompt, 1033 is both in memory and written to
                // ApplySetting.json.
                Find<ComboBoxEdit>(form, "cmbLanguage").SelectedIndex = 1;
                Assert.Equal(new[] { "提示", "语言切换将在重启后生效，是否立即重启?" }, seen);
                Assert.Equal(1033, GlobalSettings.ApplySetting.Language);
                Assert.Equal(1033, (int)JObject.Parse(File.ReadAllText(files.Keys.First()))["Language"]);
            }
        }

        [Fact]
        public void LineScanMode_WhenLeavingItFails_ClosesTheLoadingWindowAndTells()
        {
            // Init with nulls, and a Reconnect that throws, make leaving the line-scan mode fail.
            CameraHandler.Init(null, null);
            ActionEvent.Reconnect = () => throw new InvalidOperationException("reconnect failed");
            var seen = new List<string>();
            var loadingLeft = true;
            // Clicked on a thread of its own, as the program's UI thread is: no pool thread, so the
            // board calls' tasks are not run inline under the window's synchronization context.
            var ui = new System.Threading.Thread(() =>
            {
                // Abort closes the mode window. The message box telling of the failure is answered
                // OK.
                using (Answer("ExternalWorkingModeForm", DialogResult.Abort, seen))
                using (Answer("MessageBoxForm", DialogResult.OK, seen))
                using (var form = Show())
                {
                    Find<Button>(form, "btnComputerScan").PerformClick();
                    // Checked while the form is still open: no visible window may still show the
                    // leaving message.
                    loadingLeft = Application.OpenForms.Cast<Form>().Any(f => f.Visible && f.Controls.OfType<Label>().Any(l => l.Text == "正在退出外部线扫描模式"));
                }
            });
            ui.Start();
            // The whole click, with both dialogs, must end within a minute.
            Assert.True(ui.Join(60000));
            ActionEvent.Reconnect = null;
            // The mode window, then the message box (no title) that tells of the failure.
            Assert.Equal(new[] { "外部工作模式", "外部线扫描模式", "" }, seen);
            Assert.False(loadingLeft);
        }

        [Fact]
        public void HiddenEntry_FifthClickWithinTenSecondsOpensFactorySettings()
        {
            var seen = new List<string>();
            using (Answer("FactorySettingForm", DialogResult.Cancel, seen))
            using (var form = Show())
            {
                // Before each of the five clicks nothing has opened, so the first four clicks open
                // no window.
                for (int i = 0; i < 5; i++)
                {
                    Assert.Empty(seen);
                    ClickHiddenArea(form);
                }
                Assert.Equal("出厂设置", seen.FirstOrDefault());
                // Opening the factory settings puts the count back to 0.
                Assert.Equal(0, typeof(DevicesSettingForm).GetField("clickCount", Hidden).GetValue(form));
            }
        }

        [Theory]
        [InlineData(9, 2)]
        [InlineData(11, 0)]
        public void HiddenEntry_ClickAfterTenSecondsResetsTheCount(int secondsAgo, int count)
        {
            using (var form = Show())
            {
                ClickHiddenArea(form);
                // The first click made the count 1. Moving its time back by 9 s lets the second
                // click count it to 2. At 11 s it is past the ten-second window, and the count
                // drops to 0 rather than to 1.
                typeof(DevicesSettingForm).GetField("lastClickTime", Hidden).SetValue(form, DateTime.Now.AddSeconds(-secondsAgo));
                ClickHiddenArea(form);
                Assert.Equal(count, typeof(DevicesSettingForm).GetField("clickCount", Hidden).GetValue(form));
            }
        }

        [Fact]
        public void Open_FindsTheBoard_AndCopiesItsIdentityIntoCameraSettings()
        {
            // Closing first makes Open run its whole handshake again. The identity fields are
            // nulled so only the board's answers can fill them.
            SinglechipHandler.Close();
            var setting = GlobalSettings.CameraSetting;
            setting.FXModel = setting.HardwareVersion = setting.FirmwareVersion = setting.SerialNumber = null;
            Assert.True(SinglechipHandler.Open());
            Assert.Equal(new[] { "IQ-S", "HW2.1", "1.0.3", "IQ-0001" }, new[] { setting.FXModel, setting.HardwareVersion, setting.FirmwareVersion, setting.SerialNumber });
            // FXModel is also written to CameraSetting.json, not only set in memory.
            Assert.Equal("IQ-S", (string)JObject.Parse(File.ReadAllText(files.Keys.Last()))["FXModel"]);
            Assert.True(SinglechipHandler.PC_In);
        }

        /// <summary>
        /// The PC here has no battery (counts as full), so automatic balancing never charges it.
        /// </summary>
        [Theory]
        [InlineData(0, null, "Battery off", false)]
        [InlineData(0, true, "Battery off", false)]
        [InlineData(0, false, null, false)]
        [InlineData(1, null, "Battery on", true)]
        [InlineData(1, false, "Battery on", true)]
        [InlineData(1, true, null, true)]
        [InlineData(2, null, "Battery off", false)]
        [InlineData(2, true, "Battery off", false)]
        [InlineData(2, false, null, false)]
        public void GetBattery_ChargeStateDecidesWhatTheBoardIsTold(int chargeState, bool? charging, string sent, bool after)
        {
            // An earlier case may have left the port open. Opening it twice is avoided.
            if (!SinglechipHandler.IsOpen)
            {
                Assert.True(SinglechipHandler.Open());
            }
            GlobalSettings.ApplySetting.ChargeState = chargeState;
            GlobalSettings.ApplyInfo.IsStartCharging = charging;
            // LastTime at MinValue lets the first GetBattery through. The second call comes right
            // after, and the test expects exactly one ReadBattery, so the second call sends
            // nothing.
            typeof(SinglechipHandler).GetField("LastTime", Hidden).SetValue(null, DateTime.MinValue);
            int from = board.Lines.Length;
            SinglechipHandler.GetBattery();
            SinglechipHandler.GetBattery();
            // A later command: once the board has printed it, every line before it is in.
            SinglechipHandler.SetIQMode();
            Assert.True(board.WaitFor("ReadConnectionType", from));
            var lines = board.Lines.Skip(from).ToList();
            Assert.Single(lines, "ReadBattery");
            // A Battery line is expected only when the state must change. For example, ChargeState
            // 1 with charging null or false sends "Battery on", while with charging already true
            // it sends nothing. ChargeState 2 acts like 0 here, since the PC counts as full.
            Assert.Equal(sent == null ? new string[0] : new[] { sent }, lines.Where(l => l.StartsWith("Battery ")));
            Assert.Equal(after, GlobalSettings.ApplyInfo.IsStartCharging);
            Assert.Matches(@"^\d+%$", GlobalSettings.ApplyInfo.Battery);
        }

        [Theory]
        [InlineData(60, EnumBatteryState.放电, 49, true)]
        [InlineData(60, EnumBatteryState.放电, 50, false)]
        [InlineData(60, EnumBatteryState.放电, 70, false)]
        [InlineData(60, EnumBatteryState.充电, 54, true)]
        [InlineData(60, EnumBatteryState.充电, 55, false)]
        [InlineData(9, EnumBatteryState.充电, 0, true)]
        [InlineData(8, EnumBatteryState.充电, 0, false)]
        [InlineData(60, EnumBatteryState.充电, 60, false)]
        [InlineData(60, EnumBatteryState.正在学习, 10, false)]
        public void ShouldChargeBDevice_Hysteresis(double device, EnumBatteryState state, double pc, bool expected)
        {
            // The cases pin the thresholds. In state 放电, charging starts below 50 (49 yes, 50 no).
            // In 充电 it goes on below 55 (54 yes, 55 no). With the device level at 8 it never
            // charges, while 9 does. In 正在学习 it never charges.
            Assert.Equal(expected, SinglechipHandler.ShouldChargeBDevice(device, state, pc));
        }

        /// <summary>
        /// Searches all nested controls. Single throws unless exactly one control has that name.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        /// <summary>
        /// Shown modeless so the test goes on while the form is open. The caller's using disposes
        /// it.
        /// </summary>
        private static DevicesSettingForm Show()
        {
            var form = new DevicesSettingForm();
            form.Show();
            return form;
        }

        /// <summary>
        /// Clicks the middle of the hidden entry's empty item, as the mouse does: the layout control gets the click.
        /// </summary>
        private static void ClickHiddenArea(Form form)
        {
            var layout = Find<LayoutControl>(form, "layoutControl1");
            var item = layout.Root.Items.Find(i => i.Name == "emptySpaceItem3");
            // The point is the item's centre in layout coordinates plus the root's padding. For
            // example, padding left 12, item X 100 and width 40 give x = 12 + 100 + 20 = 132.
            var args = new MouseEventArgs(MouseButtons.Left, 1, layout.Root.Padding.Left + item.Location.X + item.Size.Width / 2,
                layout.Root.Padding.Top + item.Location.Y + item.Size.Height / 2, 0);
            // OnMouseUp is protected, so it is invoked by reflection on Control with the instance
            // flags in Hidden.
            typeof(Control).GetMethod("OnMouseUp", Hidden).Invoke(layout, new object[] { args });
        }

        /// <summary>
        /// Closes the next open form named <paramref name="name"/> with <paramref name="result"/> from a WinForms
        /// timer (it ticks inside that form's modal loop) and records its title and labels.
        /// </summary>
        private static Timer Answer(string name, DialogResult result, List<string> seen)
        {
            // A WinForms timer ticks on the UI thread's message loop, which also runs while
            // ShowDialog waits. That is how a dialog shown modally gets answered.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => (f.Name == name || f.GetType().Name == name) && f.Visible);
                if (form != null)
                {
                    // Stopped on the first match, so only one form is answered. Returning the
                    // timer lets using dispose it even if no such form ever appears.
                    timer.Stop();
                    seen.Add(form.Text);
                    // Only labels placed directly on the form are read, not those inside
                    // containers.
                    seen.AddRange(form.Controls.OfType<Label>().Select(l => l.Text));
                    form.DialogResult = result;
                }
            };
            timer.Start();
            return timer;
        }
    }
}
