// Stand-in support: the one small peak picker shared by the stand-ins for the outside engines
// (the local integrator, the Genie peak finder and the MS/MS integration engine). It is not a
// port of any of them; it smooths, finds apexes by their rise above the surrounding minima, and
// ends each peak where its flank flattens out or at the valley to its neighbour.
using System;
using System.Collections.Generic;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    internal class PickedPeak
    {
        public int Start;
        public int Apex;
        public int End;
    }

    internal static class StandInPeakPicker
    {
        /// <summary>
        /// A flank ends where its slope falls below this part of the flank's steepest slope.
        /// </summary>
        private const double FLANK_END_SLOPE = 0.05;

        /// <summary>
        /// Moving average over window points (centred, shortened at the ends); 1 or less copies.
        /// </summary>
        public static double[] Smooth(IList<double> y, Func<int, int> windowAt)
        {
            double[] s = new double[y.Count];
            for (int i = 0; i < y.Count; i++)
            {
                int half = Math.Max(windowAt(i), 1) / 2;
                int lo = Math.Max(0, i - half), hi = Math.Min(y.Count - 1, i + half);
                double sum = 0;
                for (int j = lo; j <= hi; j++) sum += y[j];
                s[i] = sum / (hi - lo + 1);
            }
            return s;
        }

        public static double[] ToDouble(float[] y)
        {
            return Array.ConvertAll(y, v => (double)v);
        }

        /// <summary>
        /// Noise standard deviation from the spread of successive differences, so peaks and a
        /// sloped baseline hardly count.
        /// </summary>
        public static double NoiseSd(IList<double> y)
        {
            if (y.Count < 3) return 0;
            List<double> d = new List<double>();
            for (int i = 1; i < y.Count; i++) d.Add(y[i] - y[i - 1]);
            double med = Median(d);
            List<double> dev = d.ConvertAll(v => Math.Abs(v - med));
            return Median(dev) / 0.6745 / Math.Sqrt(2);
        }

        private static double Median(List<double> v)
        {
            List<double> sorted = new List<double>(v);
            sorted.Sort();
            int n = sorted.Count;
            return n % 2 == 1 ? sorted[n / 2] : (sorted[n / 2 - 1] + sorted[n / 2]) / 2;
        }

        /// <summary>
        /// Peaks of s within [from, to): apexes rising at least minRiseAt(apex) above the higher of
        /// the minima on either side, bounded by flat flanks or the valley to the next apex.
        /// </summary>
        public static List<PickedPeak> Pick(double[] x, double[] s, int from, int to, Func<int, double> minRiseAt)
        {
            List<int> apexes = new List<int>();
            for (int i = from + 1; i < to - 1; i++)
            {
                if (s[i] > s[i - 1] && s[i] >= s[i + 1] && Rise(s, i, from, to) >= minRiseAt(i))
                    apexes.Add(i);
            }
            List<PickedPeak> peaks = new List<PickedPeak>();
            for (int k = 0; k < apexes.Count; k++)
            {
                int lo = k == 0 ? from : Valley(s, apexes[k - 1], apexes[k]);
                int hi = k == apexes.Count - 1 ? to - 1 : Valley(s, apexes[k], apexes[k + 1]);
                peaks.Add(new PickedPeak
                {
                    Start = FlankStart(x, s, apexes[k], lo),
                    Apex = apexes[k],
                    End = FlankEnd(x, s, apexes[k], hi)
                });
            }
            return peaks;
        }

        private static double Rise(double[] s, int apex, int from, int to)
        {
            double leftMin = s[apex], rightMin = s[apex];
            for (int j = apex - 1; j >= from && s[j] <= s[apex]; j--) leftMin = Math.Min(leftMin, s[j]);
            for (int j = apex + 1; j < to && s[j] < s[apex]; j++) rightMin = Math.Min(rightMin, s[j]);
            return s[apex] - Math.Max(leftMin, rightMin);
        }

        private static int Valley(double[] s, int a, int b)
        {
            int v = a;
            for (int i = a; i <= b; i++) if (s[i] < s[v]) v = i;
            return v;
        }

        private static double Slope(double[] x, double[] s, int i)
        {
            return (s[i] - s[i - 1]) / (x[i] - x[i - 1]);
        }

        private static int FlankStart(double[] x, double[] s, int apex, int lo)
        {
            if (apex <= lo) return apex;
            int steepest = apex;
            for (int k = lo + 1; k <= apex; k++)
                if (Slope(x, s, k) > Slope(x, s, steepest)) steepest = k;
            double limit = FLANK_END_SLOPE * Slope(x, s, steepest);
            int i = steepest;
            while (i > lo && Slope(x, s, i) > limit) i--;
            return i;
        }

        private static int FlankEnd(double[] x, double[] s, int apex, int hi)
        {
            if (apex >= hi) return apex;
            int steepest = apex;
            for (int k = apex; k < hi; k++)
                if (Slope(x, s, k + 1) < Slope(x, s, steepest + 1)) steepest = k;
            double limit = FLANK_END_SLOPE * -Slope(x, s, steepest + 1);
            int i = steepest;
            while (i < hi && -Slope(x, s, i + 1) > limit) i++;
            return i;
        }

        /// <summary>
        /// Area of y above the straight line from (x[start], y0) to (x[end], y1), by trapezoids.
        /// </summary>
        public static double AreaAboveLine(double[] x, IList<double> y, int start, int end, double y0, double y1)
        {
            double slope = x[end] == x[start] ? 0 : (y1 - y0) / (x[end] - x[start]);
            double area = 0;
            for (int i = start + 1; i <= end; i++)
            {
                double a = y[i - 1] - (y0 + slope * (x[i - 1] - x[start]));
                double b = y[i] - (y0 + slope * (x[i] - x[start]));
                area += (a + b) / 2 * (x[i] - x[i - 1]);
            }
            return area;
        }

        /// <summary>
        /// The point in [start, end] that rises highest above the line from (x[start], y0) with the
        /// given slope.
        /// </summary>
        public static int Apex(double[] x, IList<double> y, int start, int end, double y0, double slope)
        {
            int apex = start;
            for (int i = start; i <= end; i++)
                if (y[i] - (y0 + slope * (x[i] - x[start])) > y[apex] - (y0 + slope * (x[apex] - x[start]))) apex = i;
            return apex;
        }
    }
}
