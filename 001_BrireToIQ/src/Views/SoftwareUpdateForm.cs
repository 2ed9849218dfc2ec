/*
 * Shows one available version, lets the user download and run its installer, and records a choice
 * to skip that build. On Load, InitInfo fills the label and notes, and sets FileName and
 * FileDownloadUrl, which the click handlers and RunAppas read later. Clicking Update either starts
 * a download or, if the installer file already exists, goes straight to RunAppas. The download's
 * progress and completion callbacks marshal onto the form's thread through Invoke, and completion
 * also leads to RunAppas. RunAppas verifies the file, then launches it and exits the process.
 */
using DevExpress.XtraEditors;
using BrireTo.IQ.Globals;
using BrireTo.IQ.Globalization;
using Log;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Windows.Forms;
using WebAPI.Tables;

namespace BrireTo.IQ.Views
{
    /// <summary>
    /// 软件更新界面
    /// </summary>
    public partial class SoftwareUpdateForm : BaseForm
    {
        /// <summary>
        /// 安装文件名
        /// </summary>
        private string FileName = string.Empty;

        /// <summary>
        /// 下载链接
        /// </summary>
        private string FileDownloadUrl = string.Empty;

        /// <summary>
        /// 版本信息
        /// </summary>
        private Versions _version;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="version">版本信息</param>
        public SoftwareUpdateForm(Versions version)
        {
            InitializeComponent();
            this._version = version;
        }

        /// <summary>
        /// 初始化页面
        /// </summary>
        private void InitInfo()
        {
            try
            {
                //获取版本信息
                lb_Version.Text = string.Format("{0}(build:{1})", _version.version, _version.build);
                FileDownloadUrl = _version.download_url;
                // The installer path depends only on the upgrade folder and the version string.
                // For example, version "2.1" gives "UpgradePackage_2.1.exe" in that folder, so an
                // earlier download of the same version is found again here and in
                // btn_Update_Click.
                FileName = Path.Combine(GlobalSettings.ApplyInfo.UpgradePath, "UpgradePackage_" + _version.version + ".exe");//文件名
                //判断软件是否已下载
                if (!File.Exists(FileName))
                {
                    // The button label tells the user which path btn_Update_Click will take; both
                    // checks use the same File.Exists test on FileName.
                    btn_Update.Text = MultiLanguage.ToMultiLanguage("下载并更新");
                }
                else
                {
                    btn_Update.Text = MultiLanguage.ToMultiLanguage("立即更新");
                }
                //显示更新内容
                tb_UpdateContent.Text = string.Empty;
                if (_version.log != null)
                {
                    // Each '\n'-separated piece is re-joined with Environment.NewLine, and one is
                    // also added after the last piece. For example, "a\nb" shows as "a", "b" and
                    // an empty trailing line; a null log leaves the box empty.
                    string[] arrLog = _version.log.Split('\n');
                    for (int i = 0; i < arrLog.Length; i++)
                    {
                        tb_UpdateContent.Text += arrLog[i] + System.Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                LogTool.WriteLog("显示版本信息错误", ex);
                FormShowHelper.ShowMessage("显示版本信息错误");
            }
        }

        /// <summary>
        /// 窗体加载事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">事件参数</param>
        private void SoftwareUpdateForm_Load(object sender, EventArgs e)
        {
            Text = GlobalSettings.ApplyInfo.ApplyName + MultiLanguage.ToMultiLanguage("软件更新");
            // InitInfo runs here rather than in the constructor, so FileName and FileDownloadUrl
            // are set before any button can be clicked.
            InitInfo();
        }

        /// <summary>
        /// 更新按键点击事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">事件参数</param>
        private void btn_Update_Click(object sender, EventArgs e)
        {
            try
            {
                if (!File.Exists(FileName))
                {
                    btn_Update.Text = string.Format(MultiLanguage.ToMultiLanguage("已下载({0})"), "0%");
                    // The two handlers passed here are the only way this form learns about
                    // download progress and completion.
                    BrireToCamHelper.VersionUpdateHandler.DownloadNewVersion(FileName, _version, Web_DownloadProgressChanged,
                        Web_DownloadFileCompleted);//更新进度
                    // Disabling the button blocks a second download while one is running. Only the
                    // failure branches in RunAppas turn it back on.
                    btn_Update.Enabled = false;
                }
                else
                {
                    RunAppas();
                }
            }
            catch (Exception ex)
            {
                LogTool.WriteLog("更新失败", ex);
                FormShowHelper.ShowMessage("更新失败");
            }
        }

        /// <summary>
        /// 下载版本进度事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">事件参数</param>
        private void Web_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // Invoke needs a window handle and throws without one, so updates are skipped when
                // no handle exists.
                if (IsHandleCreated)
                {
                    Invoke(new Action(() =>
                    {
                        //更新进度
                        btn_Update.Text = string.Format(MultiLanguage.ToMultiLanguage("已下载({0})"), e.ProgressPercentage.ToString("0.##") + "%");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogTool.WriteLog("更新版本进度错误", ex);
            }
        }

        /// <summary>
        /// 运行应用程序
        /// </summary>
        private void RunAppas()
        {
            // This is reached both from a click on an existing file and from download completion,
            // so it re-checks the file in both cases.
            try
            {
                //检查下载包完整性
                if (!BrireToCamHelper.VersionUpdateHandler.CheckUpdateFileMD5(FileName, FileDownloadUrl))
                {
                    //下载文件不完整
                    if (File.Exists(FileName))
                    {
                        // Deleting the bad file makes the next click take the download branch
                        // again, because btn_Update_Click tests File.Exists.
                        File.Delete(FileName);
                    }
                    FormShowHelper.ShowMessage(MultiLanguage.ToMultiLanguage("安装包损坏，请重新下载！"));
                    btn_Update.Text = MultiLanguage.ToMultiLanguage("下载并更新");
                    btn_Update.Enabled = true;
                    return;
                }

                var isSuccess = BrireToCamHelper.VersionUpdateHandler.RunAppasAdmin(FileName, null);
                if (isSuccess)
                {
                    // Exit code 0 ends the whole process as soon as the installer starts, so no
                    // code after this line runs.
                    Environment.Exit(0);
                }
                else
                {
                    FormShowHelper.ShowMessage(MultiLanguage.ToMultiLanguage("请允许来自未知发布者的应用对你的设备进行更改"));
                    // The file has passed the MD5 check, so it is kept and the button label is
                    // left alone. Another click retries the launch without downloading again.
                    btn_Update.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                LogTool.WriteLog("版本更新运行新程序错误", ex);
                FormShowHelper.ShowMessage("运行新程序错误");
            }
        }

        /// <summary>
        /// 下载文件完成事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">事件参数</param>
        private void Web_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (IsHandleCreated)
            {
                Invoke(new Action(() =>
                {
                    // The completion callback does not look at the event's error or cancel state;
                    // the MD5 check in RunAppas decides whether the file can be run.
                    RunAppas();
                }));
            }
        }

        /// <summary>
        /// 忽略按键点击事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">事件参数</param>
        private void btn_IgnoreVersion_Click(object sender, EventArgs e)
        {
            try
            {
                // Only the build number is stored. The check that compares it against later offers
                // lives outside this form.
                GlobalSettings.ApplySetting.IgnoreBuild = _version.build;//忽略版本号
                GlobalSettings.ApplySetting.Save();
                // Setting DialogResult closes a modally shown form. Here, skipping a build and
                // dismissing both give OK.
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                LogTool.WriteLog("忽略此版本错误", ex);
                FormShowHelper.ShowMessage("忽略此版本错误");
            }
        }

        /// <summary>
        /// 暂不更新按键点击事件
        /// </summary>
        /// <param name="sender">触发对象</param>
        /// <param name="e">事件参数</param>
        private void btn_NotUpdated_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
        }
    }
}
