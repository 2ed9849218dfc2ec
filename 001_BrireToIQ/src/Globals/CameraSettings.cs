/*
 * Holds the camera acquisition parameters and the device identity read from the control board,
 * persisted to CameraSetting.json in the camera folder. Exposure, both binnings and pixel format
 * start with defaults; the remaining parameter objects stay null until assigned. The model,
 * version and serial fields are filled when the control board connection succeeds, which also
 * saves this object.
 */
using Cameras.Parms;
using Log;
using Newtonsoft.Json;
using System.IO;

namespace BrireTo.IQ.Globals
{
    internal class CameraSettings
    {
        public ExposureTime ExposureTime { get; set; } = new ExposureTime { Value = 5000 };
        public SampleBinning SampleBinning { get; set; } = new SampleBinning { Value = Cameras.EnumBinning.Binning8 };
        public BandBinning BandBinning { get; set; } = new BandBinning { Value = Cameras.EnumBinning.Binning8 };
        public PixelFormat PixelFormat { get; set; } = new PixelFormat { Value = Cameras.EnumPixelFormat.BGR8 };

        public Gain Gain { get; set; }
        public BandROI BandROI { get; set; }
        public Samples Samples { get; set; }
        public Bands Bands { get; set; }
        public Wavelength Wavelength { get; set; }
        public AcquisitionFrameRate AcquisitionFrameRate { get; set; }

        public BandDirection BandDirection { get; set; }
        public SampleDirection SampleDirection { get; set; }

        public string SerialNumber { get; set; }
        public string FXModel { get; set; }
        public string HardwareVersion { get; set; }
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// Logs and returns false instead of throwing when the folder or file cannot be written.
        /// </summary>
        public bool Save()
        {
            try
            {
                var path2 = Path.Combine(GlobalSettings.ApplyInfo.CameraPath, "CameraSetting.json");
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
