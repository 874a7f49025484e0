/*
 * Computes a signal-to-noise ratio in decibels from a histogram. The spread of the histogram's
 * bucket positions is set against the full scale given by its bit resolution.
 */
namespace Fenreria.DataSource;

using Fenreria.Interfaces.DataSource;
using System;

public class SNRCalculation
{
    private double _standardDeviation;

    /// <summary>
    /// Returns 0 if there are fewer than two samples or the variance is zero. StandardDeviation is
    /// reset on every call. Each bucket i stands for the value (i + 1) * BinsPerBucket. For counts
    /// [1, 1] with BinsPerBucket 1, the mean is 1.5 and the sample variance is 0.5.
    /// </summary>
    public double SNR(IHistogram histogram)
    {
        const double MAX_SNR = 0; // prevent log(1/0):  infinity!
        _standardDeviation = 0;

        double sampleSize = histogram.SampleSize;
        if(sampleSize < 2)
        {
            return MAX_SNR;
        }

        // mean (average)
        double tmp = 0;
        for(var i = 0; i < histogram.Count; ++i)
        {
            tmp += (i + 1) * histogram[i];
        }

        tmp *= histogram.BinsPerBucket;
        var mean = tmp / sampleSize;

        // variance
        double var = 0;
        for(var i = 0; i < histogram.Count; ++i)
        {
            var += histogram[i] * Math.Pow((i + 1) * histogram.BinsPerBucket - mean, 2);
        }

        var variance = var / (sampleSize - 1);

        // SNR
        if(variance == 0)
        {
            return MAX_SNR;
        }

        _standardDeviation = Math.Sqrt(variance);

        // Full scale is 2^Resolution, so a 12-bit histogram compares 4096 with the standard
        // deviation.
        return 20 * Math.Log10(Math.Pow(2, histogram.Resolution) / _standardDeviation);
    }

    public double StandardDeviation => _standardDeviation;
}
