/*
 * Builds rendering functions that turn camera data into BGR byte arrays for display. One set works
 * on a single grabbed line (GrabData), the other on a whole cube (SPE). Each function shows one of
 * three things: the raw signal in three chosen bands with per-channel thresholds, reflectance in
 * three chosen bands, or a CIE colour computed from the reflectance spectrum. Display settings,
 * calibration values and reference data are read when a factory method runs and are captured in
 * the returned closure, so a later settings change needs a new call. The reflectance and CIE
 * factories read the white reference's header at that moment, so a white reference must be
 * loadable first.
 */
using Cameras;
using Hyperspectral.SpectralFile;
using Hyperspectral.SpectralProc;
using Hyperspectral.Tools;
using System;
using System.Linq;

namespace BrireTo.IQ.Handles
{
#pragma warning disable CS0168
    internal class FuncHandler
    {
        /// <summary>
        /// Line processing works on BIL (band-interleaved by line) data, while the point helper
        /// works on BIP per-pixel band vectors.
        /// </summary>
        private SpectraOfLine lineHandles = SpectraFactory.SpectraOfLine(Hyperspectral.SpectralFile.EnumInterleave.BIL);
        private SpectraOfSPE speHandles = SpectraFactory.SpectraOfSPE(Hyperspectral.SpectralFile.EnumInterleave.BIL);
        private SpectraOfPoint pointHandles = SpectraFactory.SpectraOfPoint(Hyperspectral.SpectralFile.EnumInterleave.BIP);

        /// <summary>
        /// The channel and threshold tuples are captured once; the returned function does not use
        /// its line argument.
        /// </summary>
        public Func<GrabData, int, byte[]> FuncOriginalImageByLine()
        {
            var channel = (Globals.GlobalSettings.DisplaySetting.OriginalRedChannel, Globals.GlobalSettings.DisplaySetting.OriginalGreenChannel, Globals.GlobalSettings.DisplaySetting.OriginalBlueChannel);
            var threshold = (Globals.GlobalSettings.DisplaySetting.OriginalRedThreshold, Globals.GlobalSettings.DisplaySetting.OriginalGreenThreshold, Globals.GlobalSettings.DisplaySetting.OriginalBlueThreshold);
            return (grabData, line) =>
            {
                // Mono8 is passed to ToBGR with bpp 1; every other pixel format is passed with 12.
                int bpp = grabData.PixelFormat == EnumPixelFormat.Mono8 ? 1 : 12;
                var src = grabData.Values;
                var c = channel;
                var threh = threshold;
                return lineHandles.ToBGR(src, grabData.Samples, grabData.Bands, bpp, c, ((float)threh.Item1, (float)threh.Item2, (float)threh.Item3));
            };
        }

        /// <summary>
        /// Gathers the raw value, white and dark for three chosen bands into compact band-major
        /// arrays of Samples * 3. It calibrates them to reflectance in one call, then maps each
        /// sample to bytes.
        /// </summary>
        public unsafe Func<GrabData, int, byte[]> FuncReflectanceImageByLine()
        {
            float brightness = Globals.GlobalSettings.DisplaySetting.ReflectivityBrightness;
            int[] channel = new int[]
            {
                Globals.GlobalSettings.DisplaySetting.ReflectivityRedChannel,
               Globals.GlobalSettings.DisplaySetting.ReflectivityGreenChannel,
               Globals.GlobalSettings.DisplaySetting.ReflectivityBlueChannel
            };

            var whiteboardReflectivity = Globals.GlobalSettings.CalibrationSetting.WhiteboardReflectivity(Globals.GlobalSettings.CameraSetting.Wavelength.Value);

            var blackData = CorrectionDataHandler.GetBlackData();
            bool isPointType = CorrectionDataHandler.LoadWhiteCorrectionData().Header.Type == Hyperspectral.ReflCharFile.CorrectionHeader.CorrectionType.Point;
            return (grabData, line) =>
            {
                // For a Point reference, GetWhiteData(line, 0) returns one band vector, indexed by
                // band below. Otherwise it returns the whole band-major white line for this line,
                // indexed like the raw data.
                var lineWhiteData = CorrectionDataHandler.GetWhiteData(line, isPointType ? 0 : -1);


                float[] values = new float[grabData.Samples * channel.Length];
                float[] whites = new float[grabData.Samples * channel.Length];
                float[] blacks = new float[grabData.Samples * channel.Length];
                float[] whiteboards = new float[channel.Length];
                for (int c = 0; c < channel.Length; c++)
                {
                    int channelIndex = channel[c];
                    // fixed pins the raw buffer for pointer reads. For non-Mono8 formats, the cast
                    // makes index count ushort elements, so index 5 reads bytes 10 and 11.
                    fixed (byte* psrc = grabData.Values)
                    {
                        for (int x = 0; x < grabData.Samples; x++)
                        {
                            // index addresses the full raw line and pixelIndex the compact output.
                            // Example: with 640 samples, band 30 as channel c = 1 and x = 5, index
                            // is 19205 and pixelIndex is 645.
                            var index = x + grabData.Samples * channelIndex;
                            int pixelIndex = x + grabData.Samples * c;
                            if (grabData.PixelFormat == EnumPixelFormat.Mono8)
                            {
                                values[pixelIndex] = psrc[index];
                            }
                            else
                            {
                                values[pixelIndex] = *((ushort*)psrc + index);
                            }
                            whites[pixelIndex] = lineWhiteData[isPointType ? channelIndex : index];
                            // The dark line is indexed like the raw line, so it must cover every
                            // band at full width.
                            blacks[pixelIndex] = blackData == null ? 0 : blackData[index];
                        }
                    }
                    whiteboards[c] = whiteboardReflectivity[channelIndex];
                }

                var reflectivityValues = lineHandles.ReflexCalibrationFromLine(values, blacks, whites, whiteboards, grabData.Samples, channel.Length);

                return lineHandles.ToBGR(reflectivityValues, grabData.Samples, channel.Length, (float[] data, int x) =>
                {
                    byte[] bgr = new byte[3];
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Example: reflectance 0.5 at brightness 1.2 gives 255 * 0.5 * 1.2 = 153
                        // before ToByte.
                        bgr[i] = Numbers.ToByte(255 * data[i] * brightness);
                    }
                    return bgr;
                });
            };
        }

        /// <summary>
        /// Gathers data the same way as the reflectance line function, but over every band
        /// Spectrum43Finder matches for its wavelengths, then converts each sample's reflectance
        /// spectrum to colour.
        /// </summary>
        public unsafe Func<GrabData, int, byte[]> FuncCIERGBImageByLine()
        {
            float brightness = Globals.GlobalSettings.DisplaySetting.ReflectivityBrightness;
            var spectrumeFinder = new Spectrum43Finder(Globals.GlobalSettings.CameraSetting.Wavelength.Value);
            // Wavelengths the finder did not match map to band 0, so the array keeps one entry per
            // finder wavelength and may repeat band 0.
            var waveLengthIndexs = spectrumeFinder.WaveLengthIndexs.Select(v => v.Item1 ? v.Item2 : 0).ToArray();

            var whiteboardReflectivity = Globals.GlobalSettings.CalibrationSetting.WhiteboardReflectivity(Globals.GlobalSettings.CameraSetting.Wavelength.Value);

            var blackData = CorrectionDataHandler.GetBlackData();
            bool isPointType = CorrectionDataHandler.LoadWhiteCorrectionData().Header.Type == Hyperspectral.ReflCharFile.CorrectionHeader.CorrectionType.Point;
            return (grabData, line) =>
            {
                var lineWhiteData = CorrectionDataHandler.GetWhiteData(line, isPointType ? 0 : -1);

                float[] values = new float[grabData.Samples * waveLengthIndexs.Length];
                float[] whites = new float[grabData.Samples * waveLengthIndexs.Length];
                float[] blacks = new float[grabData.Samples * waveLengthIndexs.Length];
                float[] whiteboards = new float[waveLengthIndexs.Length];
                for (int c = 0; c < waveLengthIndexs.Length; c++)
                {
                    int channelIndex = waveLengthIndexs[c];
                    fixed (byte* psrc = grabData.Values)
                    {
                        for (int x = 0; x < grabData.Samples; x++)
                        {
                            var index = x + grabData.Samples * channelIndex;
                            int pixelIndex = x + grabData.Samples * c;
                            if (grabData.PixelFormat == EnumPixelFormat.Mono8)
                            {
                                values[pixelIndex] = psrc[index];
                            }
                            else
                            {
                                values[pixelIndex] = *((ushort*)psrc + index);
                            }
                            whites[pixelIndex] = lineWhiteData[isPointType ? channelIndex : index];
                            blacks[pixelIndex] = blackData == null ? 0 : blackData[index];
                        }
                    }
                    whiteboards[c] = whiteboardReflectivity[channelIndex];
                }


                var reflectivityValues = lineHandles.ReflexCalibrationFromLine(values, blacks, whites, whiteboards, grabData.Samples, waveLengthIndexs.Length);

                return lineHandles.ToBGR(reflectivityValues, grabData.Samples, waveLengthIndexs.Length, (float[] data, int x) =>
                {
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Each reflectance is multiplied by 100 in place before Spectrum2XYZ.
                        data[i] *= 100;
                    }

                    // The spectrum goes to XYZ, then Lab, then RGB; B is Lab's b and B1 is the
                    // blue result.
                    var (X, Y, Z) = Hyperspectral.Tools.ColorFormula.Spectrum2XYZ(data);
                    var (L, A, B) = Hyperspectral.Tools.ColorFormula.XYZ2LAB(X, Y, Z);
                    var (R, G, B1) = Hyperspectral.Tools.ColorFormula.Lab2RGB(L, A, B);

                    // Unlike the reflectance path, brightness scales the RGB values directly, with
                    // no factor of 255.
                    return new byte[]
                    {
                           Numbers.ToByte(R* brightness),
                           Numbers.ToByte(G* brightness),
                           Numbers.ToByte(B1* brightness),
                    };
                });
            };
        }

        /// <summary>
        /// Returns null for a null cube. Only the callback invocation flagged complete is used,
        /// replacing ImageBytes with rgbBytes split into Lines rows of Samples pixels; progress
        /// calls are ignored.
        /// </summary>
        public Func<SPE, byte[][]> FuncOriginalImageBySpe()
        {
            var channel = (Globals.GlobalSettings.DisplaySetting.OriginalRedChannel, Globals.GlobalSettings.DisplaySetting.OriginalGreenChannel, Globals.GlobalSettings.DisplaySetting.OriginalBlueChannel);
            var threshold = ((float)Globals.GlobalSettings.DisplaySetting.OriginalRedThreshold, (float)Globals.GlobalSettings.DisplaySetting.OriginalGreenThreshold, (float)Globals.GlobalSettings.DisplaySetting.OriginalBlueThreshold);
            return spe =>
            {
                if (spe == null) return null;
                byte[][] ImageBytes = new byte[spe.Lines][];
                speHandles.ToBGR(spe, channel, threshold, (rgbBytes, i, total, complete) =>
                {
                    if (complete)
                    {
                        ImageBytes = Numbers.ToByteArray(rgbBytes, spe.Lines, spe.Samples);
                    }
                }, 500);

                return ImageBytes;
            };
        }

        /// <summary>
        /// Renders every line in parallel. Each callback writes only its own row ImageBytes[x], so
        /// the shared array needs no lock.
        /// </summary>
        public Func<SPE, byte[][]> FuncReflectanceImageBySpe()
        {
            float brightness = Globals.GlobalSettings.DisplaySetting.ReflectivityBrightness;
            int[] channel = new int[]
            {
                Globals.GlobalSettings.DisplaySetting.ReflectivityRedChannel,
               Globals.GlobalSettings.DisplaySetting.ReflectivityGreenChannel,
               Globals.GlobalSettings.DisplaySetting.ReflectivityBlueChannel
            };

            var whiteboardReflectivity = Globals.GlobalSettings.CalibrationSetting.WhiteboardReflectivity(Globals.GlobalSettings.CameraSetting.Wavelength.Value);

            bool isPointType = CorrectionDataHandler.LoadWhiteCorrectionData().Header.Type == Hyperspectral.ReflCharFile.CorrectionHeader.CorrectionType.Point;
            var pointWhiteData = isPointType ? CorrectionDataHandler.GetWhiteData(0) : null;
            var blackData = CorrectionDataHandler.GetBlackData();
            return spe =>
            {
                if (spe == null) return null;
                byte[][] ImageBytes = new byte[spe.Lines][];
                int samples = spe.Samples,
                   bands = spe.Bands,
                   dataType = spe.DataType;
                spe.ParallelForFrame(0, spe.Lines, (x, data) =>
                {
                    // Only non-Point references need a white line for each cube line; a Point
                    // reference uses the band vector the factory fetched once.
                    var lineWhiteData = !isPointType ? CorrectionDataHandler.GetWhiteData(x) : null;

                    ImageBytes[x] = lineHandles.ToBGR(data, samples, bands, dataType, (sampleFloats, sample) =>
                    {
                        // sampleFloats holds one sample's value for every band, while dark and
                        // line white data are band-major, indexed sample + band * samples.
                        // Example: with 640 samples, sample 10 and band 50 give index 32010.
                        var signals = new float[]
                        {
                            sampleFloats[channel[0]],
                            sampleFloats[channel[1]],
                            sampleFloats[channel[2]]
                        };
                        // A missing dark reference becomes three zeros.
                        var darks = blackData == null ? new float[3] : new float[]
                         {
                            blackData[sample + channel[0] * samples],
                            blackData[sample + channel[1] * samples],
                            blackData[sample + channel[2] * samples]
                         };
                        var whites = isPointType ? new float[]
                         {
                            pointWhiteData[channel[0]],
                            pointWhiteData[channel[1]],
                            pointWhiteData[channel[2]]
                         } : new float[]
                         {
                            lineWhiteData[sample + channel[0] * samples],
                            lineWhiteData[sample + channel[1] * samples],
                            lineWhiteData[sample + channel[2] * samples]
                         };
                        // Whiteboard reflectivity for the three chosen bands.
                        var whites0000 = new float[]
                         {
                            whiteboardReflectivity[channel[0]],
                            whiteboardReflectivity[channel[1]],
                            whiteboardReflectivity[channel[2]]
                         };
                        var result = pointHandles.ReflexCalibrationFromPoint(signals, darks, whites, whites0000);

                        return new byte[]
                        {
                            Numbers.ToByte(255* result[0] * brightness),
                            Numbers.ToByte(255* result[1] * brightness),
                            Numbers.ToByte(255* result[2] * brightness),
                        };
                    });
                });

                return ImageBytes;
            };
        }

        /// <summary>
        /// Calibrates only the bands Spectrum43Finder matches and leaves every other band at 0
        /// before ToCIEBGR converts the spectrum to colour.
        /// </summary>
        public Func<SPE, byte[][]> FuncCIERGBImageBySpe()
        {
            float brightness = Globals.GlobalSettings.DisplaySetting.ReflectivityBrightness;
            var spectrum43Finder = new Spectrum43Finder(Globals.GlobalSettings.CameraSetting.Wavelength.Value);
            // Unmatched wavelengths map to band 0 and Distinct removes repeats, so each band,
            // including 0, is calibrated once.
            var waveLengthIndexs = spectrum43Finder.WaveLengthIndexs.Select(v => v.Item1 ? v.Item2 : 0).Distinct().ToArray();

            var whiteboardReflectivity = Globals.GlobalSettings.CalibrationSetting.WhiteboardReflectivity(Globals.GlobalSettings.CameraSetting.Wavelength.Value);

            bool isPointType = CorrectionDataHandler.LoadWhiteCorrectionData().Header.Type == Hyperspectral.ReflCharFile.CorrectionHeader.CorrectionType.Point;
            var pointWhiteData = isPointType ? CorrectionDataHandler.GetWhiteData(0) : null;
            var blackData = CorrectionDataHandler.GetBlackData();
            return spe =>
            {
                if (spe == null) return null;
                byte[][] ImageBytes = new byte[spe.Lines][];
                int samples = spe.Samples,
                   bands = spe.Bands,
                   dataType = spe.DataType;
                spe.ParallelForFrame(0, spe.Lines, (x, data) =>
                {
                    var lineWhiteData = !isPointType ? CorrectionDataHandler.GetWhiteData(x) : null;

                    ImageBytes[x] = lineHandles.ToCIEBGR(data, samples, bands, dataType, spectrum43Finder, (sampleFloats, sample) =>
                    {
                        // values has an entry for every band, and bands not listed stay 0.
                        float[] values = new float[sampleFloats.Length];
                        foreach (int channel in waveLengthIndexs)
                        {
                            var dark = blackData == null ? 0 : blackData[sample + channel * samples];
                            var white = isPointType ? pointWhiteData[channel] : lineWhiteData[sample + channel * samples];
                            values[channel] = Hyperspectral.Tools.Calculate.ReflexCalibration(sampleFloats[channel], dark, white, whiteboardReflectivity[channel]);
                        }
                        return values;
                    });
                });

                return ImageBytes;
            };
        }
    }
}
