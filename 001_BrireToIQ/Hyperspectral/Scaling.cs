using System;
using System.Linq;

namespace Hyperspectral
{
    /// <summary>
    /// Spectrum normalisations; each returns a new array.
    /// </summary>
    public static class Scaling
    {
        /// <summary>
        /// value / max.
        /// </summary>
        public static float[] MaxNormalize(float[] values)
        {
            float max = values.Max();
            return values.Select(v => v / max).ToArray();
        }

        /// <summary>
        /// (value - min) / (max - min), so the curve spans 0..1.
        /// </summary>
        public static float[] MaxMinNormailize(float[] values)
        {
            float min = values.Min(), max = values.Max();
            return values.Select(v => (v - min) / (max - min)).ToArray();
        }

        /// <summary>
        /// (value - mean) / (max - min).
        /// </summary>
        public static float[] MeanNormalize(float[] values)
        {
            float mean = values.Average(), range = values.Max() - values.Min();
            return values.Select(v => (v - mean) / range).ToArray();
        }

        /// <summary>
        /// value / Euclidean length of the curve.
        /// </summary>
        public static float[] VectorNormalize(float[] values)
        {
            float length = (float)Math.Sqrt(values.Sum(v => v * v));
            return values.Select(v => v / length).ToArray();
        }

        /// <summary>
        /// (value - mean) / sample standard deviation (n - 1).
        /// </summary>
        public static float[] Standardize(float[] values)
        {
            float mean = values.Average();
            float deviation = (float)Math.Sqrt(values.Sum(v => (v - mean) * (v - mean)) / (values.Length - 1));
            return values.Select(v => (v - mean) / deviation).ToArray();
        }
    }
}
