/*
 * Runs a fixed series of captures once and keeps their results for the tests. The global settings
 * are reset, with serial SN-7, and the camera is started with no arguments. A dark reference and a
 * lens table are written first. Whiteboard, blackboard and sample are captured with dark-current
 * and lens correction on, and a whiteboard capture is stopped at its third frame. The corrections
 * are then switched off, the first whiteboard becomes the white reference beside a flat 50 %
 * sheet, and a final sample is taken in reflectivity mode. Each capture's .spe and .hdr are
 * recorded so that Dispose can delete them with the folder.
 */
using BrireTo.IQ.Enums;
using BrireTo.IQ.Globals;
using BrireTo.IQ.Handles;
using Hyperspectral.Tools;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using Kind = Hyperspectral.ReflCharFile.CorrectionHeader.CorrectionType;

namespace BrireToIQ.Tests
{
    /// <summary>
    /// Captures through CameraHandler and the camera stand-in (128 samples, 64 bands, 12-bit):
    /// whiteboard, blackboard and a sample with the corrections on, then a plain sample shown as
    /// reflectance, which stays as CameraHandler.Spe; and the input files the tests use.
    /// </summary>
    public class CaptureFixture : IDisposable
    {
        /// <summary>
        /// A new folder for each fixture, deleted with its contents in Dispose.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "capture-" + Guid.NewGuid());
        public readonly string DarkFile, WhiteboardFile, SheetFile;
        public readonly Grab White, Black, Corrected, Stopped, Sample;
        private readonly List<string> files = new List<string>();

        public class Grab
        {
            /// <summary>
            /// One float array per frame, converted from the capture's own data type.
            /// </summary>
            public float[][] Lines;
            public long FileLength;
            public string Header;
            public Bitmap Preview;
        }

        public CaptureFixture()
        {
            Directory.CreateDirectory(Folder);
            GlobalSettings.ApplySetting = new ApplySettings();
            GlobalSettings.CalibrationSetting = new CalibrationSettings();
            GlobalSettings.CameraSetting = new CameraSettings { SerialNumber = "SN-7" };
            CameraHandler.Dispose();
            CameraHandler.Init(null, null);
            GlobalSettings.DisplaySetting = new DisplaySettings();
            var calibration = GlobalSettings.CalibrationSetting;
            // One whole 128-sample, 64-band frame. i / 128 is integer division, so every sample of
            // band b is 10 + b: band 0 is 10 and band 63 is 73.
            DarkFile = Reference(Kind.Surface, 128, Enumerable.Range(0, 128 * 64).Select(i => 10f + i / 128).ToArray());
            var lens = Path.Combine(Folder, "lens.json");
            File.WriteAllText(lens, "{\"Bands\":1,\"Samples\":2,\"Surface\":{\"0\":[[2,3]],\"1\":[[4,5]]}}");
            calibration.LensCorrectionFile = lens;
            calibration.DeductingDarkCurrent = calibration.LensCorrection = true;
            // SheetFile is not assigned yet, so this first load gets a null reflectance sheet and
            // no white reference.
            Use(null, DarkFile);
            White = Capture(EnumGrabType.Whiteboard);
            Black = Capture(EnumGrabType.Blackboard);
            Corrected = Capture(EnumGrabType.GrabData);
            // Stopped by the user as frame 3 arrives, with frames 2 and 3 still waiting to be
            // processed.
            Stopped = Capture(EnumGrabType.Whiteboard, 3);
            calibration.DeductingDarkCurrent = calibration.LensCorrection = false;
            // Whiteboard frames flattened in order, so the reference has as many lines as White
            // has frames.
            WhiteboardFile = Reference(Kind.Surface, 128, White.Lines.SelectMany(l => l).ToArray());
            // 50 at both 400 and 1000, so the board reflects 50 % over that range.
            SheetFile = Sheet(new object[] { 400, 50 }, new object[] { 1000, 50 });
            Use(WhiteboardFile, DarkFile);
            GlobalSettings.DisplaySetting.DisplayMode = EnumDisplayMode.Reflectivity;
            Sample = Capture(EnumGrabType.GrabData);
        }

        /// <summary>
        /// A float32 reference, header beside the data; data holds whole BIL lines.
        /// </summary>
        public string Reference(Kind kind, int samples, float[] data, int bands = 64, int? exposure = 5000, int? gain = 1, string sn = "SN-7")
        {
            var path = Path.Combine(Folder, Guid.NewGuid() + ".spe");
            // In the ENVI header, data type 4 means 32-bit float, which matches the BitConverter
            // bytes below. The exposure, gain and serial fields can be set so that a reference
            // differs from the camera's settings.
            File.WriteAllText(Path.ChangeExtension(path, ".hdr"), $"ENVI\nsamples = {samples}\nbands = {bands}\nheader offset = 0\ndata type = 4\n" +
                $"interleave = bil\ncorrection type = {kind}\nexposure time = {exposure}\ngain = {gain}\ncamera sn = {sn}\n");
            File.WriteAllBytes(path, data.SelectMany(BitConverter.GetBytes).ToArray());
            return path;
        }

        /// <summary>
        /// The smallest xlsx workbook: one sheet of the rows given.
        /// </summary>
        public string Sheet(params object[][] rows)
        {
            const string main = "http://schemas.openxmlformats.org/", rel = main + "officeDocument/2006/relationships";
            // Strings become inline-string cells. Other values become number cells, written in the
            // invariant culture so that decimals use a point.
            var cells = string.Concat(rows.Select(r => "<row>" + string.Concat(r.Select(c => c is string s
                ? $"<c t=\"inlineStr\"><is><t>{s}</t></is></c>" : FormattableString.Invariant($"<c><v>{c}</v></c>"))) + "</row>"));
            var path = Path.Combine(Folder, Guid.NewGuid() + ".xlsx");
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                foreach (var (name, xml) in new[]
                {
                    ("xl/workbook.xml", $"<workbook xmlns=\"{main}spreadsheetml/2006/main\" xmlns:r=\"{rel}\"><sheets><sheet name=\"A\" sheetId=\"1\" r:id=\"r1\"/></sheets></workbook>"),
                    ("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{main}package/2006/relationships\"><Relationship Id=\"r1\" Type=\"{rel}/worksheet\" Target=\"s.xml\"/></Relationships>"),
                    ("xl/s.xml", $"<worksheet xmlns=\"{main}spreadsheetml/2006/main\"><sheetData>{cells}</sheetData></worksheet>"),
                })
                {
                    using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                    {
                        writer.Write(xml);
                    }
                }
            }
            return path;
        }

        /// <summary>
        /// Sets the white and dark references and loads them as the start does; the sheet says
        /// the white board reflects 50 %.
        /// </summary>
        public void Use(string white, string dark)
        {
            GlobalSettings.CalibrationSetting.WhiteCorrectionFile = white;
            GlobalSettings.CalibrationSetting.BlackCorrectionFile = dark;
            GlobalSettings.CalibrationSetting.WhiteboardReflectanceFileName = SheetFile;
            // Both references are cleared before InitCorrectionData, so the new paths are loaded
            // instead of the data already held.
            CorrectionDataHandler.ClearWhiteData();
            CorrectionDataHandler.ClearBlackData();
            CorrectionDataHandler.InitCorrectionData();
        }

        /// <summary>
        /// A capture; with <paramref name="stopAt"/>, the user stops it as that frame arrives,
        /// while the frames after the first still wait to be processed (the processing loop is
        /// held at its lock meanwhile, as when it lags behind the camera).
        /// </summary>
        private Grab Capture(EnumGrabType type, int stopAt = 0)
        {
            Action<Cameras.GrabData> stop = null;
            if (stopAt > 0)
            {
                // The processing loop's private lock object is taken so the capture can hold that
                // loop back.
                var lag = typeof(CameraHandler).GetField("lockPreData", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                stop = d =>
                {
                    // Taken at frame 1 and released at stopAt. Monitor.Exit must run on the thread
                    // that entered, so both calls rely on the camera raising these frames on the
                    // same thread.
                    if (CameraHandler.GrabNumber == 1) { Monitor.Enter(lag); }
                    if (CameraHandler.GrabNumber == stopAt) { CameraHandler.StopGrab(); Monitor.Exit(lag); }
                };
                CameraHandler.Camera.GrabedData += stop;
            }
            using (var done = new ManualResetEventSlim())
            {
                // done.Set is the completion callback. A capture that does not finish within 30 s
                // fails the fixture.
                CameraHandler.StartGrab(type, null, done.Set);
                Xunit.Assert.True(done.Wait(30000), type + " not completed");
            }
            // When stopAt is 0, stop is null and removing it does nothing.
            CameraHandler.Camera.GrabedData -= stop;
            var spe = CameraHandler.Spe;
            var lines = new float[spe.Lines][];
            spe.ParallelForFrame(0, spe.Lines, (x, data) => lines[x] = Numbers.ToFloat(data, spe.DataType));
            // The newest .spe in the application data folder is taken as this capture's saved
            // file.
            var file = Directory.GetFiles(GlobalSettings.ApplyInfo.LocalApplicationData, "*.spe").OrderBy(File.GetLastWriteTimeUtc).Last();
            files.AddRange(new[] { file, Path.ChangeExtension(file, ".hdr") });
            // files.Last() is the .hdr just added, so Header is this capture's header text.
            return new Grab { Lines = lines, FileLength = new FileInfo(file).Length, Header = File.ReadAllText(files.Last()), Preview = CameraHandler.MeasuredImage };
        }

        public void Dispose()
        {
            // The camera is released before Spe is disposed and nulled, so no capture is still
            // writing to it.
            CameraHandler.Dispose();
            CameraHandler.Spe?.Dispose();
            CameraHandler.Spe = null;
            CorrectionDataHandler.ClearWhiteData();
            CorrectionDataHandler.ClearBlackData();
            files.ForEach(File.Delete);
            Directory.Delete(Folder, true);
        }
    }
}
