using Hyperspectral.SpectralFile;
using Hyperspectral.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Hyperspectral.SpectralProc
{
    /// <summary>
    /// Makes the processing handles; each keeps the layout of the lines it is given.
    /// </summary>
    public static class SpectraFactory
    {
        public static SpectraOfLine SpectraOfLine(EnumInterleave interleave)
        {
            return new SpectraOfLine(interleave);
        }

        public static SpectraOfSPE SpectraOfSPE(EnumInterleave interleave)
        {
            return new SpectraOfSPE(interleave);
        }

        public static SpectraOfPoint SpectraOfPoint(EnumInterleave interleave)
        {
            return new SpectraOfPoint(interleave);
        }
    }

    public abstract class Spectra
    {
        /// <summary>
        /// Layout of the lines this handle reads and writes.
        /// </summary>
        public EnumInterleave Interleave { get; }

        internal Spectra(EnumInterleave interleave)
        {
            Interleave = interleave;
        }
    }

    /// <summary>
    /// Processing of one line (all samples, all bands) in the handle's layout.
    /// </summary>
    public class SpectraOfLine : Spectra
    {
        internal SpectraOfLine(EnumInterleave interleave) : base(interleave) { }

        /// <summary>
        /// Dark-current subtraction of a raw line: value - black, floored at 0, same data type.
        /// </summary>
        public byte[] BlackCalibrationFormLine(byte[] values, float[] black, int samples, int bands, int dataType)
        {
            var floats = Numbers.ToFloat(values, dataType);
            for (int i = 0; i < floats.Length; i++)
            {
                floats[i] = Math.Max(floats[i] - black[i], 0);
            }
            return Numbers.ToRaw(floats, dataType);
        }

        /// <summary>
        /// Lens correction in place: each value is multiplied by the coefficient of its line, band
        /// and sample; a grid of coefBands x coefSamples is stretched over the line's bands and
        /// samples. A line without coefficients is left as it is.
        /// </summary>
        public void SufaceLensCalibration(byte[] values, int line, int samples, int bands, int dataType, Dictionary<int, float[][]> coefficient, int coefBands, int coefSamples)
        {
            if (!coefficient.TryGetValue(line, out var grid))
            {
                return;
            }
            var floats = Numbers.ToFloat(values, dataType);
            for (int b = 0; b < bands; b++)
            {
                for (int s = 0; s < samples; s++)
                {
                    floats[Interleave.Index(s, b, samples, bands)] *= grid[b * coefBands / bands][s * coefSamples / samples];
                }
            }
            Buffer.BlockCopy(Numbers.ToRaw(floats, dataType), 0, values, 0, values.Length);
        }

        /// <summary>
        /// Preview row (B, G, R per sample) of three bands, channel and threshold given as
        /// (red, green, blue); a threshold is the level that maps to 255.
        /// </summary>
        public byte[] ToBGR(byte[] src, int samples, int bands, int dataType, (int R, int G, int B) channel, (float R, float G, float B) threshold)
        {
            var floats = Numbers.ToFloat(src, dataType);
            var bgr = new byte[samples * 3];
            for (int x = 0; x < samples; x++)
            {
                bgr[x * 3] = Numbers.ToByte(floats[Interleave.Index(x, channel.B, samples, bands)] / threshold.B * 255);
                bgr[x * 3 + 1] = Numbers.ToByte(floats[Interleave.Index(x, channel.G, samples, bands)] / threshold.G * 255);
                bgr[x * 3 + 2] = Numbers.ToByte(floats[Interleave.Index(x, channel.R, samples, bands)] / threshold.R * 255);
            }
            return bgr;
        }

        /// <summary>
        /// Preview row (B, G, R per sample): the pixel function gets each sample's spectrum (a new
        /// array) and its index, and returns R, G, B.
        /// </summary>
        public byte[] ToBGR(float[] line, int samples, int bands, Func<float[], int, byte[]> pixel)
        {
            var bgr = new byte[samples * 3];
            for (int x = 0; x < samples; x++)
            {
                var spectrum = new float[bands];
                for (int b = 0; b < bands; b++)
                {
                    spectrum[b] = line[Interleave.Index(x, b, samples, bands)];
                }
                var rgb = pixel(spectrum, x);
                bgr[x * 3] = rgb[2];
                bgr[x * 3 + 1] = rgb[1];
                bgr[x * 3 + 2] = rgb[0];
            }
            return bgr;
        }

        /// <summary>
        /// Same as the float form, for a raw line of the data type.
        /// </summary>
        public byte[] ToBGR(byte[] src, int samples, int bands, int dataType, Func<float[], int, byte[]> pixel)
        {
            return ToBGR(Numbers.ToFloat(src, dataType), samples, bands, pixel);
        }

        /// <summary>
        /// Reflectance of every value: coefficients hold one value per band; a null black counts
        /// as zero.
        /// </summary>
        public float[] ReflexCalibrationFromLine(float[] values, float[] blacks, float[] whites, float[] coefficients, int samples, int bands)
        {
            var result = new float[values.Length];
            for (int b = 0; b < bands; b++)
            {
                for (int x = 0; x < samples; x++)
                {
                    int i = Interleave.Index(x, b, samples, bands);
                    result[i] = Calculate.ReflexCalibration(values[i], blacks == null ? 0 : blacks[i], whites[i], coefficients[b]);
                }
            }
            return result;
        }

        /// <summary>
        /// Natural-colour row (B, G, R per sample): the reflectance function turns a sample's
        /// spectrum into reflectance (0..1) per band, the finder's 43 bands (band 0 where a
        /// wavelength is outside the camera's range) go through XYZ and Lab to sRGB.
        /// </summary>
        public byte[] ToCIEBGR(byte[] src, int samples, int bands, int dataType, Spectrum43Finder finder, Func<float[], int, float[]> reflectance)
        {
            var indexs = finder.WaveLengthIndexs.Select(v => v.Found ? v.Index : 0).ToArray();
            return ToBGR(src, samples, bands, dataType, (spectrum, x) =>
            {
                var values = reflectance(spectrum, x);
                var (X, Y, Z) = ColorFormula.Spectrum2XYZ(indexs.Select(i => values[i] * 100).ToArray());
                var (L, A, B) = ColorFormula.XYZ2LAB(X, Y, Z);
                var (R, G, B1) = ColorFormula.Lab2RGB(L, A, B);
                return new[] { Numbers.ToByte(R), Numbers.ToByte(G), Numbers.ToByte(B1) };
            });
        }
    }

    /// <summary>
    /// Processing of a whole recording, its lines read in the handle's layout.
    /// </summary>
    public class SpectraOfSPE : Spectra
    {
        internal SpectraOfSPE(EnumInterleave interleave) : base(interleave) { }

        /// <summary>
        /// Moves line i of the file to (i + k) mod lines, following each cycle of the rotation
        /// with two line buffers.
        /// </summary>
        public void ShiftX(SPE spe, int k)
        {
            int n = spe.Lines;
            k = (k % n + n) % n;
            for (int start = 0, cycles = Gcd(n, k); start < cycles; start++)
            {
                var carried = spe.ReadLine(start);
                int line = start;
                do
                {
                    line = (line + k) % n;
                    var next = spe.ReadLine(line);
                    spe.AddLineData(line, carried);
                    carried = next;
                }
                while (line != start);
            }
        }

        static int Gcd(int a, int b)
        {
            return b == 0 ? a : Gcd(b, a % b);
        }

        /// <summary>
        /// Preview of the whole file (B, G, R per sample, line after line), made blockLines lines
        /// at a time; after each block the progress gets the image so far, the lines done, the
        /// line count and whether it is complete.
        /// </summary>
        public void ToBGR(SPE spe, (int R, int G, int B) channel, (float R, float G, float B) threshold, Action<byte[], int, int, bool> progress, int blockLines)
        {
            var lineHandle = new SpectraOfLine(Interleave);
            int lines = spe.Lines, rowBytes = spe.Samples * 3;
            var bgr = new byte[lines * rowBytes];
            for (int start = 0; start < lines; start += blockLines)
            {
                int count = Math.Min(blockLines, lines - start);
                spe.ParallelForFrame(start, count, (x, data) =>
                {
                    Buffer.BlockCopy(lineHandle.ToBGR(data, spe.Samples, spe.Bands, spe.DataType, channel, threshold), 0, bgr, x * rowBytes, rowBytes);
                });
                progress?.Invoke(bgr, start + count, lines, start + count == lines);
            }
        }
    }

    /// <summary>
    /// Processing of one spectrum (one value per band).
    /// </summary>
    public class SpectraOfPoint : Spectra
    {
        internal SpectraOfPoint(EnumInterleave interleave) : base(interleave) { }

        /// <summary>
        /// Reflectance per band; a null dark counts as zero.
        /// </summary>
        public float[] ReflexCalibrationFromPoint(float[] signals, float[] darks, float[] whites, float[] coefficients)
        {
            return signals.Select((s, b) => Calculate.ReflexCalibration(s, darks == null ? 0 : darks[b], whites[b], coefficients[b])).ToArray();
        }
    }
}
