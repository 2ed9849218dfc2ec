/*
 * Gives static, lazily loaded access to four settings objects, each kept in its own JSON file
 * under ApplyInfo.CameraPath. The first read of a property loads its file; if the file is missing,
 * defaults are used, and if it cannot be parsed, it is logged, deleted and replaced by defaults.
 * Later reads return the cached object until it is assigned again. Assigning replaces the cached
 * object and calls its Save straight away. DisplaySettings reads CameraSetting, so reading display
 * values can trigger loading the camera file first.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace BrireTo.IQ.Globals
{
    /// <summary>
    /// 软件设置
    /// </summary>
    internal static class GlobalSettings
    {
        /// <summary>
        /// 应用保存路径
        /// </summary>
        public static ApplyInfos ApplyInfo = new ApplyInfos();

        /// <summary>
        /// This checks only that the file exists, not that it parses. It also ignores whatever
        /// object is already cached.
        /// </summary>
        public static bool ApplySettingExists => File.Exists(Path.Combine(ApplyInfo.CameraPath, "ApplySetting.json"));

        private static ApplySettings applySetting;

        public static ApplySettings ApplySetting
        {
            get
            {
                // The file is read only while the cache is null. A later change to
                // ApplyInfo.CameraPath does not reload an object that has already been loaded.
                if (applySetting == null)
                {
                    var cameraSettingFile = Path.Combine(ApplyInfo.CameraPath, "ApplySetting.json");
                    if (File.Exists(cameraSettingFile))
                    {
                        try
                        {
                            applySetting = JsonConvert.DeserializeObject<ApplySettings>(File.ReadAllText(cameraSettingFile));
                        }
                        catch (Exception ex)
                        {
                            Log.LogTool.WriteLog("读取相机设置失败", ex);
                            // Deleting the unreadable file means the next start uses defaults
                            // instead of failing the same way again.
                            File.Delete(cameraSettingFile);
                        }
                    }

                    // Defaults are used when the file is missing, fails to parse, or deserializes
                    // to null. None of these cases writes a file.
                    applySetting = applySetting ?? new ApplySettings();
                }

                return applySetting;
            }
            // The cache is replaced before Save runs. A null value is stored and then throws when
            // Save is called on it.
            set
            {
                applySetting = value;
                applySetting.Save();
            }
        }

        private static CalibrationSettings calibrationSetting;

        public static CalibrationSettings CalibrationSetting
        {
            get
            {
                if (calibrationSetting == null)
                {
                    var cameraSettingFile = Path.Combine(ApplyInfo.CameraPath, "CalibrationSetting.json");
                    if (File.Exists(cameraSettingFile))
                    {
                        try
                        {
                            calibrationSetting = JsonConvert.DeserializeObject<CalibrationSettings>(File.ReadAllText(cameraSettingFile));
                        }
                        catch (Exception ex)
                        {
                            Log.LogTool.WriteLog("读取校正设置失败", ex);
                            // A calibration file that fails to parse is removed after it is
                            // logged, so the next start does not meet it again.
                            File.Delete(cameraSettingFile);
                        }
                    }

                    calibrationSetting = calibrationSetting ?? new CalibrationSettings();
                }

                return calibrationSetting;
            }
            set
            {
                calibrationSetting = value;
                calibrationSetting.Save();
            }
        }

        private static CameraSettings cameraSetting;

        /// <summary>
        /// 相机配置
        /// </summary>
        public static CameraSettings CameraSetting
        {
            // The DisplaySettings channel and threshold getters call this, so their first use may
            // load CameraSetting.json.
            get
            {
                if (cameraSetting == null)
                {
                    var cameraSettingFile = Path.Combine(ApplyInfo.CameraPath, "CameraSetting.json");
                    if (File.Exists(cameraSettingFile))
                    {
                        try
                        {
                            cameraSetting = JsonConvert.DeserializeObject<CameraSettings>(File.ReadAllText(cameraSettingFile));
                        }
                        catch (Exception ex)
                        {
                            Log.LogTool.WriteLog("读取相机设置失败", ex);
                            File.Delete(cameraSettingFile);
                        }
                    }

                    cameraSetting = cameraSetting ?? new CameraSettings();
                }

                return cameraSetting;
            }
            set
            {
                cameraSetting = value;
                cameraSetting.Save();
            }
        }

        private static DisplaySettings displaySetting;

        public static DisplaySettings DisplaySetting
        {
            get
            {
                if (displaySetting == null)
                {
                    // This uses the same file name that DisplaySettings.Save writes, which is how
                    // saved band choices return on the next start.
                    var cameraSettingFile = Path.Combine(ApplyInfo.CameraPath, "DisplaySettings.json");
                    if (File.Exists(cameraSettingFile))
                    {
                        try
                        {
                            displaySetting = JsonConvert.DeserializeObject<DisplaySettings>(File.ReadAllText(cameraSettingFile));
                        }
                        catch (Exception ex)
                        {
                            Log.LogTool.WriteLog("读取相机设置失败", ex);
                            File.Delete(cameraSettingFile);
                        }
                    }

                    displaySetting = displaySetting ?? new DisplaySettings();
                }

                return displaySetting;
            }
            // DisplaySettings.Save reports failure only through its return value, and that value
            // is discarded here. The new object stays cached even when writing the file fails.
            set
            {
                displaySetting = value;
                displaySetting.Save();
            }
        }
    }
}
