/*
 * Finds peaks in a chromatogram's intensity trace. DoFindPeaks copies the y values and estimates
 * noise: over 13-point windows that cross their mean at least 7 times, it takes the median of each
 * window's median absolute deviation divided by the square root of the window mean. Local maxima
 * outside those windows become candidate apices. Each is grown outward up to 50 points until the
 * trace rises again by a noise-scaled amount, which clears the passed points as candidates, and
 * touching peaks are merged. The survivors are ordered by apex index, given baselines by
 * PeakWithBaseline, filtered by size and returned. The steps share instance fields, so they must
 * run in DoFindPeaks' order.
 */
using System;
using System.Collections.Generic;

using System.IO;

using IMsd = Agilent.MassSpectrometry.DataAnalysis;
using Q = Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Qd = Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative {
////////////////////////////////////////////////////////////////

    class IntPeak {
        /// <summary>
        /// Sample indices. The constructors set both members of each left and right pair to the
        /// same index. Start and End report the outer bounds, while LeftEnd and RightStart can be
        /// reassigned separately.
        /// </summary>
        int m_leftStart ;
        int m_leftEnd;
        int m_apex;
        int m_rightStart;
        int m_rightEnd ;
        List<IntPeak> m_mergedPeaks; ///< Child peaks if this peak is a merger

        internal IntPeak(int apex, int start, int end) 
            : this(apex, start, end, null)
        {
        }

        /// <summary>
        /// IsMerged depends only on mergedPeaks being non-null, so an empty list still marks the
        /// peak as merged.
        /// </summary>
        internal IntPeak(int apex, int start, int end, List<IntPeak> mergedPeaks)
        {
            m_apex = apex;
            m_leftStart = m_leftEnd = start;
            m_rightStart = m_rightEnd = end;
            m_mergedPeaks = mergedPeaks;
        }

        internal int Apex {
            get { return m_apex; }
        }

        internal int Start {
            get { return m_leftStart; }
        }

        internal int End {
            get { return m_rightEnd; }
        }

        public int LeftEnd {
            get { return m_leftEnd; }
            set { m_leftEnd = value; }
        }

        public int RightStart {
            get { return m_rightStart; }
            set { m_rightStart = value; }
        }

        internal bool IsSpike {
            // Spans of two indices or fewer count as spikes: a peak from 10 to 12 (three points)
            // is a spike, one from 10 to 13 is not.
            get { return (m_rightEnd - m_leftStart) <= 2; }
        }

        internal int TotalPeakCount {
            get { return (m_mergedPeaks == null) ? 1 : 1 + m_mergedPeaks.Count; }
        }

        internal List<IntPeak> MergedPeaks {
            get { return m_mergedPeaks; }
            set { m_mergedPeaks = value; }
        }

        internal bool IsMerged {
            get { return (m_mergedPeaks != null); }
        }

        /// <summary>
        /// The result spans the union of both ranges and keeps the taller apex. Example: p1 has its
        /// apex at 20 over 10..25 and p2 has its apex at 30 over 25..40, with y[20]=500 and
        /// y[30]=800; the result has its apex at 30 over 10..40. The inputs' child lists move into
        /// the new peak and are detached from the inputs.
        /// </summary>
        internal static IntPeak MergePeaks(IntPeak p1, IntPeak p2, double[] yArray) 
        {
            List<IntPeak> peaks = new List<IntPeak>(p1.TotalPeakCount + p2.TotalPeakCount);
            if (p1.IsMerged) {
                peaks.AddRange(p1.MergedPeaks);
                p1.MergedPeaks = null;
            }
            if (p2.IsMerged) {
                peaks.AddRange(p2.MergedPeaks);
                p2.MergedPeaks = null;
            }

            // On equal heights the apex of p1 wins.
            int apex = (yArray[p1.Apex] >= yArray[p2.Apex]) ? p1.Apex : p2.Apex;
            int start = Math.Min(p1.Start, p2.Start);
            int end = Math.Max(p1.End, p2.End);

            return new IntPeak(apex, start, end, peaks);
        }

        //////////////////////

        internal class XComparer : IComparer<IntPeak> {

            /// <summary>
            /// Orders peaks by ascending apex index; two peaks with the same apex compare as equal.
            /// </summary>
            public int Compare(IntPeak a, IntPeak b)
            {
                if (ReferenceEquals(a, b) || (a.m_apex == b.m_apex)) {
                    return 0;
                }
                else {
                    return (a.m_apex <= b.m_apex) ? -1 : 1;
                }
            }
        }

    } // class IntPeak


////////////////////////////////////////////////////////////////

    class NoiseRange {
        int m_start;
        int m_end;
        double m_meanSignal;         // Arithmetic mean of the signal samples
        double m_meanDelta2;         // Arithmetic mean of the differences
                                     //   from mean squared
        double m_medianDelta;        // Median of the absolute differences
                                     //   from mean
        double m_noiseFactor;        // noise value relative to sqrt(signal)

        /// <summary>
        /// One scratch list shared by every NoiseRange. It is filled during a constructor and
        /// emptied in its finally block, so it is empty between constructions.
        /// </summary>
        static List<double> s_deltas = new List<double>();

        /// <summary>
        /// The range is inclusive. The mean must be positive because the noise factor divides by
        /// its square root; otherwise an ApplicationException propagates out of FindNoiseRanges and
        /// DoFindPeaks.
        /// </summary>
        internal NoiseRange(double[] yArray, int start, int end, double meanSignal)
        {
            m_start = start;
            m_end = end;
            m_meanSignal = meanSignal;
            if (meanSignal <= 0) {
                throw new ApplicationException("Non-positive mean signal");
            }
            try {
                m_meanDelta2 = 0.0;        // sum; needs adjusting
                for (int j = start; j <= end; j++) {
                    double delta = yArray[j] - meanSignal;
                    m_meanDelta2 += delta * delta;
                    s_deltas.Add(Math.Abs(delta));
                }                 
                // Turns the sum into the mean squared deviation; a range from 0 to 12 divides by
                // 13.
                m_meanDelta2 /= (end - start + 1); 

                m_medianDelta = GetMedian(s_deltas);
                // Noise is modelled as growing with the square root of the signal. A median
                // deviation of 20 at a mean of 400 gives 20 / 20 = 1.0.
                m_noiseFactor = m_medianDelta / Math.Sqrt(meanSignal);

            } finally {
                // Emptying the list here, even when an exception is thrown, keeps the next
                // construction from seeing stale deltas.
                s_deltas.Clear();
            }
        }

        internal int Start {
            get { return m_start; }
        }

        internal int End {
            get { return m_end; }
        }

        internal double MeanSignal {
            get { return m_meanSignal; }
        }

        internal double MeanDelta2 {
            get { return m_meanDelta2; }
        }

        internal double MedianDelta {
            get { return m_medianDelta; }
        }

        internal double NoiseFactor {
            get { return m_noiseFactor; }
        }

        // This sorts the List pass in.
        internal static double GetMedian(List<double> x) 
        {
            // An odd count takes the middle element. An even count averages the two middle ones:
            // for 4 values n is 2, so it averages x[1] and x[2]. An empty list throws
            // ArgumentOutOfRangeException, so callers must pass at least one value.
            x.Sort();
            double median;
            int nPoints = x.Count;
            int n = nPoints >> 1;
            if ((nPoints & 1) > 0) 
                median = x[n];
            else
                median = 0.5 * (x[n] + x[n-1]);
            return median;
        }


        //////////////////////

        internal class MeanSignalComparer : IComparer<NoiseRange> {

            /// <summary>
            /// Orders ranges by ascending mean signal.
            /// </summary>
            public int Compare(NoiseRange a, NoiseRange b)
            {
                if (ReferenceEquals(a, b) || (a.MeanSignal == b.MeanSignal)) {
                    return 0;
                }
                else {
                    return (a.MeanSignal > b.MeanSignal) ? 1 : -1;
                }
            }
        }

    } // class NoiseRange


////////////////////////////////////////////////////////////////

    public class TicIntegrator : IMsd.IFindPeaks {
        /// <summary>
        /// NOISE_RANGE_LEN is both the noise window length and the minimum accepted point count. A
        /// 13-point window allows at most 12 crossings, of which 7 are required.
        /// </summary>
        const int NOISE_RANGE_LEN = 13;
        const int MIN_NOISE_CROSSINGS = 7;
        const int MAX_PEAK_TAIL_LEN = 50;
        const int NOISE_MULTIPLE = 5;
        const int MIN_PEAK_HEIGHT_IN_NOISE_UNITS = 6;

        double[] m_xArray;
        double[] m_yArray;
        int m_nPoints;
        List<SortablePoint> m_apexList;
        /// <summary>
        /// True for local maxima still eligible to start a peak. It is cleared for maxima inside
        /// noise windows and for points passed over while scanning out from another apex.
        /// </summary>
        bool[] m_isPeakApex;
        double m_noiseFactor;        // typical noise in y array units
        /// <summary>
        /// With a noise factor of 1.0 this is 25, so the scans end a peak once the signal rises
        /// more than 5 * sqrt(y) above its running minimum.
        /// </summary>
        double m_scaledNoiseFactor2; // noise squared times peak threshold (5)
        /// <summary>
        /// These lists persist after DoFindPeaks returns; each pass clears them before refilling.
        /// </summary>
        List<NoiseRange> m_noiseRanges;
        List<PeakWithBaseline> m_peaks;

        //////////////////// interface to agilent code ////////////////////

        public TicIntegrator() 
        {
            m_apexList = new List<SortablePoint>();
            m_noiseRanges = new List<NoiseRange>();
            m_peaks = new List<PeakWithBaseline>();
        }

        /// <summary>
        /// Only QuantXYData input is handled. Any other data type throws NotSupportedException.
        /// </summary>
        void IMsd.IFindPeaks.FindPeaks(IMsd.IFXData fxData, IMsd.IFindPeaksParameters parameters, out IMsd.IPeakList peakList)
        {
            Q.CoreDataTypes.QuantXYData xyData = fxData as Q.CoreDataTypes.QuantXYData;
            if (xyData != null)
            {
                peakList = DoFindPeaks(xyData);
            }
            else
            {
                throw new NotSupportedException();
            }
        }


        /// <summary>
        /// Manual peak finding is reported as unsupported, and ManualPeak throws accordingly.
        /// </summary>
        bool IMsd.IFindPeaks.SupportsManualPeakFinding
        {
            get { return false; }
        }

        IMsd.IPeak IMsd.IFindPeaks.ManualPeak(IMsd.IFXData fxData, IMsd.IFindPeaksParameters parameters, ref IMsd.IPeakList peakList)
        {
            throw new NotSupportedException();
        }


        //////////////////// main body of integration code ////////////////////

        internal IMsd.IPeakList DoFindPeaks(Q.CoreDataTypes.QuantXYData xyData) 
        {
            // The finally block drops the working arrays even when a step throws. The results stay
            // in m_peaks and m_noiseRanges.
            try {
                m_xArray = xyData.GetXArray(false);
                m_nPoints = m_xArray.Length;
                int minNumPoints = NOISE_RANGE_LEN;
                // The first noise window needs 13 points, and FindApexList reads y[1]. Shorter
                // traces are rejected here.
                if (m_nPoints < minNumPoints) {
                    throw new ApplicationException("Need a minimum of " + 
                            minNumPoints + " data points");
                }
                m_yArray = new double[m_nPoints];
                // Makes a working copy of exactly as many y values as there are x values; a
                // shorter y array makes Array.Copy throw.
                Array.Copy(xyData.GetYArray(false), m_yArray, m_nPoints);
                ComputeNoiseStatistics();
                m_isPeakApex = new bool[m_nPoints];
                List<IntPeak> list = DetectPeaks();
                AssignBaselines(list);
                return OutputPeakList();
            }
            finally {
                m_xArray = null;
                m_yArray = null;
                m_isPeakApex = null;
            }
        }

        /// <summary>
        /// Without any noise window, the noise factor falls back to 1.0. Example: a median of 0.8
        /// gives 0.8 * 5 = 4, which squares to 16.
        /// </summary>
        private void ComputeNoiseStatistics()
        {
            FindNoiseRanges();
            int nRanges = m_noiseRanges.Count;
            if (nRanges > 0) {
                List<double> list = new List<double>(nRanges);
                foreach (NoiseRange nr in m_noiseRanges) {
                    list.Add(nr.NoiseFactor);
                }
                m_noiseFactor = NoiseRange.GetMedian(list);
            }
            else {
                m_noiseFactor = 1.0;
            }
            {
                double x = m_noiseFactor * NOISE_MULTIPLE;
                m_scaledNoiseFactor2 = x * x;
            }
        }

        /// <summary>
        /// Slides a 13-point window forward. A rejected window moves by one point using the running
        /// sum. An accepted window jumps to the next non-overlapping window and resets the sum to
        /// zero, which forces a full recomputation: after 0..12 is accepted, 13..25 is tested next.
        /// The do-while relies on at least 13 points for the first window.
        /// </summary>
        private void FindNoiseRanges()
        {
            int start = 0;
            int end = NOISE_RANGE_LEN - 1;
            double rangeSum = 0.0;

            m_noiseRanges.Clear();
            do {
                double mean = GetRangeMean(start, end, ref rangeSum);
                int crossings = CountCrossings(start, end, mean);
                if (crossings >= MIN_NOISE_CROSSINGS) {
                    m_noiseRanges.Add(new NoiseRange(m_yArray, start, end, mean));
                    start = end + 1;
                    end = start + NOISE_RANGE_LEN - 1;
                    rangeSum = 0.0;
                }
                else {
                    ++start;
                    ++end;
                }
            } while (end < m_nPoints);
        }

        // Unlike in the Agilent code, we return the sum as
        // well as the mean.
        private double GetRangeMean(int start, int end, ref double rangeSum)
        {
            // A zero sum signals that the window must be summed in full. A running sum that is
            // genuinely zero also triggers this, which gives the same result.
            if (rangeSum == 0.0) {
                for (int j = start; j <= end; j++) {
                    rangeSum += m_yArray[j];
                }
            }
            else {
                // add at end, subtract from before start
                rangeSum += (m_yArray[end] - m_yArray[start-1]);
            }

            // The fixed divisor assumes the window always holds NOISE_RANGE_LEN points.
            return (rangeSum / NOISE_RANGE_LEN);
        }

        /// <summary>
        /// Counts changes between "above mean" and "not above mean"; a value equal to the mean
        /// counts as below.
        /// </summary>
        private int CountCrossings(int start, int end, double mean)
        {
            int count = 0;
            double yPrev = m_yArray[start];
            bool prevAboveMean = (yPrev > mean);

            for (int j = start+1; j <= end; j++) {
                double y = m_yArray[j];
                bool aboveMean = (y > mean);
                if ((prevAboveMean && !aboveMean) ||
                    (!prevAboveMean && aboveMean)) {
                    ++ count;
                }
                yPrev = y;
                prevAboveMean = aboveMean;
            } 
            return count;
        }

        /// <summary>
        /// Each scan clears m_isPeakApex for the points it passes. Apices processed earlier
        /// therefore absorb smaller maxima on their flanks, and the processing order decides which
        /// maxima become peaks.
        /// </summary>
        private List<IntPeak> DetectPeaks() 
        {
            FindApexList();
            // need "list" to be sorted by x
            // no longer sorted by y, as we go from right to left 
            FilterNoiseApexPoints();
            // no point in filtering further because spikes will be removed
            // later, and not considered as peaks; also, at this point we
            // haven't looked at the data goodness of the peak, so a clean
            // peak could have a goofy apex point that caused it to be marked
            // as noise

            // the arrayList will contain the apex points of 
            // all detected peaks, sorted in descending order
            List<IntPeak> peakList = new List<IntPeak>(m_apexList.Count);

            m_apexList.Sort(SortablePoint.s_Comparer);
            m_apexList.Reverse();
            foreach(SortablePoint xp in m_apexList) {
                int apex = xp.Index;

                if (m_isPeakApex[apex]) {
                    IntPeak peak = FindPeakAtApex(apex);
                    // A null peak failed the height test, and spikes are dropped as well.
                    if (peak != null && !peak.IsSpike) {
                        peakList.Add(peak);
                    }
                }
            }

            ProcessMergedPeaks(peakList);
            return peakList;
        }

        /// <summary>
        /// A point is an apex when its left neighbour is not higher and its right neighbour is
        /// strictly lower. On a plateau the last equal point qualifies: in 3,5,5,2 that is index 2.
        /// The first and last points never qualify.
        /// </summary>
        private void FindApexList()
        {
            double y1 = m_yArray[0];
            double y2 = m_yArray[1];
            double y3;

            m_apexList.Clear();
            for (int j = 2; j < m_nPoints; j++) {
                y3 = m_yArray[j];
                if (y1 <= y2 && y2 > y3) {
                    m_apexList.Add(new SortablePoint(j-1, y2));
                    m_isPeakApex[j-1] = true;
                }
                y1 = y2;
                y2 = y3;
            }
        }

        /// This routine removes all apex points that are in noise regions.
        ///
        private void FilterNoiseApexPoints() 
        {
            // Apex points inside noise windows stay in m_apexList but are flagged off, so
            // DetectPeaks skips them.
            foreach (SortablePoint xp in m_apexList) {
                int j = xp.Index;

                foreach (NoiseRange nr in m_noiseRanges) {
                    if (j >= nr.Start && j <=nr.End) {
                        m_isPeakApex[j] = false;
                        break;
                    }
                }
            }
        }

        // This method determines if an apex point qualifies as a peak by scanning
        // forwards and backwards from the point and checking the depths of all local
        // minima.  There are two constraints here: the peak must not fall back to a
        // significant extent back to a previously detected peak, and the size of the
        // peak must be larger than the combined noise for the region and for the depths
        // of the surrounding minima.
        //
        private IntPeak FindPeakAtApex(int apex) 
        {
            // The test requires height > 6 * noise * sqrt(higher end value). With noise 1.0 and
            // ends at 100 and 144, the height must exceed 72, so an apex at 250 (height 106)
            // passes. When the higher end is zero or below, any nonzero height passes.
            IntPeak peak = null;
            int fwdScanEnd = Math.Min(apex + MAX_PEAK_TAIL_LEN, m_nPoints - 1);
            int end = ForwardScan(apex, fwdScanEnd);
            int bwdScanEnd = Math.Max(apex - MAX_PEAK_TAIL_LEN, 0);
            int start = BackwardScan(apex, bwdScanEnd);

            double maxMinimumY = Math.Max(m_yArray[start], m_yArray[end]);
            double peakHeight = m_yArray[apex] - maxMinimumY;
            double noiseH = m_noiseFactor * MIN_PEAK_HEIGHT_IN_NOISE_UNITS;
            double noise2 = maxMinimumY * noiseH * noiseH;    // allowed distance from max minimum
            if (peakHeight * peakHeight > noise2) {
                peak = new IntPeak(apex, start, end);
            }
            return peak;
        }

        // returns end index of peak
        private int ForwardScan(int start, int end) 
        {
            int lastPeakPointIndex = -1;
            double prevMin = m_yArray[start];

            for (int j = start + 1; j <= end; j++) {
                double y = m_yArray[j];
                if (y < prevMin) {
                    prevMin = y;
                }
                else {
                    double noise2 = y * m_scaledNoiseFactor2;
                    double dY = y - prevMin;
                    if (dY * dY > noise2) {
                        lastPeakPointIndex = j - 1; 
                        break; // peak ended
                    }
                    else {
                        m_isPeakApex[j] = false;
                    }
                }
            }
            if (lastPeakPointIndex < 0) {
                lastPeakPointIndex = end;
            }
            return lastPeakPointIndex;
        }

        // returns start index of peak
        private int BackwardScan(int start, int end) 
        {
            int lastPeakPointIndex = -1;
            double prevMin = m_yArray[start];

            for (int j = start - 1; j >= end; j--) {
                double y = m_yArray[j];
                if (y < prevMin) {
                    prevMin = y;
                }
                else {
                    double noise2 = y * m_scaledNoiseFactor2;
                    double dY = y - prevMin;
                    if (dY * dY > noise2) {
                        lastPeakPointIndex = j + 1;
                        break; // peak ended
                    }
                    else {
                        m_isPeakApex[j] = false;
                    }
                }
            }
            if (lastPeakPointIndex < 0) {
                lastPeakPointIndex = end;
            }
            return lastPeakPointIndex;
        }

        // For each pair or peaks with an adjacent end and start point, merge peaks
        private void ProcessMergedPeaks(List<IntPeak> peakList) 
        {
            int numPeaks = peakList.Count;
            if (numPeaks < 2) {
                return;
            }
            IntPeak[] peakArr = peakList.ToArray();
            IntPeak prevPeak = peakArr[0];
            for (int j = 1; j < numPeaks; j++) {
                IntPeak thisPeak = peakArr[j];
                if (prevPeak.End == thisPeak.Start) {
                    IntPeak mergedPeak = IntPeak.MergePeaks(prevPeak, thisPeak, m_yArray);
                    int index = peakList.IndexOf(prevPeak);
                    peakList.Remove(prevPeak);
                    peakList.Remove(thisPeak);
                    peakList.Insert(index, mergedPeak);
                    prevPeak = mergedPeak;
                    continue;
                }
                prevPeak = thisPeak;
            }
        }

        /// Assigns baselines to the peaks and end points to the
        /// baselines.
        /// 
        /// We sort the peaks in m_peaks first.  We
        /// keep a copy of peakList in this code but remove any peaks that are
        /// too small from it.
        /// 
        private void AssignBaselines(List<IntPeak> peakList) 
        {		
            peakList.Sort(new IntPeak.XComparer());
            m_peaks.Clear();

            foreach(IntPeak intPeak in peakList) {
                PeakWithBaseline peak = new PeakWithBaseline(intPeak);
                peak.ComputeBaseline(m_xArray, m_yArray);
                peak.ComputePeakLimitsAndMetrics(m_xArray, m_yArray);
                
                if (!IsPeakTooSmall(peak)) {
                    m_peaks.Add(peak);
                } 
            }
        }

        /// <summary>
        /// Uses the lower baseline end, whereas FindPeakAtApex uses the higher scan end. With noise
        /// 1.0 and baseline ends of 64 and 81, heights below 6 * 8 = 48 are too small.
        /// </summary>
        private bool IsPeakTooSmall(PeakWithBaseline peak) 
        {		
            bool isTooSmall = false;
            double minBaselineY = Math.Min(peak.StartBaselineY, peak.EndBaselineY);
            double noise = m_noiseFactor * MIN_PEAK_HEIGHT_IN_NOISE_UNITS;
            double noise2 = minBaselineY * noise * noise;    // allowed distance from max minimum

            if (peak.Height * peak.Height < noise2) {
                isTooSmall = true;
            }
            return isTooSmall;
        }

        // convert peak to IChromPeak, then add to return peakList
        private IMsd.IPeakList OutputPeakList() 
        {
            QuantChromPeakList rtnList = new QuantChromPeakList();
            foreach (PeakWithBaseline peak in m_peaks) {
                rtnList.Add(peak.ConvertToQuantChromPeak());
            }
            return rtnList;
        }

        //////////////////////


        private List<NoiseRange>[] MakeNoiseHistogram(out double binSize) 
        {
            int nRanges = m_noiseRanges.Count;
            int nBins = Math.Max(10, nRanges / 10);
            List<NoiseRange>[] histog = new List<NoiseRange>[nBins];

            binSize = 0.0;
            if (nRanges > 0) {
                double maxSignal = 0.0;
                foreach (NoiseRange nr in m_noiseRanges) {
                    if (nr.MeanSignal > maxSignal) {
                        maxSignal = nr.MeanSignal;
                    }
                }
                binSize = maxSignal / (nBins - 1);
                foreach (NoiseRange nr in m_noiseRanges) {
                    int bin = (int) (nr.MeanSignal / binSize);
                    if (histog[bin] == null) {
                        histog[bin] = new List<NoiseRange>();
                    }
                    histog[bin].Add(nr);
                }
            }

            return histog;		
        }

        private void DebugWriteNoiseHistogram() {
            double binSize = 0.0;
            List<NoiseRange>[] histog = MakeNoiseHistogram(out binSize);
            using (StreamWriter sw = new StreamWriter("C:/temp/NoiseHistogram.txt")) {
                string template = "{0,5:D} {1,13:F1} {2,9:D}";
                sw.WriteLine(template, 
                          "Bin", "Signal", "Count");
                int nBins = histog.Length;
                if (nBins > 1) {
                    for (int j = 0; j < histog.Length; j++) {
                        // Bins are filled by truncating mean / binSize, so bin j covers [j, j+1) *
                        // binSize and this value is its midpoint.
                        double value = binSize * (j + 0.5);
                        int count = (histog[j] == null) ? 0 : histog[j].Count;
                        sw.WriteLine(template, j, value, count);
                    }
                }
            }
        }

        /// <summary>
        /// Reads m_xArray, which is only set inside DoFindPeaks, so this must run before that
        /// method's finally block.
        /// </summary>
        private void DebugWriteNoiseRanges()
        {
            DebugWriteNoiseHistogram();
            using(StreamWriter sw = new StreamWriter("C:/temp/NoiseRegions.txt")) {
                sw.WriteLine("Number of noise ranges = " + m_noiseRanges.Count);
                sw.WriteLine("Median noise factor = " + m_noiseFactor);

                string template = "{0,6:D} {1,5:D} {2,9:F4} {3,9:F4} {4,13:F1} " +
                                        "{5,15:F1} {6,11:F1} {7,11:F1}";
                sw.WriteLine(template, " Start", "End", "XStart", "XEnd",
                             "BaselineLevel", "AverageNoise^2",
                             "NoiseFactor", "AverageNoise");
                foreach (NoiseRange nr in m_noiseRanges) {
                    sw.WriteLine(template,
                                 nr.Start, nr.End,
                                 m_xArray[nr.Start], m_xArray[nr.End],
                                 nr.MeanSignal, nr.MeanDelta2,
                                 nr.NoiseFactor, Math.Sqrt(nr.MeanDelta2));
                }
            }
        }
    }
}
