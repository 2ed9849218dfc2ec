/*
 * Starts the application. It sets up logging and language from the saved settings, opens the
 * control board, connects the camera, then runs the device settings window modally. It releases
 * the camera and board when that window closes. The reconnect routine is stored in
 * ActionEvent.Reconnect so it can be run again elsewhere; it runs once here.
 */
using BrireTo.IQ.Enums;
using BrireTo.IQ.Globalization;
using BrireTo.IQ.Globals;
using BrireTo.IQ.Handles;
using BrireTo.IQ.Views;
using Log;
using System;
using System.Windows.Forms;

namespace BrireTo.IQ
{
    /// <summary>
    /// 程序入口：连接控制板和相机，再显示设备设置窗口
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Set first so that failures while loading the language and starting the devices are
            // logged.
            LogTool.LogFolder = GlobalSettings.ApplyInfo.LogPath;
            // 0 is the unsaved default and means Chinese, the designed language.
            if (GlobalSettings.ApplySetting.Language == 0)
            {
                GlobalSettings.ApplySetting.Language = (int)EnumLanguage.ZH_CN;
            }
            GlobalLanguage.Load(GlobalSettings.ApplySetting.Language);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            SinglechipHandler.Open();
            ActionEvent.Reconnect = () =>
            {
                CameraHandler.Init(null, null);
                CorrectionDataHandler.InitCorrectionData();
            };
            ActionEvent.Reconnect();
            // The board's button starts a capture; it arrives on the serial port's thread.
            SinglechipHandler.SetClickEvent(() =>
            {
                try
                {
                    // Exceptions are caught here because this callback is not run from UI code.
                    // Spe may be null, in which case the log line shows no line count.
                    CameraHandler.StartGrab(EnumGrabType.GrabData, null, () => LogTool.WriteLog("采集完成 " + CameraHandler.Spe?.Hdr.Lines));
                }
                catch (Exception ex)
                {
                    LogTool.WriteLog("按键采集失败", ex);
                }
            });
            // Polls the battery every 10 s on a thread-pool thread, starting immediately;
            // disposing the timer when the using ends stops polling before the board is closed.
            using (new System.Threading.Timer(_ => SinglechipHandler.GetBattery(), null, 0, 10000))
            {
                DevicesSettingForm.CheckUpdate();
                using (var form = new DevicesSettingForm())
                {
                    form.ShowDialog();
                }
            }
            CameraHandler.Dispose();
            SinglechipHandler.Close();
        }
    }
}
