/*
 * Checks the General integrator on the synthetic traces: apex positions, area ratios, absolute
 * area, width, symmetry, and invariance when the data is multiplied by 1000. It also checks peak
 * list filtering with hand-built lists and Integrator.GetTimeRangeFilter. The List helper builds
 * peaks from height and area pairs, and Filter applies one filter type and returns the centres of
 * the peaks the list still yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;
using Xunit;

namespace PeakIntegration.Tests
{
    public class GeneralAndFilterTests
    {
        [Fact]
        public void GeneralIntegratorFindsApexesAndRelativeAreas()
        {
            // A slope of 0 leaves a flat baseline at 50.
            QuantChromatogram chrom = Chromatograms.Make(Chromatograms.ThreePeaks, noise: 1.0, slope: 0);

            List<IChromPeak> peaks = Chromatograms.Peaks(IntegratorFactory.GetIntegrator(IntegratorType.General).FindPeaks(chrom));

            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, peaks.Select(p => Math.Round(p.CenterX, 2)));
            // Areas come back in intensity-seconds; their ratios follow the heights 4 : 2 : 1.
            Assert.InRange(peaks[0].Area / peaks[1].Area, 1.8, 2.2);
            Assert.InRange(peaks[1].Area / peaks[2].Area, 1.8, 2.2);
            // Dividing by 60 turns seconds into minutes. The bounds 0.95 and 1.06 around 125.3
            // give about 119 to 133.
            Assert.InRange(peaks[0].Area / 60, 0.95 * Chromatograms.Area(Chromatograms.ThreePeaks[0]), 1.06 * Chromatograms.Area(Chromatograms.ThreePeaks[0]));
            // Width and symmetry come from Integrator.ComputeChromMetrics: 2.355 sigma, symmetric.
            Assert.InRange(peaks[0].FullWidthAtHalfMaximum, 0.11, 0.125);
            Assert.InRange(peaks[0].Symmetry, 0.9, 1.1);

            // The thresholds are relative and the scaled data stays in the integrator's range, so
            // the same trace in a thousand times the units gives the same peaks, small ones
            // included, with a thousand times the areas.
            double[][] withSmall = { new[] { 2.0, 1000.0, 0.05 }, new[] { 4.0, 500.0, 0.05 }, new[] { 4.3, 100.0, 0.05 }, new[] { 6.0, 30.0, 0.05 } };
            // Trace is called directly so that one seeded x, y pair feeds both chromatograms, and
            // they then differ only by the factor of 1000.
            var (x, y) = Chromatograms.Trace(withSmall, noise: 1.0);
            List<IChromPeak> once = Chromatograms.Peaks(IntegratorFactory.GetIntegrator(IntegratorType.General).FindPeaks(new QuantChromatogram(x, y)));
            List<IChromPeak> scaled = Chromatograms.Peaks(IntegratorFactory.GetIntegrator(IntegratorType.General).FindPeaks(new QuantChromatogram(x, y.Select(v => v * 1000).ToArray())));
            Assert.Equal(new[] { 2.0, 4.0, 4.3, 6.0 }, scaled.Select(p => Math.Round(p.CenterX, 1)));
            // The comparer accepts a relative difference below 1e-6. Assert.Equal walks both
            // sequences, so the two peak counts must also agree.
            Assert.Equal(once.Select(p => p.Area * 1000), scaled.Select(p => p.Area), (a, b) => Math.Abs(a / b - 1) < 1e-6);
        }

        /// <summary>
        /// CenterX is the index into the flat array, so the peaks sit at 0, 2, 4 and 6. An
        /// odd-length argument throws at heightsAndAreas[i + 1].
        /// </summary>
        private static QuantChromPeakList List(params double[] heightsAndAreas)
        {
            QuantChromPeakList list = new QuantChromPeakList();
            for (int i = 0; i < heightsAndAreas.Length; i += 2)
            {
                IChromPeak p = new QuantChromPeak();
                p.CenterX = i;
                p.Height = heightsAndAreas[i];
                p.Area = heightsAndAreas[i + 1];
                list.Add(p);
            }
            return list;
        }

        /// <summary>
        /// All four thresholds get the same value, so the filter type alone decides which one
        /// applies. The result is what the list yields after FilterPeaks.
        /// </summary>
        private static double[] Filter(QuantChromPeakList list, PeakFilterType type, double threshold, int max = int.MaxValue)
        {
            PSetChromPeakFilter filter = new PSetChromPeakFilter { PeakFilter = type, MaximumPeakCount = max };
            filter.PeakHeightAbsThreshold = filter.PeakHeightPctThreshold = threshold;
            filter.PeakAreaAbsThreshold = filter.PeakAreaPctThreshold = threshold;
            ((IPeakHiding)list).FilterPeaks(filter);
            return list.Cast<IPeak>().Select(p => p.CenterX).ToArray();
        }

        [Fact]
        public void PeakListFiltersKeepPeaksAtOrAboveTheThresholdInRetentionOrder()
        {
            // height, area pairs at CenterX 0, 2, 4, 6
            Assert.Equal(new[] { 0.0, 4.0 }, Filter(List(100, 10, 20, 50, 50, 30, 49, 60), PeakFilterType.AbsoluteHeight, 50));
            // 50 percent of the tallest height, 100, is again 50, which gives the same result.
            Assert.Equal(new[] { 0.0, 4.0 }, Filter(List(100, 10, 20, 50, 50, 30, 49, 60), PeakFilterType.PercentHeight, 50));
            // Areas 10, 50, 30 and 60 against 50 keep the peaks at 2 and 6.
            Assert.Equal(new[] { 2.0, 6.0 }, Filter(List(100, 10, 20, 50, 50, 30, 49, 60), PeakFilterType.AbsoluteArea, 50));
            // 50 percent of the largest area, 60, is 30, so the areas 50, 30 and 60 stay.
            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, Filter(List(100, 10, 20, 50, 50, 30, 49, 60), PeakFilterType.PercentArea, 50));
            // The count cap keeps the tallest peaks, then the order is by retention time again.
            Assert.Equal(new[] { 0.0, 6.0 }, Filter(List(100, 10, 20, 50, 30, 30, 49, 60), PeakFilterType.AbsoluteHeight, 0, 2));
        }

        [Fact]
        public void TimeRangeFilterRestrictsOnlyWhenTheDataReachesOutsideTheWindow()
        {
            QuantChromatogram chrom = Chromatograms.Make(Chromatograms.ThreePeaks);

            // The window 4.7 to 5.5 lies inside the data's 0 to 8 min, so the collection holds
            // that one range and UseRanges is true.
            IPSetRangeCollection inside = Integrator.GetTimeRangeFilter(chrom, new MinMaxRange(4.7, 5.5));
            Assert.True(inside.UseRanges);
            Assert.Equal(1, inside.Ranges.Count);
            Assert.Equal(4.7, inside.Ranges[0].Start);
            Assert.Equal(5.5, inside.Ranges[0].End);

            // The window 0 to 30 covers all the data, so no range is kept and UseRanges is false.
            IPSetRangeCollection covering = Integrator.GetTimeRangeFilter(chrom, new MinMaxRange(0, 30));
            Assert.True(covering.Ranges.IsEmpty());
            Assert.False(covering.UseRanges);
            // Each call has its own collection: the later call leaves the earlier window alone.
            Assert.Equal(4.7, Assert.Single(inside.Ranges.Cast<IRange>()).Start);
        }
    }
}
