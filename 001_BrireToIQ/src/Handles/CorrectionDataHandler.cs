/*
 * Keeps the white and dark correction references in two static fields, loaded lazily from the file
 * paths in the global calibration settings and shared by every caller. The readers return either
 * one point's band values or a whole band-major line. They never load anything themselves, so
 * LoadWhiteCorrectionData, LoadBlackCorrectionData or InitCorrectionData must run first, or the
 * readers return null. White values have the dark reference subtracted when the current cube's
 * header flags dark-current deduction, and in that case the dark reader returns null instead. The
 * Verify methods load on demand and compare a reference's bands, samples, exposure, gain, type and
 * camera serial number with either the captured cube header or the camera settings. The Clear
 * methods dispose a reference and empty its field, so the next load rereads the file.
 */
using Hyperspectral.ReflCharFile;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrireTo.IQ.Handles
{
    internal class CorrectionDataHandler
    {
        /// <summary>
        /// Null means not loaded yet, cleared, or the last load failed; every method below reads
        /// these fields directly.
        /// </summary>
        static CorrectionData white, black;

        /// <summary>
        /// A sample of zero or more selects one point's band vector, and the default -1 selects the
        /// whole line. References other than Surface hold a single line, so the requested line is
        /// mapped to 0 for them.
        /// </summary>
        public static float[] GetWhiteData(int line, int sample = -1)
        {
            if (white == null) return null;
            if (sample >= 0)
            {
                line = white.Header.Type == CorrectionHeader.CorrectionType.Surface ? line : 0;
                // A non-Surface white reference also collapses to sample 0, so every point gets
                // the same spectrum.
                sample = white.Header.Type == CorrectionHeader.CorrectionType.Surface ? sample : 0;
                var data = white.GetPointData(line, sample);
                // GetValueOrDefault treats an absent deduction flag as false, and a missing dark
                // reference skips the subtraction.
                if (CameraHandler.Spe.Hdr.DeductingDarkCurrent.GetValueOrDefault() && black != null)
                {
                    // The dark reference is always read from line 0, and it uses the caller's
                    // sample even when the white sample was reset to 0; a single-sample dark
                    // reference has only sample 0.
                    var dark = black.GetPointData(0, black.Samples == 1 ? 0 : sample);
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Differences are clamped at zero: white 100 minus dark 120 gives 0, not
                        // -20.
                        data[i] = Math.Max(data[i] - dark[i], 0);
                    }
                }
                return data;
            }
            else
            {
                line = white.Header.Type == CorrectionHeader.CorrectionType.Surface ? line : 0;
                var data = white.GetLineData(line);
                if (CameraHandler.Spe.Hdr.DeductingDarkCurrent.GetValueOrDefault() && black != null)
                {
                    // A single-sample dark reference holds one value per band, which applies to
                    // every sample of the band-major white line.
                    var dark = black.GetLineData(0);
                    // Example: with 640 white samples, element 1300 lies in band 2 (1300 / 640 =
                    // 2). A one-sample dark reference therefore subtracts dark[2], while a
                    // full-width dark reference subtracts dark[1300].
                    for (int i = 0; i < data.Length; i++)
                    {
                        data[i] = Math.Max(data[i] - dark[black.Samples == 1 ? i / white.Samples : i], 0);
                    }
                }
                return data;
            }
        }

        /// <summary>
        /// Returns null when the cube header says dark current is already deducted, or when no dark
        /// reference is loaded. With no current cube, the null-conditional yields null and the
        /// comparison with true is false, so the loaded dark data is returned.
        /// </summary>
        public static float[] GetBlackData(int sample = -1)
        {
            if (CameraHandler.Spe?.Hdr.DeductingDarkCurrent.GetValueOrDefault() == true || black == null) return null;
            if (sample >= 0)
            {
                return black.GetPointData(0, sample);
            }

            return black.GetLineData(0);
        }

        /// <summary>
        /// White is loaded before dark, and each load is skipped when its field already holds data.
        /// </summary>
        public static void InitCorrectionData()
        {
            LoadWhiteCorrectionData();
            LoadBlackCorrectionData();
        }

        /// <summary>
        /// Disposing and nulling lets the next LoadWhiteCorrectionData reread the configured file.
        /// </summary>
        public static void ClearWhiteData()
        {
            white?.Dispose();
            white = null;
        }

        public static void ClearBlackData()
        {
            black?.Dispose();
            black = null;
        }

        /// <summary>
        /// Loads only when nothing is cached and a path is configured. If the file's content is
        /// invalid, it is logged and deleted from disk, so the next call returns null instead of
        /// failing again; a file that cannot be opened (locked, no access) is only logged and kept.
        /// </summary>
        public static CorrectionData LoadWhiteCorrectionData()
        {
            if (white == null && !string.IsNullOrEmpty(Globals.GlobalSettings.CalibrationSetting.WhiteCorrectionFile))
            {
                try
                {
                    white = new CorrectionData(Globals.GlobalSettings.CalibrationSetting.WhiteCorrectionFile);
                }
                catch (Exception ex)
                {
                    Log.LogTool.WriteLog("读取校正文件失败", ex);
                    if (!(ex is System.IO.IOException || ex is UnauthorizedAccessException))
                    {
                        System.IO.File.Delete(Globals.GlobalSettings.CalibrationSetting.WhiteCorrectionFile);
                    }
                    white = null;
                }
            }
            return white;
        }

        /// <summary>
        /// Follows the same rule as the white loader: a file that cannot be opened is kept, while
        /// invalid content is logged and its file deleted.
        /// </summary>
        public static CorrectionData LoadBlackCorrectionData()
        {
            if (black == null && !string.IsNullOrEmpty(Globals.GlobalSettings.CalibrationSetting.BlackCorrectionFile))
            {
                try
                {
                    black = new CorrectionData(Globals.GlobalSettings.CalibrationSetting.BlackCorrectionFile);
                }
                catch (Exception ex)
                {
                    Log.LogTool.WriteLog("读取校正文件失败", ex);
                    if (!(ex is System.IO.IOException || ex is UnauthorizedAccessException))
                    {
                        System.IO.File.Delete(Globals.GlobalSettings.CalibrationSetting.BlackCorrectionFile);
                    }
                    black = null;
                }
            }
            return black;
        }

        /// <summary>
        /// Returns false when CameraHandler.IsGrabSample is false or the data is null. The
        /// non-short-circuit &amp; evaluates all six checks, and all of them must hold. Exposure
        /// may differ by up to 2 and gain by up to 1, so a cube at exposure 10 accepts a reference
        /// at 11.5 but not one at 12.5.
        /// </summary>
        private static bool VerifyCorrectionDataSpe(CorrectionData data, bool isWhite = true)
        {
            if (CameraHandler.IsGrabSample && data != null)
            {
                var spe = CameraHandler.Spe;

                // A Point reference with one sample passes the width check for any cube width. The
                // type check parses as (setting is Surface & isWhite) ? reference is Surface :
                // true, so only a white reference under a Surface setting must itself be Surface.
                bool verify_bands = spe.Hdr.Bands == data.Bands,
                   verify_samples = spe.Hdr.Samples == data.Samples || (data.Header.Type == CorrectionHeader.CorrectionType.Point && data.Samples == 1),
                   verify_ex = Math.Abs(spe.Hdr.ExposureTime.GetValueOrDefault() - data.Header.ExposureTime) <= 2,
                   verify_gain = Math.Abs(spe.Hdr.Gain.GetValueOrDefault() - data.Header.Gain) <= 1,
                   verify_type = Globals.GlobalSettings.CalibrationSetting.CorrectionType == CorrectionHeader.CorrectionType.Surface & isWhite ? data.Header.Type == CorrectionHeader.CorrectionType.Surface : true,
                   verify_sn = spe.Hdr.SN == data.Header.CameraSN;

                return verify_bands & verify_samples & verify_ex & verify_gain & verify_type & verify_sn;
            }
            return false;
        }

        /// <summary>
        /// Runs the same six checks against the configured camera settings instead, so no grabbed
        /// sample is needed. The settings' bands and samples are cast to long for the comparison.
        /// </summary>
        private static bool VerifyCorrectionDataCamera(CorrectionData data, bool isWhite = true)
        {
            if (data != null)
            {
                var spe = Globals.GlobalSettings.CameraSetting;

                bool verify_bands = (long)spe.Bands.Value == data.Bands,
                   verify_samples = (long)spe.Samples.Value == data.Samples || (data.Header.Type == CorrectionHeader.CorrectionType.Point && data.Samples == 1),
                   verify_ex = Math.Abs(spe.ExposureTime.Value - data.Header.ExposureTime) <= 2,
                   verify_gain = Math.Abs(spe.Gain.Value - data.Header.Gain) <= 1,
                   verify_type = Globals.GlobalSettings.CalibrationSetting.CorrectionType == CorrectionHeader.CorrectionType.Surface & isWhite ? data.Header.Type == CorrectionHeader.CorrectionType.Surface : true,
                   verify_sn = spe.SerialNumber == data.Header.CameraSN;
                return verify_bands & verify_samples & verify_ex & verify_gain & verify_type & verify_sn;
            }
            return false;
        }

        /// <summary>
        /// Each Verify call may load its file first, so as a side effect it can fill the cache or
        /// delete an invalid file.
        /// </summary>
        public static bool VerifyWhiteCorrectionSpe()
        {
            return VerifyCorrectionDataSpe(LoadWhiteCorrectionData());
        }
        public static bool VerifyBlackCorrectionSpe()
        {
            // Passing false exempts the dark reference from the type check.
            return VerifyCorrectionDataSpe(LoadBlackCorrectionData(), false);
        }
        public static bool VerifyWhiteCorrectionCamera()
        {
            return VerifyCorrectionDataCamera(LoadWhiteCorrectionData());
        }
        public static bool VerifyBlackCorrectionCamera()
        {
            return VerifyCorrectionDataCamera(LoadBlackCorrectionData(), false);
        }
    }
}
