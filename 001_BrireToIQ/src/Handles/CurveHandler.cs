/*
 * Builds spectral curves for display from the current cube in CameraHandler.Spe, taken either at
 * one pixel or averaged over a rectangle. When a white reference is available, it also derives a
 * reflectance curve from the signal, the optional dark reference and the whiteboard reflectivity
 * coefficients for the configured wavelengths. Each result is wrapped in a LineData that keeps the
 * computed arrays as the Original curves and ToArray copies as the working curves. That LineData
 * is passed through spectralHandle.PreSpectra and appended to the static LineDatas list. The list
 * is shared by every instance, so RemoveLine, ClearLine and RefreshData act on all curves,
 * wherever they were added.
 */
using Hyperspectral.ReflCharFile;
using Hyperspectral.SpectralFile;
using Hyperspectral.SpectralProc;
using Hyperspectral.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BrireTo.IQ.Handles
{
    internal class CurveHandler
    {
        SpectraOfSPE SpeHandles = SpectraFactory.SpectraOfSPE(Hyperspectral.SpectralFile.EnumInterleave.BIP);
        SpectraOfPoint PointHandles = SpectraFactory.SpectraOfPoint(Hyperspectral.SpectralFile.EnumInterleave.BIP);
        SpectralHandler spectralHandle = new SpectralHandler();

        /// <summary>
        /// Static, so all CurveHandler instances read and change the same list; nothing here locks
        /// it.
        /// </summary>
        public static List<ViewModels.LineData> LineDatas = new List<ViewModels.LineData>();

        internal void AddLine(string guid, Color color, PointF point)
        {
            // The point's coordinates are truncated to integers. X is used as the line and Y as
            // the sample, here and in the reference lookups below.
            var curve = CameraHandler.Spe[(int)point.X, (int)point.Y];

            var reflexCoefficients = Globals.GlobalSettings.CalibrationSetting.WhiteboardReflectivity(Globals.GlobalSettings.CameraSetting.Wavelength.Value);

            float[] reflexCurve = null;
            var whiteData = CorrectionDataHandler.GetWhiteData((int)point.X, (int)point.Y);
            var blackData = CorrectionDataHandler.GetBlackData((int)point.Y);
            // Reflectance needs a white reference, while the dark data may be null; without white
            // data both reflectance curves stay null.
            if (whiteData != null)
            {
                reflexCurve = PointHandles.ReflexCalibrationFromPoint(curve, blackData, whiteData, reflexCoefficients);
            }

            ViewModels.LineData data = new ViewModels.LineData()
            {
                Guid = guid,
                Color = color,
                Name = string.Format("{{X={0},Y={1}}}", (int)point.X, (int)point.Y),
                Tag = point,
                OriginalSignalCurve = curve,
                OriginalReflectivityCurve = reflexCurve,
                SignalCurve = curve.ToArray(),
                ReflectivityCurve = reflexCurve != null ? reflexCurve.ToArray() : null
            };
            spectralHandle.PreSpectra(data);
            LineDatas.Add(data);
        }

        /// <summary>
        /// lineY indexes a band-major line array (sample + band * samples), while a point white
        /// reference is indexed by band alone. A missing dark reference counts as 0. Example: with
        /// 640 samples, rectangle Y 10, row 2 and band 3, lineY is 12 + 3 * 640 = 1932.
        /// </summary>
        private float GetReflectivity(int lineY, int band, float signal, float[] blackData, float[] pointWhiteData, float[] lintWhiteData, float[] coefficients)
        {
            var black = blackData == null ? 0 : blackData[lineY];
            var white = pointWhiteData != null ? pointWhiteData[band] : lintWhiteData[lineY];
            return Calculate.ReflexCalibration(signal, black, white, coefficients[band]);
        }

        /// <summary>
        /// Averages every pixel in the rectangle into one signal curve and, when a white reference
        /// is loaded, one reflectance curve. ParallelForFrame calls the callback for each line x of
        /// the rectangle, with that line's block laid out band-major at height values per band.
        /// </summary>
        internal void AddLine(string guid, Color color, RectangleF rect)
        {
            int rectX = (int)rect.X, rectY = (int)rect.Y, width = (int)rect.Width, height = (int)rect.Height;
            int bands = CameraHandler.Spe.Bands,
                dataType = CameraHandler.Spe.DataType,
                samples = CameraHandler.Spe.Samples;

            // index counts the pixels already folded into the averages and is passed to
            // Numbers.AverageInc. It and both curve arrays are guarded by lockObj because the
            // callbacks can overlap.
            int index = 0;
            object lockObj = new object();
            var blackData = CorrectionDataHandler.GetBlackData();
            var w = CorrectionDataHandler.LoadWhiteCorrectionData();
            bool needCorrection = w != null;
            float[] orginalSignals = new float[bands];
            float[] reflectivitySignals = needCorrection ? new float[bands] : null;

            // A Point reference has one band vector, fetched once here; otherwise the white line
            // is fetched inside the callback for each line x.
            bool isPointType = w?.Header.Type == CorrectionHeader.CorrectionType.Point;
            var pointWhiteData = isPointType ? CorrectionDataHandler.GetWhiteData(0) : null;

            var coefficients = Globals.GlobalSettings.CalibrationSetting.WhiteboardReflectivity(Globals.GlobalSettings.CameraSetting.Wavelength.Value);
            CameraHandler.Spe.ParallelForFrame(rectX, rectY, width, height, (x, pro, data) =>
            {
                var points = Numbers.ToFloat(data, dataType);
                var lineWhiteData = needCorrection && !isPointType ? CorrectionDataHandler.GetWhiteData(x) : null;

                lock (lockObj)
                {
                    // The first callback to take the lock seeds both curves from its row 0 by
                    // assignment. Example with height 3: row 0 seeds and index becomes 1, rows 1
                    // and 2 fold in with index 1 and 2, and index ends at 3 for the next line.
                    if (index == 0)
                    {
                        for (int y = 0; y < height; y++)
                        {
                            for (int band = 0; band < bands; band++)
                            {
                                if (y == 0)
                                {
                                    // points is indexed y + band * height because the block holds
                                    // only the rectangle's height values for each band.
                                    var signal = points[y + band * height];
                                    orginalSignals[band] = signal;
                                    if (needCorrection)
                                    {
                                        // The reference position adds rectY and uses the full
                                        // frame's sample count, because the reference lines span
                                        // the whole frame width.
                                        reflectivitySignals[band] = GetReflectivity(y + rectY + band * samples, band, signal, blackData, pointWhiteData, lineWhiteData, coefficients);
                                    }
                                }
                                else
                                {
                                    var signal = points[y + band * height];
                                    orginalSignals[band] = Numbers.AverageInc(orginalSignals[band], signal, index);
                                    if (needCorrection)
                                    {
                                        var r = GetReflectivity(y + rectY + band * samples, band, signal, blackData, pointWhiteData, lineWhiteData, coefficients);
                                        reflectivitySignals[band] = Numbers.AverageInc(reflectivitySignals[band], r, index);
                                    }
                                }
                            }
                            index++;
                        }
                    }
                    else
                    {
                        // Every later line folds in all of its rows, continuing the same count.
                        for (int y = 0; y < height; y++)
                        {
                            for (int band = 0; band < bands; band++)
                            {
                                var signal = points[y + band * height];
                                orginalSignals[band] = Numbers.AverageInc(orginalSignals[band], signal, index);
                                if (needCorrection)
                                {
                                    var r = GetReflectivity(y + rectY + band * samples, band, signal, blackData, pointWhiteData, lineWhiteData, coefficients);
                                    reflectivitySignals[band] = Numbers.AverageInc(reflectivitySignals[band], r, index);
                                }
                            }
                            index++;
                        }
                    }
                }
            });

            ViewModels.LineData lineData = new ViewModels.LineData()
            {
                Guid = guid,
                Color = color,
                Name = string.Format("{{X={0},Y={1},W={2},H={3}}}", (int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height),
                Tag = rect,
                OriginalSignalCurve = orginalSignals,
                OriginalReflectivityCurve = reflectivitySignals,
                SignalCurve = orginalSignals.ToArray(),
                ReflectivityCurve = reflectivitySignals?.ToArray()
            };
            spectralHandle.PreSpectra(lineData);
            LineDatas.Add(lineData);
        }

        /// <summary>
        /// Removes the first entry equal to line; nothing happens if it is absent.
        /// </summary>
        internal void RemoveLine(ViewModels.LineData line)
        {
            LineDatas.Remove(line);
        }

        internal void ClearLine()
        {
            LineDatas.Clear();
        }

        internal List<ViewModels.LineData> GetLineDatas()
        {
            return LineDatas;
        }
        /// <summary>
        /// Runs PreSpectra again over every stored curve.
        /// </summary>
        internal void RefreshData()
        {
            spectralHandle.PreSpectra(LineDatas);
        }
    }
}
