/*
 * Checks the confirming-ion and Genie integrators built by IntegratorFactory against synthetic
 * traces from Chromatograms, whose peak rows are read here as center, height and Gaussian sigma.
 * Each test builds a trace, gets an integrator by type or from a method row, calls FindPeaks, and
 * checks positions, areas, widths and baselines, or the error the returned list reports through
 * ILastOperation. The Genie parameter tests pass settings as XML strings and check caching,
 * defaults on bad input, culture-independent reading, and the comparison and difference helpers.
 * One test switches CultureInfo.CurrentCulture and sets it back to the invariant culture before
 * asserting.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;
using Xunit;

namespace PeakIntegration.Tests
{
    public class MsMsAndGenieTests
    {
        /// <summary>
        /// The confirming-ion types are expected to draw a flat baseline at the mean of a peak's
        /// two end heights, and the Genie types a baseline through the end points themselves;
        /// curved selects which of the two the assertions expect.
        /// </summary>
        [Theory]
        [InlineData(IntegratorType.ConfirmingIonIntegrator_GC, false)]
        [InlineData(IntegratorType.ConfirmingIonIntegrator_LC, false)]
        [InlineData(IntegratorType.OriginalConfirmingIonIntegrator, false)]
        [InlineData(IntegratorType.GenieIntegrator_GC, true)]
        [InlineData(IntegratorType.GenieIntegrator_LC, true)]
        public void MsIntegratorsFindPeaksAboveTheirBaseline(IntegratorType type, bool curved)
        {
            // Three peaks with unit noise; each row of ThreePeaks is read below as center, height
            // and sigma.
            QuantChromatogram chrom = Chromatograms.Make(Chromatograms.ThreePeaks, noise: 1.0);

            // Peaks turns the returned list into an indexable List<IChromPeak> in time order.
            List<IChromPeak> peaks = Chromatograms.Peaks(IntegratorFactory.GetIntegrator(type).FindPeaks(chrom));

            // A split or merged peak fails here, before the per-peak checks index into the list.
            Assert.Equal(3, peaks.Count);
            for (int i = 0; i < 3; i++)
            {
                double[] known = Chromatograms.ThreePeaks[i];
                // The apex must lie within one sample step of the true center, so a center of 2.0
                // accepts 2.0 - Step up to 2.0 + Step.
                Assert.InRange(peaks[i].CenterX, known[0] - Chromatograms.Step, known[0] + Chromatograms.Step);
                // areas in intensity-seconds, within 3 percent
                Assert.InRange(peaks[i].Area / 60 / Chromatograms.Area(known), 0.97, 1.03);
                // A flat baseline sits at the mean of the end heights: ends at 10 and 14 put it at
                // 12 at both ends.
                double flat = (peaks[i].StartY + peaks[i].EndY) / 2;
                // Compared to three decimal places.
                Assert.Equal(curved ? peaks[i].StartY : flat, peaks[i].StartBaselineY, 3);
                Assert.Equal(curved ? peaks[i].EndY : flat, peaks[i].EndBaselineY, 3);
                // the width at half height, converted to minutes with the positions
                Assert.InRange(peaks[i].Width / (2.3548 * known[2]), 0.97, 1.03);
            }
        }

        /// <summary>
        /// The same trace goes through a ReaderChromatogram to both an MS/MS integrator and Agile.
        /// The MS/MS result must be a ChromPeakList&lt;MsMsChromPeak&gt;. The Agile result must be
        /// a ChromPeakList&lt;ChromPeak&gt; whose items are nonetheless all MsMsChromPeak.
        /// </summary>
        [Fact]
        public void ReaderFormatChromatogramsGetTheReaderFinderAndLists()
        {
            var (x, y) = Chromatograms.Trace(Chromatograms.ThreePeaks, noise: 1.0);
            ReaderChromatogram chrom = new ReaderChromatogram(x, y, 0, false);

            IChromPeakList msms = IntegratorFactory.GetIntegrator(IntegratorType.ConfirmingIonIntegrator_LC).FindPeaks(chrom);
            IChromPeakList agile = IntegratorFactory.GetIntegrator(IntegratorType.Agile).FindPeaks(chrom);

            Assert.IsType<ChromPeakList<MsMsChromPeak>>(msms);
            // Centers are rounded to two decimals, so sampling jitter does not affect the
            // comparison.
            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, msms.Select(p => Math.Round(p.CenterX, 2)));
            Assert.IsType<ChromPeakList<ChromPeak>>(agile);
            Assert.All(agile, p => Assert.IsType<MsMsChromPeak>(p));
            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, agile.Select(p => Math.Round(p.CenterX, 2)));
        }

        [Fact]
        public void TooFewPointsGiveAnEmptyListWithTheMessage()
        {
            // Five points forming one clean triangle are still too few for the MS/MS finder, which
            // should return an empty list that carries the insufficient-points code.
            QuantChromatogram chrom = new QuantChromatogram(new double[] { 1, 2, 3, 4, 5 }, new float[] { 1, 5, 9, 5, 1 });

            IChromPeakList list = IntegratorFactory.GetIntegrator(IntegratorType.ConfirmingIonIntegrator_LC).FindPeaks(chrom);

            Assert.Empty(list);
            Assert.Equal((int)FindPeaksMsMsChromError.INSUFFICENT_POINTS, ((ILastOperation)list).LastError);
            Assert.Equal(string.Format("processing_data.the_integration_algorithm_couldn_t_be_applied_to", 5), ((ILastOperation)list).LastErrorMessage);
        }

        [Fact]
        public void FlatTraceHasInsufficientSignal()
        {
            // A trace with no peaks and no slope, only noise; Genie is expected to return an empty
            // list whose message is the insufficient-signal key.
            QuantChromatogram chrom = Chromatograms.Make(new double[0][], noise: 1.0, slope: 0);
            IChromPeakList list = IntegratorFactory.GetIntegrator(IntegratorType.GenieIntegrator_LC).FindPeaks(chrom);
            Assert.Empty(list);
            Assert.Equal("processing_data.signal_values_insufficient_to_process", ((ILastOperation)list).LastErrorMessage);
        }

        [Fact]
        public void MixedScanChromatogramIsRefusedUnlessCycleSummed()
        {
            // With the scan-type filter set to mixed CID/MRM, the General integrator must throw
            // rather than return peaks.
            QuantChromatogram chrom = Chromatograms.Make(Chromatograms.ThreePeaks);
            chrom.ChromFilter.MSScanTypeFilter = MSScanType.CIDorMRM_Mixed;
            Assert.Throws<ArgumentException>(() => IntegratorFactory.GetIntegrator(IntegratorType.General).FindPeaks(chrom));

            var (x, y) = Chromatograms.Trace(Chromatograms.ThreePeaks);
            // The MS/MS peak finder, called directly with default parameters and a mixed reader
            // chromatogram, must throw as well.
            Assert.Throws<ArgumentException>(() => IntegratorFactory.GetIntegrator(IntegratorType.ConfirmingIonIntegrator_GC)
                .PeakFinder.FindPeaks(new ReaderChromatogram(x, y, MSScanType.CIDorMRM_Mixed, false), new FindPeaksMsMsChromParameters(), out _));
            // Passing true as the last ReaderChromatogram argument is the cycle-summed case, which
            // IsIntegrateableChromatogram accepts.
            Assert.True(QuantMsMsIntBase.IsIntegrateableChromatogram(new ReaderChromatogram(x, y, MSScanType.CIDorMRM_Mixed, true)));
        }

        /// <summary>
        /// With these Genie settings the smallest of the three peaks is expected to drop out,
        /// leaving only the peaks at 2.0 and 4.0.
        /// </summary>
        private const string SmallPeakRejected =
            "<PSetGenieIntegrator><Parameters><Parameter id=\"InitialAreaReject\"><Value>0.04</Value></Parameter>" +
            "<Parameter id=\"InitialPeakWidth\"><Value>0.005</Value></Parameter></Parameters></PSetGenieIntegrator>";

        [Fact]
        public void GenieFindsPeaksAndItsParametersDropTheSmallOne()
        {
            QuantChromatogram chrom = Chromatograms.Make(Chromatograms.ThreePeaks, noise: 1.0);

            // Genie with default parameters, for comparison with the row-configured instance
            // below.
            List<IChromPeak> all = Chromatograms.Peaks(IntegratorFactory.GetIntegrator(IntegratorType.Genie).FindPeaks(chrom));
            QuantitationDataSet method = new QuantitationDataSet();
            QuantitationDataSet.TargetCompoundRow row = method.TargetCompound.NewTargetCompoundRow();
            row.CompoundID = 1;
            row.Integrator = "Genie";
            row.IntegrationParameters = SmallPeakRejected;
            method.TargetCompound.AddTargetCompoundRow(row);
            // GetIntegrator(row) takes both the integrator name and the IntegrationParameters XML
            // from the row.
            IIntegrator fromRow = IntegratorFactory.GetIntegrator(row);
            List<IChromPeak> large = Chromatograms.Peaks(fromRow.FindPeaks(chrom));

            Assert.Equal(new[] { 2.0, 4.0, 6.0 }, all.Select(p => Math.Round(p.CenterX, 2)));
            // Unlike the confirming-ion test, the Genie area is not divided by 60; it is compared
            // directly with Chromatograms.Area, to within 4 percent.
            Assert.InRange(all[0].Area / Chromatograms.Area(Chromatograms.ThreePeaks[0]), 0.96, 1.04);
            // 2.3548 converts a Gaussian sigma to its full width at half maximum, so sigma 0.05
            // expects a width of about 0.1177.
            Assert.InRange(all[0].FullWidthAtHalfMaximum / (2.3548 * 0.05), 0.97, 1.03);
            Assert.Equal(0.04, ((IPSetGenieIntegrator)fromRow.Parameters).InitialAreaReject);
            Assert.Equal(new[] { 2.0, 4.0 }, large.Select(p => Math.Round(p.CenterX, 2)));
        }

        /// <summary>
        /// The threshold is formatted with the current culture, so the strings a, b and c are built
        /// before the test switches to German.
        /// </summary>
        private static string Genie(double threshold, params string[] events)
        {
            return "<PSetGenieIntegrator><Parameters><Parameter id=\"InitialThreshold\"><Value>" + threshold + "</Value></Parameter>" +
                "<Parameter id=\"TimedEvents\">" + string.Concat(events) + "</Parameter></Parameters></PSetGenieIntegrator>";
        }

        [Fact]
        public void GenieParameterStringHelpers()
        {
            GenieIntegrator genie = new GenieIntegrator();
            string a = Genie(0.05, "<TimedEvent Code=\"Threshold\" Time=\"3\" Value=\"0.2\"/>");
            string b = Genie(0.07, "<TimedEvent Code=\"Threshold\" Time=\"3\" Value=\"0.2\"/>");
            string c = Genie(0.05, "<TimedEvent Code=\"AreaReject\" Time=\"3\" Value=\"0.2\"/>");

            genie.ParseIntegratorParameters(a);
            // Parsing the same string again returns the same cached object, not a new one.
            Assert.Same(genie.ParseIntegratorParameters(a), genie.ParseIntegratorParameters(a));
            Assert.Equal(0.05, genie.ParseIntegratorParameters(a).InitialThreshold);
            Assert.Equal(0.2, genie.ParseIntegratorParameters(a).TimedEvents[0].Value);
            // Null, empty and malformed XML all fall back to the default threshold of 0.01 instead
            // of throwing.
            Assert.Equal(0.01, genie.ParseIntegratorParameters(null).InitialThreshold);
            Assert.Equal(0.01, genie.ParseIntegratorParameters("").InitialThreshold);
            Assert.Equal(0.01, genie.ParseIntegratorParameters("<PSetGenieIntegrator><oops").InitialThreshold);
            // Stored values read the same whatever the machine's culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            IPSetGenieIntegrator underGerman = GenieIntegrator.CreateFromXML(a);
            // The culture is restored before the asserts, so a failing assert does not leave
            // German formatting in place for later tests.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Assert.Equal(0.05, underGerman.InitialThreshold);
            Assert.Equal(0.2, underGerman.TimedEvents[0].Value);

            // A trailing space does not count as a difference; a and b differ only in threshold,
            // and a and c only in the event code.
            Assert.True(GenieIntegrator.AreParametersEqual(a, Genie(0.05, "<TimedEvent Code=\"Threshold\" Time=\"3\" Value=\"0.2\"/>") + " "));
            Assert.False(GenieIntegrator.AreParametersEqual(a, b));
            Assert.False(GenieIntegrator.AreParametersEqual(a, c));

            Dictionary<string, object[]> threshold = GenieIntegrator.GetGenieParamDifference(a, b);
            // Each differing parameter maps to a pair of its first and second values, here 0.05
            // and 0.07.
            Assert.Equal(new object[] { 0.05, 0.07 }, Assert.Single(threshold).Value);
            Dictionary<string, object[]> events = GenieIntegrator.GetGenieParamDifference(a, c);
            // Timed events are compared as one entry under the key shown, and each value lists the
            // event codes.
            Assert.Equal("<timedevents>{0}</timedevents>", Assert.Single(events).Key);
            Assert.Equal(new object[] { "<timedevent>Threshold</timedevent>", "<timedevent>AreaReject</timedevent>" }, events.Single().Value);

            string condensed = GenieIntegrator.GetCondensedParameterString(a);
            // Condensed form: key=value pairs joined by ", ", with the timed events last in
            // brackets.
            Assert.EndsWith(", <timedevents>{0}</timedevents>=[<timedevent>Threshold</timedevent>]", condensed);
            Assert.Contains("=0.05, ", condensed);
        }
    }
}
