using Hyperspectral.SpectralFile;
using Hyperspectral.Tools;
using System;
using System.Globalization;
using System.IO;

namespace Hyperspectral.ReflCharFile
{
    /// <summary>
    /// What a reference file was taken for and with, from its header keys `correction type`
    /// (name or number of CorrectionType), `exposure time`, `gain` and `camera sn`.
    /// </summary>
    public class CorrectionHeader
    {
        public enum CorrectionType
        {
            反射率校正,
            /// <summary>
            /// One reference spectrum (one sample, one line) for every pixel.
            /// </summary>
            Point,
            /// <summary>
            /// One reference line per image line.
            /// </summary>
            Surface,
        }

        public CorrectionType Type { get; set; }
        public float ExposureTime { get; set; }
        public float Gain { get; set; }
        public string CameraSN { get; set; }
    }

    /// <summary>
    /// A white or dark reference: an ENVI-style pair, the data file at the path given and its
    /// header beside it with the extension .hdr (keys samples, bands, header offset, data type
    /// and those of CorrectionHeader); lines are band-major (BIL).
    /// </summary>
    public class CorrectionData : IDisposable
    {
        private readonly FileStream stream;
        private readonly int dataType, offset;

        public CorrectionHeader Header { get; }
        public int Samples { get; }
        public int Bands { get; }

        public CorrectionData(string path)
        {
            var keys = HDR.ReadKeys(Path.ChangeExtension(path, ".hdr"));
            Samples = int.Parse(keys["samples"]);
            Bands = int.Parse(keys["bands"]);
            dataType = int.Parse(keys["data type"]);
            offset = int.Parse(keys["header offset"]);
            Header = new CorrectionHeader
            {
                Type = (CorrectionHeader.CorrectionType)Enum.Parse(typeof(CorrectionHeader.CorrectionType), keys["correction type"], true),
                ExposureTime = float.Parse(keys["exposure time"], CultureInfo.InvariantCulture),
                Gain = float.Parse(keys["gain"], CultureInfo.InvariantCulture),
                CameraSN = keys["camera sn"],
            };
            stream = File.OpenRead(path);
        }

        /// <summary>
        /// One line, samples * bands values, band-major (a new array).
        /// </summary>
        public float[] GetLineData(int line)
        {
            var bytes = new byte[Samples * Bands * Numbers.Size(dataType)];
            lock (stream)
            {
                stream.Position = offset + (long)line * bytes.Length;
                stream.Read(bytes, 0, bytes.Length);
            }
            return Numbers.ToFloat(bytes, dataType);
        }

        /// <summary>
        /// The spectrum (one value per band) of one sample of a line.
        /// </summary>
        public float[] GetPointData(int line, int sample)
        {
            var values = GetLineData(line);
            var point = new float[Bands];
            for (int b = 0; b < Bands; b++)
            {
                point[b] = values[sample + b * Samples];
            }
            return point;
        }

        public void Dispose()
        {
            stream.Dispose();
        }
    }
}
