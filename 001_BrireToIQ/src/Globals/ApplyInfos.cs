/*
 * Holds application-wide identity values, folder locations and battery/charging status. Every
 * folder property rebuilds its path on each read and, through PathCombine, creates the folder if
 * it is missing, so merely reading CameraPath or LogPath creates directories under the user's
 * documents or local application data folder. The charging fields are written by the battery
 * polling code and read back there to decide whether a new charge command must be sent.
 */
using System;
using System.IO;

namespace BrireTo.IQ.Globals
{
    class ApplyInfos
    {
        public bool IQ_DEBUG = true;

        /// <summary>
        /// Shows "--" until the first successful battery read replaces it with a whole-number
        /// percentage such as "73%".
        /// </summary>
        public string Battery = "--";

        /// <summary>
        /// 应用名称
        /// </summary>
        public string ApplyName => "BrireTo IQ 2.0";
        /// <summary>
        /// 平台代号
        /// </summary>
        public int PlatformCode => 88;

        /// <summary>
        /// 版本号
        /// </summary>
        public int BuildVersion => 13;

        /// <summary>
        /// 我的文档目录
        /// </summary>
        public string MyDocuments => Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ApplyName + "\\";
        /// <summary>
        /// 本地APPDATA目录
        /// </summary>
        public string LocalApplicationData => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\" + ApplyName + "\\";

        /// <summary>
        /// cameras目录
        /// </summary>
        public string CameraPath => PathCombine(MyDocuments, "cameras");

        /// <summary>
        /// settings目录
        /// </summary>
        public string SettingPath => PathCombine(MyDocuments, "settings");

        /// <summary>
        /// logs目录
        /// </summary>
        public string LogPath => PathCombine(MyDocuments, "logs");

        /// <summary>
        /// 包目录
        /// </summary>
        public string UpgradePath => PathCombine(MyDocuments, "packages");

        /// <summary>
        /// 相机校正目录
        /// </summary>
        public string CorrectionPath => PathCombine(MyDocuments, "corrections");

        /// <summary>
        /// 临时文件目录
        /// </summary>
        public string TempPath => PathCombine(LocalApplicationData, "temp");

        /// <summary>
        /// 是否开始充电
        /// </summary>
        public bool? IsStartCharging { get; set; }

        /// <summary>
        /// 充电学习
        /// </summary>
        public bool ChargingLearningCompletion { get; set; }
        /// <summary>
        /// 放电学习
        /// </summary>
        public bool DischargeLearningCompletion { get; set; }




        #region 私有方法
        /// <summary>
        /// Combines the two parts and creates the resulting directory, including any missing parent
        /// folders, before returning it; if path2 is rooted, Path.Combine returns it unchanged.
        /// </summary>
        string PathCombine(string path1, string path2)
        {
            var path = Path.Combine(path1, path2);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }
        #endregion

    }
}
