// Stand-in for the outside MS/MS integration engine (MsMsIntQqQuantitation and its data types).
// A small working replacement written from its callers (the Quant*MsMsInt* finders, PFIWrapper):
// every method runs the shared stand-in peak picker on the caller's double[,] trace (row 0 holds
// the point count, rows 1..n hold time and intensity) and reports peaks in the caller's time
// units with 1-based locations. Flat-baseline methods put a constant baseline under each peak,
// curved ones a straight sloped line; the Claire methods learn and apply a bias on peak limits.
using System;
using System.Collections.Generic;
using System.Globalization;
using Agilent.MassSpectrometry.DataAnalysis.AgileIntegrator;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Engine error codes; None, ERR_NONE and EVERYTHING_OKAY are the same outcome.
    /// </summary>
    public enum SordidError
    {
        EVERYTHING_OKAY = 0,
        None = EVERYTHING_OKAY,
        ERR_NONE = EVERYTHING_OKAY,
        INSUFFICIENT_BASELINE,
        INSUFFICIENT_SIGNAL,
        INSUFFICENT_POINTS,
        THRESHOLDED_DATA
    }

    public enum MsMsIntJudgement
    {
        NORMAL,
        CONDITIONAL,
        SUBMERGED,
        INTEGRATE_TYPE_VALLEY,
        INTEGRATE_TYPE_COMPLETE,
        INTEGRATE_TYPE_BASELINE_FOUND
    }

    [Flags]
    public enum quality_bits
    {
        HOOK = 1 << 0, SPIKE_ON_PEAK = 1 << 1, IN_NEGATIVE_GLITCH = 1 << 2, SPIKE_IN_PEAK = 1 << 3,
        SHOULDER = 1 << 4, BASELINE_OVERLAP = 1 << 5, NONZERO_BASELINE_END = 1 << 6, UNFINISHED_PEAK = 1 << 7,
        MERGED = 1 << 8, QUAL_BL_NOT_CONVERGED = 1 << 9, QUAL_SPLIT_PEAK = 1 << 10, QUAL_HIDDEN_PEAK = 1 << 11,
        QUAL_AREA_IGNORED_NEG = 1 << 12, QUAL_AREA_IGNORED_INTBL = 1 << 13, QUAL_BASELINE_TOO_LONG = 1 << 14,
        QUAL_BASELINE_TOO_SHORT = 1 << 15, QUAL_BL_FIT_POOR = 1 << 16, QUAL_BASELINE_RMSD_HIGH = 1 << 17
    }

    public struct MsMsIntPeak
    {
        public double signal_offset, maxht, correctedht, earliestht, latestht;
        public int earliestloc, latestloc;
        public double posarea, negarea, retentiontime, startingtime, endingtime;
        public int merged;
        public double mergehtpct, interpolated_width_at_half_height, backarea, frontarea;
        public int base1start, base1end, base2start, base2end;
        public double fitintercept, fitslope, fitxsquared;
        public MsMsIntJudgement judgement;
        public int qualitybits;
    }

    public struct MsMsIntSpike
    {
    }

    public class MsMsIntSummary
    {
        public string[] messages;
        public double bl;
        public double sd;
        public int passes;
        public int seglength;
        public double filterwidth;
    }

    /// <summary>
    /// A learned integration bias: how far the user moves a peak's start and end.
    /// </summary>
    public class MsMsClairvoyance
    {
        public bool IsLearned;
        public double StartShift;
        public double EndShift;
    }

    public class MsMsIntQqQuantitation
    {
        private const int MIN_POINTS = 10;
        private const int FILTER_WIDTH = 3;
        private const double MIN_SIGNAL_IN_NOISE_UNITS = 5;

        private MsMsClairvoyance m_learned = new MsMsClairvoyance();

        public void MsMsInt(ref double[,] data, ref MsMsIntPeak[] peaks, ref MsMsIntSummary summary, ref string filePath, ref MsMsIntSpike[] spikes, ref SordidError error)
        {
            peaks = Integrate(data, false, 0, 0, null, summary, out spikes, out error);
        }

        public void MsMsBase(ref double[,] data, ref MsMsIntPeak[] peaks, ref MsMsIntSummary summary, ref string filePath, ref MsMsIntSpike[] spikes, ref SordidError error)
        {
            peaks = Integrate(data, true, 0, 0, null, summary, out spikes, out error);
        }

        public void DiscreditedVestigialInt(ref double[,] data, ref MsMsIntPeak[] peaks, ref MsMsIntSummary summary, ref string filePath, ref MsMsIntSpike[] spikes, ref SordidError error)
        {
            peaks = Integrate(data, false, 0, 0, null, summary, out spikes, out error);
        }

        public void GcMsInt(ref double[,] data, ref MsMsIntPeak[] peaks, ref MsMsIntSummary summary, ref string filePath, ref MsMsIntSpike[] spikes,
            ref double solventVentStart, ref double solventVentEnd, ref bool isAlt, ref bool isScan, ref SordidError error)
        {
            peaks = Integrate(data, false, solventVentStart, solventVentEnd, null, summary, out spikes, out error);
        }

        public void GCMsBase(ref double[,] data, ref MsMsIntPeak[] peaks, ref MsMsIntSummary summary, ref string filePath, ref MsMsIntSpike[] spikes,
            ref double solventVentStart, ref double solventVentEnd, ref bool isAlt, ref bool isScan, ref SordidError error)
        {
            peaks = Integrate(data, true, solventVentStart, solventVentEnd, null, summary, out spikes, out error);
        }

        public void MsMsClaire(ref double[,] data, ref MsMsIntPeak[] peaks, ref MsMsIntSummary summary, ref string filePath, ref MsMsIntSpike[] spikes,
            ref MsMsClairvoyance claireData, ref SordidError error)
        {
            peaks = Integrate(data, true, 0, 0, claireData, summary, out spikes, out error);
        }

        /// <summary>
        /// Learns the bias from the two examples: for each, the user's limits less the limits of the
        /// automatic peak whose apex lies inside them, averaged.
        /// </summary>
        public void MsMsOneStop(ref double[,] expertData, ref double[,] data, ref double[] baseLimit, ref double[] midLimit,
            ref MsMsIntSummary summary, ref string peakListPath, ref string quantChromPath, ref MsMsClairvoyance claireData)
        {
            double startShift = 0, endShift = 0;
            int examples = 0;
            foreach (var example in new[] { Tuple.Create(expertData, baseLimit), Tuple.Create(data, midLimit) })
            {
                SordidError error;
                MsMsIntSpike[] spikes;
                foreach (MsMsIntPeak p in Integrate(example.Item1, true, 0, 0, null, new MsMsIntSummary(), out spikes, out error))
                {
                    if (p.retentiontime >= example.Item2[1] && p.retentiontime <= example.Item2[2])
                    {
                        startShift += example.Item2[1] - p.startingtime;
                        endShift += example.Item2[2] - p.endingtime;
                        examples++;
                        break;
                    }
                }
            }
            if (examples == 0)
                throw new ApplicationException("No automatic peak lies inside the manual limits");
            claireData.StartShift = startShift / examples;
            claireData.EndShift = endShift / examples;
            claireData.IsLearned = true;
            summary.messages = new string[] { "Learned from " + examples + " examples" };
            m_learned = claireData;
        }

        public void ClaireDataString(ref string clairvoyance)
        {
            clairvoyance = String.Format(CultureInfo.InvariantCulture, "{0:R};{1:R}", m_learned.StartShift, m_learned.EndShift);
        }

        public void NewInitClaireData(ref string clairvoyance, ref MsMsClairvoyance claireData)
        {
            string[] parts = clairvoyance.Split(';');
            claireData.StartShift = double.Parse(parts[0], CultureInfo.InvariantCulture);
            claireData.EndShift = double.Parse(parts[1], CultureInfo.InvariantCulture);
            claireData.IsLearned = true;
        }

        private MsMsIntPeak[] Integrate(double[,] data, bool curved, double ventStart, double ventEnd, MsMsClairvoyance bias,
            MsMsIntSummary summary, out MsMsIntSpike[] spikes, out SordidError error)
        {
            spikes = new MsMsIntSpike[0];
            int n = (int)data[0, 0];
            if (n < MIN_POINTS)
            {
                error = SordidError.INSUFFICENT_POINTS;
                summary.messages = new string[] { "Only " + n + " points" };
                return new MsMsIntPeak[0];
            }
            double[] t = new double[n];
            double[] y = new double[n];
            for (int i = 0; i < n; i++)
            {
                t[i] = data[i + 1, 0];
                y[i] = data[i + 1, 1];
            }
            double[] s = StandInPeakPicker.Smooth(y, i => FILTER_WIDTH);
            double min = y[0], max = y[0];
            foreach (double v in y) { min = Math.Min(min, v); max = Math.Max(max, v); }
            double sd = StandInPeakPicker.NoiseSd(y);
            List<double> sorted = new List<double>(y);
            sorted.Sort();
            summary.bl = sorted[n / 2];
            summary.sd = sd;
            summary.passes = 1;
            summary.seglength = n;
            summary.filterwidth = FILTER_WIDTH;
            if (max - summary.bl <= MIN_SIGNAL_IN_NOISE_UNITS * sd || max == min)
            {
                error = SordidError.INSUFFICIENT_SIGNAL;
                summary.messages = new string[] { "No signal above the noise" };
                return new MsMsIntPeak[0];
            }
            error = SordidError.EVERYTHING_OKAY;
            double minRise = Math.Max(MIN_SIGNAL_IN_NOISE_UNITS * sd, 0.01 * (max - min));

            // Points inside a non-empty solvent vent window are left out of the search.
            List<PickedPeak> picked = new List<PickedPeak>();
            int from = 0;
            for (int i = 0; i <= n; i++)
            {
                bool vented = i < n && ventEnd > ventStart && t[i] >= ventStart && t[i] <= ventEnd;
                if (vented || i == n)
                {
                    if (i - from > 2) picked.AddRange(StandInPeakPicker.Pick(t, s, from, i, k => minRise));
                    from = i + 1;
                }
            }

            List<MsMsIntPeak> peaks = new List<MsMsIntPeak>();
            for (int k = 0; k < picked.Count; k++)
            {
                PickedPeak p = picked[k];
                if (bias != null && bias.IsLearned)
                {
                    p.Start = Nearest(t, t[p.Start] + bias.StartShift);
                    p.End = Nearest(t, t[p.End] + bias.EndShift);
                    if (p.End <= p.Start) continue;
                }
                bool touching = (k > 0 && picked[k - 1].End >= p.Start) || (k + 1 < picked.Count && picked[k + 1].Start <= p.End);
                peaks.Add(Describe(t, y, p, curved, min, touching));
            }
            summary.messages = new string[] { peaks.Count + " peaks found" };
            return peaks.ToArray();
        }

        private static int Nearest(double[] t, double time)
        {
            int best = 0;
            for (int i = 0; i < t.Length; i++) if (Math.Abs(t[i] - time) < Math.Abs(t[best] - time)) best = i;
            return best;
        }

        /// <summary>
        /// One peak: heights relative to the trace minimum (signal_offset), baseline in zero-based
        /// point space, areas above the baseline split at the apex.
        /// </summary>
        private static MsMsIntPeak Describe(double[] t, double[] y, PickedPeak p, bool curved, double offset, bool touching)
        {
            double slope = curved ? (y[p.End] - y[p.Start]) / (p.End - p.Start) : 0;
            double level = curved ? y[p.Start] : (y[p.Start] + y[p.End]) / 2;
            Func<int, double> baseline = i => level + slope * (i - p.Start);
            int apex = p.Start;
            for (int i = p.Start; i <= p.End; i++) if (y[i] - baseline(i) > y[apex] - baseline(apex)) apex = i;
            double front = 0, back = 0, pos = 0, neg = 0;
            for (int i = p.Start + 1; i <= p.End; i++)
            {
                double a = (y[i - 1] - baseline(i - 1) + y[i] - baseline(i)) / 2 * (t[i] - t[i - 1]);
                if (a >= 0) pos += a; else neg -= a;
                if (i <= apex) front += a; else back += a;
            }
            float[] yf = Array.ConvertAll(y, v => (float)v);
            double fwhm = 0, symmetry = 0;
            double timeSlope = slope * (p.End - p.Start) / (t[p.End] - t[p.Start]);
            Peak.ComputeChromatographicMetrics(t, yf, p.Start, apex, p.End, timeSlope, level, ref fwhm, ref symmetry);
            quality_bits bits = 0;
            if (touching) bits |= quality_bits.BASELINE_OVERLAP;
            if (p.Start == 0 || p.End == t.Length - 1) bits |= quality_bits.UNFINISHED_PEAK;
            return new MsMsIntPeak
            {
                signal_offset = offset,
                maxht = y[apex] - offset,
                correctedht = y[apex] - baseline(apex),
                earliestht = y[p.Start] - offset,
                latestht = y[p.End] - offset,
                earliestloc = p.Start + 1,
                latestloc = p.End + 1,
                posarea = pos,
                negarea = neg,
                retentiontime = t[apex],
                startingtime = t[p.Start],
                endingtime = t[p.End],
                interpolated_width_at_half_height = fwhm,
                frontarea = front,
                backarea = back,
                base1start = p.Start + 1,
                base1end = p.Start + 1,
                base2start = p.End + 1,
                base2end = p.End + 1,
                fitintercept = level - slope * p.Start - offset,
                fitslope = slope,
                fitxsquared = 0,
                judgement = touching ? MsMsIntJudgement.CONDITIONAL : MsMsIntJudgement.NORMAL,
                qualitybits = (int)bits
            };
        }
    }
}
