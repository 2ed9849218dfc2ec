/*
 * One spectral curve for display: its color, name and sampling area, with raw and processed signal
 * and reflectivity arrays; it only holds values.
 */
using System.Drawing;

namespace BrireTo.IQ.ViewModels
{
    /// <summary>
    /// 一条光谱曲线：原始曲线与预处理后的曲线
    /// </summary>
    public class LineData
    {
        public string Guid { get; set; }
        public Color Color { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// 取样区域（点或矩形）
        /// </summary>
        public object Tag { get; set; }

        public float[] OriginalSignalCurve { get; set; }

        /// <summary>
        /// 没有白板校正时为空
        /// </summary>
        public float[] OriginalReflectivityCurve { get; set; }

        public float[] SignalCurve { get; set; }
        public float[] ReflectivityCurve { get; set; }
    }
}
