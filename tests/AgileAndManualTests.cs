/*
 * These tests run the Agile and GenieIntegrator finders on the synthetic traces from Chromatograms
 * and check apex, area, width, symmetry, status flags, segment and kernel settings, filtering and
 * manual integration. Integrators come either from IntegratorFactory or from direct construction,
 * and results are read back as IChromPeak or IMsMsChromPeak. AreaAboveLine is the reference for
 * manual integration: a trapezoid sum of the trace above the drawn line. One test changes static
 * QuantitationConfig filter settings and resets them in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.AgileIntegrator;
using Agilent.MassSpectrometry.DataAnalysis.QuantAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;
using Xunit;

namespace PeakIntegration.Tests
{
    public class AgileAndManualTests
    {
        [Fact]
        public void AgileIntegratorMeasuresApexAreaWidthAndSymmetry()
        {
            // The noise comes from Random with a fixed seed, so every run sees the same noisy
            // trace.
            QuantChromatogram chrom = Chromatograms.Make(Chromatograms.ThreePeaks, noise: 1.0);

            IChromPeakList list = IntegratorFactory.GetIntegrator(IntegratorType.Agile).FindPeaks(chrom);
            List<IChromPeak> peaks = Chromatograms.Peaks(list);

            Assert.IsType<QuantChromPeakList>(list);
            Assert.All(peaks, p => Assert.IsType<QuantMsMsChromPeak>(p));
            Assert.Equal(3, peaks.Count);
            for (int i = 0; i < 3; i++)
            {
                double[] known = Chromatograms.ThreePeaks[i];
                // Precision 2 compares the centres after rounding to two decimals. Agile areas are
                // compared directly with the Gaussian area in intensity-minutes, for example 1000
                // × 0.05 × 2.5066 ≈ 125.3 for the first peak; the GenieIntegrator tests divide by
                // 60 first.
                Assert.Equal(known[0], peaks[i].CenterX, 2);
                // within 4 percent of the Gaussian's area, 3 percent of 2.355 sigma, symmetry 1 +- 0.1
                Assert.InRange(peaks[i].Area / Chromatograms.Area(known), 0.96, 1.04);
                // 2.3548 sigma is the half-height width of a Gaussian, so for sigma 0.05 the
                // expected width is about 0.118 min.
                Assert.InRange(peaks[i].FullWidthAtHalfMaximum / (2.3548 * known[2]), 0.97, 1.03);
                Assert.InRange(peaks[i].Symmetry, 0.9, 1.1);
            }
        }

        [Fact]
        public void AgileFlagsAPeakBelowTheMinimumAreaAsAnError()
        {
            // The second peak's Gaussian area is about 1.0 (8 × 0.05 × 2.5066), against about 125
            // for the first; the test expects it to stay in the list and be flagged, not dropped.
            QuantChromatogram chrom = Chromatograms.Make(new[] { new[] { 2.0, 1000.0, 0.05 }, new[] { 5.0, 8.0, 0.05 } });

            // The cast to IMsMsChromPeak exposes PeakStatus and PeakError; it throws if the list
            // yields any other peak type.
            List<IMsMsChromPeak> peaks = new AgileIntegrator().FindPeaks(chrom).Cast<IMsMsChromPeak>().ToList();

            Assert.Equal(2, peaks.Count);
            Assert.Equal(PeakStatus.Success, peaks[0].PeakStatus);
            Assert.Equal(PeakErrorFlags.None, peaks[0].PeakError);
            Assert.Equal(PeakStatus.Error, peaks[1].PeakStatus);
            Assert.Equal(PeakErrorFlags.AreaLess, peaks[1].PeakError);
        }

        [Fact]
        public void AgileTimeSegmentsAndKernelChangeThePeaks()
        {
            // Two peaks close together: a segment boundary between them and a wide smoothing kernel
            // both change what is found.
            QuantChromatogram chrom = Chromatograms.Make(new[] { new[] { 3.0, 500.0, 0.05 }, new[] { 3.25, 500.0, 0.05 } });
            IFindPeaks finder = new AgileWrapper();
            // A new PSetChromPeakFilter is assigned before each call, so no two runs share a
            // filter object.
            Func<AgileParameters, List<IChromPeak>> run = parameters =>
            {
                ((IFindPeaksParameters)parameters).PeakFilterParameters = new PSetChromPeakFilter();
                IPeakList list;
                finder.FindPeaks(chrom, parameters, out list);
                return Chromatograms.Peaks(list);
            };

            Assert.Equal(2, run(new AgileParameters()).Count);
            // The boundary at 3.1 lies between the apexes at 3.0 and 3.25, and the asserts require
            // each peak to stay on its own side of it.
            List<IChromPeak> segmented = run(new AgileParameters(new[] { 3.1 }));
            Assert.Equal(2, segmented.Count);
            Assert.True(segmented[0].EndX < 3.1 && segmented[1].StartX >= 3.1);
            Assert.True(segmented[0].EndX < run(new AgileParameters())[0].EndX);
            // With no boundaries and 41 as the second argument (the wide kernel named above), the
            // two apexes 0.25 min apart come back as one peak.
            Assert.Single(run(new AgileParameters(new double[0], 41)));
        }

        [Fact]
        public void AgilePeakFilterHidesTheSmallPeak()
        {
            // At 30 percent height, the 250 peak (25 percent of the 1000 peak) falls below the
            // threshold, and the 500 peak (50 percent) stays.
            QuantitationConfig.PeakFilterThreshold = "PercentHeight";
            QuantitationConfig.PeakFilterThresholdValue = 30;
            try
            {
                List<IChromPeak> peaks = Chromatograms.Peaks(new AgileIntegrator().FindPeaks(Chromatograms.Make(Chromatograms.ThreePeaks)));
                Assert.Equal(new[] { 2.0, 4.0 }, peaks.Select(p => Math.Round(p.CenterX, 2)));
            }
            finally
            {
                // The settings are static, so they are put back even when an assertion fails;
                // otherwise they would carry into the tests that run after.
                QuantitationConfig.PeakFilterThreshold = "AbsoluteHeight";
                QuantitationConfig.PeakFilterThresholdValue = 0;
            }
        }

        /// <summary>
        /// The result is intensity × minutes and is negative where the trace lies below the line.
        /// </summary>
        private static double AreaAboveLine(QuantChromatogram chrom, double x1, double y1, double x2, double y2)
        {
            double[] x = chrom.GetXArray(false);
            float[] y = chrom.GetYArray(false);
            double area = 0;
            // Returns the trace height at point i minus the line's value there, linearly
            // interpolated between (x1, y1) and (x2, y2).
            Func<int, double> above = i => y[i] - (y1 + (y2 - y1) * (x[i] - x1) / (x2 - x1));
            // An interval counts only when both of its ends lie inside [x1, x2]. The 1e-9 slack
            // keeps grid points such as 3.8 (built as 380 × 0.01) from being lost to rounding.
            for (int i = 1; i < x.Length; i++)
                if (x[i - 1] >= x1 - 1e-9 && x[i] <= x2 + 1e-9)
                    area += (above(i - 1) + above(i)) / 2 * (x[i] - x[i - 1]);
            return area;
        }

        [Fact]
        public void AgileManualIntegrationReplacesTheOverlappedPeak()
        {
            // The drawn line from (3.8, 70) to (4.3, 72) runs close to the true baseline. At 4.0
            // the baseline is 70 (offset 50 + slope 5 × 4).
            QuantChromatogram chrom = Chromatograms.Make(Chromatograms.ThreePeaks, noise: 1.0);
            IIntegrator integrator = IntegratorFactory.GetIntegrator(IntegratorType.Agile);
            IChromPeakList list = integrator.FindPeaks(chrom);

            // The list is passed by ref, so the manual peak takes the place of the automatic peak
            // at 4.0 inside it.
            IChromPeak peak = integrator.ManualIntegrate(chrom, 3.8, 70, 4.3, 72, ref list);

            // Precision 6 means the Agile manual area matches the trapezoid sum above the same
            // line, in minutes.
            Assert.Equal(AreaAboveLine(chrom, 3.8, 70, 4.3, 72), peak.Area, 6);
            List<IChromPeak> peaks = Chromatograms.Peaks(list);
            Assert.Equal(3, peaks.Count);
            // The peak list stays at three peaks in retention order, and the returned object
            // itself sits in the middle slot.
            Assert.Same(peak, peaks[1]);
            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, peaks.Select(p => Math.Round(p.CenterX, 2)));
            Assert.Equal(PeakStatus.Success, ((IMsMsChromPeak)peak).PeakStatus);
        }

        [Fact]
        public void ManualLineAboveTheApexIsFlagged()
        {
            QuantChromatogram chrom = Chromatograms.Make(Chromatograms.ThreePeaks);
            AgileIntegrator integrator = new AgileIntegrator();
            IChromPeakList list = integrator.FindPeaks(chrom);
            // The line starts at 400, above the apex of about 330 (50 + 5 × 6 + 250), and the test
            // expects StartApex for that.
            IMsMsChromPeak peak = (IMsMsChromPeak)integrator.ManualIntegrate(chrom, 5.8, 400, 6.2, 80, ref list);
            Assert.Equal(PeakErrorFlags.StartApex, peak.PeakError);
            Assert.Equal(PeakStatus.Error, peak.PeakStatus);
        }

        [Fact]
        public void MsManualIntegrationThroughTheRteAlgorithm()
        {
            QuantChromatogram chrom = Chromatograms.Make(Chromatograms.ThreePeaks, noise: 1.0);
            IIntegrator integrator = IntegratorFactory.GetIntegrator(IntegratorType.GenieIntegrator_GC);
            IChromPeakList list = integrator.FindPeaks(chrom);

            // The same line as in the Agile test; here only a 2 percent match is required, after
            // converting seconds to minutes.
            IChromPeak peak = integrator.ManualIntegrate(chrom, 3.8, 70, 4.3, 72, ref list);

            // The RTE area is in intensity-seconds.
            Assert.InRange(peak.Area / 60 / AreaAboveLine(chrom, 3.8, 70, 4.3, 72), 0.98, 1.02);
            List<IChromPeak> peaks = Chromatograms.Peaks(list);
            Assert.Equal(3, peaks.Count);
            Assert.Same(peak, peaks[1]);
            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, peaks.Select(p => Math.Round(p.CenterX, 2)));
        }

        [Fact]
        public void MsManualIntegrationOfADipNegatesTheData()
        {
            // No point rises above a line drawn over the baseline, so the data is negated and the
            // dip between line and trace is integrated; the baseline keeps the drawn values.
            QuantChromatogram chrom = Chromatograms.Make(Chromatograms.ThreePeaks);
            IChromPeakList list = null;
            // Null goes in through ref. Between 2.8 and 3.2 the trace is about 64 to 66, so the
            // line at 90 gives AreaAboveLine ≈ −(90 − 65) × 0.4 = −10 and an expected area near
            // 600 intensity-seconds.
            IChromPeak peak = IntegratorFactory.GetIntegrator(IntegratorType.GenieIntegrator_LC).ManualIntegrate(chrom, 2.8, 90, 3.2, 90, ref list);

            Assert.InRange(peak.Area / 60 / -AreaAboveLine(chrom, 2.8, 90, 3.2, 90), 0.97, 1.03);
            // Precision 0 compares after rounding to whole units.
            Assert.Equal(90, peak.StartBaselineY, 0);
            // The list the finder made for the peak comes back through ref.
            Assert.Same(peak, Assert.Single(list));
        }
    }
}
