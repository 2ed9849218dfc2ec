/*
 * Keeps the file paths and flags used for reflectance, dark/white and lens correction, and turns a
 * whiteboard reflectance spreadsheet into per-wavelength reflectivity values. Each file-path
 * property returns an empty string whenever its stored path is empty or no longer points to an
 * existing file, so callers can test for empty rather than for existence. The whiteboard
 * reflectivity array is cached and rebuilt only when the file name changes, the cache is cleared,
 * or a wavelength array of another length is requested. Save serialises the public properties to
 * CalibrationSetting.json in the camera folder.
 */
using Excel;
using Hyperspectral;
using Hyperspectral.Tools;
using Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace BrireTo.IQ.Globals
{
    class CalibrationSettings
    {

        #region 白板反射率校正

        /// <summary>
        /// 白板反射率校正
        /// </summary>
        private string whiteboardReflectanceFileName;
        /// <summary>
        /// 使用白色标准区域进行反射率校正
        /// </summary>
        private float[] whiteboardReflectivity;

        public string WhiteboardReflectanceFileName
        {
            get
            {
                // File.Exists resolves a relative path against the current working directory, so a
                // relative name only counts as present if it exists there.
                if (string.IsNullOrEmpty(whiteboardReflectanceFileName) || !File.Exists(whiteboardReflectanceFileName))
                {
                    return string.Empty;
                }

                return whiteboardReflectanceFileName;
            }
            set
            {
                whiteboardReflectanceFileName = value;
                // Dropping the cached array forces the next WhiteboardReflectivity call to reread
                // the newly chosen file.
                whiteboardReflectivity = null;
            }
        }

        /// <summary>
        /// 获取白板反射率
        /// </summary>
        /// <returns></returns>
        public float[] WhiteboardReflectivity(float[] wavelength)
        {
            // The cache is reused whenever its length equals the requested wavelength count; the
            // wavelength values themselves are not compared. With no cache and no usable file name
            // the method returns null.
            if (whiteboardReflectivity == null || whiteboardReflectivity.Length != wavelength.Length)
            {
                if (!string.IsNullOrEmpty(WhiteboardReflectanceFileName))
                {
                    // If the stored name is an absolute path, Path.Combine returns it unchanged
                    // and CorrectionPath is ignored.
                    var path = Path.Combine(GlobalSettings.ApplyInfo.CorrectionPath, WhiteboardReflectanceFileName);

                    var dt = ExcelHelper.ImportFromExcel(null, 0, path);

                    var wavelengthReflectivity = new Dictionary<float, float>();
                    foreach (System.Data.DataRow dataRow in dt.Rows)
                    {
                        // Rows whose first two cells do not both parse as numbers, such as a
                        // header row, are skipped, and for a repeated wavelength only the first
                        // row's value is kept.
                        if (float.TryParse(dataRow[0].ToString(), out float wavelength2)
                            && float.TryParse(dataRow[1].ToString(), out float reflectivity)
                            && !wavelengthReflectivity.ContainsKey(wavelength2))
                        {
                            wavelengthReflectivity.Add(wavelength2, reflectivity);
                        }
                    }

                    whiteboardReflectivity = Calculate.GetSignalByAppointWavelength(wavelengthReflectivity, wavelength);

                    for (int i = 0; i < whiteboardReflectivity.Length; i++)
                    {
                        // Values above 10 are taken as percentages and converted to fractions,
                        // e.g. 95 becomes 0.95 while 0.95 stays as is.
                        whiteboardReflectivity[i] = whiteboardReflectivity[i] > 10 ? whiteboardReflectivity[i] / 100 : whiteboardReflectivity[i];
                    }
                }
            }
            return whiteboardReflectivity;
        }
        /// <summary>
        /// 清空菜单的反射率校正参数
        /// </summary>
        public void ClearWhiteboardReflectivity()
        {
            whiteboardReflectivity = null;
        }

        #endregion


        #region 相机傅里叶空间校正
        /// <summary>
        /// 白板校正
        /// </summary>
        public string WhiteCorrectionFile
        {
            get
            {
                if (string.IsNullOrEmpty(whiteCorrectionFile) || !File.Exists(whiteCorrectionFile))
                {
                    return string.Empty;
                }

                return whiteCorrectionFile;
            }
            set
            {
                whiteCorrectionFile = value;
            }
        }
        /// <summary>
        /// 暗场校正
        /// </summary>
        public string BlackCorrectionFile
        {
            get
            {
                if (string.IsNullOrEmpty(blackCorrectionFile) || !File.Exists(blackCorrectionFile))
                {
                    return string.Empty;
                }

                return blackCorrectionFile;
            }
            set
            {
                blackCorrectionFile = value;
            }
        }
        /// <summary>
        /// 扣除暗电流
        /// </summary>
        public bool DeductingDarkCurrent { get; set; }

        #endregion


        #region 边缘校正
        /// <summary>
        /// 镜头校正文件
        /// </summary>
        public string LensCorrectionFile
        {
            get
            {
                if (string.IsNullOrEmpty(lensCorrectionFile) || !File.Exists(lensCorrectionFile))
                {
                    return string.Empty;
                }

                return lensCorrectionFile;
            }
            set
            {
                lensCorrectionFile = value;
            }
        }
        #endregion


        public bool LensCorrection { get; set; }


        public Hyperspectral.ReflCharFile.CorrectionHeader.CorrectionType CorrectionType { get; set; } = Hyperspectral.ReflCharFile.CorrectionHeader.CorrectionType.反射率校正;


        /// <summary>
        /// 镜头校正文件
        /// </summary>
        private string lensCorrectionFile;

        private string whiteCorrectionFile;

        private string blackCorrectionFile;

        public bool Save()
        {
            try
            {
                var path2 = Path.Combine(GlobalSettings.ApplyInfo.CameraPath, "CalibrationSetting.json");
                if (!Directory.Exists(GlobalSettings.ApplyInfo.CameraPath))
                {
                    Directory.CreateDirectory(GlobalSettings.ApplyInfo.CameraPath);
                }
                // Serialising reads the public getters, so a correction file path that no longer
                // exists is written as an empty string.
                File.WriteAllText(path2, JsonConvert.SerializeObject(this));
                return true;
            }
            catch (System.Exception e)
            {
                LogTool.WriteLog("保存校正设置失败", e);
                return false;
            }
        }
    }
}
