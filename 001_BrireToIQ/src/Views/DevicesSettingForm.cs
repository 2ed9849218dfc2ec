/*
 * Settings form that shows the language choice and the software, hardware and firmware versions,
 * and lets the user switch the device between IQ mode and two external modes, check for updates or
 * change language. Each external-mode button first checks that the camera is open. It then
 * switches the single-chip controller behind a loading overlay and shows a maximized mode form.
 * Only when that form returns Abort does it go back to IQ mode and try to reconnect. Five clicks
 * on an empty layout area within ten seconds open a factory settings form.
 */
namespace BrireTo.IQ.Views
{
    using DevExpress.Utils;
    using DevExpress.Utils.Extensions;
    using BrireTo.IQ.Controls;
    using BrireTo.IQ.Globals;
    using BrireTo.IQ.Handles;
    using BrireTo.IQ.ViewModels;
    using BrireToCamHelper;
    using FS2XCameras;
    using Globalization;
    using Popups;
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Windows.Forms;
    using Tool;
    using Tools;
    using WebAPI.Tables;

    public partial class DevicesSettingForm : BaseForm
    {
        /// <summary>
        /// Click counter for the hidden sequence in emptySpaceItem3_Click; it goes back to zero
        /// after the factory form opens or after a late click.
        /// </summary>
        private int clickCount;
        /// <summary>
        /// Time of the first click in the current sequence; later clicks do not update it, so the
        /// ten-second window is measured from that first click.
        /// </summary>
        private DateTime lastClickTime;

        private DevExpress.XtraLayout.LayoutControlGroup Root;

        public void InitUI()
        {
            // Each item's Index holds the enum's integer value, so the selected item maps straight
            // back to a language setting.
            ComboBoxItem[] items = new ComboBoxItem[] { new ComboBoxItem { Index = (int) EnumLanguage.ZH_CN, Value = EnumTool.ToDescription(EnumLanguage.ZH_CN) }, new ComboBoxItem { Index = (int) EnumLanguage.EN_US, Value = EnumTool.ToDescription(EnumLanguage.EN_US) } };
            this.cmbLanguage.BindItems(items, items.IndexOf<ComboBoxItem>(i => (i.Index == ((int) GlobalLanguage.Language))));
            this.txtSoftwareVersion.Text = "V" + FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            this.txtHardwareVersion.Text = GlobalSettings.CameraSetting.HardwareVersion;
            this.txtFirmwareVersion.Text = GlobalSettings.CameraSetting.FirmwareVersion;
        }

        /// <summary>
        /// Returns true only when the handler reports an update and also supplies non-null version
        /// data. The caller treats false as "already up to date".
        /// </summary>
        public static bool CheckUpdate()
        {
            Versions versions;
            if (VersionUpdateHandler.CheckUpdate(out versions) && (versions != null))
            {
                using (SoftwareUpdateForm form = new SoftwareUpdateForm(versions))
                {
                    form.ShowDialog();
                }
                return true;
            }
            return false;
        }

        public DevicesSettingForm()
        {
            this.InitializeComponent();
        }

        private void DevicesSettingForm_Load(object sender, EventArgs e)
        {
            this.InitUI();
        }

        private void btnComputerCam_Click(object sender, EventArgs e)
        {
            FS2XCamera camera = CameraHandler.Camera;
            // Reads the camera once; if it is null or not open, only the not-connected message is
            // shown.
            if (!((camera != null) && camera.IsOpen))
            {
                base.ShowMessage("相机未连接".ToMultiLanguage(), null, null, 0, null);
            }
            else
            {
                LoadingHelper.ShowLoading(base.ParentForm, "切换中".ToMultiLanguage(), "正在切换至外部成像模式".ToMultiLanguage(), 0, false, null, true, true);
                SinglechipHandler.SetCamMode();
                // The overlay is closed before the full-screen mode form is shown.
                LoadingHelper.CloseLoading();
                // Only an Abort result switches back to IQ mode; any other result leaves the
                // controller in camera mode.
                if (this.ShowDialog(new ExternalWorkingModeForm("外部成像模式".ToMultiLanguage()), FormBorderStyle.None, null, null, null, FormWindowState.Maximized) == DialogResult.Abort)
                {
                    LoadingHelper.ShowLoading(base.ParentForm, "切换中".ToMultiLanguage(), "正在退出外部成像模式".ToMultiLanguage(), 0, false, null, true, true);
                    SinglechipHandler.SetIQMode();
                    // Bounded reconnect: with num = 3, Reconnect runs, then num drops to 2, then
                    // 1, then 0. That gives at most three calls, and the loop stops early once the
                    // camera exists and is open.
                    int num = 3;
                    do
                    {
                        ActionEvent.Reconnect?.Invoke();
                    }
                    while ((--num > 0) && !(CameraHandler.Camera?.IsOpen ?? false));
                    LoadingHelper.CloseLoading();
                }
            }
        }

        private void btnComputerScan_Click(object sender, EventArgs e)
        {
            FS2XCamera camera = CameraHandler.Camera;
            if (!((camera != null) && camera.IsOpen))
            {
                base.ShowMessage("相机未连接".ToMultiLanguage(), null, null, 0, null);
            }
            else
            {
                try
                {
                    LoadingHelper.ShowLoading(base.ParentForm, "切换中".ToMultiLanguage(), "正在切换至外部线扫描模式".ToMultiLanguage(), 0, false, null, true, true);
                    // The camera working mode is set before the single-chip controller switches to
                    // scan mode; either call throwing skips the mode form and lands in the catch,
                    // which closes the loading overlay.
                    CameraHandler.Camera.SetWorkingMode(EnumWorkingMode.AdaptiveFrameline);
                    SinglechipHandler.SetScanMode();
                    LoadingHelper.CloseLoading();
                    if (this.ShowDialog(new ExternalWorkingModeForm("外部线扫描模式".ToMultiLanguage()), FormBorderStyle.None, null, null, null, FormWindowState.Maximized) == DialogResult.Abort)
                    {
                        LoadingHelper.ShowLoading(base.ParentForm, "切换中".ToMultiLanguage(), "正在退出外部线扫描模式".ToMultiLanguage(), 0, false, null, true, true);
                        SinglechipHandler.SetIQMode();
                        // Same bounded retry as the camera-mode exit: at most three Reconnect
                        // calls.
                        int num = 3;
                        do
                        {
                            ActionEvent.Reconnect?.Invoke();
                        }
                        while ((--num > 0) && !(CameraHandler.Camera?.IsOpen ?? false));
                        LoadingHelper.CloseLoading();
                    }
                }
                catch (Exception exception)
                {
                    LoadingHelper.CloseLoading();
                    // Exceptions from the exit path, SetIQMode or Reconnect, also arrive here
                    // after the mode form has closed.
                    MessageBox.Show(exception.Message);
                }
            }
        }

        private void btnCheckUpdates_Click(object sender, EventArgs e)
        {
            if (!CheckUpdate())
            {
                base.ShowMessage("已是最新版本".ToMultiLanguage(), null, null, 0, null);
            }
        }

        private void cmbLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBoxItem selectedItem = this.cmbLanguage.SelectedItem as ComboBoxItem;
            // Compares against the stored setting, so picking the language already saved does
            // nothing.
            if ((selectedItem != null) && (selectedItem.Index != GlobalSettings.ApplySetting.Language))
            {
                GlobalSettings.ApplySetting.Language = selectedItem.Index;
                // The setting is saved before the restart prompt, so it is written even if the
                // user declines or the process is killed.
                GlobalSettings.ApplySetting.Save();
                if (base.ShowMessage("语言切换将在重启后生效，是否立即重启?".ToMultiLanguage(), "提示".ToMultiLanguage(), new DialogResult[] { DialogResult.Yes, DialogResult.No }, 0, null) == DialogResult.Yes)
                {
                    // Starts a new instance of the executable, then kills the current process at
                    // once, without the normal form-closing sequence.
                    Process.Start(Application.ExecutablePath);
                    Process.GetCurrentProcess().Kill();
                }
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // In WinForms, setting DialogResult closes a modally shown form and returns Cancel to
            // its caller.
            base.DialogResult = DialogResult.Cancel;
        }

        private void emptySpaceItem3_Click(object sender, EventArgs e)
        {
            // Example: a first click at 0 s sets the count to 1, and clicks at 2, 4, 6 and 8 s
            // bring it to 5, which opens the factory form. A click at 10 s or later resets the
            // count to 0 without counting, so the next click starts a new sequence.
            if (this.clickCount == 0)
            {
                this.lastClickTime = DateTime.Now;
                this.clickCount++;
            }
            else if ((DateTime.Now - this.lastClickTime).TotalSeconds < 10)
            {
                this.clickCount++;
                if (this.clickCount >= 5)
                {
                    this.clickCount = 0;
                    this.ShowDialog(new FactorySettingForm(), FormBorderStyle.FixedToolWindow, null, null, null, FormWindowState.Maximized);
                }
            }
            else
            {
                this.clickCount = 0;
            }
        }
    }
}
