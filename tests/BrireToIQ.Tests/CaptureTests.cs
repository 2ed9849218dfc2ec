/*
 * Runs the app's static handlers (CameraHandler, CorrectionDataHandler, CurveHandler,
 * SpectralHandler and the global settings) against captures that a shared CaptureFixture makes.
 * The tests check stored files, headers, previews, correction references, curves and spectral
 * preprocessing. GlobalSettings and CameraHandler.Spe are static, so a change made in one test is
 * still there in the next. For that reason several tests put ApplySetting, CorrectionType,
 * DeductingDarkCurrent or the wavelength list back when they are done. f.Use loads a white and a
 * dark reference, either of which may be null, and each test calls it before it asks the handlers
 * for reflectance or dark data.
 */
using BrireTo.IQ.Enums;
using BrireTo.IQ.Globals;
using BrireTo.IQ.Handles;
using Cameras;
using Hyperspectral.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;
using Kind = Hyperspectral.ReflCharFile.CorrectionHeader.CorrectionType;

namespace BrireToIQ.Tests
{
    /// <summary>
    /// Capture, previews, references and curves through the app's handlers.
    /// </summary>
    public class CaptureTests : IClassFixture<CaptureFixture>
    {
        /// <summary>
        /// The captures are expected to have this camera geometry, and the first test reads the
        /// same 128 samples and 64 bands back from the saved settings. The index arithmetic below
        /// depends on these values: value i of a line is band i / Samples and sample i % Samples.
        /// </summary>
        private const int Samples = 128, Bands = 64;
        private readonly CaptureFixture f;

        /// <summary>
        /// xUnit builds one CaptureFixture for the whole class and hands it to each test instance,
        /// so the captures in f are made once and shared by all tests.
        /// </summary>
        public CaptureTests(CaptureFixture fixture) => f = fixture;

        /// <summary>
        /// Reads CameraSetting.json from disk on each call, so the assertions see what the handler
        /// wrote and not the in-memory GlobalSettings.CameraSetting object.
        /// </summary>
        private static CameraSettings Saved() =>
            JsonConvert.DeserializeObject<CameraSettings>(File.ReadAllText(Path.Combine(GlobalSettings.ApplyInfo.CameraPath, "CameraSetting.json")));

        [Fact]
        public void Camera_OpensWithDefaultsThenWithSavedSettings_AndWritesChangesBack()
        {
            var saved = Saved();
            Assert.Equal((128L, 64L, 64), (saved.Samples.Value, saved.Bands.Value, saved.Wavelength.Value.Length));
            // A frame-rate maximum of 60 at exposure 5000 fits the rule checked at the end of this
            // test: min(60, 1e6 / 5000 = 200) is 60.
            Assert.Equal((EnumPixelFormat.Mono12, 5000f, 60f), (saved.PixelFormat.Value, saved.ExposureTime.Value, saved.AcquisitionFrameRate.Max));

            // The camera is closed and reopened so that Init picks up the edited settings. The
            // saved file then keeps the 20000 exposure, reports Mono12 and not the bit12 that was
            // set, and lowers the frame-rate maximum to 1e6 / 20000 = 50.
            CameraHandler.Dispose();
            saved.ExposureTime.Value = 20000;
            saved.PixelFormat.Value = EnumPixelFormat.bit12;
            GlobalSettings.CameraSetting = saved;
            Assert.True(CameraHandler.Init(null, null));
            saved = Saved();
            Assert.Equal((EnumPixelFormat.Mono12, 20000f, 50f), (saved.PixelFormat.Value, saved.ExposureTime.Value, saved.AcquisitionFrameRate.Max));

            CameraHandler.CalAutoExposeTime();
            var exposure = CameraHandler.Camera.GetExposureTime().Value;
            saved = Saved();
            // After auto-exposure, the saved exposure equals what the camera reports, and the
            // frame-rate cap follows it, clamped at 60.
            Assert.Equal((exposure, Math.Min(60f, 1e6f / exposure)), (saved.ExposureTime.Value, saved.AcquisitionFrameRate.Max));
        }

        [Fact]
        public void Capture_OfEachKind_GivesAFileOfTheAskedLines_AndAPreviewOfLinesBySamples()
        {
            // Each tuple pairs a fixture capture with the line count it was asked for: 100 lines
            // for the black board and 128 for the others.
            foreach (var (grab, lines) in new[] { (f.White, 128), (f.Black, 100), (f.Sample, 128) })
            {
                Assert.Equal(lines, grab.Lines.Length);
                // Each value takes two bytes, so 128 lines give 128 x 128 x 64 x 2 = 2,097,152
                // bytes and the 100-line black gives 1,638,400.
                Assert.Equal(lines * Samples * Bands * 2L, grab.FileLength);
                Assert.Contains($"lines = {lines}\n", grab.Header);
                // The preview has one column per captured line and one row per sample.
                Assert.Equal(new Size(lines, Samples), grab.Preview.Size);
            }
            // Display defaults for 404..995 nm and 12 bits: bands nearest 700, 535, 465 nm; 20, 30, 10 % of 4096.
            var wavelength = GlobalSettings.CameraSetting.Wavelength.Value.ToList();
            // Returns the index of the band closest to w. OrderBy is stable, so when two bands are
            // equally close the earlier one wins, and IndexOf then finds it.
            int Nearest(float w) => wavelength.IndexOf(wavelength.OrderBy(v => Math.Abs(v - w)).First());
            // The doubled braces in the interpolated string are literal braces around the three
            // band indices.
            Assert.Contains($"default bands = {{{Nearest(700)}, {Nearest(535)}, {Nearest(465)}}}\n", f.Sample.Header);
            var display = GlobalSettings.DisplaySetting;
            // The fractions are dropped, not rounded: 30 % of 4096 is 1228.8 and 10 % is 409.6.
            Assert.Equal((819, 1228, 409), (display.OriginalRedThreshold, display.OriginalGreenThreshold, display.OriginalBlueThreshold));
            Assert.Contains("sn = SN-7\nspace binning = 8\nspectrum binning = 8\nexposure time = 5000\ngain = 1\n", f.Sample.Header);
            Assert.Contains("deducting dark current = True\n", f.Corrected.Header);
            Assert.Contains("deducting dark current = False\n", f.White.Header);
            // The sample was shown as reflectance against the whiteboard: 0.5 x 255 x brightness 0.5.
            Assert.Equal(Color.FromArgb(64, 64, 64).ToArgb(), f.Sample.Preview.GetPixel(40, 70).ToArgb());
            // Boards are stored as the camera sent them, even with the corrections switched on.
            Assert.Equal(f.Sample.Lines, f.White.Lines);
            // The black holds the first 100 of the same frames that the white and the sample are
            // built from.
            Assert.Equal(f.Sample.Lines.Take(100), f.Black.Lines);
            // A capture the user stops as its third frame arrives keeps all three.
            Assert.Equal(f.White.Lines.Take(3), f.Stopped.Lines);
            Assert.Contains("lines = 3\n", f.Stopped.Header);
        }

        [Fact]
        public void DisplaySettings_SavedBeforeTheBandsAreKnown_KeepTheChosenWavelengthAndDefaults()
        {
            var wavelength = GlobalSettings.CameraSetting.Wavelength;
            var list = wavelength.Value;
            var display = new DisplaySettings { OriginalRedChannel = 40 };
            // The band list is cleared before Save and then replaced by one that lacks its first 8
            // bands. Red channel 40 reads back as 32, so the saved choice is matched against the
            // new list and not kept as a plain index.
            wavelength.Value = null;
            var saved = display.Save();
            wavelength.Value = list.Skip(8).ToArray();
            var loaded = JsonConvert.DeserializeObject<DisplaySettings>(File.ReadAllText(Path.Combine(GlobalSettings.ApplyInfo.CameraPath, "DisplaySettings.json")));
            var read = (loaded.OriginalRedChannel, loaded.OriginalRedThreshold);
            // The full list is put back before any assert, so a failure here cannot leave the
            // shared camera settings shifted for later tests.
            wavelength.Value = list;
            // The band list now starts above 465 nm: the default threshold is 30 % of 4096.
            Assert.Equal((true, 32, 1228), (saved, read.OriginalRedChannel, read.OriginalRedThreshold));
        }

        [Fact]
        public void DarkCurrentAndLensCorrection_ChangeTheStoredLines()
        {
            // Dark 10 + band, lens factors of line 0 2 | 3 (left | right half), line 1 4 | 5, none after.
            foreach (var (line, left, right) in new[] { (0, 2, 3), (1, 4, 5), (5, 1, 1) })
            {
                var expected = f.Sample.Lines[line].Select((v, i) => Math.Max(v - 10 - i / Samples, 0) * (i % Samples < Samples / 2 ? left : right));
                Assert.Equal(expected, f.Corrected.Lines[line]);
            }
        }

        [Fact]
        public void Preview_IsRebuiltForEachDisplayMode_TheReflectanceOnesAgainstTheWhite()
        {
            f.Use(f.WhiteboardFile, f.DarkFile);
            // With brightness 1, a reflectance of 0.5 maps to 0.5 x 255 = 127.5, which the check
            // further down accepts as 128 give or take one.
            GlobalSettings.DisplaySetting.ReflectivityBrightness = 1;
            var func = new FuncHandler();
            foreach (EnumDisplayMode mode in Enum.GetValues(typeof(EnumDisplayMode)))
            {
                GlobalSettings.DisplaySetting.DisplayMode = mode;
                // Rebuilds MeasuredImage from the stored sample for the mode just set.
                CameraHandler.RefreshImageBytes();
                var image = CameraHandler.MeasuredImage;
                Assert.Equal(new Size(128, Samples), image.Size);
                // Picks the per-line function that matches the mode: Original, Reflectivity, and
                // the CIE RGB one for any other mode.
                var byLine = mode == EnumDisplayMode.Original ? func.FuncOriginalImageByLine() : mode == EnumDisplayMode.Reflectivity ? func.FuncReflectanceImageByLine() : func.FuncCIERGBImageByLine();
                for (int x = 0; x < 128; x += 9)
                {
                    // Turns the stored floats back into two bytes each, as Mono12 raw data, so the
                    // function sees the line as the camera gave it.
                    var values = f.Sample.Lines[x].Select(v => (ushort)v).SelectMany(BitConverter.GetBytes).ToArray();
                    var row = byLine(new GrabData { Values = values, Samples = Samples, Bands = Bands, PixelFormat = EnumPixelFormat.Mono12 }, x);
                    for (int y = 0; y < Samples; y++)
                    {
                        // row holds three bytes per sample in blue, green, red order. Every ninth
                        // line (0, 9, ..., 126) is compared pixel by pixel with the full image.
                        Assert.Equal(Color.FromArgb(row[y * 3 + 2], row[y * 3 + 1], row[y * 3]).ToArgb(), image.GetPixel(x, y).ToArgb());
                    }
                }
                // Against the board itself every pixel has its reflectance 0.5: half of 255, a neutral grey.
                var pixel = image.GetPixel(40, 70);
                if (mode != EnumDisplayMode.Original)
                {
                    // The one-step range absorbs the rounding of 127.5 in Reflectivity mode; 188
                    // is the grey expected from the CIE RGB path.
                    int expected = mode == EnumDisplayMode.Reflectivity ? 128 : 188;
                    Assert.All(new[] { pixel.R, pixel.G, pixel.B }, c => Assert.InRange(c, expected - 1, expected + 1));
                }
            }
        }

        [Fact]
        public void References_AreLoadedAndRead_AndAnUnreadableOneIsDropped()
        {
            var point = CameraHandler.Spe[5, 20];
            f.Use(f.Reference(Kind.Point, 1, point), f.DarkFile);
            Assert.True(CorrectionDataHandler.VerifyWhiteCorrectionSpe() && CorrectionDataHandler.VerifyBlackCorrectionSpe());
            // A one-sample point white gives the same spectrum at any line and sample, here 7, 30.
            Assert.Equal(point, CorrectionDataHandler.GetWhiteData(7, 30));
            // The dark file holds 10 + band at each sample: 10, 11, ..., 73 over the 64 bands.
            Assert.Equal(Enumerable.Range(10, Bands).Select(v => (float)v), CorrectionDataHandler.GetBlackData(30));

            var broken = f.Reference(Kind.Point, 1, point);
            // A header with only a sample count cannot be read, so loading returns null and the
            // raw file is deleted.
            File.WriteAllText(Path.ChangeExtension(broken, ".hdr"), "ENVI\nsamples = 1\n");
            f.Use(broken, null);
            Assert.Null(CorrectionDataHandler.LoadWhiteCorrectionData());
            Assert.False(File.Exists(broken));
            // One that cannot be opened for now is kept.
            var locked = f.Reference(Kind.Point, 1, point);
            // FileShare.None keeps the file locked while Use tries to open it. The load fails, but
            // the file is not deleted.
            using (File.Open(locked, FileMode.Open, FileAccess.Read, FileShare.None))
            {
                f.Use(locked, null);
                Assert.Null(CorrectionDataHandler.LoadWhiteCorrectionData());
            }
            Assert.True(File.Exists(locked));

            // A single-sample dark is taken band by band from a surface white's line and point.
            CameraHandler.Spe.Hdr.DeductingDarkCurrent = true;
            f.Use(f.WhiteboardFile, f.Reference(Kind.Point, 1, Enumerable.Range(10, Bands).Select(v => (float)v).ToArray()));
            var line = CorrectionDataHandler.GetWhiteData(3);
            var one = CorrectionDataHandler.GetWhiteData(3, 30);
            // The flag is switched off before the asserts, so a failed assert cannot leave it on
            // for later tests.
            CameraHandler.Spe.Hdr.DeductingDarkCurrent = false;
            Assert.Equal(f.White.Lines[3].Select((v, i) => Math.Max(v - 10 - i / Samples, 0)), line);
            Assert.Equal(Enumerable.Range(0, Bands).Select(b => line[30 + b * Samples]), one);
        }

        [Theory]
        [InlineData(0, 128, 0, 0, "SN-7", Kind.Surface, false, true, true)]
        [InlineData(0, 1, 2, 1, "SN-7", Kind.Point, false, true, true)]
        [InlineData(0, 1, -2, -1, "SN-7", Kind.Point, true, false, true)]
        [InlineData(1, 128, 0, 0, "SN-7", Kind.Surface, true, false, false)]
        [InlineData(0, 64, 0, 0, "SN-7", Kind.Surface, true, false, false)]
        [InlineData(0, 128, 3, 0, "SN-7", Kind.Surface, true, false, false)]
        [InlineData(0, 128, 0, 2, "SN-7", Kind.Surface, true, false, false)]
        [InlineData(0, 128, 0, 0, "SN-8", Kind.Surface, true, false, false)]
        public void References_AreCheckedAgainstTheRecording(int moreBands, int samples, int exposure, int gain, string sn, Kind kind, bool surfaceWanted, bool whiteFits, bool darkFits)
        {
            var hdr = CameraHandler.Spe.Hdr;
            // Makes a fresh zero-filled reference on each call. It differs from the recording by
            // the row's extra bands, sample count, exposure and gain offsets, and serial.
            string Make() => f.Reference(kind, samples, new float[samples * (Bands + moreBands)], Bands + moreBands, hdr.ExposureTime + exposure, hdr.Gain + gain, sn);
            // The first two rows ask for Kind.反射率校正. They accept both a matching surface pair and
            // point references with exposure +2 and gain +1. The third row asks for a surface
            // correction: it rejects the point white but still accepts the same file as dark. Each
            // of the last five rows pairs one mismatch with a surface request and expects both
            // references rejected.
            GlobalSettings.CalibrationSetting.CorrectionType = surfaceWanted ? Kind.Surface : Kind.反射率校正;
            f.Use(Make(), Make());
            Assert.Equal((whiteFits, darkFits), (CorrectionDataHandler.VerifyWhiteCorrectionSpe(), CorrectionDataHandler.VerifyBlackCorrectionSpe()));
            // Resets to Kind.反射率校正 so later tests see the usual correction type.
            GlobalSettings.CalibrationSetting.CorrectionType = Kind.反射率校正;
        }

        [Fact]
        public void Curves_OfAPointAndARectangle_WithAndWithoutAWhite()
        {
            var curves = new CurveHandler();
            // Adds the 3 x 4 rectangle at (10, 40) first, then one point for each of its 12 cells
            // (x 10..12, y 40..43). Index 0 of the list is therefore the rectangle.
            void Add()
            {
                curves.ClearLine();
                curves.AddLine("rect", Color.Red, new RectangleF(10, 40, 3, 4));
                foreach (var p in from x in Enumerable.Range(10, 3) from y in Enumerable.Range(40, 4) select new PointF(x, y))
                {
                    curves.AddLine($"{p.X},{p.Y}", Color.Blue, p);
                }
            }
            f.Use(null, f.DarkFile);
            Add();
            // This one list is read again after later Add calls and after RemoveLine, so the test
            // relies on GetLineDatas handing back the handler's live collection.
            var lines = curves.GetLineDatas();
            Assert.Equal(f.Sample.Lines[11].Where((v, i) => i % Samples == 42), lines.Single(l => l.Guid == "11,42").OriginalSignalCurve);
            Assert.All(lines, l => Assert.Null(l.ReflectivityCurve));
            // A rectangle's curve is the mean of its points' curves.
            Near(Mean(lines.Skip(1).Select(l => l.OriginalSignalCurve)), lines[0].OriginalSignalCurve);

            f.Use(f.WhiteboardFile, f.DarkFile);
            Add();
            Assert.All(lines, l => Assert.All(l.ReflectivityCurve, r => Assert.Equal(0.5f, r, 4)));

            // A point white cut from the sample at (11, 42) makes that point's reflectance 0.5.
            // The rectangle's unscaled reflectance is again checked as the mean of its points'
            // curves.
            f.Use(f.Reference(Kind.Point, 1, CameraHandler.Spe[11, 42]), f.DarkFile);
            Add();
            Assert.All(lines.Single(l => l.Guid == "11,42").ReflectivityCurve, r => Assert.Equal(0.5f, r, 4));
            Near(Mean(lines.Skip(1).Select(l => l.OriginalReflectivityCurve)), lines[0].OriginalReflectivityCurve);

            // Settings changed afterwards apply to both curves of every line on refresh.
            GlobalSettings.ApplySetting.SpectralFeatureScaling = EnumSpectralFeatureScaling.最大归一化;
            // RefreshData reapplies the current ApplySetting to the lines already added, so their
            // scaled curves change without adding them again.
            curves.RefreshData();
            Assert.All(lines, l => Assert.Equal((1f, 1f), (l.SignalCurve.Max(), l.ReflectivityCurve.Max())));
            // The default ApplySettings restores the shared scaling for later tests.
            GlobalSettings.ApplySetting = new ApplySettings();
            curves.RemoveLine(lines[0]);
            // Removing the rectangle leaves the 12 point lines.
            Assert.Equal(12, lines.Count);
        }

        /// <summary>
        /// Averages the curves band by band; each curve needs at least Bands values.
        /// </summary>
        private static float[] Mean(IEnumerable<float[]> curves) =>
            Enumerable.Range(0, Bands).Select(b => curves.Average(c => c[b])).ToArray();

        /// <summary>
        /// The tolerance grows with the value: 1e-4 up to magnitude 1, then 1e-4 of the value, for
        /// example 0.2 at 2000.
        /// </summary>
        private static void Near(float[] expected, float[] actual) =>
            Assert.All(expected.Zip(actual, (e, a) => (e, a)), p => Assert.Equal(p.e, p.a, Math.Max(1, Math.Abs(p.e)) * 1e-4));

        [Theory]
        [InlineData(1, 0, 3, 3, 3, 5.5, 5.5)]
        [InlineData(2, 0, 1.5, 3, 3.6667, 5.6667, 5.5)]
        [InlineData(3, 0, 0.5, 3, 3.6667, 5.6667, 6.6667)]
        [InlineData(0, 1, 0.125, 0.25, 0.75, 0.375, 1)]
        [InlineData(0, 2, 0, 0.1429, 0.7143, 0.2857, 1)]
        [InlineData(0, 3, -0.4286, -0.2857, 0.2857, -0.1429, 0.5714)]
        [InlineData(0, 4, 0.0937, 0.1873, 0.562, 0.281, 0.7493)]
        [InlineData(0, 5, -1.029, -0.686, 0.686, -0.343, 1.372)]
        [InlineData(1, 1, 0.5455, 0.5455, 0.5455, 1, 1)]
        public void Spectra_AreSmoothedThenScaled_AsTheSettingsSay(int smoothing, int scaling, params double[] expected)
        {
            // Window 3: block mean, sliding mean, Savitzky-Golay of order 1; then scaling, 4 decimals.
            GlobalSettings.ApplySetting.SpectralSmoothing = (EnumSpectralSmoothing)smoothing;
            GlobalSettings.ApplySetting.SpectralFeatureScaling = (EnumSpectralFeatureScaling)scaling;
            // Worked for {1, 2, 6, 3, 8}. Block mean gives 3 from (1+2+6)/3 and 5.5 from (3+8)/2.
            // The sliding mean shrinks its window at the ends, so the first value is (1+2)/2 =
            // 1.5. Savitzky-Golay extends the end window's line fit, giving 3 - 2.5 = 0.5. Scaling
            // 1 divides by the maximum 8; scaling 2 maps min..max to 0..1; scaling 3 gives (x - 4)
            // / 7; scaling 4 divides by sqrt(114). Scaling 5 divides x - 4 by the sample standard
            // deviation sqrt(34 / 4), giving -1.029 for 1.
            Assert.Equal(expected.Select(v => (float)v), new SpectralHandler().PreSpectra(new float[] { 1, 2, 6, 3, 8 }));
            // Restores the default settings shared with the other tests.
            GlobalSettings.ApplySetting = new ApplySettings();
        }

        [Theory]
        [InlineData(98, 90)]
        [InlineData(0.98, 0.9)]
        public void ReflectanceSheet_IsRead_OverTenMeaningPercent(double at400, double at1000)
        {
            // The rows are out of wavelength order, and 400 nm appears twice. Values over ten are
            // read as percent, so 98 and 0.98 give the same result.
            var sheet = f.Sheet(new object[] { "nm", "reflectance" }, new object[] { 1000, at1000 }, new object[] { 400, at400 }, new object[] { 400, 5 });
            var calibration = new CalibrationSettings { WhiteboardReflectanceFileName = sheet };
            var values = calibration.WhiteboardReflectivity(new float[] { 380, 400, 700, 1000 });
            // 380 nm lies below the sheet and takes the 400 nm value. 400 nm stays at 0.98, so the
            // later row with 5 does not replace it. 700 nm is midway: (0.98 + 0.9) / 2 = 0.94.
            Assert.Equal(new[] { 0.98, 0.98, 0.94, 0.9 }, values.Select(v => Math.Round(v, 4)));
        }
    }
}
