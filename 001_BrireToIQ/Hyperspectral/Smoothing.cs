using System;

namespace Hyperspectral
{
    /// <summary>
    /// Spectrum smoothing; each method returns a new array of the same length.
    /// </summary>
    public static class Smoothing
    {
        /// <summary>
        /// Mean smoothing: the curve is cut into consecutive blocks of window points (the last one
        /// may be shorter) and every point takes the mean of its block.
        /// </summary>
        public static float[] MeanSmooth(float[] values, int window)
        {
            var result = new float[values.Length];
            for (int start = 0; start < values.Length; start += Math.Max(window, 1))
            {
                int end = Math.Min(start + Math.Max(window, 1), values.Length);
                float sum = 0;
                for (int i = start; i < end; i++)
                {
                    sum += values[i];
                }
                for (int i = start; i < end; i++)
                {
                    result[i] = sum / (end - start);
                }
            }
            return result;
        }

        /// <summary>
        /// Sliding smoothing: every point takes the mean of the window/2 points on each side and
        /// itself; near the ends the window holds only the points that exist.
        /// </summary>
        public static float[] SlidingSmooth(float[] values, int window)
        {
            var result = new float[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                int from = Math.Max(0, i - window / 2), to = Math.Min(values.Length - 1, i + window / 2);
                float sum = 0;
                for (int j = from; j <= to; j++)
                {
                    sum += values[j];
                }
                result[i] = sum / (to - from + 1);
            }
            return result;
        }

        /// <summary>
        /// Savitzky-Golay: a least-squares polynomial of the given order is fitted to the
        /// window/2 points on each side and the point itself, and the point takes the fit's value
        /// there; near the ends the window is moved inside the curve, so the fit extrapolates.
        /// </summary>
        public static float[] SavitzkyGolay(float[] values, int window, int order)
        {
            int n = values.Length, m = Math.Min(window / 2 * 2 + 1, n), p = Math.Min(order, m - 1) + 1;
            var result = new float[n];
            for (int i = 0; i < n; i++)
            {
                // Normal equations of the fit, x measured from point i, so coefficient 0 is the value.
                var a = new double[p, p + 1];
                for (int j = Math.Max(0, Math.Min(i - m / 2, n - m)), end = j + m; j < end; j++)
                {
                    for (int r = 0; r < p; r++)
                    {
                        for (int c = 0; c < p; c++)
                        {
                            a[r, c] += Math.Pow(j - i, r + c);
                        }
                        a[r, p] += Math.Pow(j - i, r) * values[j];
                    }
                }
                for (int r = 0; r < p; r++)
                {
                    for (int k = r + 1; k < p; k++)
                    {
                        double f = a[k, r] / a[r, r];
                        for (int c = r; c <= p; c++)
                        {
                            a[k, c] -= f * a[r, c];
                        }
                    }
                }
                var coefficients = new double[p];
                for (int r = p - 1; r >= 0; r--)
                {
                    double s = a[r, p];
                    for (int c = r + 1; c < p; c++)
                    {
                        s -= a[r, c] * coefficients[c];
                    }
                    coefficients[r] = s / a[r, r];
                }
                result[i] = (float)coefficients[0];
            }
            return result;
        }
    }
}
