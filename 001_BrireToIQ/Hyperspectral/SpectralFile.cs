using Hyperspectral.Tools;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Hyperspectral.SpectralFile
{
    /// <summary>
    /// Order of the values inside one line: BIL is band-major (sample + band*samples), BIP is
    /// pixel-major (band + sample*bands).
    /// </summary>
    public enum EnumInterleave
    {
        BIL,
        BIP,
    }

    static class Layout
    {
        /// <summary>
        /// Position of a sample's band inside one line of the given layout.
        /// </summary>
        internal static int Index(this EnumInterleave interleave, int sample, int band, int samples, int bands)
        {
            return interleave == EnumInterleave.BIL ? sample + band * samples : band + sample * bands;
        }
    }

    /// <summary>
    /// ENVI-style text header: `ENVI`, then `key = value` lines (samples, lines, bands, header
    /// offset, data type 1 = byte, 12 = uint16 LE, 4 = float32, interleave, byte order, default
    /// bands, wavelength) and this class's own fields as extra keys (deducting dark current, sn,
    /// space binning, spectrum binning, exposure time, gain, fx model; null ones are left out).
    /// </summary>
    public class HDR
    {
        private int lines;
        /// <summary>
        /// Raised when Lines changes, so an open SPE rewrites its header file.
        /// </summary>
        internal Action Changed;

        public int Samples { get; set; }
        public int Lines
        {
            get => lines;
            set
            {
                lines = value;
                Changed?.Invoke();
            }
        }
        public int Bands { get; set; }
        public int HeaderOffset { get; set; }
        public int DataType { get; set; }
        public EnumInterleave Interleave { get; set; }
        public uint[] DefaultBands { get; set; }
        public float[] WaveLength { get; set; }
        public bool? DeductingDarkCurrent { get; set; }
        public string SN { get; set; }
        public uint SpaceBinning { get; set; }
        public uint SpectrumBinning { get; set; }
        public int? ExposureTime { get; set; }
        public int? Gain { get; set; }
        public string FXModel { get; set; }

        internal void Write(string path)
        {
            var text = new StringBuilder("ENVI\n");
            void Add(string key, object value)
            {
                if (value != null)
                {
                    text.Append(key).Append(" = ").Append(Convert.ToString(value, CultureInfo.InvariantCulture)).Append('\n');
                }
            }
            Add("samples", Samples);
            Add("lines", Lines);
            Add("bands", Bands);
            Add("header offset", HeaderOffset);
            Add("data type", DataType);
            Add("interleave", Interleave.ToString().ToLower());
            Add("byte order", 0);
            Add("default bands", DefaultBands == null ? null : "{" + string.Join(", ", DefaultBands) + "}");
            Add("wavelength", WaveLength == null ? null : "{" + string.Join(", ", WaveLength.Select(w => w.ToString(CultureInfo.InvariantCulture))) + "}");
            Add("deducting dark current", DeductingDarkCurrent);
            Add("sn", SN);
            Add("space binning", SpaceBinning);
            Add("spectrum binning", SpectrumBinning);
            Add("exposure time", ExposureTime);
            Add("gain", Gain);
            Add("fx model", FXModel);
            File.WriteAllText(path, text.ToString());
        }

        /// <summary>
        /// Reads the `key = value` pairs of an ENVI-style header; keys are lower case, a `{...}`
        /// value may span lines.
        /// </summary>
        internal static Dictionary<string, string> ReadKeys(string path)
        {
            return Regex.Matches(File.ReadAllText(path), @"(?m)^\s*([^=\r\n]+?)\s*=\s*(\{[^}]*\}|[^\r\n]*)")
                .Cast<Match>()
                .GroupBy(m => m.Groups[1].Value.ToLower())
                .ToDictionary(g => g.Key, g => g.Last().Groups[2].Value.Trim());
        }
    }

    /// <summary>
    /// A recording: `folder/name.spe` holds the raw lines in the header's layout after the header
    /// offset, `folder/name.hdr` the header. Line x, sample y.
    /// </summary>
    public class SPE : IDisposable
    {
        private readonly FileStream stream;

        public HDR Hdr { get; }
        public int Samples => Hdr.Samples;
        public int Lines => Hdr.Lines;
        public int Bands => Hdr.Bands;
        public int DataType => Hdr.DataType;
        private int LineBytes => Samples * Bands * Numbers.Size(DataType);

        public SPE(string name, HDR hdr, string folder)
        {
            Directory.CreateDirectory(folder);
            var hdrPath = Path.Combine(folder, name + ".hdr");
            Hdr = hdr;
            stream = new FileStream(Path.Combine(folder, name + ".spe"), FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
            hdr.Changed = () => hdr.Write(hdrPath);
            hdr.Write(hdrPath);
        }

        /// <summary>
        /// Spectrum (one value per band) of line x, sample y.
        /// </summary>
        public float[] this[int line, int sample]
        {
            get
            {
                var values = Numbers.ToFloat(ReadLine(line), DataType);
                return Enumerable.Range(0, Bands).Select(b => values[Hdr.Interleave.Index(sample, b, Samples, Bands)]).ToArray();
            }
        }

        /// <summary>
        /// Writes one raw line at line * line size.
        /// </summary>
        public void AddLineData(int line, byte[] bytes)
        {
            lock (stream)
            {
                stream.Position = Hdr.HeaderOffset + (long)line * LineBytes;
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Raw bytes of one line; past the end of the data the rest stays zero.
        /// </summary>
        internal byte[] ReadLine(int line)
        {
            var bytes = new byte[LineBytes];
            lock (stream)
            {
                stream.Position = Hdr.HeaderOffset + (long)line * bytes.Length;
                stream.Read(bytes, 0, bytes.Length);
            }
            return bytes;
        }

        /// <summary>
        /// Hands lines startLine..startLine+count-1 (raw bytes) to the action, in parallel.
        /// </summary>
        public void ParallelForFrame(int startLine, int count, Action<int, byte[]> action)
        {
            Parallel.For(startLine, startLine + count, x => action(x, ReadLine(x)));
        }

        /// <summary>
        /// Hands each line of a rectangle (lines rectX..rectX+width-1, samples rectY..rectY+height-1)
        /// to the action, in parallel: the raw values of the height samples, band-major (sample y
        /// of band b at y + b*height), with the share of lines done so far (0..1).
        /// </summary>
        public void ParallelForFrame(int rectX, int rectY, int width, int height, Action<int, float, byte[]> action)
        {
            int size = Numbers.Size(DataType), done = 0;
            Parallel.For(rectX, rectX + width, x =>
            {
                var line = ReadLine(x);
                var data = new byte[height * Bands * size];
                for (int b = 0; b < Bands; b++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        Buffer.BlockCopy(line, Hdr.Interleave.Index(rectY + y, b, Samples, Bands) * size, data, (y + b * height) * size, size);
                    }
                }
                action(x, (float)Interlocked.Increment(ref done) / width, data);
            });
        }

        public void Dispose()
        {
            Hdr.Changed = null;
            stream.Dispose();
        }
    }
}
