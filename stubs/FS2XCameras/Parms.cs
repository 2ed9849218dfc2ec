// Stand-in for the camera SDK's parameter types, enums and frame record (namespaces Cameras, Cameras.Parms).
using System.Collections.Generic;

namespace Cameras
{
    /// <summary>
    /// 像素格式（bit12 为请求 12 位，相机回报 Mono12）
    /// </summary>
    public enum EnumPixelFormat
    {
        Mono8,
        Mono10,
        Mono12,
        Mono14,
        Mono16,
        BGR8,
        bit12,
    }

    /// <summary>
    /// 合并倍数，值即倍数
    /// </summary>
    public enum EnumBinning
    {
        Binning1 = 1,
        Binning2 = 2,
        Binning4 = 4,
        Binning8 = 8,
    }

    /// <summary>
    /// 参数类型
    /// </summary>
    public enum EnumParamType
    {
        PixelFormat,
        BandBinning,
        SampleBinning,
        BandROI,
        ExposureTime,
        AcquisitionFrameRate,
        Gain,
        SampleDirection,
        BandDirection,
        Samples,
        Bands,
        Wavelength,
    }

    /// <summary>
    /// 一帧（一行）数据，波段优先：index = sample + band * Samples
    /// </summary>
    public class GrabData
    {
        public byte[] Values { get; set; }
        public int Samples { get; set; }
        public int Bands { get; set; }
        public EnumPixelFormat PixelFormat { get; set; }
    }
}

namespace Cameras.Parms
{
    /// <summary>
    /// 参数基类
    /// </summary>
    public abstract class Param<T>
    {
        public T Value { get; set; }
    }

    /// <summary>
    /// 曝光时间（微秒）
    /// </summary>
    public class ExposureTime : Param<float> { }
    public class Gain : Param<float> { }
    public class PixelFormat : Param<EnumPixelFormat> { }
    public class SampleBinning : Param<EnumBinning> { }
    public class BandBinning : Param<EnumBinning> { }
    public class Samples : Param<long> { }
    public class Bands : Param<long> { }
    /// <summary>
    /// 各波段中心波长（nm）
    /// </summary>
    public class Wavelength : Param<float[]> { }
    public class SampleDirection : Param<bool> { }
    public class BandDirection : Param<bool> { }

    /// <summary>
    /// 帧率（帧/秒），Max 随曝光时间变化
    /// </summary>
    public class AcquisitionFrameRate : Param<float>
    {
        public float Max { get; set; }
    }

    /// <summary>
    /// 波段感兴趣区：传感器行的若干区段
    /// </summary>
    public class BandROI
    {
        public List<BandZone> BandZones { get; set; } = new List<BandZone>();
    }

    /// <summary>
    /// 区段：起始行与行数（未合并）
    /// </summary>
    public class BandZone
    {
        public int Offset { get; set; }
        public int Height { get; set; }
    }
}
