using System;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.QuantAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// abstract base integrator class
    /// </summary>
    public abstract class Integrator : IIntegrator
    {
        private const int DEFAULT_MAX_NUM_PEAKS = 100;

        private IFindPeaks peakFinder;
        private IPSetPeakFilter peakFilters;
        private IRange rtRangeOfInterest;

        /// <summary>
        /// get type fct
        /// </summary>
        public abstract IntegratorType GetType();

        static private IPSetPeakFilter sPeakFilter = new PSetChromPeakFilter();
        static private IPSetRangeCollection sTimeRanges = new PSetTimeRangeCollection();
        static private RangeCollection sEmptyRangeColl = new RangeCollection();
        static private object sLockObj = new object();

        /// <summary>
        /// gets the find peaks params (including the peak filter params) of the integrator
        /// </summary>
        protected abstract IFindPeaksParameters CreateFindPeaksParameters(IPSetPeakFilter peakFilterParams);

        /// <summary>
        /// Finds the peaks inside the chromatogram
        /// </summary>
        /// <param name="chromatogram">Chromatogram to integrate.</param>
        /// <returns>List of found chromatographic peaks.</returns>
        public IChromPeakList FindPeaks(IChromatogram chromatogram)
        {
            // The IPeakList is an out param and is defined here :
            IPeakList peakList = null;

            // Get (filter/manual) params as defined by subclasses (AgileIntegrator,General)
            IFindPeaksParameters peakFinderParams = CreateFindPeaksParameters(peakFilters);

            // Time restrictions (CacheSize):
            IPSetRangeCollection timeRestrictions = GetTimeRangeFilter(chromatogram, rtRangeOfInterest);
            // Only MS/MS chromatogram parameters accept the restriction, and other parameter types
            // ignore the window.
            if(timeRestrictions != null)
            {
                FindPeaksMsMsChromParameters msmsParams = peakFinderParams as FindPeaksMsMsChromParameters;
                if(msmsParams != null)
                {
                    msmsParams.TimeRangeRestrictions = timeRestrictions;
                }
            }

            // Every integrator shares one lock, so only one FindPeaks runs at a time in the
            // process. The wrapper swap and the peak search must not interleave with another
            // thread, because peakFinder is replaced inside SetCompatibleWrapper.
            lock (sLockObj)
            {
                // check if a compatible peakFinder wrapper needs to be loaded : 
                SetCompatibleWrapper(chromatogram);      

                // call Peak Integration code : 
                peakFinder.FindPeaks(chromatogram, peakFinderParams, out peakList);

                // compute chrom metrics that are only computed in AD Integrator :
                if(GetType()!=IntegratorType.Agile)
                {
                    // Agile peaks already carry width and symmetry from the finder, so only other
                    // integrator types compute them here. This runs inside the lock while peakList
                    // is still exclusive to this call.
                    ComputeChromMetrics(chromatogram, peakList);
                }
            }

            // This yields null when the finder's list does not implement IChromPeakList.
            return peakList as IChromPeakList;
        }

        /// <summary>
        /// get params for time range filter (PSetRangeCollection)
        /// UseRanges is set only when need for a time range filter exists
        /// </summary>
        public static IPSetRangeCollection GetTimeRangeFilter(IChromatogram chromatogram, IRange rangeOfInterest)
        {
            // because no cache size required, simply return a new collection with no ranges
           IPSetRangeCollection timeRanges = new PSetTimeRangeCollection();
           // Every call gets its own collection, starting with the empty range set and UseRanges
           // false, so no call's window leaks into another or is overwritten by another thread.
           timeRanges.Ranges = sEmptyRangeColl;
           
           // check the need of a filter (when is rtOfinterest < chromRange then no need to filter...)
           double chromXMax = chromatogram.Limits.XMax;
           double chromXMin = chromatogram.Limits.XMin;
            if(rangeOfInterest != null)
            {
                // A filter is needed only when the chromatogram reaches outside the window.
                // Example: data spanning 0 to 20 min with a window of 4.5 to 5.5 min is
                // restricted; a window of 0 to 30 min is not.
                if( chromXMin < rangeOfInterest.Start ||
                    chromXMax > rangeOfInterest.End  )
                {
                    RangeCollection newRangeColl = new RangeCollection();
                    newRangeColl.DataUnit =  rangeOfInterest.DataUnit;
                    newRangeColl.DataValueType = rangeOfInterest.DataValueType;
                    newRangeColl.Add(rangeOfInterest);
                    timeRanges.Ranges = newRangeColl;
                    timeRanges.UseRanges = true;
                }
            }

           // When no window applies, this is a collection holding the empty range set, with
           // UseRanges false.
           return timeRanges;
        }

        /// <summary>
        /// builds a peak from input params (in absolute)
        /// </summary>
        public virtual IChromPeak ManualIntegrate(IChromatogram chromatogram, double xStart, double yStart, double xEnd, double yEnd,
            ref IChromPeakList peaklist)
        {
            IPSetManualIntegration manualIntParams = CreatePSetManualIntegration(xStart, yStart, xEnd, yEnd);

            // use AgileIntegrator params only when currently using GIntegrator :
            IIntegrator integrator = (GetType() == IntegratorType.Agile)? this :  IntegratorFactory.GetIntegrator(IntegratorType.Agile);

            // expose protected method to get manual params for specified integrator type (when current is G):
            IFindPeaksParameters manualParams = ((AgileIntegrator)integrator).CreateManualPeakParameters(peakFilters, manualIntParams);

            // must box into IPeakList as Peak is generic :
            IPeakList iPList = peaklist as IPeakList;
            // The finder may replace the list it receives through ref, so the caller's reference
            // is updated from the boxed copy.
            IPeak newPeak = integrator.PeakFinder.ManualPeak(chromatogram as IFXData, manualParams, ref iPList);
            peaklist = (IChromPeakList)iPList;
            return newPeak as IChromPeak;
        }

        protected IPSetManualIntegration CreatePSetManualIntegration(double xStart, double yStart, double xEnd, double yEnd)
        {
            IPSetManualIntegration manualIntParams = new PSetManualIntegration();
            manualIntParams.Baseline1X = xStart;
            manualIntParams.Baseline2X = xEnd;
            manualIntParams.Baseline1Y = yStart;
            manualIntParams.Baseline2Y = yEnd;
            // there were problems with test for Bad Baseline with manual integration, so this is always set to false
            manualIntParams.TestForBadBaselines = false;            
            return manualIntParams;
        }

        /// <summary>
        /// gets created manual integration params (generic implementation)
        /// </summary>
        protected virtual IFindPeaksParameters CreateManualPeakParameters(IPSetPeakFilter peakFilterParams, IPSetManualIntegration manualIntParams)
        {
             FindPeaksManualGeneralChromParameters manualParams = new FindPeaksManualGeneralChromParameters();
             // The generic manual parameters always use the General integrator's static default
             // RTE parameters, regardless of this instance's settings.
             manualParams.PeakFinderParameters = GeneralIntegrator.sDefaultRTEParams;
             manualParams.PeakFilterParameters = peakFilterParams;
             manualParams.ManualPeakParameters = manualIntParams;
             return manualParams;
        }

        /// <summary>
        /// gets the params object of the find peaks
        /// </summary>
        public abstract IPSetPeakFind Parameters { get; }


        /// <summary>
        /// defines peak filter params from qual row
        /// </summary>
        public static IPSetPeakFilter GetPeakFilterParameters(QuantitationDataSet.TargetQualifierRow qualifierRow)
        {
            IPSetPeakFilter filter = null;
            if (qualifierRow != null &&  !qualifierRow.IsPeakFilterThresholdNull() &&
                (!qualifierRow.IsPeakFilterThresholdValueNull() ||
                 !qualifierRow.IsThresholdNumberOfPeaksNull()))
            {
                string peakFilterThreshold = qualifierRow.PeakFilterThreshold;
                // A missing threshold value counts as 0, and a missing peak count falls back to
                // DEFAULT_MAX_NUM_PEAKS (100). At least one of the two must be present for the
                // row's own settings to apply.
                double peakFilterThresholdValue = qualifierRow.IsPeakFilterThresholdValueNull() ? 0 : qualifierRow.PeakFilterThresholdValue;
                int thresholdNumberOfPeaks = qualifierRow.IsThresholdNumberOfPeaksNull() ? DEFAULT_MAX_NUM_PEAKS : qualifierRow.ThresholdNumberOfPeaks;
                filter = CreatePeakFilter(peakFilterThreshold, peakFilterThresholdValue, thresholdNumberOfPeaks);
            }
            else
            {
                // no ion specific peak filter settings exist, use compound level settings
                filter = GetPeakFilterParameters(qualifierRow.TargetCompoundRowParent);
            }

            return filter;
        }

        /// <summary>
        /// defines peak filter params from compound row
        /// </summary>
        public static IPSetPeakFilter GetPeakFilterParameters(QuantitationDataSet.TargetCompoundRow compoundRow)
        {
            IPSetPeakFilter filter = null;
            if (compoundRow != null &&  !compoundRow.IsPeakFilterThresholdNull() &&
                (!compoundRow.IsPeakFilterThresholdValueNull() ||
                 !compoundRow.IsThresholdNumberOfPeaksNull()))
            {
                string peakFilterThreshold = compoundRow.PeakFilterThreshold;
                double peakFilterThresholdValue = compoundRow.IsPeakFilterThresholdValueNull() ? 0 : compoundRow.PeakFilterThresholdValue;
                int thresholdNumberOfPeaks = compoundRow.IsThresholdNumberOfPeaksNull() ? DEFAULT_MAX_NUM_PEAKS: compoundRow.ThresholdNumberOfPeaks;
                filter = CreatePeakFilter(peakFilterThreshold, peakFilterThresholdValue, thresholdNumberOfPeaks);
            }
            else
            {
                // no compound specific peak filter settings exist, use config defaults
                filter = GetDefaultPeakFilterParameters();
            }

            return filter;
        }

        #region helper methods used in GetPeakFilterParameters
        /// <summary>
        /// default peak filter values
        /// </summary>
        private static IPSetPeakFilter GetDefaultPeakFilterParameters()
        {
            string peakFilterThreshold = QuantitationConfig.PeakFilterThreshold;
            double peakFilterThresholdValue = QuantitationConfig.PeakFilterThresholdValue;
            int thresholdNumberOfPeaks = QuantitationConfig.PeakFilterMaxPeakCount;
            return CreatePeakFilter(peakFilterThreshold, peakFilterThresholdValue, thresholdNumberOfPeaks);
        }

        /// <summary>
        /// helper function used by GetPeakFilterParameters
        /// </summary>
        private static IPSetPeakFilter CreatePeakFilter(string filterType, double threshold, int maxPeakCount)
        {
            // Each call builds its own filter, so no integrator shares settings with another.
            // FilterOnHeight is set only for the height thresholds below.
            IPSetPeakFilter peakFilter = new PSetChromPeakFilter();
            peakFilter.FilterOnHeight = false;
            // Enum.Parse throws when the name is not a PeakFilterType member, and throws on a null
            // string. Configured defaults reach here through the same path.
            peakFilter.PeakFilter = (PeakFilterType)Enum.Parse(typeof(PeakFilterType), filterType);
            // Bit 0 of the filter type only flags a maximum peak count, so it is cleared before
            // the switch. Example: a value of 5 (4 plus the count flag) is matched as 4.
            PeakFilterType thresholdType = GetThresholdType(peakFilter.PeakFilter);
            switch (thresholdType)
            {
                case PeakFilterType.AbsoluteArea:
                    peakFilter.PeakAreaAbsThreshold = threshold;
                    break;
                case PeakFilterType.AbsoluteHeight:
                    peakFilter.PeakHeightAbsThreshold = threshold;
                    peakFilter.FilterOnHeight = true;
                    break;
                case PeakFilterType.PercentHeight:
                    peakFilter.PeakHeightPctThreshold = threshold;
                    peakFilter.FilterOnHeight = true;
                    break;
                case PeakFilterType.PercentArea:
                    peakFilter.PeakAreaPctThreshold = threshold;
                    break;
            }

            // MaximumPeakCount is written only when bit 0 is set; otherwise no count limit applies.
            if (IsMaxPeakCountRequested(peakFilter.PeakFilter))
            {
                peakFilter.MaximumPeakCount = maxPeakCount;
            }

            return peakFilter;

        }

        /// <summary>
        /// helper function used by GetPeakFilterParameters
        /// </summary>
        private static PeakFilterType GetThresholdType(PeakFilterType peakFilter)
        {
            // Do a bitwise AND with 11111111111110, removing bit 0 while keeping the rest of the bits the same
            return (peakFilter & unchecked((PeakFilterType)(-2)));
        }

        /// <summary>
        /// helper function used by GetPeakFilterParameters
        /// </summary>
        private static bool IsMaxPeakCountRequested(PeakFilterType peakFilter)
        {
            // Bit 0 indicates Max # peak count
            return (((int)peakFilter & 1) != 0);
        }

        #endregion
        
        #region integrator properties
        public IPSetPeakFilter PeakFilters
        {
            get { return peakFilters; }
        }

        public IFindPeaks PeakFinder
        {
            get { return peakFinder; }
        }

        /// <summary>
        /// gets Default integrator for GC (uses AD GIntegrator in config, but not needed)
        /// </summary>
        public static IntegratorType DefaultIntegratorTypeForGC
        {
            get
            {
                IntegratorType defIntegrator = IntegratorType.General;
                try
                {
                    // A missing or unknown name in the config falls back to General and is only
                    // traced, never thrown.
                    defIntegrator = (IntegratorType)Enum.Parse(typeof(IntegratorType), MethodSetupConfig.DefaultIntegratorForGC);
                }
                catch (Exception)
                {
                    Trace.WriteLine("Invalid GC default integrator type: " + MethodSetupConfig.DefaultIntegratorForGC);
                }
                return defIntegrator;
            }
        }
        /// <summary>
        /// gets Default integrator for LC (uses AD GIntegrator in config, but not needed)
        /// </summary>
        public static IntegratorType DefaultIntegratorTypeForLC
        {
            get
            {
                IntegratorType defIntegrator = IntegratorType.General;
                try
                {
                    defIntegrator = (IntegratorType)Enum.Parse(typeof(IntegratorType), MethodSetupConfig.DefaultIntegratorForLC);
                }
                catch (Exception)
                {
                    Trace.WriteLine("Invalid default LC integrator type: " + MethodSetupConfig.DefaultIntegratorForLC);
                }
                return defIntegrator;
            }
        }
        /// <summary>
        /// gets Default integrator from the quantitation config
        /// </summary>
        public static IntegratorType DefaultIntegratorType
        {
            get
            {
                IntegratorType defIntegrator = IntegratorType.General;
                try
                {
                    defIntegrator = (IntegratorType)Enum.Parse(typeof(IntegratorType), QuantitationConfig.IntegratorChoice);
                }
                catch (Exception)
                {
                    Trace.WriteLine("Invalid default integrator type: " + QuantitationConfig.IntegratorChoice);
                }
                return defIntegrator;
            }
        }
        #endregion

        #region protected constructors
        /// <summary>
        /// protected constructor for AgileIntegrator (found peaks with current info - only for call within AgileIntegrator class !!)
        /// </summary>
        /// <param name="peakFinder"></param>
        protected Integrator(IFindPeaks peakFinder)
        {
            this.peakFinder = peakFinder;
            this.peakFilters = GetDefaultPeakFilterParameters();
        }

        /// <summary>
        /// protected constructor used by called implementing classes (only for gen integrator in our product)
        /// </summary>
        /// <param name="peakFinder"></param>
        /// <param name="compoundRow"></param>
        protected Integrator(IFindPeaks peakFinder, QuantitationDataSet.TargetCompoundRow compoundRow)
        {
            this.peakFinder = peakFinder;
            this.peakFilters = GetPeakFilterParameters(compoundRow);
            DefineRTRangeOfInterest(compoundRow);
        }

        /// <summary>
        /// protected constructor used by called implementing classes (only for gen integrator in our product)
        /// </summary>
        protected Integrator(IFindPeaks peakFinder, QuantitationDataSet.TargetQualifierRow qualifierRow)
        {
            this.peakFinder = peakFinder;
            this.peakFilters = GetPeakFilterParameters(qualifierRow);
            // The retention window always comes from the parent compound, even for a qualifier
            // ion.
            DefineRTRangeOfInterest(qualifierRow.TargetCompoundRowParent);
        }

        /// <summary>
        /// defines rt range of interest
        /// </summary>
        private void DefineRTRangeOfInterest(QuantitationDataSet.TargetCompoundRow compoundRow)
        {
            // The window is set only when the retention time and both deltas are present;
            // otherwise rtRangeOfInterest stays null and no time restriction applies. Example: RT
            // 5.0, left 0.3, right 0.5 gives 4.7 to 5.5 minutes.
            if (!compoundRow.IsRetentionTimeNull() &&
                !compoundRow.IsRightRetentionTimeDeltaNull() &&
                !compoundRow.IsLeftRetentionTimeDeltaNull())
            {
                this.rtRangeOfInterest =
                    new MinMaxRange(
                    compoundRow.RetentionTime - compoundRow.LeftRetentionTimeDelta,
                    compoundRow.RetentionTime + compoundRow.RightRetentionTimeDelta);

                this.rtRangeOfInterest.DataValueType = DataValueType.Double;
                this.rtRangeOfInterest.DataUnit = DataUnit.Minute;
            }
        }
        #endregion

        #region methods impostering IntegratorFactory.GetIntegrator restrictions
        /// <summary>
        /// resets wrapper to compatible one (agile wrapper or simple integrator wrapper...)
        /// </summary>
        internal void SetCompatibleWrapper(IChromatogram chrom)
        {
            // Called under the shared lock in FindPeaks, so the field can be replaced without
            // racing another search.
            peakFinder = GetCompatibleWrapper(peakFinder, chrom);
        }

        /// <summary>
        /// returns compatible wrapper with chrom
        /// </summary>
        protected virtual IFindPeaks GetCompatibleWrapper(IFindPeaks wrapper, IChromatogram chrom)
        {
            return wrapper;
        }
        #endregion

        #region private methods
        /// <summary>
        /// compute specific acroms metric (FWAHM, Symmetry)
        /// </summary>
        /// <param name="chromatogram"></param>
        /// <param name="peakList"></param>
        private static void ComputeChromMetrics(IChromatogram chromatogram, IPeakList peakList)
        {
            // need to get the xy arrays for params :
            double[] xCoordinates = null;
            float[] yCoordinates  = null;
            
            QuantXYData chrom = chromatogram as QuantXYData;
            if(chrom != null)
            {
               xCoordinates = chrom.GetXArray(false);
               yCoordinates = chrom.GetYArray(false);
            }
            else
            {
                // Any chromatogram that is not QuantXYData must have an IFXArrayStore as its
                // XYStore, or the cast yields null and the next line throws.
                IFXArrayStore fixedStores = chromatogram.XYStore as IFXArrayStore;
                xCoordinates = fixedStores.GetXArray();
                yCoordinates = fixedStores.GetYArray();

            }

            // apexIndex is not reset per peak. If no sample in a peak's range equals MaxY exactly,
            // the previous peak's apex, or 0, is used.
            int apexIndex = 0;
            double fullWidthAtHalfMaximum = 0;
            double symmetry = 0;

            // need to sort out apex index
            foreach (IChromPeak peak in peakList)
            {
                double maxY = peak.MaxY;
                // search for index of this pair :
                for (int i = peak.StartIndex; i <= peak.EndIndex; i++)
                {
                    // This is an exact floating-point match, so MaxY must be one of the stored y
                    // values; the first matching index wins on ties.
                    if (yCoordinates[i] == maxY)
                    {
                        apexIndex = i;
                        break;
                    }
                }

                global::Agilent.MassSpectrometry.DataAnalysis.AgileIntegrator.Peak.ComputeChromatographicMetrics(xCoordinates, yCoordinates, 
                    peak.StartIndex, apexIndex, peak.EndIndex, 
                    peak.BaselineCoefficients[(int)CoefficientIndex.IndexSlope], peak.BaselineCoefficients[(int)CoefficientIndex.IndexIntercept], 
                    ref fullWidthAtHalfMaximum, ref symmetry);
                peak.FullWidthAtHalfMaximum = fullWidthAtHalfMaximum;
                peak.Symmetry = symmetry;
            }
        }

        #endregion
    }

    /// <summary>
    /// IntegratorType.Agile Integrator class
    /// </summary>
    public class AgileIntegrator : Integrator
    {
        private int m_smoothingKernelSize;

        #region constructor
        public AgileIntegrator()
            : base(new AgileWrapper())
        {
        }

        internal AgileIntegrator(QuantitationDataSet.TargetCompoundRow compoundRow)
            : base(new AgileWrapper(), compoundRow)
        {
            InitSmoothingParams(compoundRow);
        }

        internal AgileIntegrator(QuantitationDataSet.TargetQualifierRow qualifierRow)
            : base(new AgileWrapper(), qualifierRow)
        {
            InitSmoothingParams(qualifierRow.TargetCompoundRowParent);
        }
        #endregion

        /// <summary>
        /// get type overload
        /// </summary>
        public override IntegratorType GetType()
        {
            return IntegratorType.Agile;
        }

        /// <summary>
        /// overriden from persistence
        /// </summary>
        public override IPSetPeakFind Parameters
        {
            // Agile has no persisted find-peaks parameter set, so this is always null.
            get { return null; }
        }

        /// <summary>
        /// get agile params
        /// </summary>
        protected override IFindPeaksParameters CreateFindPeaksParameters(IPSetPeakFilter peakFilterParams)
        {
             // The kernel size stays 0 unless InitSmoothingParams set it from a compound row with
             // a smoothing type other than None.
             AgileParameters agileParams = new AgileParameters(PeakUtil.TimeSegments, this.m_smoothingKernelSize);
             ((IFindPeaksParameters)agileParams).PeakFilterParameters = peakFilterParams;
             return agileParams;
        }

        /// <summary>
        /// overrides manual integration params for agile 
        /// </summary>
        protected override IFindPeaksParameters CreateManualPeakParameters(IPSetPeakFilter peakFilterParams, IPSetManualIntegration manualIntParams)
        {
        AgileManualIntParameters manualParams = new AgileManualIntParameters();
        manualParams.PeakFilterParameters = peakFilterParams;
            manualParams.ManualPeakParameters = manualIntParams;
            return manualParams;
        }

        private void InitSmoothingParams(QuantitationDataSet.TargetCompoundRow compoundRow)
        {
            if (!compoundRow.IsSmoothingNull() &&
                !compoundRow.IsSmoothingFunctionWidthNull())
            {
                // Smoothing is applied only when both the type and the width are present and the
                // type is not None.
                SmoothingType type = Enums.ParseSmoothingType(compoundRow.Smoothing);
                if (type != SmoothingType.None)
                {
                    m_smoothingKernelSize = compoundRow.SmoothingFunctionWidth;
                }
            }
        }
    }
}
