using System;
using System.Collections.Generic;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using System.Runtime.Serialization;
using System.Data;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
	/// <summary>
	/// Peak list whose filters and sorts rewrite m_list in place; members that take m_myLock
	/// serialize with each other, but the enumerators read m_list without it.
	/// </summary>
	public class QuantPeakList : ISerializable, IPeakList
	{
		/// <summary>
		/// List of Peak objects
		/// </summary>
		List<IPeak> m_list;
		IResult m_noiseResult;
		/// <summary>
		/// Private lock object guarding m_list, so outside code cannot take the same monitor.
		/// </summary>
		object m_myLock;

		public QuantPeakList()
		{
			m_list = new List<IPeak>();
			m_myLock = new Object();
		}



		/// <summary>
		/// Routes through the explicit ICollection&lt;IPeak&gt;.Add so the add happens under
		/// m_myLock.
		/// </summary>
		public void Add(IPeak peak)
		{
			((ICollection<IPeak>)this).Add(peak);
		}

		protected virtual bool HasValueImpl(ResultAttribute attribute)
		{
            return false;
		}

		protected virtual Object GetValue(ResultAttribute attribute)
		{
            return null;
		}

		#region PEAK FILTERING
		#region FILTER ON HEIGHT
		/// <summary>
		/// Keeps the tallest peaks at or above the absolute threshold, at most MaximumPeakCount of
		/// them, then restores retention-time order. The caller holds m_myLock.
		/// </summary>
		protected void FilterOnHeightAbsolute(IPSetPeakFilter filters)
		{
			// The strategy is to sort the peaks by descending height, then numerically locate the height threshold based on
			// the filter parameters.
			// * Create a list from the current list.
			// * Sort the new list by max height.
			// * Descend the sorted list, removing all the peaks below the threshold.  Keep a maximum number of peaks as specified 
			// by the filter parameters.
			if (m_list.Count > 0)
			{
				// A copy is sorted because RemoveSortedPeaksBelowHeightThreshold clears m_list
				// before it walks the sorted peaks.
				List<IPeak> sortedList = new List<IPeak>(m_list);
				sortedList.Sort(new HeightComparer());
				// Sort is ascending, so reversing puts the tallest first; equal heights keep no
				// defined order, since List.Sort is unstable.
				sortedList.Reverse();
				double heightThreshold = filters.PeakHeightAbsThreshold;
				// A count of zero or less empties the list.
				RemoveSortedPeaksBelowHeightThreshold(sortedList, heightThreshold, filters.MaximumPeakCount);
			}
		}

        /// <summary>
        /// Filter peak height percentage
        /// </summary>
        /// <param name="filters"></param>
        protected void FilterOnHeightPercent(IPSetPeakFilter filters)
        {
            // The strategy is to sort the peaks by descending height, then compute the maximum height and divide by 100.
            // This value is used to compute the peak percentage threshold.  This is followed by removing the peaks
            // that are lower than the threshold.
            // * Take the first (hence tallest) peak in the list and multiply by the percent threshold.
            // * Get a list from the current list
            // * Sort the new list by max height
            // * Descend the sorted list removing all the peaks whose heights are lower than the threshold.  Keep a maximum number of peaks as specified 
            // by the filter parameters.
            if (m_list.Count > 0)
            {
                List<IPeak> sortedList = new List<IPeak>(m_list);
                sortedList.Sort(new HeightComparer());
                sortedList.Reverse();

                // After the descending sort, index 0 holds the tallest peak, so the threshold is
                // relative to it. Example: max 2000 and 5 percent gives 100.
                double peakMaxHeight = sortedList[0].Height;
                // A zero or negative maximum height gives a zero or negative threshold, so no peak
                // is dropped for height.
                double heightThreshold = (peakMaxHeight * filters.PeakHeightPctThreshold) / 100.0;
                RemoveSortedPeaksBelowHeightThreshold(sortedList, heightThreshold, filters.MaximumPeakCount);
            }
        }
        #endregion

        #region FILTER ON AREA
        protected void FilterOnAreaAbsolute(IPSetPeakFilter filters)
        {
            // The strategy is to sort the peaks by descending area, then numerically locate the area threshold based on
            // the filter parameters.
            // * Get a chrom peak list from the current list.
            // * Sort the list by area.
            // * Descend the sorted list, removing peaks below the threshold keeping a maximum number of peaks as 
            // specified by the filter parameters.
            if (m_list.Count > 0)
            {

                // Every peak is cast to IChromPeak; a peak of another type throws
                // InvalidCastException here, before m_list is touched.
                List<IChromPeak> cpList = GetChromPeakList();
                cpList.Sort(new AreaComparer());
                cpList.Reverse();

                double areaThreshold = filters.PeakAreaAbsThreshold;
                RemoveSortedPeaksBelowAreaThreshold(cpList, areaThreshold, filters.MaximumPeakCount);
            }
        }

        protected void FilterOnAreaPercent(IPSetPeakFilter filters)
        {
            // The strategy is to sort the peaks by descending area, then compute the max area and divide by 100.
            // This value is used to compute the peak percentage threshold.  This is followed by removing the peaks
            // that are lower than the threshold.
            // * Take the first (hence largest) peak in the list and multiply by the percent threshold.
            // * Get a list from the current list
            // * Sort the new list by max area
            // * Descend the sorted list removing all the peaks whose areas are lower than the threshold.  Keep a maximum number of peaks as specified 
            // by the filter parameters.
            
            if (m_list.Count > 0)
            {
                List<IChromPeak> sortedList = GetChromPeakList();
                sortedList.Sort(new AreaComparer());
                sortedList.Reverse();

                // The largest area sits at index 0. Example: 40000 at 10 percent gives a threshold
                // of 4000.
                double peakMaxArea = sortedList[0].Area;
                double areaThreshold = (peakMaxArea * filters.PeakAreaPctThreshold) / 100.0;
                RemoveSortedPeaksBelowAreaThreshold(sortedList, areaThreshold, filters.MaximumPeakCount);
            }
        }

        /// <summary>
        /// Returns a new list; sorting it does not reorder m_list.
        /// </summary>
        protected List<IChromPeak> GetChromPeakList()
        {
            List<IChromPeak> cpList = new List<IChromPeak>(m_list.Count);
            foreach (IPeak peak in m_list) cpList.Add((IChromPeak) peak );     // A cast here is OK for now.  See bug 15838
            return cpList;
        }

        #endregion

        /// <summary>
        /// sortedList must already be in descending height order; the count check comes before the
        /// threshold test, so a run of peaks below the threshold cannot leave room for smaller
        /// ones.
        /// </summary>
        private void RemoveSortedPeaksBelowHeightThreshold(List<IPeak> sortedList, double threshold, int maxKeepCount)
        {
            m_list.Clear();
            foreach (IPeak peak in sortedList)
            {
                // Once maxKeepCount peaks are kept, the loop stops, so the remaining peaks are
                // dropped whatever their height.
                if (m_list.Count >= maxKeepCount) break;
                // A peak exactly at the threshold is kept.
                if (peak.Height >= threshold) m_list.Add(peak);
            }
            // The kept peaks are put back in CenterX order, so the filters leave the list ordered
            // by retention time.
            if (m_list.Count > 1)
            {
                m_list.Sort(new DataAnalysis.Quantitative.QuantPeakList.CenterXComparer());
            }
        }

        /// <summary>
        /// Same rule as the height version, applied to area.
        /// </summary>
        private void RemoveSortedPeaksBelowAreaThreshold(List<IChromPeak> sortedList, double threshold, int maxKeepCount)
        {
            m_list.Clear();
            foreach (IChromPeak chromPeak in sortedList)
            {
                if (m_list.Count >= maxKeepCount) break;
                if (chromPeak.Area >= threshold) m_list.Add(chromPeak);
            }
            if (m_list.Count > 1)
            {
                m_list.Sort(new DataAnalysis.Quantitative.QuantPeakList.CenterXComparer());
            }
        }
		#endregion

		#region SERIALIZATION
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			throw new NotImplementedException();
		}
		#endregion

		#region IPeakList Members

        Agilent.MassSpectrometry.DataAnalysis.IResultAttributeDefinitions IPeakList.PeakListAttributeDefinitions
        {
            get { throw new NotImplementedException(); }
        }

        IResultAttributeDefinitions IPeakList.PeakAttributeDefinitions
        {
            get { throw new NotImplementedException(); }
        }
        
        bool IPeakList.IsReportable
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        IUnitsAndPrecision IPeakList.UnitsAndPrecision(Agilent.MassSpectrometry.DataAnalysis.DataValueType dvType)
        {
            throw new NotImplementedException();
        }

		void IPeakList.AssignLabels(List<ResultAttribute> labelAttributes)
		{
			throw new NotImplementedException();
		}

        bool IPeakList.ClearValues(ResultAttribute attribute)
        {
            throw new NotImplementedException();
        }

	    DataSet IPeakList.DataSet
	    {
	        get { throw new NotImplementedException(); }
	    }

	    int IPeakList.IDFromIndex(int index)
        {
            throw new NotImplementedException();
        }

        int IPeakList.IndexFromID(int id)
        {
            throw new NotImplementedException();
        }

        bool IPeakList.MinBaselineAtCenterX(IRange centerXRange, out double minValue)
        {
            throw new NotImplementedException();
        }

        IPeak IPeakList.PeakWithID(int id)
        {
            throw new NotImplementedException();
        }

        int IPeakList.NearestPeak(ResultAttribute attr, object target, ClosestType flag)
        {
            throw new NotImplementedException();
        }

        int IPeakList.PeakWithMinAttribute(ResultAttribute attr, IRange centerXRange)
        {
            throw new NotImplementedException();
        }

        int IPeakList.PeakWithMaxAttribute(ResultAttribute attr, IRange centerXRange)
        {
            throw new NotImplementedException();
        }

        List<int> IPeakList.MostSignificantPeaks(ResultAttribute attribute, SignificantPeaks significantPeaks, int maxPeaks)
        {
            throw new NotImplementedException();
        }

        List<int> IPeakList.PeaksWithLargestValue(ResultAttribute attribute, int maxPeaks)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Removes every peak whose index range shares at least one index with the given peak, ends
        /// inclusive. The returned indexes are positions before any removal, in ascending order.
        /// </summary>
        List<int> IPeakList.RemoveOverlappingPeaks(IPeak peak)
        {
            lock (m_myLock)
            {
                List<int> removedVals = new List<int>();
                List<IPeak> removePeaks = new List<IPeak>();
                for (int i = 0; i < m_list.Count; i++)
                {
                    IPeak aPeak = m_list[i];
                    bool removeValue = false;
                    // Two inclusive ranges overlap when the later-starting one begins no later
                    // than the other ends. Example: 10..20 and 20..30 overlap; 10..19 and 20..30
                    // do not.
                    if (peak.StartIndex <= aPeak.StartIndex)
                    {
                        if (peak.EndIndex >= aPeak.StartIndex) removeValue = true;
                    }
                    else if (peak.StartIndex <= aPeak.EndIndex) removeValue = true;
                    if (removeValue)
                    {
                        removedVals.Add(i);
                        removePeaks.Add(aPeak);
                    }
                }
                // Removal waits until the scan ends so the indexes recorded in removedVals stay
                // valid during the loop; Remove drops the first equal element.
                foreach (IPeak removePeak in removePeaks) m_list.Remove(removePeak);
                return removedVals;
            }
        }

        IPeak IPeakList.NewPeak
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
		/// Noise information stored in the peak list (analog of PeakInformation results (from ChromatogramReaderEdit) stored in AcqDataSetPeakList).
		/// </summary>
        IResult IPeakList.NoiseResults
        {
            get
            {
                return m_noiseResult;
            }
            set
            {
                m_noiseResult = value;
            }
        }

        INormalizationInfo IPeakList.NormalizationInfo
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        IPeakList IPeakList.Clone()
        {
            throw new NotImplementedException();
        }

	    #endregion

        #region IResultAttributes Members

        void IResultAttributes.ClearValues(ResultAttribute attribute)
        {
            throw new NotImplementedException();
        }

        void IResultAttributes.ClearAllValues()
        {
            throw new NotImplementedException();
        }

        bool IResultAttributes.HasValue(ResultAttribute attribute)
        {
            throw new NotImplementedException();
        }

        object IResultAttributes.RoundedValue(ResultAttribute attribute)
        {
            throw new NotImplementedException();
        }

        IUnitsAndPrecision IResultAttributes.UnitsAndPrecision(Agilent.MassSpectrometry.DataAnalysis.DataValueType dvType)
        {
            throw new NotImplementedException();
        }

        object IResultAttributes.Value(ResultAttribute attribute)
        {
            throw new NotImplementedException();
        }

        string IResultAttributes.ValueString(ResultAttribute attribute)
        {
            throw new NotImplementedException();
        }

        List<ResultAttribute> IResultAttributes.ValuedAttributes
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region IConsistency Members

        bool IConsistency.CheckingSuspended
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        bool IConsistency.HasChanged
        {
            get { throw new NotImplementedException(); }
        }

        void IConsistency.MakeConsistent()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IChangeNotify Members

        void IChangeNotify.AddDelegate(ChangeNotifyDelegate del)
        {
        }

        void IChangeNotify.RemoveDelegate(ChangeNotifyDelegate del)
        {
        }

        #endregion

        #region IItemHighlighting Members

        bool IItemHighlighting.DeleteAllHighlightedItems()
        {
            throw new NotImplementedException();
        }

        List<int> IItemHighlighting.GetHighLightedItems()
        {
            throw new NotImplementedException();
        }

        void IItemHighlighting.SetAllItems(bool bHighLighted)
        {
            throw new NotImplementedException();
        }

        bool IItemHighlighting.IsAnyItemHighLighted()
        {
            throw new NotImplementedException();
        }

        void IItemHighlighting.HighlightOnlyItems(List<int> itemIDs)
        {
            throw new NotImplementedException();
        }

        void IItemHighlighting.SetHighlightOfItems(List<int> itemIDs, bool bHighlight)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IConvertibleValueContainer Members

        bool IConvertibleValueContainer.UpdatePrecision()
        {
            throw new NotImplementedException();
        }

        bool IConvertibleValueContainer.ConvertUnits(IPSetUnits units, IUnitsConverter converter)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IResult Members

        void IResult.ClearCompoundResultAttributes(ICompound cpd)
        {
            throw new NotImplementedException();
        }

        bool IResult.ContainIDResult()
        {
            throw new NotImplementedException();
        }

        void IResult.SynchronizeCompoundResultAttributes(ICompound cpd)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ICloneable Members

        object ICloneable.Clone()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ISortByAttribute Members

        void Agilent.MassSpectrometry.DataAnalysis.ISortByAttribute.Reverse()
        {
            lock (m_myLock)
                m_list.Reverse();
        }

        /// <summary>
        /// Only RetentionTime, which sorts by CenterX, and Height are handled, both ascending; any
        /// other attribute throws.
        /// </summary>
        void Agilent.MassSpectrometry.DataAnalysis.ISortByAttribute.Sort(ResultAttribute attribute)
        {
            switch (attribute)
            {
                case ResultAttribute.RetentionTime:
                    lock (m_myLock)
                    {
                        m_list.Sort(new QuantPeakList.CenterXComparer());
                    }
                    break;
                case ResultAttribute.Height:
                    lock (m_myLock)
                    {
                        m_list.Sort(new DataAnalysis.Quantitative.QuantPeakList.HeightComparer());
                    }
                    break;
                default: throw new NotImplementedException();
            }
        }

        bool Agilent.MassSpectrometry.DataAnalysis.ISortByAttribute.IsSorted
        {
            get { throw new NotImplementedException(); }
        }

        ResultAttribute Agilent.MassSpectrometry.DataAnalysis.ISortByAttribute.SortAttribute
        {
            get { throw new NotImplementedException(); }
        }

        SortDirection Agilent.MassSpectrometry.DataAnalysis.ISortByAttribute.SortDirection
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region IPeakHiding Members

        double IPeakHiding.DisplayThreshold
        {
            get { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The enabled filters run in the order area absolute, area percent, height absolute,
        /// height percent. Each one works on what the earlier ones left, so a percent threshold is
        /// taken from the peak that survived, not the original maximum.
        /// </summary>
        void IPeakHiding.FilterPeaks(IPSetPeakFilter filters)
        {
            lock (m_myLock)
            {
                // Each filter also applies MaximumPeakCount, so with several flags set the count
                // is enforced again after every filter.
                if ((filters.PeakFilter & PeakFilterEnum.AreaAbsLowerBound) > 0)
                {
                    FilterOnAreaAbsolute(filters);
                }
                if ((filters.PeakFilter & PeakFilterEnum.AreaPctLowerBound) > 0)
                {
                    FilterOnAreaPercent(filters);
                }
                if ((filters.PeakFilter & PeakFilterEnum.HeightAbsLowerBound) > 0)
                {
                    FilterOnHeightAbsolute(filters);
                }
                if ((filters.PeakFilter & PeakFilterEnum.HeightPctLowerBound) > 0)
                {
                    FilterOnHeightPercent(filters);
                }
                // Filtering can remove most peaks, so capacity is shrunk to the remaining count.
                m_list.TrimExcess();
            }
        }

        void Agilent.MassSpectrometry.DataAnalysis.IPeakHiding.HideAllExcept(List<int> peakIDs)
        {
            throw new NotImplementedException();
        }

        void Agilent.MassSpectrometry.DataAnalysis.IPeakHiding.HideByID(List<int> peakIDs)
        {
            throw new NotImplementedException();
        }

        void Agilent.MassSpectrometry.DataAnalysis.IPeakHiding.HideByIdx(int firstIdx, int lastIdx)
        {
            throw new NotImplementedException();
        }

        void Agilent.MassSpectrometry.DataAnalysis.IPeakHiding.ShowAll()
        {
            throw new NotImplementedException();
        }

        List<int> Agilent.MassSpectrometry.DataAnalysis.IPeakHiding.VisiblePeaks
        {
            get { throw new NotImplementedException(); }
        }

        #endregion

        #region CenterXComparer Class
        /// <summary>
        /// Orders peaks by CenterX ascending; the same instance and equal CenterX both compare as
        /// 0.
        /// </summary>
        internal class CenterXComparer : IComparer<IPeak>
        {
            public int Compare(IPeak x, IPeak y)
            {
                // The reference check lets a peak compared with itself return 0 without reading
                // its value.
                if (x != y)
                {
                    if (x.CenterX < y.CenterX) return -1;
                    if (x.CenterX > y.CenterX) return 1;
                }
                return 0;
            }
        }
        #endregion
        #region HeightComparer Class
        /// <summary>
        /// Orders by Height ascending; callers reverse the result to get tallest first.
        /// </summary>
        internal class HeightComparer : IComparer<IPeak>
        {
            public int Compare(IPeak x, IPeak y)
            {
                if (x != y)
                {
                    if (x.Height < y.Height) return -1;
                    if (x.Height > y.Height) return 1;
                }
                return 0;
            }
        }
        #endregion

        #region AreaComparer Class
        /// <summary>
        /// Orders by Area ascending; callers reverse the result to get largest first.
        /// </summary>
        internal class AreaComparer : IComparer<IChromPeak>
        {
            public int Compare(IChromPeak x, IChromPeak y)
            {
                if (x != y)
                {
                    if (x.Area < y.Area) return -1;
                    if (x.Area > y.Area) return 1;
                }
                return 0;
            }
        }
        #endregion
        
        #region IList<IPeak> Members

        int IList<IPeak>.IndexOf(IPeak peak)
        {
            // Always consult m_list thru the lock
            lock (m_myLock)
            {
                // IndexOf already returns -1 when the peak is absent, so the Contains check only
                // adds a second scan.
                return m_list.Contains(peak) ? m_list.IndexOf(peak) : -1;
            }
        }

        void IList<IPeak>.Insert(int index, IPeak peak)
        {
            lock (m_myLock)
            {
                //For some reason, m_list.Insert(index, peak) errors
                if (index == m_list.Count) m_list.Add(peak);
                else m_list.Insert(index, peak); // According to the microsoft documentation, this isn't an O(1) operation.
            }
        }

        void IList<IPeak>.RemoveAt(int index)
        {
            lock (m_myLock)
                m_list.RemoveAt(index);
        }

        IPeak IList<IPeak>.this[int index]
        {
            get
            {
                // Always consult m_list thru the lock
                lock (m_myLock)
                {
                    return m_list[index];
                }
            }
            set
            {
                lock (m_myLock)
                    m_list[index] = value;
            }
        }
        #endregion

        #region ICollection<IPeak> Members

        void ICollection<IPeak>.Add(IPeak peak)
        {
            lock (m_myLock)
                m_list.Add(peak);
        }

        void ICollection<IPeak>.Clear()
        {
            lock (m_myLock)
                m_list.Clear();
        }

        bool ICollection<IPeak>.Contains(IPeak peak)
        {
            // Note: m_list.Contains(peak) does not work for our custom peak types as only references are matched
            lock (m_myLock)
                return m_list.Contains(peak);
        }

        void ICollection<IPeak>.CopyTo(IPeak[] array, int arrayIndex)
        {
            lock (m_myLock)
                m_list.CopyTo(array, arrayIndex);
        }

        int ICollection<IPeak>.Count
        {
            get
            {
                lock (m_myLock)
                {
                    return m_list.Count;
                }
            }
        }

        bool ICollection<IPeak>.IsReadOnly
        {
            get { return false; }
        }

        bool ICollection<IPeak>.Remove(IPeak peak)
        {
            lock (m_myLock)
            {
                bool b = false;

                // Note: m_list.Remove(peak) does not work for our custom peak types as only references are matched
                if (m_list.Contains(peak))
                {
                    b = m_list.Remove(peak);
                }
                return b;
            }
        }

        #endregion

        #region IEnumerable<IPeak> Members

        /// <summary>
        /// The returned enumerator walks m_list with no lock, and any change to m_list during
        /// enumeration makes it throw.
        /// </summary>
        IEnumerator<IPeak> IEnumerable<IPeak>.GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return m_list.GetEnumerator();
        }

        #endregion
    }
}
