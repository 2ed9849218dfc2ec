/*
 * User-adjustable options for file saving, spectral preprocessing, charging and preview
 * orientation, persisted as JSON. Save writes every public property to ApplySetting.json inside
 * the camera folder, creating the folder first, and logs and returns false instead of throwing
 * when writing fails.
 */
using BrireTo.IQ.Enums;
using Log;
using Newtonsoft.Json;
using System.IO;

namespace BrireTo.IQ.Globals
{
    internal class ApplySettings
    {
        public int IgnoreBuild { get; set; }
        public int Language { get; set; }

        public bool SaveRawSpectralFile { get; set; }
        public bool SaveWhiteCalibrationFile { get; set; }
        public bool SaveBlackCalibrationFile { get; set; }
        public bool SaveReflectanceSpectralFile { get; set; }
        public bool SaveBmpFile { get; set; }

        public EnumSpectralSmoothing SpectralSmoothing { get; set; }
        /// <summary>
        /// Passed as the second argument to each smoothing call in the spectral preprocessing;
        /// defaults to 3.
        /// </summary>
        public int SpectralSmoothingIntensity { get; set; } = 3;

        public EnumSpectralFeatureScaling SpectralFeatureScaling { get; set; }

        public EnumSpectralCurveType SpectralCurveType { get; set; }

        public EnumSpectralCoordinate SpectralCoordinate { get; set; }


        /// <summary>
        /// Read by the battery polling: 0 computes the charge decision automatically, 1 forces
        /// charging on, 2 forces it off, and any other value sends no command.
        /// </summary>
        public int ChargeState { get; set; }

        public int PreviewImageRotateAngle { get; set; }
        public int PreviewImageMirror { get; set; }

        public bool Save()
        {
            try
            {
                var path2 = Path.Combine(GlobalSettings.ApplyInfo.CameraPath, "ApplySetting.json");
                if (!Directory.Exists(GlobalSettings.ApplyInfo.CameraPath))
                {
                    Directory.CreateDirectory(GlobalSettings.ApplyInfo.CameraPath);
                }
                File.WriteAllText(path2, JsonConvert.SerializeObject(this));
                return true;
            }
            catch (System.Exception e)
            {
                LogTool.WriteLog("保存相机设置失败", e);
                return false;
            }
        }
    }
}
