/*
 * Tests peak finding and its settings outside the Genie and confirming-ion paths: the TIC
 * integrator, centroid spectra, signal-to-noise, method-row settings and the learning Claire
 * integrator. Most tests build a QuantitationDataSet and add target rows through Compound. They
 * then get an integrator from a row and count or place the peaks it finds on traces from
 * Chromatograms. The signal-to-noise test recomputes each noise region on its own with RegionNoise
 * and compares the result with SNRCalculator. The Claire tests write files under a fresh temp
 * folder and briefly switch CultureInfo.CurrentCulture. MethodSetupConfig.DefaultIntegratorForLC
 * is a shared static that one test changes and then restores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.QuantAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;
using Xunit;

namespace PeakIntegration.Tests
{
    public class SignalAndMethodTests
    {
        [Fact]
        public void TicIntegratorFindsTheApexes()
        {
            // TicIntegrator is called through its explicit IFindPeaks interface with null
            // parameters.
            QuantXYData tic = Chromatograms.Make(Chromatograms.ThreePeaks, noise: 0.5);
            IPeakList peaks;
            ((IFindPeaks)new TicIntegrator()).FindPeaks(tic, null, out peaks);
            // Centers are rounded to one decimal place.
            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, peaks.Select(p => Math.Round(p.CenterX, 1)));
            // The apex slice counts once in the area.
            for (int i = 0; i < 3; i++)
                Assert.InRange(((IChromPeak)peaks[i]).Area / Chromatograms.Area(Chromatograms.ThreePeaks[i]), 0.98, 1.02);

            // A bump of 10 on a slope of 20 per minute is measured from its higher end point and
            // stays within the noise.
            QuantXYData sloped = Chromatograms.Make(Chromatograms.ThreePeaks.Append(new[] { 5.0, 10.0, 0.05 }).ToArray(), noise: 0.5, slope: 20);
            ((IFindPeaks)new TicIntegrator()).FindPeaks(sloped, null, out peaks);
            // Still only the original three centers: the bump added at 5.0 must not become a
            // fourth peak.
            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, peaks.Select(p => Math.Round(p.CenterX, 1)));
        }

        [Fact]
        public void CentroidSpectrumGivesOnePeakPerPointFiltered()
        {
            // Four centroid points with heights 500, 20, 1000 and 80, each expected to yield
            // exactly one peak.
            QuantMassSpectrum spectrum = new QuantMassSpectrum(new double[] { 100.1, 150.2, 200.3, 250.4 }, new float[] { 500, 20, 1000, 80 }, false);
            IFindPeaks finder = new QuantFindPeaksMS();
            IPeakList all, tall;
            finder.FindPeaks(spectrum, new FindPeaksMSParameters { PeakFilterParameters = new PSetChromPeakFilter() }, out all);
            // Ten percent of the tallest height of 1000 is 100, so the points of height 20 and 80
            // drop and only 100.1 and 200.3 remain.
            finder.FindPeaks(spectrum, new FindPeaksMSParameters { PeakFilterParameters = new PSetChromPeakFilter { PeakFilter = PeakFilterType.PercentHeight, PeakHeightPctThreshold = 10 } }, out tall);
            Assert.Equal(new[] { 100.1, 150.2, 200.3, 250.4 }, all.Select(p => p.CenterX));
            Assert.Equal(new[] { 100.1, 200.3 }, tall.Select(p => p.CenterX));
        }

        /// <summary>
        /// The noise of one region by the rule the test states: max - min, the RMS deviation from
        /// the mean, or max - min after removing the least-squares line.
        /// </summary>
        private static double RegionNoise(NoiseType type, double[] x, double[] y)
        {
            // RMS here is the population standard deviation, dividing by n rather than n - 1.
            if (type == NoiseType.RootMeanSquare)
                return Math.Sqrt(y.Select(v => (v - y.Average()) * (v - y.Average())).Average());
            // PeakToPeakDrift and FullPeakToPeak both remove the fitted line first; only
            // PeakToPeak uses the raw values.
            if (type != NoiseType.PeakToPeak)
            {
                double mx = x.Average(), my = y.Average();
                // Least-squares slope Σ(x-mx)(y-my) / Σ(x-mx)². For example, points (0,1), (1,3),
                // (2,5) give mx 1, my 3 and slope 4/2 = 2.
                double slope = x.Zip(y, (a, b) => (a - mx) * (b - my)).Sum() / x.Sum(a => (a - mx) * (a - mx));
                // Residuals about the fitted line through the mean point; in the example above
                // they are all 0, so the noise is 0.
                y = x.Zip(y, (a, b) => b - (my + slope * (a - mx))).ToArray();
            }
            // The spread of the values, so residuals from -2 to 3 give a noise of 5.
            return y.Max() - y.Min();
        }

        [Theory]
        [InlineData(NoiseType.PeakToPeak)]
        [InlineData(NoiseType.RootMeanSquare)]
        [InlineData(NoiseType.PeakToPeakDrift)]
        [InlineData(NoiseType.FullPeakToPeak)]
        public void SignalToNoiseIsHeightOverTheNoiseOfTheGaps(NoiseType noiseType)
        {
            // Noise of 3.0 gives each gap a measurable noise level.
            var (x, y) = Chromatograms.Trace(Chromatograms.ThreePeaks, noise: 3.0);
            // Both chromatogram classes must give the same noise and signal-to-noise.
            foreach (IChromatogram chrom in new IChromatogram[] { new QuantChromatogram(x, y), new ReaderChromatogram(x, y, 0, false) })
            {
                // The peak list is assigned first, because the regions expected below are the four
                // gaps around the three peaks.
                chrom.PeakList = IntegratorFactory.GetIntegrator(IntegratorType.Agile).FindPeaks(chrom);
                RangeCollection regions = SNRCalculator.GetNoiseRegions(chrom);

                // The test multiplies the expected RMS noise by the last argument, 3.0, and
                // expects the other noise types to ignore it.
                SNRCalculator.ComputeSignalToNoise(chrom, regions, noiseType, 3.0);

                Assert.Equal(4, regions.Count);
                // Each region takes the points whose x lies in [Start, End], both ends included.
                List<double> noises = regions.Cast<IRange>().Select(r => Enumerable.Range(0, x.Length).Where(i => x[i] >= r.Start && x[i] <= r.End))
                    .Select(idx => RegionNoise(noiseType, idx.Select(i => x[i]).ToArray(), idx.Select(i => (double)y[i]).ToArray())).ToList();
                // FullPeakToPeak averages the region noises and the others take the largest: for
                // noises 8, 10, 9 and 11 that is 9.5 against 11.
                double noise = noiseType == NoiseType.FullPeakToPeak ? noises.Average() : noises.Max();
                if (noiseType == NoiseType.RootMeanSquare) noise *= 3.0;
                Assert.Equal(noise, ((NoiseResult)chrom.NoiseResult).NoiseValue, 2);
                foreach (IChromPeak peak in chrom.PeakList)
                    Assert.Equal(peak.Height / noise, peak.SignalToNoise, 3);
            }
        }

        /// <summary>
        /// Builds a target row and adds it to the method.
        /// </summary>
        private static QuantitationDataSet.TargetCompoundRow Compound(QuantitationDataSet method, string integrator, Action<QuantitationDataSet.TargetCompoundRow> set = null)
        {
            QuantitationDataSet.TargetCompoundRow row = method.TargetCompound.NewTargetCompoundRow();
            // The ID is the row count plus one, read before the row is added, so successive calls
            // get 1, 2, 3.
            row.CompoundID = method.TargetCompound.Rows.Count + 1;
            // A null integrator leaves the column unset, so the row falls back to whatever the
            // factory does with no name.
            if (integrator != null) row.Integrator = integrator;
            // The caller's settings are applied before the row joins the table.
            set?.Invoke(row);
            method.TargetCompound.AddTargetCompoundRow(row);
            return row;
        }

        /// <summary>
        /// Heights 800, 600 and 100 at 3, 5 and 7 minutes, in the same center, height, sigma layout
        /// as ThreePeaks.
        /// </summary>
        private static readonly double[][] PeaksAt357 = { new[] { 3.0, 800.0, 0.05 }, new[] { 5.0, 600.0, 0.05 }, new[] { 7.0, 100.0, 0.05 } };

        [Fact]
        public void CompoundRowRetentionWindowKeepsOnlyItsPeak()
        {
            QuantitationDataSet method = new QuantitationDataSet();
            // A window of 5.0 - 0.3 to 5.0 + 0.3, that is 4.7 to 5.3, contains only the middle
            // peak.
            var row = Compound(method, "ConfirmingIonIntegrator_LC", r => { r.RetentionTime = 5.0; r.LeftRetentionTimeDelta = 0.3; r.RightRetentionTimeDelta = 0.3; });

            List<IChromPeak> peaks = Chromatograms.Peaks(IntegratorFactory.GetIntegrator(row).FindPeaks(Chromatograms.Make(PeaksAt357)));

            Assert.Equal(5.0, Assert.Single(peaks).CenterX, 2);
        }

        [Fact]
        public void RowPeakFiltersFallBackFromQualifierToCompoundToDefaults()
        {
            QuantitationDataSet method = new QuantitationDataSet();
            // Twenty percent of the tallest height of 800 is 160, so the peak of 100 at 7 minutes
            // is dropped.
            var filtered = Compound(method, "Agile", r => { r.PeakFilterThreshold = "PercentHeight"; r.PeakFilterThresholdValue = 20; });
            var plain = Compound(method, "Agile");
            // The qualifier has no filter of its own and belongs to the filtered compound, so it
            // is expected to inherit that compound's 20 percent rule.
            var qualifier = method.TargetQualifier.NewTargetQualifierRow();
            qualifier.QualifierID = 1;
            qualifier.CompoundID = filtered.CompoundID;
            method.TargetQualifier.AddTargetQualifierRow(qualifier);
            QuantChromatogram chrom = Chromatograms.Make(PeaksAt357);

            Assert.Equal(2, IntegratorFactory.GetIntegrator(filtered).FindPeaks(chrom).Count);
            Assert.Equal(2, IntegratorFactory.GetIntegrator(qualifier).FindPeaks(chrom).Count);
            // A compound with no filter uses the defaults and keeps all three peaks.
            Assert.Equal(3, IntegratorFactory.GetIntegrator(plain).FindPeaks(chrom).Count);
        }

        [Fact]
        public void PeakFilterRules()
        {
            QuantitationDataSet method = new QuantitationDataSet();
            // Passing null as the integrator leaves these rows for GetPeakFilterParameters alone;
            // no peaks are found.
            var counted = Compound(method, null, r => { r.PeakFilterThreshold = "9"; r.PeakFilterThresholdValue = 5; r.ThresholdNumberOfPeaks = 2; });
            var byArea = Compound(method, null, r => { r.PeakFilterThreshold = "AbsoluteArea"; r.PeakFilterThresholdValue = 5; });
            var bad = Compound(method, null, r => { r.PeakFilterThreshold = "Tallest"; r.PeakFilterThresholdValue = 5; });

            IPSetPeakFilter filter = Integrator.GetPeakFilterParameters(counted);
            // 9 is AbsoluteHeight (8) with bit 0, the maximum-count flag.
            Assert.Equal(5, filter.PeakHeightAbsThreshold);
            Assert.Equal(2, filter.MaximumPeakCount);
            Assert.True(filter.FilterOnHeight);
            // Each call builds its own filter: an area filter with no count flag has no count
            // limit and does not filter on height, and the earlier filter keeps its count.
            IPSetPeakFilter area = Integrator.GetPeakFilterParameters(byArea);
            Assert.Equal(5, area.PeakAreaAbsThreshold);
            Assert.Equal(int.MaxValue, area.MaximumPeakCount);
            Assert.False(area.FilterOnHeight);
            Assert.Equal(2, filter.MaximumPeakCount);
            // "Tallest" is not a filter name, so building the filter throws.
            Assert.Throws<ArgumentException>(() => Integrator.GetPeakFilterParameters(bad));
        }

        [Fact]
        public void RowSettingsReachTheIntegrator()
        {
            QuantitationDataSet method = new QuantitationDataSet();
            // A Gaussian kernel 41 points wide.
            var smoothed = Compound(method, "Agile", r => { r.Smoothing = "Gaussian"; r.SmoothingFunctionWidth = 41; });
            // Two close peaks merge under a 41-point kernel.
            QuantChromatogram chrom = Chromatograms.Make(new[] { new[] { 3.0, 500.0, 0.05 }, new[] { 3.25, 500.0, 0.05 } });
            Assert.Single(IntegratorFactory.GetIntegrator(smoothed).FindPeaks(chrom));
            // With smoothing set to None, the same pair of peaks stays apart.
            Assert.Equal(2, IntegratorFactory.GetIntegrator(Compound(method, "Agile", r => r.Smoothing = "None")).FindPeaks(chrom).Count);

            // DefaultIntegratorForLC is a shared static, saved here and restored at the end.
            string saved = MethodSetupConfig.DefaultIntegratorForLC;
            // An unknown name falls back to the General integrator.
            MethodSetupConfig.DefaultIntegratorForLC = "NoSuchIntegrator";
            Assert.Equal(IntegratorType.General, Integrator.DefaultIntegratorTypeForLC);
            MethodSetupConfig.DefaultIntegratorForLC = "Agile";
            Assert.Equal(IntegratorType.Agile, Integrator.DefaultIntegratorTypeForLC);
            MethodSetupConfig.DefaultIntegratorForLC = saved;
        }

        [Fact]
        public void ClaireFindsPeaksAndLearnsTheUsersLimits()
        {
            // A unique folder per run, so result files from other runs cannot interfere.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "claire-" + Guid.NewGuid())).FullName;
            var (x, y) = Chromatograms.Trace(Chromatograms.ThreePeaks, noise: 1.0);
            // The folder goes in with the trace, and the learning steps below produce a result
            // file whose existence is checked.
            QuantChromatogram chrom = new QuantChromatogram(x, y, folder);
            List<IChromPeak> auto = Chromatograms.Peaks(IntegratorFactory.GetIntegrator(IntegratorType.Claire).FindPeaks(chrom));
            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, auto.Select(p => Math.Round(p.CenterX, 2)));

            QuantitationDataSet method = new QuantitationDataSet();
            var row = Compound(method, "Claire");
            PFIWrapper wrapper = new PFIWrapper();
            // The user widens the 4-minute peak by 0.1 min on each side, twice.
            MinMaxRange limits = new MinMaxRange(auto[1].StartX - 0.1, auto[1].EndX + 0.1);
            // After the first manual result, learning is not yet complete and a result file
            // exists.
            PSetClaireIntegrator halfLearned = wrapper.ProcessManualIntegrationResultForClaire(row, chrom, limits);
            Assert.False(halfLearned.IsLearnCompleted);
            Assert.True(File.Exists(halfLearned.ManualIntegrationResultFilePath));
            // Written under one culture, the X range reads back the same under another.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            // The XML is written under German culture, where the decimal separator is a comma.
            row.IntegrationParameters = halfLearned.WriteXML();
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            PSetClaireIntegrator read = new PSetClaireIntegrator();
            read.ReadXML(row.IntegrationParameters);
            Assert.Equal(halfLearned.XStart, read.XStart);
            Assert.Equal(halfLearned.XEnd, read.XEnd);
            // A second manual result with the same limits completes learning and removes the
            // interim file.
            PSetClaireIntegrator learned = wrapper.ProcessManualIntegrationResultForClaire(row, chrom, limits);
            Assert.True(learned.IsLearnCompleted);
            Assert.False(File.Exists(halfLearned.ManualIntegrationResultFilePath));

            row.IntegrationParameters = learned.WriteXML();
            // The learned bias widens every peak by 0.1 on each side, not only the 4-minute peak
            // the user adjusted.
            List<IChromPeak> biased = Chromatograms.Peaks(IntegratorFactory.GetIntegrator(row).FindPeaks(chrom));
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(auto[i].StartX - 0.1, biased[i].StartX, 2);
                Assert.Equal(auto[i].EndX + 0.1, biased[i].EndX, 2);
            }
            // Rows naming another integrator, and null limits, are both refused.
            Assert.Throws<ArgumentException>(() => wrapper.ProcessManualIntegrationResultForClaire(Compound(method, "Agile"), chrom, limits));
            Assert.Throws<ArgumentException>(() => wrapper.ProcessManualIntegrationResultForClaire(row, chrom, null));

            // A saved result naming a type that is not this library's is refused unread.
            string foreign = Path.Combine(folder, "foreign.bin");
            using (FileStream stream = File.Create(foreign))
                new BinaryFormatter().Serialize(stream, new List<int> { 1 });
            // Parameters pointing at that file, with an X range of 1.0 to 2.0.
            row.IntegrationParameters = new PSetClaireIntegrator(foreign, 1.0, 2.0).WriteXML();
            Assert.Throws<SerializationException>(() => wrapper.ProcessManualIntegrationResultForClaire(row, chrom, limits));

            // With no parameters the wrapper finds the peaks unbiased.
            IPeakList plain;
            ((IFindPeaks)new PFIWrapper()).FindPeaks(chrom, null, out plain);
            // Unbiased starts must match the first automatic run exactly.
            Assert.Equal(auto.Select(p => p.StartX), Chromatograms.Peaks(plain).Select(p => p.StartX));
        }

        [Fact]
        public void ClaireOnAnEmptyChromatogramReportsError4()
        {
            // A chromatogram with no points at all.
            IChromPeakList list = IntegratorFactory.GetIntegrator(IntegratorType.Claire).FindPeaks(new QuantChromatogram(new double[0], new float[0]));
            // Claire reports error code 4 with a plain-text message instead of throwing.
            Assert.Equal(4, ((ILastOperation)list).LastError);
            Assert.Equal("The chromatogram did not contain any data points", ((ILastOperation)list).LastErrorMessage);
        }
    }
}
