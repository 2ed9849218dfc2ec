/*
 * Factory-settings dialog for the control board's device record. ShowInfo fills the fields from
 * SinglechipHandler.Info while the port is open. btnSave_Click builds a DeviceInfo from the
 * fields, writes it to the board, reports the outcome and redisplays. Saving is disabled while no
 * board is connected, and Close returns Cancel.
 */
namespace BrireTo.IQ.Views
{
    using BrireTo.IQ.Globalization;
    using BrireTo.IQ.Handles;
    using Singlechips;
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// 出厂设置：显示控制板的设备信息，修改后写回控制板
    /// </summary>
    public partial class FactorySettingForm : BaseForm
    {
        public FactorySettingForm()
        {
            this.InitializeComponent();
        }

        private void FactorySettingForm_Load(object sender, EventArgs e)
        {
            this.ShowInfo();
        }

        /// <summary>
        /// 显示控制板当前报告的设备信息；未连接时提示，并禁止保存
        /// </summary>
        private void ShowInfo()
        {
            // A closed port counts as no device, whatever Info holds.
            DeviceInfo info = SinglechipHandler.IsOpen ? SinglechipHandler.Info : null;
            // Fields are not cleared when there is no device, so they keep earlier values;
            // disabling Save keeps those from being sent.
            this.btnSave.Enabled = info != null;
            this.lbState.Text = info == null ? "设备未连接".ToMultiLanguage() : string.Empty;
            if (info != null)
            {
                // DeviceCode is shown as text and parsed back to an integer when saving.
                this.txtDeviceCode.Text = info.DeviceCode.ToString();
                this.txtInternalNumber.Text = info.InternalNumber;
                this.txtDisplayModel.Text = info.DisplayModel;
                this.txtSerialNumber.Text = info.SerialNumber;
                this.txtSoftwareVersion.Text = info.SoftwareVersion;
                this.txtHardwareVersion.Text = info.HardwareVersion;
                this.chkIsPrototype.Checked = info.IsPrototype;
                this.chkIsNeutral.Checked = info.IsNeutral;
                this.chkBlackCalibrationShutter.Checked = info.BlackCalibrationShutter;
                this.chkEnableWavelength.Checked = info.EnableWavelength;
                this.chkEnableMotor.Checked = info.EnableMotor;
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // The device code must be an integer; otherwise nothing is sent and saving fails.
            bool success = int.TryParse(this.txtDeviceCode.Text, out int deviceCode) && SinglechipHandler.WriteDeviceInfo(new DeviceInfo
            {
                DeviceCode = deviceCode,
                InternalNumber = this.txtInternalNumber.Text,
                DisplayModel = this.txtDisplayModel.Text,
                SerialNumber = this.txtSerialNumber.Text,
                SoftwareVersion = this.txtSoftwareVersion.Text,
                HardwareVersion = this.txtHardwareVersion.Text,
                IsPrototype = this.chkIsPrototype.Checked,
                IsNeutral = this.chkIsNeutral.Checked,
                BlackCalibrationShutter = this.chkBlackCalibrationShutter.Checked,
                EnableWavelength = this.chkEnableWavelength.Checked,
                EnableMotor = this.chkEnableMotor.Checked
            });
            // A delay of 0 means the message stays until the user presses OK.
            base.ShowMessage((success ? "保存成功" : "保存失败").ToMultiLanguage(), null, null, 0, null);
            // Redisplays from SinglechipHandler.Info, which also re-checks whether the board is
            // still connected.
            this.ShowInfo();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // Closes the modal dialog with Cancel.
            base.DialogResult = DialogResult.Cancel;
        }
    }
}
