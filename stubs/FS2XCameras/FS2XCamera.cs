// Stand-in for the FS2X camera and its SDK: a simulated line-scan camera over a fixed synthetic scene.
// Environment: FS2X_CAMERAS=0 makes FS2XEnumerate.GetCameras() find no camera; otherwise it finds one.
// Sensor 1024 samples x 512 bands (400..1000 nm) before binning; exposure in microseconds; frames
// are band-major (sample + band * samples), Mono8 one byte per value, other formats two bytes LE.
using Cameras;
using Cameras.Parms;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace FS2XCameras
{
    /// <summary>
    /// 工作模式
    /// </summary>
    public enum EnumWorkingMode
    {
        Normal,
        AdaptiveFrameline,
    }

    /// <summary>
    /// 相机信息
    /// </summary>
    public class FS2XCameraInfo
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// 相机枚举
    /// </summary>
    public static class FS2XEnumerate
    {
        public static List<FS2XCameraInfo> GetCameras()
        {
            var cameras = new List<FS2XCameraInfo>();
            if (Environment.GetEnvironmentVariable("FS2X_CAMERAS") != "0")
            {
                cameras.Add(new FS2XCameraInfo { Name = "FS2X-0" });
            }
            return cameras;
        }

        public static FS2XCamera InitCamera(FS2XCameraInfo info) => new FS2XCamera(info);
    }

    /// <summary>
    /// 模拟相机
    /// </summary>
    public class FS2XCamera : IDisposable
    {
        private const int SensorSamples = 1024, SensorBands = 512;
        /// <summary>
        /// 增益 1 时，峰值光照下反射率 1 恰好满量程的曝光时间
        /// </summary>
        private const float FullScaleExposure = 8000f;
        private const float SensorFrameRateMax = 60f;
        /// <summary>
        /// 场景材料的反射率：暗条纹、亮条纹、红圆盘、绿带、蓝方块
        /// </summary>
        private static readonly Func<float, float>[] Reflectances =
        {
            w => 0.3f,
            w => 0.6f,
            w => 0.08f + 0.8f / (1 + (float)Math.Exp((600 - w) / 15)),
            w => 0.1f + 0.6f * Gauss(w, 540, 40),
            w => 0.1f + 0.6f * Gauss(w, 460, 40),
        };

        private float exposure, gain, frameRate, frameRateMax;
        private EnumPixelFormat format;
        private EnumBinning sampleBinning, bandBinning;
        private List<BandZone> zones;
        private int samples, bands;
        private float[] wavelengths;
        /// <summary>
        /// 每种材料各波段的反射率 x 光照
        /// </summary>
        private float[][] radiances;
        private EnumWorkingMode workingMode;
        private volatile bool stopGrab;

        public FS2XCamera(FS2XCameraInfo info)
        {
            Info = info;
        }

        public FS2XCameraInfo Info { get; }
        public bool IsOpen { get; private set; }
        public bool IsGrab { get; private set; }

        public event Action CameraOpened;
        public event Action CameraClosed;
        public event Action GrabStarted;
        public event Action GrabStopped;
        public event Action<GrabData> GrabedData;
        public event Action<EnumParamType[]> ParamChanged;
        public event Action ConnectionLost;

        public void OpenCamera(ExposureTime exposureTime, PixelFormat pixelFormat, SampleBinning sampleBinning, BandBinning bandBinning)
        {
            Open(exposureTime.Value, pixelFormat.Value, 1, bandBinning.Value, sampleBinning.Value, null, 30);
        }

        /// <summary>
        /// 按给定参数打开；相机调整过的参数通过 ParamChanged 报告
        /// </summary>
        public void OpenCamera(ExposureTime exposureTime, PixelFormat pixelFormat, Gain gain, BandBinning bandBinning, SampleBinning sampleBinning, BandROI bandROI, AcquisitionFrameRate acquisitionFrameRate)
        {
            Open(exposureTime.Value, pixelFormat.Value, gain.Value, bandBinning.Value, sampleBinning.Value, bandROI.BandZones, acquisitionFrameRate.Value);
            var changed = new List<EnumParamType>();
            if (format != pixelFormat.Value) { changed.Add(EnumParamType.PixelFormat); }
            if (frameRate != acquisitionFrameRate.Value || frameRateMax != acquisitionFrameRate.Max) { changed.Add(EnumParamType.AcquisitionFrameRate); }
            if (changed.Count > 0) { ParamChanged?.Invoke(changed.ToArray()); }
        }

        private void Open(float exposureTime, EnumPixelFormat pixelFormat, float gainValue, EnumBinning bandBin, EnumBinning sampleBin, List<BandZone> bandZones, float rate)
        {
            exposure = exposureTime;
            format = pixelFormat == EnumPixelFormat.bit12 ? EnumPixelFormat.Mono12 : pixelFormat == EnumPixelFormat.BGR8 ? EnumPixelFormat.Mono8 : pixelFormat;
            gain = gainValue;
            bandBinning = bandBin;
            sampleBinning = sampleBin;
            zones = bandZones ?? new List<BandZone> { new BandZone { Offset = 0, Height = SensorBands } };
            frameRate = rate;
            samples = SensorSamples / (int)sampleBinning;
            // 区段内的传感器行按合并倍数成组，每组的波长取平均
            var rows = zones.SelectMany(z => Enumerable.Range(z.Offset, z.Height)).Where(r => r >= 0 && r < SensorBands).ToArray();
            bands = rows.Length / (int)bandBinning;
            wavelengths = Enumerable.Range(0, bands)
                .Select(b => rows.Skip(b * (int)bandBinning).Take((int)bandBinning).Average(r => 400f + 600f * r / (SensorBands - 1)))
                .Select(w => (float)w).ToArray();
            radiances = Reflectances.Select(f => wavelengths.Select(w => f(w) * (0.4f + 0.6f * Gauss(w, 650, 250))).ToArray()).ToArray();
            UpdateFrameRate();
            IsOpen = true;
            CameraOpened?.Invoke();
        }

        /// <summary>
        /// 帧率上限受曝光时间限制
        /// </summary>
        private void UpdateFrameRate()
        {
            frameRateMax = Math.Min(SensorFrameRateMax, 1e6f / exposure);
            frameRate = Math.Min(frameRate, frameRateMax);
        }

        public ExposureTime GetExposureTime() => new ExposureTime { Value = exposure };
        public PixelFormat GetPixelFormat() => new PixelFormat { Value = format };
        public Gain GetGain() => new Gain { Value = gain };
        public SampleBinning GetSampleBinning() => new SampleBinning { Value = sampleBinning };
        public BandBinning GetBandBinning() => new BandBinning { Value = bandBinning };
        public BandROI GetBandROI() => new BandROI { BandZones = zones.Select(z => new BandZone { Offset = z.Offset, Height = z.Height }).ToList() };
        public AcquisitionFrameRate GetAcquisitionFrameRate() => new AcquisitionFrameRate { Value = frameRate, Max = frameRateMax };
        public Samples GetSamples() => new Samples { Value = samples };
        public Bands GetBands() => new Bands { Value = bands };
        public Wavelength GetWavelength() => new Wavelength { Value = (float[])wavelengths.Clone() };
        public SampleDirection GetSampleDirection() => new SampleDirection { Value = false };
        public BandDirection GetBandDirection() => new BandDirection { Value = false };

        public void SetExposureTime(float exposureTime)
        {
            if (exposureTime == exposure) { return; }
            var (rate, rateMax) = (frameRate, frameRateMax);
            exposure = exposureTime;
            UpdateFrameRate();
            ParamChanged?.Invoke(rate != frameRate || rateMax != frameRateMax
                ? new[] { EnumParamType.ExposureTime, EnumParamType.AcquisitionFrameRate }
                : new[] { EnumParamType.ExposureTime });
        }

        public void SetWorkingMode(EnumWorkingMode mode)
        {
            workingMode = mode;
        }

        /// <summary>
        /// 在后台线程按帧率发送 lines 帧（autoStop 为 false 时直到 StopGrab）；每帧扫描前进 strideSample 个传感器行
        /// </summary>
        public void StartGrab(float frameRateMax, int lines, int strideSample, bool autoStop)
        {
            if (IsGrab) { return; }
            stopGrab = false;
            IsGrab = true;
            var rate = Math.Min(frameRateMax, this.frameRateMax);
            new Thread(() =>
            {
                GrabStarted?.Invoke();
                var clock = Stopwatch.StartNew();
                for (int n = 0; !stopGrab && (!autoStop || n < lines); n++)
                {
                    var wait = (int)(n * 1000 / rate - clock.ElapsedMilliseconds);
                    if (wait > 0) { Thread.Sleep(wait); }
                    GrabedData?.Invoke(Pack(Render(n * strideSample, exposure)));
                }
                IsGrab = false;
                GrabStopped?.Invoke();
            }) { IsBackground = true }.Start();
        }

        public void StopGrab()
        {
            stopGrab = true;
        }

        /// <summary>
        /// 在场景中线的帧上按比例搜索曝光，使最大值占满量程的比例接近 target
        /// </summary>
        public bool AutoExposure(out float exposureTime, float min, float max, float target, float tolerance, int maxIterations, float initial)
        {
            exposureTime = Math.Min(max, Math.Max(min, initial));
            var full = MaxValue();
            for (int i = 0; i < maxIterations; i++)
            {
                var level = (float)Render(SensorSamples / 2, exposureTime).Max() / full;
                if (Math.Abs(level - target) <= tolerance) { return true; }
                exposureTime = Math.Min(max, Math.Max(min, exposureTime * target / Math.Max(level, 0.01f)));
            }
            return false;
        }

        public void Dispose()
        {
            stopGrab = true;
            if (!IsOpen) { return; }
            IsOpen = false;
            CameraClosed?.Invoke();
        }

        private int MaxValue()
        {
            var bits = format == EnumPixelFormat.Mono8 ? 8 : format == EnumPixelFormat.Mono10 ? 10 : format == EnumPixelFormat.Mono14 ? 14 : format == EnumPixelFormat.Mono16 ? 16 : 12;
            return (1 << bits) - 1;
        }

        /// <summary>
        /// 场景第 row 行（传感器像素单位）的一帧：反射率 x 光照 x 曝光 x 增益，截断到像素格式
        /// </summary>
        private int[] Render(int row, float exposureTime)
        {
            var full = MaxValue();
            var scale = exposureTime * gain / FullScaleExposure * full;
            var v = (float)row / SensorSamples;
            var values = new int[samples * bands];
            for (int s = 0; s < samples; s++)
            {
                var radiance = radiances[Material((s + 0.5f) * (int)sampleBinning / SensorSamples, v)];
                for (int b = 0; b < bands; b++)
                {
                    values[s + b * samples] = (int)Math.Min(full, radiance[b] * scale + 0.5f);
                }
            }
            return values;
        }

        private GrabData Pack(int[] values)
        {
            var wide = format != EnumPixelFormat.Mono8;
            var bytes = new byte[values.Length * (wide ? 2 : 1)];
            for (int i = 0; i < values.Length; i++)
            {
                if (wide)
                {
                    bytes[2 * i] = (byte)values[i];
                    bytes[2 * i + 1] = (byte)(values[i] >> 8);
                }
                else
                {
                    bytes[i] = (byte)values[i];
                }
            }
            return new GrabData { Values = bytes, Samples = samples, Bands = bands, PixelFormat = format };
        }

        /// <summary>
        /// 场景：中心红圆盘、左侧绿带、右上蓝方块，其余为明暗相间的斜条纹（u、v 为 0..1）
        /// </summary>
        private static int Material(float u, float v)
        {
            if ((u - 0.5f) * (u - 0.5f) + (v - 0.5f) * (v - 0.5f) < 0.0625f) { return 2; }
            if (u < 0.15f) { return 3; }
            if (u > 0.8f && v < 0.3f) { return 4; }
            return (int)((u + v) * 8) % 2;
        }

        private static float Gauss(float w, float center, float width) => (float)Math.Exp(-(w - center) * (w - center) / (width * width));
    }
}
