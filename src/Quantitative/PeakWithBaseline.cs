/*
 * Fits a straight-line baseline under one detected peak and measures the peak against it.
 * ComputeBaseline must run first. It draws a tentative line between the lowest points on either
 * side of the apex, then pivots or lowers that line until no point lies below it. It then
 * least-squares fits the lower half of the points, ranked by their height above that line.
 * ComputePeakLimitsAndMetrics then finds where the signal crosses the baseline on each side of the
 * apex and derives height, area and symmetry, which ConvertToQuantChromPeak copies into a result
 * peak. The baseline is held as a slope plus an offset measured at the X of the peak's start
 * index.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    internal class PeakWithBaseline
    {
        /// <summary>
        /// Scratch lists shared by every instance. ComputeBaseline fills them and empties them in
        /// its finally block, so each call starts with empty lists even after a throw.
        /// </summary>
        private static List<SortablePoint> s_baselinePoints = new List<SortablePoint>();
        private static List<int> s_baselineIndices = new List<int>();

        /// <summary>
        /// Supplies the index bounds (Start, Apex, End) into the X and Y arrays that every
        /// computation here walks.
        /// </summary>
        private IntPeak m_peak;
        private double m_slope;
        /// <summary>
        /// Baseline Y at xArray[m_peak.Start], not at X zero; the baseline at any index is
        /// m_yBaselineOffset + m_slope * (x - xStart).
        /// </summary>
        private double m_yBaselineOffset;
        private double m_area;
        private double m_height;
        private double m_symmetry;
        /// <summary>
        /// Inner limits set by ComputePeakLimitsAndMetrics: the outermost points at or above the
        /// baseline on each side of the apex, or the peak's Start/End when truncated. They bound
        /// the area sum.
        /// </summary>
        private int m_startIndex;
        private int m_endIndex;
        /// <summary>
        /// Set when a side has no baseline crossing and its edge falls back to the peak bound.
        /// </summary>
        private bool m_truncated;
        /// <summary>
        /// Edge X values are interpolated crossing points, so they can lie between samples, unlike
        /// m_startIndex and m_endIndex.
        /// </summary>
        private double m_startX;
        private double m_centerX;
        private double m_endX;
        private double m_startY;
        private double m_maxY;
        private double m_endY;
        /// <summary>
        /// Baseline Y at each edge; it equals the edge Y whenever the edge was interpolated onto
        /// the baseline.
        /// </summary>
        private double m_startBaselineY;
        private double m_endBaselineY;

        internal PeakWithBaseline(IntPeak peak)
        {
            m_peak = peak;
        }

        internal int StartIndex
        {
            get
            {
                return m_peak.Start;
            }
        }

        internal int Apex
        {
            get
            {
                return m_peak.Apex;
            }
        }

        internal int EndIndex
        {
            get
            {
                return m_peak.End;
            }
        }

        internal double Height
        {
            get
            {
                return m_height;
            }
        }

        internal double YBaselineOffset
        {
            get
            {
                return m_yBaselineOffset;
            }
        }

        internal double StartBaselineY
        {
            get
            {
                return m_startBaselineY;
            }
        }

        internal double EndBaselineY
        {
            get
            {
                return m_endBaselineY;
            }
        }

        /// <summary>
        /// Fits a straight baseline through the lower half of the points in the peak,
        /// measured relative to a tentative baseline.
        /// </summary>
        internal void ComputeBaseline(double[] xArray, double[] yArray)
        {
            // Sets m_slope and m_yBaselineOffset to a line that no point in the peak falls below;
            // the ranking that follows is measured against that line.
            FindTentativeBaseline(xArray, yArray);
            int start = m_peak.Start;
            int end = m_peak.End;
            int pointCount = end - start + 1;
            try
            {
                for (int idx = start; idx <= end; idx++)
                {
                    // Ranking by height above this line rather than by raw Y keeps drift from
                    // favouring the lower end of a sloped trace.
                    double baselineY = m_yBaselineOffset + m_slope * (xArray[idx] - xArray[start]);
                    double heightAboveBaseline = yArray[idx] - baselineY;
                    s_baselinePoints.Add(new SortablePoint(idx, heightAboveBaseline));
                }
                s_baselinePoints.Sort(SortablePoint.s_Comparer);

                // Lower half, rounded down: 7 points keep 3, while 3 points keep only 1, which
                // makes the check below throw.
                int lowestPointCount = pointCount >> 1;
                for (int idx = 0; idx < lowestPointCount; idx++)
                {
                    s_baselineIndices.Add(s_baselinePoints[idx].Index);
                }
                if (s_baselineIndices.Count < 2)
                {
                    throw new ApplicationException("Not enough points in peak to define baseline");
                }
                // The fit uses the raw X and Y of the chosen indices and replaces the tentative
                // slope and offset.
                LSQFitToBaselinePoints(xArray, yArray);
            }
            finally
            {
                s_baselinePoints.Clear();
                s_baselineIndices.Clear();
            }
        }

        /// <summary>
        /// Finds where the signal crosses the baseline on each side of the apex and
        /// computes height, area and symmetry of the peak.
        /// </summary>
        internal void ComputePeakLimitsAndMetrics(double[] xArray, double[] yArray)
        {
            int apex = m_peak.Apex;
            m_centerX = xArray[apex];
            m_maxY = yArray[apex];
            // -1 means no crossing found yet; the checks after each search rely on it.
            m_startIndex = -1;
            m_endIndex = -1;
            int start = m_peak.Start;
            int end = m_peak.End;

            // Search right of the apex for the baseline crossing.
            for (int idx = apex + 1; idx <= end; idx++)
            {
                double baselineY = m_yBaselineOffset + m_slope * (xArray[idx] - xArray[start]);
                if (yArray[idx] < baselineY)
                {
                    // The point before the first one under the baseline is the last point inside
                    // the peak. It starts the segment that is intersected with the baseline.
                    m_endIndex = idx - 1;
                    FindPeakEdge(xArray, yArray, m_endIndex, out m_endX, out m_endY, out m_endBaselineY, true);
                    break;
                }
            }
            if (m_endIndex < 0)
            {
                // No point right of the apex dips under the baseline, so the right edge is pinned
                // to the peak's End.
                DefineTruncatedRightPeakEdge(xArray, yArray);
            }

            // Search left of the apex for the baseline crossing.
            for (int idx = apex - 1; idx >= start; idx--)
            {
                double baselineY = m_yBaselineOffset + m_slope * (xArray[idx] - xArray[start]);
                if (yArray[idx] < baselineY)
                {
                    // Mirror of the right side: idx is below the baseline, idx + 1 is the first
                    // inside point, and the segment idx..idx + 1 is intersected.
                    m_startIndex = idx + 1;
                    FindPeakEdge(xArray, yArray, idx, out m_startX, out m_startY, out m_startBaselineY, false);
                    break;
                }
            }
            if (m_startIndex < 0)
            {
                DefineTruncatedLeftPeakEdge(xArray, yArray);
            }

            double apexBaselineY = m_yBaselineOffset + m_slope * (xArray[apex] - xArray[start]);
            // Height is measured above the baseline at the apex, not from zero.
            m_height = yArray[apex] - apexBaselineY;
            // Needs m_startIndex and m_endIndex, which both searches above have set.
            ComputePeakArea(xArray, yArray);
        }

        private void DefineTruncatedLeftPeakEdge(double[] xArray, double[] yArray)
        {
            m_startIndex = m_peak.Start;
            m_startX = xArray[m_startIndex];
            m_startY = yArray[m_startIndex];
            // The offset already is the baseline at the Start's X, so no slope term is needed
            // here.
            m_startBaselineY = m_yBaselineOffset;
            m_truncated = true;
        }

        private void DefineTruncatedRightPeakEdge(double[] xArray, double[] yArray)
        {
            m_endIndex = m_peak.End;
            m_endX = xArray[m_endIndex];
            m_endY = yArray[m_endIndex];
            m_endBaselineY = m_yBaselineOffset + m_slope * (xArray[m_endIndex] - xArray[m_peak.Start]);
            m_truncated = true;
        }

        /// <summary>
        /// Intersects the line between the points prev and prev + 1 with the baseline.
        /// </summary>
        private void FindPeakEdge(double[] xArray, double[] yArray, int prev, out double xEdge, out double yEdge, out double yBaselineAtEdge, bool rightCrossing)
        {
            // prev is always the left point of the segment; rightCrossing only says which end lies
            // inside the peak.
            int next = prev + 1;
            double segmentSlope = (yArray[next] - yArray[prev]) / (xArray[next] - xArray[prev]);
            double xOrigin = xArray[m_peak.Start];

            // Slopes within 1e-06 of each other would make the intersection below unstable or
            // undefined, hence the fallback.
            if (Math.Abs(segmentSlope - m_slope) < 1e-06)
            {
                // Segment is parallel to the baseline; use the point inside the peak.
                int edgeIndex = rightCrossing ? prev : next;
                xEdge = xArray[edgeIndex];
                yEdge = yArray[edgeIndex];
                yBaselineAtEdge = m_yBaselineOffset + m_slope * (xEdge - xOrigin);
                return;
            }

            double segmentOffset = yArray[prev] - segmentSlope * (xArray[prev] - xOrigin);
            // Setting segment and baseline equal, both written relative to xOrigin, gives x -
            // xOrigin = (segmentOffset - offset) / (slope - segmentSlope). Example: with xOrigin
            // 0, a flat baseline at 0 and a segment from (4, 2) to (5, -2), segmentSlope is -4,
            // segmentOffset is 18 and xEdge is 18 / 4 = 4.5.
            xEdge = xOrigin + (segmentOffset - m_yBaselineOffset) / (m_slope - segmentSlope);
            yEdge = m_yBaselineOffset + m_slope * (xEdge - xOrigin);
            // The edge lies on the baseline, so its Y and the baseline Y there coincide.
            yBaselineAtEdge = yEdge;
        }

        private void ComputePeakArea(double[] xArray, double[] yArray)
        {
            double leftArea = 0.0;
            double rightArea = 0.0;
            double apexSlice = 0.0;
            int apex = m_peak.Apex;
            // Converts the offset at xStart into an intercept at X zero, so the loop can use
            // intercept + slope * x.
            double baselineIntercept = m_yBaselineOffset - m_slope * xArray[m_peak.Start];
            int lastIndex = xArray.Length - 1;

            for (int idx = m_startIndex; idx <= m_endIndex; idx++)
            {
                double baselineY = baselineIntercept + m_slope * xArray[idx];
                double deltaX;
                // Each point stands for half the spacing to its neighbours on both sides; the
                // first and last array points use the single spacing they have. Example: X values
                // 1, 2, 4 give the middle point a width of 0.5 * (4 - 1) = 1.5.
                if (idx > 0 && idx < lastIndex)
                {
                    deltaX = 0.5 * (xArray[idx + 1] - xArray[idx - 1]);
                }
                else if (idx > 0)
                {
                    deltaX = xArray[idx] - xArray[idx - 1];
                }
                else
                {
                    deltaX = xArray[idx + 1] - xArray[idx];
                }

                // Slices below the baseline come out negative and reduce the sum.
                double slice = deltaX * (yArray[idx] - baselineY);
                // The apex slice counts in both halves for the symmetry; the area takes it once.
                if (idx == apex)
                {
                    apexSlice = slice;
                }
                if (idx <= apex)
                {
                    leftArea += slice;
                }
                if (idx >= apex)
                {
                    rightArea += slice;
                }
            }
            // Example: left 10, right 14 and apex slice 4 give an area of 20 and a symmetry of 14
            // / 10 = 1.4.
            m_area = leftArea + rightArea - apexSlice;
            m_symmetry = rightArea / leftArea;
        }

        /// <summary>
        /// Draws a first baseline between the lowest points on each side of the apex.
        /// </summary>
        private void FindTentativeBaseline(double[] xArray, double[] yArray)
        {
            int apex = m_peak.Apex;
            int start = m_peak.Start;
            int end = m_peak.End;

            // Both searches start at the outer bound and keep the first of equal minima, which is
            // the leftmost on the left and the rightmost on the right. The apex itself takes part
            // in neither search.
            double leftMinY = yArray[start];
            int leftMinIndex = start;
            for (int idx = start + 1; idx < apex; idx++)
            {
                if (yArray[idx] < leftMinY)
                {
                    leftMinY = yArray[idx];
                    leftMinIndex = idx;
                }
            }

            double rightMinY = yArray[end];
            int rightMinIndex = end;
            for (int idx = end - 1; idx > apex; idx--)
            {
                if (yArray[idx] < rightMinY)
                {
                    rightMinY = yArray[idx];
                    rightMinIndex = idx;
                }
            }

            // Example: with xStart 0, a left minimum at (2, 10) and a right minimum at (8, 16)
            // give slope 1 and offset 16 - 1 * 8 = 8, so the line passes through 10 at X 2.
            m_slope = (rightMinY - leftMinY) / (xArray[rightMinIndex] - xArray[leftMinIndex]);
            m_yBaselineOffset = rightMinY - m_slope * (xArray[rightMinIndex] - xArray[start]);
            // true allows one pivot before the method falls back to shifting.
            AdjustTentativeBaseline(xArray, yArray, leftMinIndex, rightMinIndex, true);
        }

        /// <summary>
        /// Makes sure no data point lies below the tentative baseline, either by pivoting
        /// the baseline once or by shifting it down.
        /// </summary>
        private void AdjustTentativeBaseline(double[] xArray, double[] yArray, int minLeft, int minRight, bool pivot)
        {
            int start = m_peak.Start;
            int end = m_peak.End;
            int leftDeepestIndex = start;
            int rightDeepestIndex = end;
            // Zero depths mean no point is below the line; the apex and the points right of it
            // count toward the right side.
            double leftMaxDepth = 0.0;
            double rightMaxDepth = 0.0;

            for (int idx = start; idx <= end; idx++)
            {
                double baselineY = m_yBaselineOffset + m_slope * (xArray[idx] - xArray[start]);
                if (yArray[idx] < baselineY)
                {
                    double depth = baselineY - yArray[idx];
                    if (idx < m_peak.Apex)
                    {
                        if (depth > leftMaxDepth)
                        {
                            leftDeepestIndex = idx;
                            leftMaxDepth = depth;
                        }
                    }
                    else if (depth > rightMaxDepth)
                    {
                        rightDeepestIndex = idx;
                        rightMaxDepth = depth;
                    }
                }
            }

            if (leftMaxDepth == 0.0 && rightMaxDepth == 0.0)
            {
                return;
            }

            // For a rising or flat line, a deeper dip on the right is handled by swinging the line
            // through the left anchor and the deepest right point. For a falling line, the same is
            // done on the left. The pivoted line is rechecked with pivot false, so it pivots at
            // most once.
            if (m_slope >= 0.0)
            {
                if (leftMaxDepth < rightMaxDepth)
                {
                    if (pivot)
                    {
                        m_slope = (yArray[rightDeepestIndex] - yArray[minLeft]) / (xArray[rightDeepestIndex] - xArray[minLeft]);
                        m_yBaselineOffset = yArray[rightDeepestIndex] - m_slope * (xArray[rightDeepestIndex] - xArray[start]);
                        AdjustTentativeBaseline(xArray, yArray, minLeft, rightDeepestIndex, false);
                    }
                    else
                    {
                        // Every shift uses the larger of the two depths, which lifts every point
                        // onto or above the line.
                        ShiftBaselineDownBy(rightMaxDepth);
                    }
                }
                else
                {
                    ShiftBaselineDownBy(leftMaxDepth);
                }
            }
            else
            {
                if (leftMaxDepth > rightMaxDepth)
                {
                    if (pivot)
                    {
                        m_slope = (yArray[minRight] - yArray[leftDeepestIndex]) / (xArray[minRight] - xArray[leftDeepestIndex]);
                        m_yBaselineOffset = yArray[minRight] - m_slope * (xArray[minRight] - xArray[start]);
                        AdjustTentativeBaseline(xArray, yArray, leftDeepestIndex, minRight, false);
                    }
                    else
                    {
                        ShiftBaselineDownBy(leftMaxDepth);
                    }
                }
                else
                {
                    // Example: depths of 3 on the left and 5 on the right under a falling line
                    // drop the line by 5.
                    ShiftBaselineDownBy(rightMaxDepth);
                }
            }
        }

        private void ShiftBaselineDownBy(double yShift)
        {
            // Only the offset moves; the slope is kept.
            m_yBaselineOffset -= yShift;
        }

        /// <summary>
        /// Least-squares straight line fit through the selected baseline points.
        /// </summary>
        private void LSQFitToBaselinePoints(double[] xArray, double[] yArray)
        {
            // Ordinary least squares in closed form. The denominator is zero when all chosen X
            // values are equal, and that case throws.
            double pointCount = s_baselineIndices.Count;
            double sumX = 0.0;
            double sumY = 0.0;
            double sumXX = 0.0;
            double sumXY = 0.0;

            foreach (int idx in s_baselineIndices)
            {
                double x = xArray[idx];
                double y = yArray[idx];
                sumX += x;
                sumY += y;
                sumXY += x * y;
                sumXX += x * x;
            }

            double denominator = sumXX * pointCount - sumX * sumX;
            if (0.0 == denominator)
            {
                throw new ApplicationException("Failed to fit baseline");
            }
            m_slope = (pointCount * sumXY - sumX * sumY) / denominator;
            double intercept = (sumXX * sumY - sumX * sumXY) / denominator;
            // Re-expresses the X-zero intercept as the baseline at xStart, to keep the offset
            // convention used everywhere else.
            m_yBaselineOffset = intercept + m_slope * xArray[m_peak.Start];
        }

        internal IChromPeak ConvertToQuantChromPeak()
        {
            // Some members are set through the IPeak view of the same object.
            IChromPeak chromPeak = new QuantChromPeak();
            IPeak peak = chromPeak;
            chromPeak.Area = m_area;
            peak.Height = m_height;
            peak.StartIndex = m_startIndex;
            peak.EndIndex = m_endIndex;
            chromPeak.StartX = m_startX;
            peak.CenterX = m_centerX;
            chromPeak.EndX = m_endX;
            chromPeak.StartY = m_startY;
            peak.MaxY = m_maxY;
            chromPeak.EndY = m_endY;
            chromPeak.Symmetry = m_symmetry;
            // Width spans the interpolated edges, not the index range.
            chromPeak.Width = chromPeak.EndX - chromPeak.StartX;
            // Offset first, then slope; the offset is the baseline at the X of the peak's Start
            // index, not at X zero.
            chromPeak.BaselineCoefficients = new double[] { m_yBaselineOffset, m_slope };
            return chromPeak;
        }

        /// <summary>
        /// Writes one fixed-width text row per peak, numbered from 1, under a header row. Left and
        /// Right are the crossing-based limits, while Start and End are the IntPeak bounds.
        /// </summary>
        internal static void DebugWritePeaks(List<PeakWithBaseline> peakList)
        {
            // The using block closes the writer, which flushes the rows, even if a write throws.
            using (StreamWriter writer = new StreamWriter("C:/temp/TicPeakList.txt"))
            {
                writer.WriteLine("Number of peaks = " + peakList.Count);
                string lineFormat = "{0,5:D} {1,5:D} {2,5:D} {3,5:D} {4,5:D} {5,5:D} {6,6:D} {7,6:D} {8,10:F1} {9,10:F1} {10,10:F3} {11,10:F4} {12,10:F4} {13,10:F4} {14,10:F1} {15,10:F1} {16,10:F1} {17,10:F1} {18,10:F1}";
                writer.WriteLine(lineFormat, new object[]
                {
                    "NPeak", "Start", "Left", "Apex", "Right", "End", "Merge", "Trunc",
                    "Height", "Area", "Symmetry", "StartX", "CenterX", "EndX",
                    "StartY", "MaxY", "EndY", "StartBaseY", "EndBaseY"
                });

                int peakNumber = 1;
                foreach (PeakWithBaseline peak in peakList)
                {
                    writer.WriteLine(lineFormat, new object[]
                    {
                        peakNumber,
                        peak.m_peak.Start,
                        peak.m_startIndex,
                        peak.m_peak.Apex,
                        peak.m_endIndex,
                        peak.m_peak.End,
                        peak.m_peak.IsMerged.ToString(),
                        peak.m_truncated.ToString(),
                        peak.m_height,
                        peak.m_area,
                        peak.m_symmetry,
                        peak.m_startX,
                        peak.m_centerX,
                        peak.m_endX,
                        peak.m_startY,
                        peak.m_maxY,
                        peak.m_endY,
                        peak.m_startBaselineY,
                        peak.m_endBaselineY
                    });
                    peakNumber++;
                }
            }
        }
    }
}
