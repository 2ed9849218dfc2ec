/*
 * Checks the Hyperspectral library directly on tiny arrays built in each test. It covers SPE file
 * access, line shifting, reflectance, dark and lens correction, smoothing, scaling, interpolation
 * by wavelength, colour conversion and reading correction files. Values are encoded as line*100 +
 * band*10 + sample, so a misplaced read shows up in the digits. Files go to a temporary folder
 * made for each test, which Dispose removes.
 */
using Hyperspectral;
using Hyperspectral.ReflCharFile;
using Hyperspectral.SpectralFile;
using Hyperspectral.SpectralProc;
using Hyperspectral.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace BrireToIQ.Tests
{
    /// <summary>
    /// The spectral library on small data made here: lines are band-major (BIL).
    /// </summary>
    public class HyperspectralTests : IDisposable
    {
        /// <summary>
        /// Uses a new GUID for each instance, and xUnit creates an instance per test, so no two
        /// tests share files.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "hyper-" + Guid.NewGuid());

        public void Dispose()
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Casts each value to ushort and writes its two bytes in BitConverter's order.
        /// </summary>
        private static byte[] U16(params float[] values) => values.SelectMany(v => BitConverter.GetBytes((ushort)v)).ToArray();

        /// <summary>
        /// 4 lines x 3 samples x 2 bands, uint16, value = line*100 + band*10 + sample.
        /// </summary>
        private SPE MakeSpe()
        {
            // ENVI data type 12 is unsigned 16-bit. The SPE writes t.hdr into folder, and the
            // header test reads it back.
            var spe = new SPE("t", new HDR { Samples = 3, Lines = 4, Bands = 2, DataType = 12, Interleave = EnumInterleave.BIL }, folder);
            for (int x = 0; x < 4; x++)
            {
                spe.AddLineData(x, U16(Enumerable.Range(0, 6).Select(i => x * 100f + i / 3 * 10 + i % 3).ToArray()));
            }
            return spe;
        }

        [Fact]
        public void SpeReadsBackPointsRectanglesAndHeader()
        {
            using (var spe = MakeSpe())
            {
                Assert.Equal(new float[] { 201, 211 }, spe[2, 1]);
                var rect = new Dictionary<int, float[]>();
                spe.ParallelForFrame(1, 1, 2, 2, (x, progress, data) => { lock (rect) rect[x] = Numbers.ToFloat(data, 12); });
                Assert.Equal(new float[] { 101, 102, 111, 112 }, rect[1]);
                Assert.Equal(new float[] { 201, 202, 211, 212 }, rect[2]);

                // Changing Hdr.Lines rewrites t.hdr at once, and Lines follows it.
                spe.Hdr.Lines = 2;
                var header = File.ReadAllText(Path.Combine(folder, "t.hdr"));
                Assert.Contains("lines = 2\n", header);
                Assert.Contains("data type = 12\n", header);
                Assert.Equal(2, spe.Lines);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(7)]
        public void ShiftXMovesLineIToIPlusK(int k)
        {
            using (var spe = MakeSpe())
            {
                SpectraFactory.SpectraOfSPE(EnumInterleave.BIL).ShiftX(spe, k);
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal(new float[] { i * 100 + 2, i * 100 + 12 }, spe[(i + k) % 4, 2]);
                }
            }
        }

        [Theory]
        [InlineData(true, 0.375f, 0.1875f, 1 / 3f, 0.2f)]
        [InlineData(false, 0.5f, 0.25f, 0.5f, 0.25f)]
        public void ReflectanceOnPointAndLine(bool withDark, float band0, float band1, float line1Band0, float line1Band1)
        {
            // Reflectance is (sample - dark) / (white - dark) x band coefficient. With dark: (50 -
            // 20) / (100 - 20) = 0.375 and (100 - 40) / (200 - 40) x 0.5 = 0.1875. Without dark
            // the dark term is 0, giving 0.5 and 0.25.
            var point = SpectraFactory.SpectraOfPoint(EnumInterleave.BIL).ReflexCalibrationFromPoint(new float[] { 50, 100 }, withDark ? new float[] { 20, 40 } : null, new float[] { 100, 200 }, new float[] { 1, 0.5f });
            Assert.Equal(new[] { band0, band1 }, point, new Close(1e-5f));

            // Samples 0 and 1 of bands 0 and 1: the coefficient follows the band.
            var line = SpectraFactory.SpectraOfLine(EnumInterleave.BIL).ReflexCalibrationFromLine(new float[] { 50, 60, 100, 120 }, withDark ? new float[] { 20, 30, 40, 40 } : null, new float[] { 100, 120, 200, 240 }, new float[] { 1, 0.5f }, 2, 2);
            // The line version applies the same rule to each element of the band-major arrays.
            // With dark, sample 1 is (60 - 30) / (120 - 30) = 1/3 in band 0 and (120 - 40) / (240
            // - 40) x 0.5 = 0.2 in band 1.
            Assert.Equal(new[] { band0, line1Band0, band1, line1Band1 }, line, new Close(1e-5f));
        }

        [Theory]
        [InlineData("Mean", new float[] { 0, 0, 3, 0, 0 }, new float[] { 1, 1, 1, 0, 0 })]
        [InlineData("Sliding", new float[] { 0, 0, 3, 0, 0 }, new float[] { 0, 1, 1, 1, 0 })]
        [InlineData("SG1", new float[] { 0, 0, 3, 0, 0 }, new float[] { -0.5f, 1, 1, 1, -0.5f })]
        [InlineData("SG2", new float[] { 0, 1, 4, 9, 16 }, new float[] { 0, 1, 4, 9, 16 })]
        public void SmoothingWithWindowThree(string method, float[] input, float[] expected)
        {
            // For {0, 0, 3, 0, 0}: block mean averages [0, 0, 3] to 1 and [0, 0] to 0. The sliding
            // mean gives 1 wherever its window covers the 3. Order-1 Savitzky-Golay extends each
            // end window's line, 1 - 1.5 = -0.5. Order 2 reproduces the squares exactly.
            var result = method == "Mean" ? Smoothing.MeanSmooth(input, 3)
                : method == "Sliding" ? Smoothing.SlidingSmooth(input, 3)
                : Smoothing.SavitzkyGolay(input, 3, method == "SG1" ? 1 : 2);
            Assert.Equal(expected, result, new Close(1e-4f));
        }

        [Theory]
        [InlineData("MaxNormalize", new float[] { 1 / 3f, 2 / 3f, 1 })]
        [InlineData("MaxMinNormailize", new float[] { 0, 0.5f, 1 })]
        [InlineData("MeanNormalize", new float[] { -0.5f, 0, 0.5f })]
        [InlineData("VectorNormalize", new float[] { 0.267261f, 0.534522f, 0.801784f })]
        [InlineData("Standardize", new float[] { -1, 0, 1 })]
        public void ScalingOfOneTwoThree(string method, float[] expected)
        {
            // Calls the static Scaling method by name, so the names must match the library's
            // spelling, MaxMinNormailize included.
            var result = (float[])typeof(Scaling).GetMethod(method).Invoke(null, new object[] { new float[] { 1, 2, 3 } });
            // For {1, 2, 3}, vector normalisation divides by sqrt(14). Standardize gives -1, 0, 1
            // because the sample standard deviation of these values is 1.
            Assert.Equal(expected, result, new Close(1e-5f));
        }

        [Theory]
        [InlineData(450, 20)]
        [InlineData(425, 15)]
        [InlineData(400, 10)]
        [InlineData(350, 10)]
        [InlineData(600, 30)]
        public void InterpolationByWavelength(float wavelength, float expected)
        {
            // Two known points, listed in descending order. 450 and 425 are interpolated linearly
            // (10 + 20 x 0.25 = 15); 350 and 600 take the value of the nearer end.
            var known = new Dictionary<float, float> { { 500, 30 }, { 400, 10 } };
            Assert.Equal(expected, Calculate.GetSignalByAppointWavelength(known, new[] { wavelength })[0], 4);
        }

        [Theory]
        [InlineData(1f, 250, 255)]
        [InlineData(0f, 0, 0)]
        public void FlatReflectanceGivesGrey(float reflectance, int min, int max)
        {
            var wavelengths = Enumerable.Range(0, 45).Select(i => 370f + 10 * i).ToArray();
            // Each of the 45 bands, 370 to 810 nm, holds the same reflectance as a four-byte
            // float.
            var raw = Enumerable.Repeat(reflectance, 45).SelectMany(BitConverter.GetBytes).ToArray();
            // The last argument passes each spectrum through unchanged. A flat reflectance of 1
            // must come out near white, and 0 as black.
            var bgr = SpectraFactory.SpectraOfLine(EnumInterleave.BIL).ToCIEBGR(raw, 1, 45, 4, new Spectrum43Finder(wavelengths), (spectrum, x) => spectrum);
            Assert.All(bgr, v => Assert.InRange(v, min, max));
        }

        [Fact]
        public void Spectrum43FinderTakesNearestBandInsideTheRange()
        {
            // Each entry pairs an in-range flag with a band index. Entries 0 and 42 are flagged
            // false and still name an end band, 0 or 3.
            var indexs = new Spectrum43Finder(new float[] { 400, 452, 498, 700 }).WaveLengthIndexs;
            Assert.Equal((false, 0), indexs[0]);
            Assert.Equal((true, 2), indexs[12]);
            Assert.Equal((false, 3), indexs[42]);
        }

        [Fact]
        public void ToBGRMapsThresholdTo255()
        {
            // Bands 0, 1, 2 of samples 0 and 1; red is band 2, green 1, blue 0.
            var raw = new byte[] { 50, 250, 50, 10, 50, 100 };
            // Each channel is raw / threshold x 255, capped at 255, written blue, green, red per
            // sample. For sample 0, red is 50 / 100 x 255 = 127.5 -> 128 and blue is 50 / 200 x
            // 255 = 63.75 -> 64. For sample 1, blue is 250 / 200, which is capped at 255.
            var bgr = SpectraFactory.SpectraOfLine(EnumInterleave.BIL).ToBGR(raw, 2, 3, 1, (2, 1, 0), (100f, 50f, 200f));
            Assert.Equal(new byte[] { 64, 255, 128, 255, 51, 255 }, bgr);
        }

        [Theory]
        [InlineData("Point", 1, 1)]
        [InlineData("Surface", 2, 3)]
        public void CorrectionDataReadsHeaderAndValues(string type, int lines, int samples)
        {
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, "white.raw");
            // Writes a header with correction type, exposure, gain and serial. ENVI data type 4 is
            // 32-bit float, which matches the floats written next.
            File.WriteAllText(Path.ChangeExtension(path, ".hdr"), $"ENVI\nsamples = {samples}\nlines = {lines}\nbands = 2\nheader offset = 0\ndata type = 4\ninterleave = bil\ncorrection type = {type}\nexposure time = 1500.5\ngain = 2\ncamera sn = SN1\n");
            // value = line*100 + band*10 + sample, band-major lines
            File.WriteAllBytes(path, Enumerable.Range(0, lines * 2 * samples).Select(i => i / (2 * samples) * 100f + i % (2 * samples) / samples * 10 + i % samples).SelectMany(BitConverter.GetBytes).ToArray());
            using (var data = new CorrectionData(path))
            {
                Assert.Equal((type, 1500.5f, 2f, "SN1"), (data.Header.Type.ToString(), data.Header.ExposureTime, data.Header.Gain, data.Header.CameraSN));
                Assert.Equal((samples, 2), (data.Samples, data.Bands));
                int line = lines - 1, sample = samples - 1;
                Assert.Equal(new float[] { line * 100 + sample, line * 100 + 10 + sample }, data.GetPointData(line, sample));
                // GetLineData is band-major, so index samples is band 1 at sample 0.
                Assert.Equal(data.GetPointData(line, 0)[1], data.GetLineData(line)[samples]);
            }
        }

        [Fact]
        public void DarkAndLensCorrectionOfARawLine()
        {
            var handle = SpectraFactory.SpectraOfLine(EnumInterleave.BIL);
            var values = U16(10, 20, 30, 40);
            // Subtracts the dark element by element, clamped at 0, so 20 - 30 gives 0. The result
            // is a new array: values still holds 10, 20, 30, 40 for the lens step.
            Assert.Equal(new float[] { 5, 0, 30, 40 }, Numbers.ToFloat(handle.BlackCalibrationFormLine(values, new float[] { 5, 30, 0, 0 }, 2, 2, 12), 12));

            // Line 5 has a 2 x 2 grid [band][sample]; line 6 has none and stays as it is.
            var coefficient = new Dictionary<int, float[][]> { { 5, new[] { new float[] { 2, 3 }, new float[] { 0.5f, 1 } } } };
            handle.SufaceLensCalibration(values, 5, 2, 2, 12, coefficient, 2, 2);
            Assert.Equal(new float[] { 20, 60, 15, 40 }, Numbers.ToFloat(values, 12));
            handle.SufaceLensCalibration(values, 6, 2, 2, 12, coefficient, 2, 2);
            Assert.Equal(new float[] { 20, 60, 15, 40 }, Numbers.ToFloat(values, 12));
        }

        /// <summary>
        /// Compares floats within a tolerance. GetHashCode returns 0 for every value, so only
        /// Equals decides.
        /// </summary>
        private class Close : IEqualityComparer<float>
        {
            private readonly float tolerance;
            public Close(float tolerance) => this.tolerance = tolerance;
            public bool Equals(float a, float b) => Math.Abs(a - b) <= tolerance;
            public int GetHashCode(float value) => 0;
        }
    }
}
