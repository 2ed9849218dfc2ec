/*
 * Tests the update flow against a separately run update service: each test writes a zero-filled
 * package to a temp file, starts the service announcing that package at a build number relative to
 * the running build, then either checks whether an update is offered or downloads it and verifies
 * its MD5. Dispose stops the service, deletes the package and restores the ignored-build setting,
 * so the shared global settings don't carry over between tests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using BrireTo.IQ.Globals;
using BrireToCamHelper;
using WebAPI.Tables;
using Xunit;

namespace BrireToIQ.Tests
{
    /// <summary>
    /// 软件更新：更新判断与安装包校验，对本机的更新服务替身（地址见测试的 App.config）
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// Temp file path used both by the service and by the damage step; StartServer overwrites
        /// it with 200000 zero bytes.
        /// </summary>
        private readonly string package = Path.GetTempFileName();
        /// <summary>
        /// Captured at construction so Dispose can restore the global value that the theories
        /// overwrite.
        /// </summary>
        private readonly int ignoreBuild = GlobalSettings.ApplySetting.IgnoreBuild;
        private Process server;

        /// <summary>
        /// 以本程序构建号加 offset 发布 package，启动更新服务替身并等它开始监听
        /// </summary>
        private int StartServer(int offset)
        {
            var build = GlobalSettings.ApplyInfo.BuildVersion + offset;
            File.WriteAllBytes(package, new byte[200000]);
            server = Process.Start(new ProcessStartInfo("mono", $"UpdateServer.exe 18765 \"{package}\" V2.0.0.{build} {build} \"fix\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            });
            // Blocks until the service prints its first line, so no request is sent before it is
            // listening.
            Assert.StartsWith("listening", server.StandardOutput.ReadLine());
            return build;
        }

        /// <summary>
        /// Offset 1 is a newer build, 0 the same build and -1 an older one; the fourth case ignores
        /// the newer build, so only the first case is offered.
        /// </summary>
        [Theory]
        [InlineData(1, false, true)]
        [InlineData(0, false, false)]
        [InlineData(-1, false, false)]
        [InlineData(1, true, false)]
        public void CheckUpdate_OffersOnlyANewerBuildNotIgnored(int offset, bool ignored, bool offered)
        {
            var build = StartServer(offset);
            GlobalSettings.ApplySetting.IgnoreBuild = ignored ? build : 0;

            Assert.Equal(offered, VersionUpdateHandler.CheckUpdate(out Versions versions));
            Assert.Equal(offered ? "V2.0.0." + build : null, versions?.version);
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void DownloadedPackage_PassesTheMD5CheckOnlyWhenWhole(bool damaged, bool accepted)
        {
            StartServer(1);
            Assert.True(VersionUpdateHandler.CheckUpdate(out Versions versions));
            if (damaged)
            {
                // The service states the MD5 of the package as it was at its start.
                File.WriteAllBytes(package, new byte[199999]);
            }
            var file = package + ".exe";
            var progressed = false;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                VersionUpdateHandler.DownloadNewVersion(file, versions, (s, e) => progressed = true, (s, e) => { error = e.Error; done.Set(); });
                // Waits up to ten seconds for the completion callback; a timeout fails the test
                // instead of hanging it.
                Assert.True(done.Wait(10000));
            }

            Assert.Null(error);
            Assert.True(progressed);
            // After damage, the served bytes no longer match the MD5 the service stated at its
            // start, so the check rejects the file.
            Assert.Equal(accepted, VersionUpdateHandler.CheckUpdateFileMD5(file, versions.download_url));
            File.Delete(file);
        }

        public void Dispose()
        {
            server?.Kill();
            server?.WaitForExit();
            File.Delete(package);
            GlobalSettings.ApplySetting.IgnoreBuild = ignoreBuild;
        }
    }
}
