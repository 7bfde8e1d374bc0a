/*
 * Pairs a data index with a height and supplies a comparer that orders such pairs by ascending
 * height. PeakWithBaseline sorts its points with it to pick the lowest ones as baseline
 * candidates.
 */
using System.Collections.Generic;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    internal class SortablePoint
    {
        /// <summary>
        /// One shared comparer, which holds no state of its own.
        /// </summary>
        internal static SortablePointComparer s_Comparer = new SortablePointComparer();

        private int m_index;
        private double m_height;

        internal SortablePoint(int index, double height)
        {
            m_index = index;
            m_height = height;
        }

        internal int Index
        {
            get
            {
                return m_index;
            }
        }

        internal double Height
        {
            get
            {
                return m_height;
            }
        }

        /// <summary>
        /// Orders points by ascending height.
        /// </summary>
        internal class SortablePointComparer : IComparer<SortablePoint>
        {
            public int Compare(SortablePoint x, SortablePoint y)
            {
                // Equal heights compare as 0, and List.Sort is not stable, so the order among tied
                // points is not fixed.
                if (ReferenceEquals(x, y) || x.m_height == y.m_height)
                {
                    return 0;
                }
                return (x.m_height > y.m_height) ? 1 : -1;
            }
        }
    }
}
