/*
 * Declares the shared vocabulary of the peak-finding code: result attributes, value types and
 * units, status and error flags, and the interface contracts for peaks, peak lists, ranges,
 * parameter sets, traces, peak finders and noise measures. Data enters as an IFXData whose
 * IFXStore holds the points. An IFindPeaks turns that data and an IFindPeaksParameters into an
 * IPeakList of IPeak items. An IChromatogram carries that list together with an INoiseResult.
 * ISignalToNoise reads the trace, the noise regions from IPSetSignalToNoise and the peak list, and
 * the IXYMath measures return each noise value through a ref parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Xml;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    #region Enums

    /// <summary>
    /// These are the keys for IResultAttributes.Value, HasValue and ISortByAttribute.Sort. CenterX
    /// and RetentionTime are separate members, and ChromPeakList.Sort maps CenterX to
    /// RetentionTime.
    /// </summary>
    public enum ResultAttribute
    {
        PeakCenterX, Height, MaximumY, Area, EndBaselineY, EndX, EndY, StartBaselineY, StartX, StartY,
        Symmetry, Width, SignalToNoise, BaselineOffset, BaselineStdDev, Base1End, Base1Start, Base2End,
        Base2Start, MaxMergeHeight, MergedPeakCount, PeakError, PeakStatus, RetentionTime, CenterX
    }

    /// <summary>
    /// Names the kind of a value and its unit family; IPeak.UnitsAndPrecision and
    /// IResultAttributes.UnitsAndPrecision are looked up by it.
    /// </summary>
    public enum DataValueType
    {
        Double, Integer, DoubleSeconds, DoubleSeconds_BaselineStart, DoubleSeconds_BaselineEnd,
        DoubleSeconds_HeightAtValley, DoubleMassChargeRatio, DoubleMinutes, IntensityCountsPerSecond,
        DoubleMinutes_BaselineStart, DoubleMinutes_BaselineEnd, DoubleMinutes_HeightAtValley,
        DoubleMinutes_StartXData, MSResult
    }

    /// <summary>
    /// Minute and Minutes are two names of one unit.
    /// </summary>
    public enum DataUnit
    {
        /// <summary>
        /// Because Minutes is set to Minute, the count restarts from there: Minute is 0, Second 1,
        /// Counts 2, CountsPerSecond 3 and MassChargeRatio 4. A switch case on Minute therefore
        /// also matches Minutes.
        /// </summary>
        Minute, Minutes = Minute, Second, Counts, CountsPerSecond, MassChargeRatio
    }

    [Flags]
    public enum MSScanType
    {
        /// <summary>
        /// Each member is a distinct bit, so several can be combined. For example, CIDorMRM |
        /// CIDorMRM_Mixed is 5, and IsScanTypeMixedMSMS_MS returns true for it.
        /// </summary>
        CIDorMRM = 1, ConstantNeutralLoss = 2, CIDorMRM_Mixed = 4
    }

    /// <summary>
    /// PeakStatus is a plain enum, not flags, so a peak holds one status at a time in
    /// IMsMsChromPeak.PeakStatus.
    /// </summary>
    public enum PeakStatus
    {
        Normal, Conditional, Overlapped, Success, Error, ForcedPositiveHeight, EoP, IoP
    }

    [Flags]
    public enum PeakErrorFlags
    {
        /// <summary>
        /// Each member is one bit from 0 to 23, so one peak can carry several errors: Hook |
        /// Shoulder is 1 + 16 = 17. Test a flag with &amp; and compare to None (0) for an
        /// error-free peak.
        /// </summary>
        None = 0, Hook = 1 << 0, PeakOnSpike = 1 << 1, PeakInNegativeGlitch = 1 << 2, SpikeInPeak = 1 << 3,
        Shoulder = 1 << 4, BaselineOverlap = 1 << 5, EndPointData = 1 << 6, UnfinishedPeak = 1 << 7,
        MergedPeaks = 1 << 8, AreaLess = 1 << 9, EndApex = 1 << 10, StartApex = 1 << 11, Overlapped = 1 << 12,
        InvalidInner = 1 << 13, InvalidOuter = 1 << 14, E_BL_NOT_CONVERGED = 1 << 15, E_SPLIT_PEAK = 1 << 16,
        E_HIDDEN_PEAK = 1 << 17, E_AREA_IGNORED = 1 << 18, E_AREA_IGNORED_INTBL = 1 << 19,
        E_BASELINE_TOO_LONG = 1 << 20, E_BASELINE_TOO_SHORT = 1 << 21, E_POOR_BL_FIT = 1 << 22,
        E_HIGH_BL_RMSD = 1 << 23
    }

    /// <summary>
    /// Bit 0 only flags a maximum peak count (see Integrator.CreatePeakFilter); the threshold kinds
    /// are the higher bits. Area names the absolute area filter as the RTE finder reads it.
    /// </summary>
    [Flags]
    public enum PeakFilterType
    {
        /// <summary>
        /// Area has the same value as AbsoluteArea (2), so asking FilterTypeIsEnabled for either
        /// gives the same answer. Combined kinds add up, e.g. AbsoluteHeight | PercentArea is 12.
        /// </summary>
        AbsoluteArea = 2, PercentArea = 4, AbsoluteHeight = 8, PercentHeight = 16, Area = AbsoluteArea
    }

    /// <summary>
    /// Constant aliases of the threshold kinds, each named as a lower bound. They compare equal to
    /// the PeakFilterType members they copy.
    /// </summary>
    public static class PeakFilterEnum
    {
        public const PeakFilterType AreaAbsLowerBound = PeakFilterType.AbsoluteArea;
        public const PeakFilterType AreaPctLowerBound = PeakFilterType.PercentArea;
        public const PeakFilterType HeightAbsLowerBound = PeakFilterType.AbsoluteHeight;
        public const PeakFilterType HeightPctLowerBound = PeakFilterType.PercentHeight;
    }

    public enum PeakFlags { }

    public enum SignificantPeaks { }

    public enum ClosestType { }

    public enum SortDirection { }

    /// <summary>
    /// SignalToNoise measures RootMeanSquare and PeakToPeak on Y alone, and measures
    /// PeakToPeakDrift and FullPeakToPeak with the drift measure on X and Y. FullPeakToPeak
    /// averages the regions, while the other kinds keep the largest region.
    /// </summary>
    public enum NoiseType
    {
        PeakToPeak, RootMeanSquare, PeakToPeakDrift, FullPeakToPeak
    }

    /// <summary>
    /// Outcome of an MS/MS peak search; NoError and EVERYTHING_OKAY are the same outcome.
    /// </summary>
    public enum FindPeaksMsMsChromError
    {
        /// <summary>
        /// Because NoError is set to EVERYTHING_OKAY (0), the count continues from there:
        /// INSUFFICIENT_BASELINE is 1 and ChromPeaksGenericError is 7.
        /// </summary>
        EVERYTHING_OKAY = 0, NoError = EVERYTHING_OKAY, INSUFFICIENT_BASELINE, INSUFFICIENT_SIGNAL,
        INSUFFICENT_POINTS, THRESHOLDED_DATA, UNKNOWN_ERROR, EXCEPTION_OCCURED, ChromPeaksGenericError
    }

    public enum CoreTypesMessages
    {
        IntegratedAreaIsZero
    }

    /// <summary>
    /// sender is the object that changed; handlers are registered through IChangeNotify.
    /// </summary>
    public delegate void ChangeNotifyDelegate(object sender);

    #endregion

    #region Result infrastructure

    public interface IParameterSet { }

    public interface IPSetPeakFind : IParameterSet { }

    public interface IResultAttributeDefinitions { }

    public interface IUnitDictionary { }

    public interface IPSetUnits { }

    public interface IUnitsConverter { }

    public interface INormalizationInfo { }

    public interface ICompound { }

    /// <summary>
    /// Registers and removes ChangeNotifyDelegate handlers that a result calls when it changes.
    /// </summary>
    public interface IChangeNotify
    {
        void AddDelegate(ChangeNotifyDelegate del);
        void RemoveDelegate(ChangeNotifyDelegate del);
    }

    /// <summary>
    /// Pairs a change flag with MakeConsistent; CheckingSuspended lets a caller pause checking
    /// while it makes several edits.
    /// </summary>
    public interface IConsistency
    {
        bool CheckingSuspended { get; set; }
        bool HasChanged { get; }
        void MakeConsistent();
    }

    /// <summary>
    /// Pairs a value type with its unit; DvTypeAndUnits is the concrete holder.
    /// </summary>
    public interface IUnitsAndPrecision
    {
        DataValueType DataValueType { get; set; }
        DataUnit DataUnit { get; set; }
    }

    /// <summary>
    /// Attribute-keyed access to results. Value and RoundedValue return object, so the caller
    /// casts, and ValuedAttributes lists only the attributes that hold a value.
    /// </summary>
    public interface IResultAttributes
    {
        void ClearValues(ResultAttribute attribute);
        void ClearAllValues();
        bool HasValue(ResultAttribute attribute);
        object RoundedValue(ResultAttribute attribute);
        IUnitsAndPrecision UnitsAndPrecision(DataValueType dvType);
        object Value(ResultAttribute attribute);
        string ValueString(ResultAttribute attribute);
        List<ResultAttribute> ValuedAttributes { get; }
    }

    public interface IConvertibleValueContainer
    {
        bool UpdatePrecision();
        bool ConvertUnits(IPSetUnits units, IUnitsConverter converter);
    }

    /// <summary>
    /// IResult gathers attribute access, consistency, change notification, unit conversion and
    /// cloning into one contract, which IPeakList extends.
    /// </summary>
    public interface IResult : IResultAttributes, IConsistency, IChangeNotify, IConvertibleValueContainer, ICloneable
    {
        void ClearCompoundResultAttributes(ICompound cpd);
        bool ContainIDResult();
        void SynchronizeCompoundResultAttributes(ICompound cpd);
    }

    /// <summary>
    /// Items are addressed by integer ID lists. HighlightOnlyItems clears every other highlight,
    /// while SetHighlightOfItems changes only the listed items.
    /// </summary>
    public interface IItemHighlighting
    {
        bool DeleteAllHighlightedItems();
        List<int> GetHighLightedItems();
        void SetAllItems(bool bHighLighted);
        bool IsAnyItemHighLighted();
        void HighlightOnlyItems(List<int> itemIDs);
        void SetHighlightOfItems(List<int> itemIDs, bool bHighlight);
    }

    /// <summary>
    /// Sorts by one attribute and reports the current key and direction, so a later Reverse flips
    /// that order.
    /// </summary>
    public interface ISortByAttribute
    {
        void Reverse();
        void Sort(ResultAttribute attribute);
        bool IsSorted { get; }
        ResultAttribute SortAttribute { get; }
        SortDirection SortDirection { get; }
    }

    /// <summary>
    /// Hides peaks without removing them. VisiblePeaks returns the IDs still shown, and ShowAll
    /// undoes every hide.
    /// </summary>
    public interface IPeakHiding
    {
        double DisplayThreshold { get; }
        void FilterPeaks(IPSetPeakFilter filters);
        void HideAllExcept(List<int> peakIDs);
        void HideByID(List<int> peakIDs);
        void HideByIdx(int firstIdx, int lastIdx);
        void ShowAll();
        List<int> VisiblePeaks { get; }
    }

    /// <summary>
    /// Program reads LastErrorMessage after casting its peak list to this interface, and prints it
    /// only when it is not empty.
    /// </summary>
    public interface ILastOperation
    {
        int LastError { get; }
        string LastErrorMessage { get; }
        List<string> MessageList { get; }
    }

    public interface IAdjustDelayTime
    {
        void AdjustDelayTime(double oldDelay, double newDelay);
    }

    #endregion

    #region Peaks

    /// <summary>
    /// The setters are write-only so that a list owner can assign ID, number, owning list and
    /// visibility while IPeak shows them only as read-only properties.
    /// </summary>
    public interface IPeakInternals
    {
        IUnitDictionary UnitDictionary { get; set; }
        int ID { set; }
        IPeakList PeakList { set; }
        int PeakNumber { set; }
        bool Visible { set; }
    }

    /// <summary>
    /// The common peak contract: center, height, index span into the data and list membership.
    /// Clone returns an IPeak rather than object.
    /// </summary>
    public interface IPeak
    {
        bool HasValue(ResultAttribute attribute);
        bool IsSpecial { get; set; }
        double BaselineAtCenterX { get; }
        double CenterX { get; set; }
        int EndIndex { get; set; }
        double Height { get; set; }
        bool Highlighted { get; set; }
        int ID { get; }
        string Label { get; set; }
        double MaxY { get; set; }
        IPeakList PeakList { get; }
        int PeakNumber { get; }
        IResultAttributeDefinitions ResultAttributeDefinitions { get; }
        int StartIndex { get; set; }
        bool ValidIndices { get; set; }
        bool Visible { get; }
        IUnitsAndPrecision UnitsAndPrecision(DataValueType dvType);
        DataValueType[] UnitChangeTypes { get; }
        IPeak Clone();
    }

    public interface IMsPeak : IPeak
    {
        double AbsoluteMzDifference { get; }
        double CalculatedMz { get; set; }
        bool CalculatedMzIsAnchor { get; set; }
        int ChargeState { get; set; }
        string CompoundName { get; set; }
        string GeneratedFormulaIonSpecies { get; set; }
        string GeneratedMolecularFormula { get; set; }
        double HeightPercent { get; }
        string IonSpecies { get; }
        int IsotopeCluster { get; set; }
        string ReferenceIonSpecies { get; set; }
        string ReferenceMolecularFormula { get; set; }
        double RelativeMzDifference { get; }
        bool SaturationWarning { get; set; }
        string SummaryMolecularFormula { get; }
        string TargetCpdIonSpecies { get; set; }
        string TargetMolecularFormula { get; set; }
    }

    /// <summary>
    /// Adds the chromatographic view of a peak: start and end points, area, the baseline (its
    /// coefficients, BaselineYAtX) and shape measures. SignalToNoise has no setter here;
    /// SignalToNoise.CalculateSignalToNoise sets it through QuantChromPeak.SetSignalToNoise.
    /// </summary>
    public interface IChromPeak : IPeak
    {
        void AdjustPeakDelay(double oldDelay, double newDelay);
        double Area { get; set; }
        double AreaPercent { get; }
        double AreaSumPercent { get; }
        double BasePeakMz { get; set; }
        double[] BaselineCoefficients { get; set; }
        bool BaselineIsLinear { get; }
        string BaselineType { get; }
        double BaselineYAtX(double x);
        double CapacityFactor { get; set; }
        string CompoundName { get; set; }
        int CompoundNumber { get; set; }
        double EndBaselineY { get; }
        double EndX { get; set; }
        double EndY { get; set; }
        double FullWidthAtHalfMaximum { get; set; }
        double HeightPercent { get; }
        double NormalizedHeightPct { get; }
        PeakFlags PeakType { get; set; }
        double Plates { get; set; }
        double PlatesPerMeter { get; set; }
        double Resolution { get; set; }
        double SignalToNoise { get; }
        double StartBaselineY { get; }
        double StartX { get; set; }
        double StartY { get; set; }
        double Symmetry { get; set; }
        double TailingFactor { get; set; }
        double Width { get; set; }
        double WidthInMinutes { get; }
    }

    /// <summary>
    /// Extends the chromatographic peak with two baseline spans, merge counts, an error bitmask and
    /// a status. ISerializable lets it take part in runtime serialization.
    /// </summary>
    public interface IMsMsChromPeak : IChromPeak, ISerializable
    {
        double AccumulationTime { get; set; }
        double Base1End { get; set; }
        double Base1Start { get; set; }
        double Base2End { get; set; }
        double Base2Start { get; set; }
        double MaxMergeHeight { get; set; }
        int MergedPeakCount { get; set; }
        int MfApexIndex { get; set; }
        PeakErrorFlags PeakError { get; set; }
        PeakStatus PeakStatus { get; set; }
        double InitialWidthInMinutes { get; set; }
    }

    #endregion

    #region Peak lists

    /// <summary>
    /// A list of IPeak that is also a result, highlightable, sortable and hideable. IDFromIndex and
    /// IndexFromID convert between a peak's stable ID and its current position.
    /// </summary>
    public interface IPeakList : IList<IPeak>, IResult, IItemHighlighting, ISortByAttribute, IPeakHiding
    {
        IResultAttributeDefinitions PeakListAttributeDefinitions { get; }
        IResultAttributeDefinitions PeakAttributeDefinitions { get; }
        bool IsReportable { get; set; }
        new IUnitsAndPrecision UnitsAndPrecision(DataValueType dvType);
        void AssignLabels(List<ResultAttribute> labelAttributes);
        /// <summary>
        /// This hides IResultAttributes.ClearValues (void): a call through an IPeakList reference
        /// returns a bool, while a call through IResultAttributes does not.
        /// </summary>
        new bool ClearValues(ResultAttribute attribute);
        DataSet DataSet { get; }
        int IDFromIndex(int index);
        int IndexFromID(int id);
        bool MinBaselineAtCenterX(IRange centerXRange, out double minValue);
        IPeak PeakWithID(int id);
        int NearestPeak(ResultAttribute attr, object target, ClosestType flag);
        int PeakWithMinAttribute(ResultAttribute attr, IRange centerXRange);
        int PeakWithMaxAttribute(ResultAttribute attr, IRange centerXRange);
        List<int> MostSignificantPeaks(ResultAttribute attribute, SignificantPeaks significantPeaks, int maxPeaks);
        List<int> PeaksWithLargestValue(ResultAttribute attribute, int maxPeaks);
        List<int> RemoveOverlappingPeaks(IPeak peak);
        IPeak NewPeak { get; }
        IResult NoiseResults { get; set; }
        INormalizationInfo NormalizationInfo { get; set; }
        /// <summary>
        /// Hides the object-typed clone from ICloneable with one typed as IPeakList.
        /// </summary>
        new IPeakList Clone();
    }

    /// <summary>
    /// Summary values over the chromatographic peaks in the list.
    /// </summary>
    public interface IChromPeakList : IPeakList
    {
        double MaxHeight { get; }
        double MaxArea { get; }
        double AreaSum { get; }
    }

    public interface IMsPeakList : IPeakList
    {
        double MaxArea { get; }
        double MaxHeight { get; }
    }

    #endregion

    #region Ranges

    /// <summary>
    /// SignalToNoise counts a point as inside a range when Start &lt;= x &lt;= End, and IsEmpty
    /// decides whether the range is used at all.
    /// </summary>
    public interface IRange
    {
        double Start { get; }
        double End { get; }
        DataUnit DataUnit { get; set; }
        DataValueType DataValueType { get; set; }
        bool IsEmpty();
    }

    public interface IMinMaxRange : IRange { }

    #endregion

    #region Parameter sets

    /// <summary>
    /// ParameterSetByType fetches a set by its type. FindPeaksParametersBase serves only
    /// IPSetPeakFilter this way.
    /// </summary>
    public interface IFindPeaksParameters
    {
        IParameterSet ParameterSetByType(Type desiredType);
        List<IParameterSet> ParameterSets { get; set; }
        IPSetPeakFilter PeakFilterParameters { get; set; }
    }

    /// <summary>
    /// PeakFilter is a bitmask choosing which thresholds apply. FilterTypeIsEnabled tests it, and
    /// MaximumPeakCount caps the count separately.
    /// </summary>
    public interface IPSetPeakFilter : IParameterSet
    {
        PeakFilterType PeakFilter { get; set; }
        double PeakAreaAbsThreshold { get; set; }
        double PeakAreaPctThreshold { get; set; }
        double PeakHeightAbsThreshold { get; set; }
        double PeakHeightPctThreshold { get; set; }
        bool FilterOnHeight { get; set; }
        int MaximumPeakCount { get; set; }
        bool FilterTypeIsEnabled(PeakFilterType filterType);
    }

    /// <summary>
    /// Two points, Baseline1 and Baseline2, each with X and Y. The four numbers after Program's
    /// "--manual" are given in that order.
    /// </summary>
    public interface IPSetManualIntegration : IParameterSet
    {
        double Baseline1X { get; set; }
        double Baseline1Y { get; set; }
        double Baseline2X { get; set; }
        double Baseline2Y { get; set; }
        bool TestForBadBaselines { get; set; }
    }

    /// <summary>
    /// Holds X ranges; UseRanges says whether a finder should restrict itself to them.
    /// </summary>
    public interface IPSetRangeCollection : IParameterSet
    {
        RangeCollection Ranges { get; set; }
        bool UseRanges { get; set; }
    }

    /// <summary>
    /// The settings are read-only here, so the interface offers no way to change them.
    /// </summary>
    public interface IPSetRTEIntegrator : IPSetPeakFind
    {
        int DataPointSampling { get; }
        bool Smoothing { get; }
        int DetectionFiltering { get; }
        double StartThreshold { get; }
        double StopThreshold { get; }
        int PeakLocation { get; }
        int BaselineReset { get; }
        double BaselineValley { get; }
        int BaselinePreference { get; }
    }

    /// <summary>
    /// NoiseRegions lists the X ranges that are measured. SignalToNoise applies NoiseMultiplier
    /// only for RootMeanSquare.
    /// </summary>
    public interface IPSetSignalToNoise : IParameterSet
    {
        RangeCollection NoiseRegions { get; set; }
        NoiseType NoiseTypeDefinition { get; set; }
        double NoiseMultiplier { get; set; }
    }

    #endregion

    #region Data objects

    /// <summary>
    /// For an empty store, FXArrayStore returns 0 for every limit.
    /// </summary>
    public interface IFXLimits
    {
        double XMin { get; }
        double XMax { get; }
        double YMin { get; }
        double YMax { get; }
        int Count { get; }
    }

    /// <summary>
    /// GetY returns double even where the store keeps Y as float.
    /// </summary>
    public interface IXYStore
    {
        double GetX(int index);
        double GetY(int index);
    }

    /// <summary>
    /// GetPoint returns X and Y in one call through ref parameters.
    /// </summary>
    public interface IFXStore : IXYStore
    {
        IFXLimits Limits { get; }
        IUnitsAndPrecision YUnitsAndPrecision { get; }
        void GetPoint(int index, ref double x, ref double y);
    }

    /// <summary>
    /// SignalToNoise casts a trace's store to this interface to read whole arrays, so a store used
    /// there must implement it.
    /// </summary>
    public interface IFXArrayStore
    {
        double[] GetXArray();
        float[] GetYArray();
    }

    /// <summary>
    /// The array overload converts in place and returns nothing.
    /// </summary>
    public interface IAcqMetaData
    {
        double Convert(DataUnit from, DataUnit to, double value);
        void Convert(DataUnit from, DataUnit to, double[] values);
    }

    public interface IDataSource
    {
        string SourcePath { get; }
    }

    public interface IDataDescription
    {
        IDataSource DataSource { get; }
    }

    public interface IMSDetails
    {
        MSScanType MSScanType { get; }
    }

    public interface IMSChromDescription : IDataDescription
    {
        IMSDetails MSDetails { get; }
        bool IsCycleSummed { get; }
    }

    /// <summary>
    /// The X unit the trace is kept in; ConvertToXUnit moves peak values to it.
    /// </summary>
    public interface IDataUnits
    {
        DataUnit XUnit { get; }
    }

    public interface INoiseResult { }

    /// <summary>
    /// A trace: its point store, count and limits, a description, its units and the metadata that
    /// converts X.
    /// </summary>
    public interface IFXData
    {
        IFXStore XYStore { get; }
        int Count { get; }
        IFXLimits Limits { get; }
        IDataDescription Description { get; }
        IDataUnits DataUnits { get; }
        IAcqMetaData AcquisitionMetaData { get; }
        /// <summary>
        /// FXDataBase passes the container and its own XUnit to AcquisitionMetaData, which changes
        /// nothing when the unit is Minute.
        /// </summary>
        void ConvertToXUnit(IConvertibleValueContainer valueContainer);
    }

    /// <summary>
    /// Holds the peak list and the noise result. SignalToNoise writes both and reads the list back.
    /// </summary>
    public interface IChromatogram : IFXData
    {
        IPeakList PeakList { get; set; }
        INoiseResult NoiseResult { get; set; }
    }

    public interface IMSChromatogram : IChromatogram { }

    public interface IMassSpectrum : IFXData
    {
        bool IsProfile { get; }
    }

    #endregion

    #region Peak finding and signal-to-noise

    /// <summary>
    /// FindPeaks returns a new list through out. ManualPeak takes the list by ref, so it may
    /// replace it. SupportsManualPeakFinding reports whether the finder offers ManualPeak.
    /// </summary>
    public interface IFindPeaks
    {
        void FindPeaks(IFXData fxData, IFindPeaksParameters parameters, out IPeakList peakList);
        bool SupportsManualPeakFinding { get; }
        IPeak ManualPeak(IFXData fxData, IFindPeaksParameters parameters, ref IPeakList peakList);
    }

    /// <summary>
    /// The four-argument overload finds peaks first. The two-argument overload uses the list
    /// already on the chromatogram, and CalculateNoise in SignalToNoise runs the same full step.
    /// </summary>
    public interface ISignalToNoise
    {
        void CalculateNoise(IFXData data, IPSetSignalToNoise snrParameters);
        void CalculateSignalToNoise(IFXData data, IPSetSignalToNoise snrParameters, IFindPeaks peakFinder, IFindPeaksParameters peakFindParameters);
        void CalculateSignalToNoise(IFXData data, IPSetSignalToNoise snrParameters);
    }

    /// <summary>
    /// Each measure writes its result through the ref float instead of returning it. Only the drift
    /// measure also takes X.
    /// </summary>
    public interface IXYMath
    {
        void PeakToPeakNoise(float[] y, ref float noise);
        void RootMeanSquareNoise(float[] y, ref float noise);
        void PeakToPeakDriftNoise(double[] x, float[] y, ref float noise);
    }

    #endregion

    #region Genie parameters

    /// <summary>
    /// Events the Genie peak finder applies from their time on: a new peak width, threshold or
    /// area reject, and integration switched off or on.
    /// </summary>
    public enum GenieTimedEventCode
    {
        PeakWidth,
        Threshold,
        AreaReject,
        IntegrationOff,
        IntegrationOn
    }

    /// <summary>
    /// Code says which setting changes, Time says where along X, and Value gives the new setting.
    /// </summary>
    public interface IGenieTimedEvent
    {
        GenieTimedEventCode Code { get; }
        double Time { get; }
        double Value { get; }
    }

    /// <summary>
    /// Events are read by index or by enumeration, and Add appends one.
    /// </summary>
    public interface IGenieTimedEventCollection : IEnumerable
    {
        int Count { get; }
        IGenieTimedEvent this[int index] { get; }
        void Add(IGenieTimedEvent timedEvent);
    }

    /// <summary>
    /// The Initial values hold until the first timed event that changes them. ReadXml fills the set
    /// from an XmlReader.
    /// </summary>
    public interface IPSetGenieIntegrator : IPSetPeakFind
    {
        double InitialAreaReject { get; set; }
        bool InitialEnableShoulders { get; set; }
        double InitialPeakWidth { get; set; }
        double InitialThreshold { get; set; }
        bool UseDataScaleFactor { get; set; }
        IGenieTimedEventCollection TimedEvents { get; }
        void ReadXml(XmlReader reader);
    }

    /// <summary>
    /// Bundles the timed-event integrator settings with a peak filter as one find-peaks parameter
    /// holder.
    /// </summary>
    public interface IGenieFindPeaksParameters : IFindPeaksParameters
    {
        IPSetGenieIntegrator Parameters { get; set; }
        IPSetPeakFilter Filter { get; set; }
    }

    #endregion
}
