/*
 * Preprocesses spectral curves using the smoothing and scaling choices in ApplySetting. The
 * LineData overloads always start from the original signal and reflectivity curves and overwrite
 * the derived ones, so repeated calls do not stack the effects. The array overload smooths first,
 * then scales, then rounds every value to four decimals.
 */
using BrireTo.IQ.Enums;
using BrireTo.IQ.Globals;
using BrireTo.IQ.ViewModels;
using Hyperspectral;
using Hyperspectral.Tools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrireTo.IQ.Handles
{
    class SpectralHandler
    {
        /// <summary>
        /// 预处理光谱
        /// </summary>
        /// <param name="lines"></param>
        public void PreSpectra(List<LineData> lines)
        {
            foreach (var item in lines)
            {
                item.SignalCurve = PreSpectra(item.OriginalSignalCurve);
                item.ReflectivityCurve = PreSpectra(item.OriginalReflectivityCurve);
            }
        }
        public void PreSpectra(LineData line)
        {
            line.SignalCurve = PreSpectra(line.OriginalSignalCurve);
            line.ReflectivityCurve = PreSpectra(line.OriginalReflectivityCurve);
        }
        public float[] PreSpectra(float[] floats)
        {
            // A missing curve stays null instead of throwing.
            if (floats == null)
            {
                return null;
            }
            // Enum values without a case here leave the data unsmoothed; likewise unmatched
            // scaling values below leave it unscaled.
            switch (GlobalSettings.ApplySetting.SpectralSmoothing)
            {
                case EnumSpectralSmoothing.均值平滑:
                    floats = Smoothing.MeanSmooth(floats, GlobalSettings.ApplySetting.SpectralSmoothingIntensity);
                    break;
                case EnumSpectralSmoothing.滑动平滑:
                    floats = Smoothing.SlidingSmooth(floats, GlobalSettings.ApplySetting.SpectralSmoothingIntensity);
                    break;
                case EnumSpectralSmoothing.SG平滑:
                    floats = Smoothing.SavitzkyGolay(floats, GlobalSettings.ApplySetting.SpectralSmoothingIntensity, 1);
                    break;
            }
            switch (GlobalSettings.ApplySetting.SpectralFeatureScaling)
            {
                case EnumSpectralFeatureScaling.最大归一化:
                    floats = Scaling.MaxNormalize(floats);
                    break;
                case EnumSpectralFeatureScaling.最大最小归一化:
                    floats = Scaling.MaxMinNormailize(floats);
                    break;
                case EnumSpectralFeatureScaling.均值归一化:
                    floats = Scaling.MeanNormalize(floats);
                    break;
                case EnumSpectralFeatureScaling.矢量归一化:
                    floats = Scaling.VectorNormalize(floats);
                    break;
                case EnumSpectralFeatureScaling.标准化:
                    floats = Scaling.Standardize(floats);
                    break;
            }
            // Rounding happens after scaling, e.g. 0.123456 becomes 0.1235; when neither step
            // applies only this rounding changes the values.
            return floats.Select(x => (float)Math.Round(x, 4)).ToArray();
        }
    }
}
