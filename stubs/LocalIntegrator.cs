// Stand-in for the outside local-integrator engine (the Agile integrator's peak finder). A small
// working replacement written from its callers (AgileWrapper, Integrator): it smooths, picks peaks
// with the shared stand-in picker, draws a straight baseline under each and fills the peaks the
// caller's provider makes.
using System;
using System.Collections.Generic;

namespace Agilent.MassSpectrometry.DataAnalysis.AgileIntegrator
{
    [Flags]
    public enum AgilePeakStatus
    {
        Good = 0,
        AreaLessThanMinimum = 1,
        RightBaselineExceedsApex = 2,
        LeftBaselineExceedsApex = 4,
        BaselinesOverlap = 8,
        InnerInvalid = 16,
        OuterInvalid = 32
    }

    public interface IPeakListProvider
    {
        IPeakList MakeChromPeakList();
        IMsMsChromPeak MakeChromPeak();
    }

    public class LocalIntegrator
    {
        /// <summary>
        /// A peak whose area is below this part of the largest area in the trace is flagged.
        /// </summary>
        internal const double MINIMUM_AREA_FRACTION = 0.01;

        /// <summary>
        /// Each time segment is searched on its own; a peak must rise five noise deviations (and
        /// half a percent of the trace's range) above the minima beside it.
        /// </summary>
        public IPeakList FindPeaks(double[] xArray, float[] yArray, double[] timeSegments, int smoothingKernelSize, IPeakListProvider provider)
        {
            double[] y = StandInPeakPicker.ToDouble(yArray);
            double[] s = StandInPeakPicker.Smooth(y, i => smoothingKernelSize);
            double range = 0;
            if (y.Length > 0)
            {
                double min = y[0], max = y[0];
                foreach (double v in y) { min = Math.Min(min, v); max = Math.Max(max, v); }
                range = max - min;
            }
            double minRise = Math.Max(5 * StandInPeakPicker.NoiseSd(s), 0.005 * range);

            List<int> bounds = new List<int> { 0 };
            foreach (double t in timeSegments)
            {
                int i = Array.FindIndex(xArray, v => v >= t);
                if (i > bounds[bounds.Count - 1]) bounds.Add(i);
            }
            bounds.Add(xArray.Length);

            List<Peak> peaks = new List<Peak>();
            for (int b = 0; b + 1 < bounds.Count; b++)
            {
                foreach (PickedPeak p in StandInPeakPicker.Pick(xArray, s, bounds[b], bounds[b + 1], i => minRise))
                    peaks.Add(Peak.Integrate(xArray, yArray, p.Start, p.End, y[p.Start], y[p.End]));
            }
            double maxArea = 0;
            foreach (Peak peak in peaks) maxArea = Math.Max(maxArea, peak.Area);

            IPeakList list = provider.MakeChromPeakList();
            foreach (Peak peak in peaks)
            {
                if (peak.Area < MINIMUM_AREA_FRACTION * maxArea)
                    peak.AgilePeakStatus |= AgilePeakStatus.AreaLessThanMinimum;
                list.Add(peak.ToChromPeak(provider));
            }
            return list;
        }
    }

    /// <summary>
    /// One integrated peak: indices, X and Y of its ends and apex, a straight baseline from StartX,
    /// area above it, width at half height and symmetry.
    /// </summary>
    public class Peak
    {
        public double Area { get; set; }
        public double Height { get; set; }
        public int StartIndex { get; set; }
        public int EndIndex { get; set; }
        public double StartX { get; set; }
        public double CenterX { get; set; }
        public double EndX { get; set; }
        public double StartY { get; set; }
        public double MaxY { get; set; }
        public double EndY { get; set; }
        public double Symmetry { get; set; }
        public double FullWidthHalfMaximum { get; set; }
        public double StartBaselineY { get; set; }
        public double BaselineSlope { get; set; }
        public double Base1Start { get; set; }
        public double Base1End { get; set; }
        public double Base2Start { get; set; }
        public double Base2End { get; set; }
        public AgilePeakStatus AgilePeakStatus { get; set; }

        /// <summary>
        /// The data points from the first at or after baseline1X to the last at or before
        /// baseline2X, integrated above the drawn line; a line end above the apex is flagged.
        /// </summary>
        public static IMsMsChromPeak DoManualIntegration(double[] xArray, float[] yArray, double baseline1X, double baseline2X,
            double baseline1Y, double baseline2Y, IPeakListProvider provider)
        {
            int start = Array.FindIndex(xArray, v => v >= baseline1X);
            int end = Array.FindLastIndex(xArray, v => v <= baseline2X);
            if (start < 0 || end <= start)
                throw new ArgumentException("The manual baseline spans no data points");
            double slope = (baseline2Y - baseline1Y) / (baseline2X - baseline1X);
            Peak peak = Integrate(xArray, yArray, start, end,
                baseline1Y + slope * (xArray[start] - baseline1X), baseline1Y + slope * (xArray[end] - baseline1X));
            if (baseline1Y > peak.MaxY)
                peak.AgilePeakStatus |= AgilePeakStatus.LeftBaselineExceedsApex;
            if (baseline2Y > peak.MaxY)
                peak.AgilePeakStatus |= AgilePeakStatus.RightBaselineExceedsApex;
            return peak.ToChromPeak(provider);
        }

        internal static Peak Integrate(double[] x, float[] yArray, int start, int end, double startBaselineY, double endBaselineY)
        {
            double[] y = StandInPeakPicker.ToDouble(yArray);
            double slope = x[end] == x[start] ? 0 : (endBaselineY - startBaselineY) / (x[end] - x[start]);
            int apex = StandInPeakPicker.Apex(x, y, start, end, startBaselineY, slope);
            Peak peak = new Peak
            {
                StartIndex = start, EndIndex = end, StartX = x[start], EndX = x[end], CenterX = x[apex],
                StartY = y[start], EndY = y[end], MaxY = y[apex],
                StartBaselineY = startBaselineY, BaselineSlope = slope,
                Height = y[apex] - (startBaselineY + slope * (x[apex] - x[start])),
                Area = StandInPeakPicker.AreaAboveLine(x, y, start, end, startBaselineY, endBaselineY),
                Base1Start = x[start], Base1End = x[start], Base2Start = x[end], Base2End = x[end]
            };
            double fwhm = 0, symmetry = 0;
            ComputeChromatographicMetrics(x, yArray, start, apex, end, slope, startBaselineY, ref fwhm, ref symmetry);
            peak.FullWidthHalfMaximum = fwhm;
            peak.Symmetry = symmetry;
            return peak;
        }

        /// <summary>
        /// Full width at half height above the baseline (intercept at x[startIndex]), from the two
        /// interpolated half-height crossings, and symmetry as front half width over back half
        /// width.
        /// </summary>
        public static void ComputeChromatographicMetrics(double[] xArray, float[] yArray, int startIndex, int apexIndex, int endIndex,
            double baselineSlope, double baselineIntercept, ref double fullWidthAtHalfMaximum, ref double symmetry)
        {
            Func<int, double> above = i => yArray[i] - (baselineIntercept + baselineSlope * (xArray[i] - xArray[startIndex]));
            double half = above(apexIndex) / 2;
            int l = apexIndex;
            while (l > startIndex && above(l - 1) > half) l--;
            double left = l > startIndex ? Cross(xArray[l - 1], above(l - 1), xArray[l], above(l), half) : xArray[startIndex];
            int r = apexIndex;
            while (r < endIndex && above(r + 1) > half) r++;
            double right = r < endIndex ? Cross(xArray[r], above(r), xArray[r + 1], above(r + 1), half) : xArray[endIndex];
            fullWidthAtHalfMaximum = right - left;
            double back = right - xArray[apexIndex];
            symmetry = back == 0 ? 0 : (xArray[apexIndex] - left) / back;
        }

        private static double Cross(double x0, double y0, double x1, double y1, double level)
        {
            return y1 == y0 ? x0 : x0 + (level - y0) * (x1 - x0) / (y1 - y0);
        }

        /// <summary>
        /// Fills a provider-made peak, the status mapped to PeakStatus and PeakError flags.
        /// </summary>
        internal IMsMsChromPeak ToChromPeak(IPeakListProvider provider)
        {
            IMsMsChromPeak p = provider.MakeChromPeak();
            p.Area = Area; p.Height = Height; p.StartIndex = StartIndex; p.EndIndex = EndIndex;
            p.StartX = StartX; p.CenterX = CenterX; p.EndX = EndX;
            p.StartY = StartY; p.MaxY = MaxY; p.EndY = EndY;
            p.Symmetry = Symmetry; p.FullWidthAtHalfMaximum = FullWidthHalfMaximum; p.Width = EndX - StartX;
            p.BaselineCoefficients = new double[] { StartBaselineY, BaselineSlope };
            p.Base1Start = Base1Start; p.Base1End = Base1End; p.Base2Start = Base2Start; p.Base2End = Base2End;
            p.PeakError = PeakErrorFlags.None;
            p.PeakStatus = AgilePeakStatus == AgilePeakStatus.Good ? PeakStatus.Success : PeakStatus.Error;
            if ((AgilePeakStatus & AgilePeakStatus.AreaLessThanMinimum) > 0) p.PeakError |= PeakErrorFlags.AreaLess;
            if ((AgilePeakStatus & AgilePeakStatus.RightBaselineExceedsApex) > 0) p.PeakError |= PeakErrorFlags.EndApex;
            if ((AgilePeakStatus & AgilePeakStatus.LeftBaselineExceedsApex) > 0) p.PeakError |= PeakErrorFlags.StartApex;
            return p;
        }
    }
}
