/*
 * Talks to the update server named by the UpdateServer app setting. CheckUpdate asks it for the
 * latest package record and decides whether to offer it. DownloadNewVersion fetches the package in
 * the background, CheckUpdateFileMD5 compares the downloaded file with the server's hash, and
 * RunAppasAdmin launches the installer. Both checks go through GetLatestVersion, so each makes its
 * own request. CheckUpdateFileMD5 accepts a file only while the server still offers the same
 * download_url, so the server's answer must not change between download and check.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using BrireTo.IQ.Globals;
using Log;
using Newtonsoft.Json;
using WebAPI.Tables;

namespace BrireToCamHelper
{
    /// <summary>
    /// 软件更新。更新服务的地址为 App.config 的 appSettings "UpdateServer"（如 http://127.0.0.1:8765/），
    /// 服务提供两个接口：
    /// <para>GET {UpdateServer}version?platform={PlatformCode}：最新安装包的版本信息，JSON
    /// {"version":"V2.0.0.14","build":14,"log":"...","download_url":"http://.../files/x.exe","md5":"..."}</para>
    /// <para>GET {download_url}：安装包文件本身</para>
    /// </summary>
    internal static class VersionUpdateHandler
    {
        /// <summary>
        /// 检查更新：只有构建号比本程序新且不是用户忽略的版本时返回 true；出错时记录日志并返回 false
        /// </summary>
        public static bool CheckUpdate(out Versions versions)
        {
            // Set first so every path that returns false, including an exception, leaves versions
            // null.
            versions = null;
            try
            {
                var latest = GetLatestVersion();
                // Both conditions are needed. For example, with local build 13, server build 14
                // and IgnoreBuild 14, no update is offered; once the server publishes 15, it is
                // offered again.
                if (latest.build > GlobalSettings.ApplyInfo.BuildVersion && latest.build != GlobalSettings.ApplySetting.IgnoreBuild)
                {
                    versions = latest;
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Network, configuration and JSON failures are logged and reported as no update
                // instead of being rethrown.
                LogTool.WriteLog("检查更新失败", ex);
            }
            return false;
        }

        /// <summary>
        /// 异步下载安装包到 fileName，进度与完成通过事件通知
        /// </summary>
        public static void DownloadNewVersion(string fileName, Versions version, DownloadProgressChangedEventHandler progressChanged, AsyncCompletedEventHandler completed)
        {
            // The client is not disposed here because the download continues after this method
            // returns; the handler added below disposes it when the download finishes.
            var client = new WebClient();
            client.DownloadProgressChanged += progressChanged;
            client.DownloadFileCompleted += completed;
            // Added after the caller's handler, so the caller's completion handler runs before the
            // client is disposed.
            client.DownloadFileCompleted += (s, e) => client.Dispose();
            // Returns at once; an invalid download_url throws from the Uri constructor to the
            // caller, since this method has no catch.
            client.DownloadFileAsync(new Uri(version.download_url), fileName);
        }

        /// <summary>
        /// 校验安装包：向服务查询该下载地址的 MD5，与文件的 MD5 比较（不区分大小写）
        /// </summary>
        public static bool CheckUpdateFileMD5(string fileName, string downloadUrl)
        {
            var latest = GetLatestVersion();
            // A different download_url means the server now offers another package, so the file is
            // rejected without hashing; unlike CheckUpdate, request failures here reach the
            // caller.
            if (latest.download_url != downloadUrl || !File.Exists(fileName))
            {
                return false;
            }
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(fileName))
            {
                // BitConverter gives pairs such as AB-01-..., and removing the dashes yields the
                // 32-character hex string compared with the server's md5.
                var hash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
                return string.Equals(hash, latest.md5, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// 启动安装包（Windows 上以管理员身份），返回是否已启动
        /// </summary>
        public static bool RunAppasAdmin(string fileName, string args)
        {
            try
            {
                // UseShellExecute must be true for the runas verb to take effect.
                var info = new ProcessStartInfo(fileName, args ?? string.Empty) { UseShellExecute = true };
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    // On Windows this asks for elevation; if the user declines, Process.Start
                    // throws and the catch returns false.
                    info.Verb = "runas";
                }
                return Process.Start(info) != null;
            }
            catch (Exception ex)
            {
                LogTool.WriteLog("启动安装包失败", ex);
                return false;
            }
        }

        /// <summary>
        /// 向更新服务查询最新版本
        /// </summary>
        private static Versions GetLatestVersion()
        {
            // Throws if the setting is missing or is not an absolute URI; CheckUpdate catches
            // this, CheckUpdateFileMD5 does not.
            var server = new Uri(ConfigurationManager.AppSettings["UpdateServer"]);
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                var json = client.DownloadString(new Uri(server, "version?platform=" + GlobalSettings.ApplyInfo.PlatformCode));
                return JsonConvert.DeserializeObject<Versions>(json);
            }
        }
    }
}
