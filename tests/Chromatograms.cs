/*
 * Builds the reproducible chromatograms and the reference values that the integrator tests compare
 * against. Trace sums the Gaussians on a straight baseline with optional noise, Make wraps the
 * result in a QuantChromatogram, and Area gives each Gaussian's exact area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;

// Tests change the static settings and the current culture, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace PeakIntegration.Tests
{
    /// <summary>
    /// Gaussian peaks (centre, height, sigma, in minutes) on a sloped baseline, sampled every 0.01 min.
    /// </summary>
    internal static class Chromatograms
    {
        public const double Step = 0.01;

        public static (double[] x, float[] y) Trace(double[][] peaks, double end = 8.0, double noise = 0, double offset = 50, double slope = 5)
        {
            Random random = new Random(3);
            // The default end of 8.0 gives round(800) + 1 = 801 points, from 0 to 8.0 inclusive.
            int n = (int)Math.Round(end / Step) + 1;
            double[] x = new double[n];
            float[] y = new float[n];
            for (int i = 0; i < n; i++)
            {
                x[i] = i * Step;
                double v = offset + slope * x[i];
                foreach (double[] p in peaks)
                    v += p[1] * Math.Exp(-0.5 * Math.Pow((x[i] - p[0]) / p[2], 2));
                // The sum of three uniform draws minus 1.5 lies in −1.5 to 1.5, with mean 0, and
                // is scaled by the noise argument.
                v += noise * (random.NextDouble() + random.NextDouble() + random.NextDouble() - 1.5);
                y[i] = (float)v;
            }
            return (x, y);
        }

        public static QuantChromatogram Make(double[][] peaks, double end = 8.0, double noise = 0, double slope = 5)
        {
            // The baseline offset is always the default of 50, and only the slope is passed on.
            var (x, y) = Trace(peaks, end, noise, slope: slope);
            return new QuantChromatogram(x, y);
        }

        public static readonly double[][] ThreePeaks =
        {
            new[] { 2.0, 1000.0, 0.05 },
            new[] { 4.0, 500.0, 0.05 },
            new[] { 6.0, 250.0, 0.05 },
        };

        /// <summary>
        /// This is the exact Gaussian integral, height × sigma × √(2π), in intensity-minutes; for
        /// the first peak it is 1000 × 0.05 × 2.5066 ≈ 125.3.
        /// </summary>
        public static double Area(double[] p) { return p[1] * p[2] * Math.Sqrt(2 * Math.PI); }

        /// <summary>
        /// The cast throws if the list yields an item that is not an IChromPeak.
        /// </summary>
        public static List<IChromPeak> Peaks(IPeakList list) { return list.Cast<IChromPeak>().ToList(); }
    }
}
