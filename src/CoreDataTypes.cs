/*
 * Supplies the concrete ranges, parameter holders, unit conversion, data stores and peak types,
 * plus the signal-to-noise calculator. FXArrayStore keeps a trace's X and Y arrays, and FXDataBase
 * reaches counts and limits through that store and converts peak X values with
 * AcquisitionMetaData. SignalToNoise reads the store's arrays, keeps the points inside each range
 * of a RangeCollection and measures them with XYMath. It then stores one NoiseResult on the
 * chromatogram and sets each QuantChromPeak's signal-to-noise from it. The reader-format types add
 * small adjustments on top of the Quant peak and list types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    #region Ranges

    /// <summary>
    /// Start and End are the same values as Min and Max. The constructor does not check the order,
    /// so a reversed range can be built and reports itself as empty.
    /// </summary>
    [Serializable]
    public class MinMaxRange : IMinMaxRange
    {
        private double m_min;
        private double m_max;

        public MinMaxRange(double min, double max)
        {
            m_min = min;
            m_max = max;
        }

        public double Min { get { return m_min; } }
        public double Max { get { return m_max; } }
        public double Start { get { return m_min; } }
        public double End { get { return m_max; } }
        /// <summary>
        /// Left unset, DataUnit is Minute and DataValueType is Double, since both are the enums' 0
        /// values.
        /// </summary>
        public DataUnit DataUnit { get; set; }
        public DataValueType DataValueType { get; set; }

        /// <summary>
        /// A range is empty when it spans no X, e.g. 2.0 to 2.0 or 3.0 to 1.0.
        /// </summary>
        public bool IsEmpty()
        {
            return m_max <= m_min;
        }
    }

    /// <summary>
    /// Keeps ranges in insertion order and keeps duplicates. Add returns the new range's index, so
    /// the first Add returns 0.
    /// </summary>
    [Serializable]
    public class RangeCollection : IEnumerable
    {
        private List<IRange> m_ranges = new List<IRange>();

        public DataUnit DataUnit { get; set; }
        public DataValueType DataValueType { get; set; }
        public int Count { get { return m_ranges.Count; } }
        public IRange this[int index] { get { return m_ranges[index]; } }

        public int Add(IRange range)
        {
            m_ranges.Add(range);
            return m_ranges.Count - 1;
        }

        public bool IsEmpty()
        {
            return m_ranges.Count == 0;
        }

        /// <summary>
        /// The enumerator is non-generic, so foreach (IRange r in ...) casts each item as it goes.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return m_ranges.GetEnumerator();
        }
    }

    #endregion

    #region Parameter sets

    /// <summary>
    /// Peak filter parameters. The default keeps every peak: an absolute height threshold of 0 and
    /// no limit on the count.
    /// </summary>
    public class PSetChromPeakFilter : IPSetPeakFilter
    {
        /// <summary>
        /// PeakHeightAbsThreshold is left at 0, and AbsoluteHeight is the only kind enabled.
        /// </summary>
        public PSetChromPeakFilter()
        {
            PeakFilter = PeakFilterType.AbsoluteHeight;
            FilterOnHeight = true;
            MaximumPeakCount = int.MaxValue;
        }

        public PeakFilterType PeakFilter { get; set; }
        public double PeakAreaAbsThreshold { get; set; }
        public double PeakAreaPctThreshold { get; set; }
        public double PeakHeightAbsThreshold { get; set; }
        public double PeakHeightPctThreshold { get; set; }
        public bool FilterOnHeight { get; set; }
        public int MaximumPeakCount { get; set; }

        /// <summary>
        /// Every bit of the argument must be set. With PeakFilter 12 (AbsoluteHeight |
        /// PercentArea), PercentArea (4) gives 12 &amp; 4 = 4, which is true, while AbsoluteArea |
        /// AbsoluteHeight (10) gives 8, which is false. An argument of 0 always returns true.
        /// </summary>
        public bool FilterTypeIsEnabled(PeakFilterType filterType)
        {
            return (PeakFilter & filterType) == filterType;
        }
    }

    /// <summary>
    /// Starts with an empty collection rather than null, and UseRanges starts false.
    /// </summary>
    public class PSetTimeRangeCollection : IPSetRangeCollection
    {
        private RangeCollection m_ranges = new RangeCollection();

        public RangeCollection Ranges
        {
            get { return m_ranges; }
            set { m_ranges = value; }
        }

        public bool UseRanges { get; set; }
    }

    public class PSetManualIntegration : IPSetManualIntegration
    {
        public double Baseline1X { get; set; }
        public double Baseline1Y { get; set; }
        public double Baseline2X { get; set; }
        public double Baseline2Y { get; set; }
        public bool TestForBadBaselines { get; set; }
    }

    /// <summary>
    /// NoiseRegions starts null, and SignalToNoise enumerates it directly, so it must be set before
    /// use. The multiplier starts at 0, which makes a RootMeanSquare noise of 0.
    /// </summary>
    public class PSetSignalToNoise : IPSetSignalToNoise
    {
        public RangeCollection NoiseRegions { get; set; }
        public NoiseType NoiseTypeDefinition { get; set; }
        public double NoiseMultiplier { get; set; }
    }

    /// <summary>
    /// Common part of the find-peaks parameter holders: the peak filter, served by type as
    /// PSetClaireIntegrator serves it.
    /// </summary>
    public abstract class FindPeaksParametersBase : IFindPeaksParameters
    {
        /// <summary>
        /// Only this set is reachable through ParameterSetByType. The derived holders expose their
        /// other sets through their own properties.
        /// </summary>
        public IPSetPeakFilter PeakFilterParameters { get; set; }

        public List<IParameterSet> ParameterSets
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// The match is on the exact type, so asking for typeof(PSetChromPeakFilter) returns null
        /// even when that object is stored.
        /// </summary>
        public IParameterSet ParameterSetByType(Type desiredType)
        {
            if (desiredType == typeof(IPSetPeakFilter))
                return PeakFilterParameters;
            return null;
        }
    }

    public class FindPeaksMsMsChromParameters : FindPeaksParametersBase
    {
        public IPSetRangeCollection TimeRangeRestrictions { get; set; }
    }

    public class FindPeaksGeneralChromParameters : FindPeaksParametersBase
    {
        public IPSetRTEIntegrator PeakFinderParameters { get; set; }
        public IPSetRangeCollection TimeRangeRestrictions { get; set; }
    }

    public class FindPeaksManualGeneralChromParameters : FindPeaksParametersBase
    {
        public IPSetRTEIntegrator PeakFinderParameters { get; set; }
        public IPSetManualIntegration ManualPeakParameters { get; set; }
    }

    public class FindPeaksMSParameters : FindPeaksParametersBase
    {
    }

    #endregion

    #region Units and data

    [Serializable]
    public class DvTypeAndUnits : IUnitsAndPrecision
    {
        public DvTypeAndUnits(DataValueType dvType, DataUnit unit)
        {
            DataValueType = dvType;
            DataUnit = unit;
        }

        /// <summary>
        /// Copies the two values from the source, so later changes to the source do not reach the
        /// copy.
        /// </summary>
        public DvTypeAndUnits(IUnitsAndPrecision source)
            : this(source.DataValueType, source.DataUnit)
        {
        }

        public DataValueType DataValueType { get; set; }
        public DataUnit DataUnit { get; set; }
    }

    /// <summary>
    /// Converts X values between the time units of the data (minutes and seconds).
    /// </summary>
    [Serializable]
    public class AcquisitionMetaData : IAcqMetaData
    {
        /// <summary>
        /// Scales the value through seconds. For example, 1.5 minutes to seconds is 1.5 * 60 / 1 =
        /// 90, and 90 seconds to minutes is 90 * 1 / 60 = 1.5. Minutes lands on the Minute case
        /// because the two share a value, and any non-time unit throws ArgumentException.
        /// </summary>
        public double Convert(DataUnit from, DataUnit to, double value)
        {
            return value * SecondsPer(from) / SecondsPer(to);
        }

        /// <summary>
        /// Overwrites each element of the caller's array.
        /// </summary>
        public void Convert(DataUnit from, DataUnit to, double[] values)
        {
            for (int i = 0; i < values.Length; i++)
                values[i] = Convert(from, to, values[i]);
        }

        private static double SecondsPer(DataUnit unit)
        {
            switch (unit)
            {
                case DataUnit.Minute: return 60.0;
                case DataUnit.Second: return 1.0;
                default: throw new ArgumentException("Not a time unit: " + unit);
            }
        }

        /// <summary>
        /// Peaks found on minutes are moved to the data's own X unit.
        /// </summary>
        internal void ConvertPeaksFromMinutes(IConvertibleValueContainer valueContainer, DataUnit xUnit)
        {
            if (xUnit == DataUnit.Minute)
                return;
            double factor = Convert(DataUnit.Minute, xUnit, 1.0);
            foreach (QuantPeak peak in (IPeakList)valueContainer)
                peak.ConvertXAxisUnits(factor);
        }
    }

    /// <summary>
    /// X/Y arrays of a trace: x as double, y as float. It is its own store and limits.
    /// </summary>
    [Serializable]
    public class FXArrayStore : IFXStore, IFXArrayStore, IFXLimits
    {
        /// <summary>
        /// The arrays are kept by reference, not copied. The parameterless getters return those
        /// same arrays, so changes made through them show up in the store, and GetXArray(true)
        /// returns a copy.
        /// </summary>
        private double[] m_x;
        private float[] m_y;
        /// <summary>
        /// The Y unit is fixed at Double and Counts for every store.
        /// </summary>
        private IUnitsAndPrecision m_yUnits = new DvTypeAndUnits(DataValueType.Double, DataUnit.Counts);

        public FXArrayStore(double[] x, float[] y)
        {
            // This check keeps X and Y the same length, which every index-based member here relies
            // on.
            if (x == null || y == null || x.Length != y.Length)
                throw new ArgumentException("X and Y arrays must have the same length");
            m_x = x;
            m_y = y;
        }

        public double[] GetXArray() { return m_x; }
        public float[] GetYArray() { return m_y; }

        public double[] GetXArray(bool copy) { return copy ? (double[])m_x.Clone() : m_x; }
        public float[] GetYArray(bool copy) { return copy ? (float[])m_y.Clone() : m_y; }

        public double GetX(int index) { return m_x[index]; }
        public double GetY(int index) { return m_y[index]; }

        public void GetPoint(int index, ref double x, ref double y)
        {
            x = m_x[index];
            y = m_y[index];
        }

        public IFXLimits Limits { get { return this; } }
        public IUnitsAndPrecision YUnitsAndPrecision { get { return m_yUnits; } }

        public int Count { get { return m_x.Length; } }
        /// <summary>
        /// XMin and XMax read the first and last X, so they are the bounds only when X ascends.
        /// </summary>
        public double XMin { get { return m_x.Length == 0 ? 0 : m_x[0]; } }
        public double XMax { get { return m_x.Length == 0 ? 0 : m_x[m_x.Length - 1]; } }
        /// <summary>
        /// YMin and YMax scan every point on each read.
        /// </summary>
        public double YMin { get { return m_y.Length == 0 ? 0 : Min(m_y); } }
        public double YMax { get { return m_y.Length == 0 ? 0 : Max(m_y); } }

        /// <summary>
        /// Min and Max start from y[0], so they are called only after the length check above.
        /// </summary>
        private static float Min(float[] y) { float m = y[0]; foreach (float v in y) if (v < m) m = v; return m; }
        private static float Max(float[] y) { float m = y[0]; foreach (float v in y) if (v > m) m = v; return m; }
    }

    [Serializable]
    public class DataDescription : IDataDescription, IDataSource, IDataUnits
    {
        public DataDescription(string sourcePath)
        {
            SourcePath = sourcePath;
        }

        public string SourcePath { get; set; }
        /// <summary>
        /// The description is its own data source, and its XUnit is always Minute.
        /// </summary>
        public IDataSource DataSource { get { return this; } }
        public DataUnit XUnit { get { return DataUnit.Minute; } }
    }

    /// <summary>
    /// Base of the data objects a data-file reader returns: the store, description and units of a
    /// trace, with the acquisition metadata that converts its X units.
    /// </summary>
    [Serializable]
    public abstract class FXDataBase : IFXData
    {
        /// <summary>
        /// Each data object creates its own metadata instance, which ConvertToXUnit casts back to
        /// AcquisitionMetaData.
        /// </summary>
        private IAcqMetaData m_acqMetaData = new AcquisitionMetaData();

        public abstract IFXStore XYStore { get; }
        public abstract IDataDescription Description { get; }
        public abstract IDataUnits DataUnits { get; }
        /// <summary>
        /// Count and Limits are read through XYStore on every call, so they follow the store the
        /// subclass returns.
        /// </summary>
        public int Count { get { return XYStore.Limits.Count; } }
        public IFXLimits Limits { get { return XYStore.Limits; } }
        public IAcqMetaData AcquisitionMetaData { get { return m_acqMetaData; } }

        public void ConvertToXUnit(IConvertibleValueContainer valueContainer)
        {
            ((AcquisitionMetaData)m_acqMetaData).ConvertPeaksFromMinutes(valueContainer, DataUnits.XUnit);
        }
    }

    public static class BaseUtilities
    {
        /// <summary>
        /// True whenever the Mixed bit (4) is set, whatever other bits are set: both 4 and 5 return
        /// true.
        /// </summary>
        public static bool IsScanTypeMixedMSMS_MS(MSScanType scanType)
        {
            return (scanType & MSScanType.CIDorMRM_Mixed) != 0;
        }
    }

    /// <summary>
    /// Trace markers written at the start and end of a timed step.
    /// </summary>
    public static class Tm
    {
        /// <summary>
        /// Each read stamps the current local time in 24-hour hours, minutes, seconds and
        /// milliseconds.
        /// </summary>
        public static string Start { get { return "Start " + DateTime.Now.ToString("HH:mm:ss.fff"); } }
        public static string Finish { get { return "Finish " + DateTime.Now.ToString("HH:mm:ss.fff"); } }
    }

    #endregion

    #region Reader-format peaks and lists

    public class ChromPeak : QuantChromPeak
    {
    }

    /// <summary>
    /// ValidIndices is implemented explicitly, so it is reachable only through an IPeak reference,
    /// and its backing field starts false.
    /// </summary>
    public class MsMsChromPeak : QuantMsMsChromPeak, IPeak
    {
        private List<IUnitsAndPrecision> m_upList;
        private bool m_validIndices;

        public MsMsChromPeak()
        {
        }

        public MsMsChromPeak(List<IUnitsAndPrecision> upList)
        {
            m_upList = upList;
        }

        bool IPeak.ValidIndices
        {
            get { return m_validIndices; }
            set { m_validIndices = value; }
        }
    }

    /// <summary>
    /// Peak list as the data-file reader's integrators return it, with the summary of the run.
    /// </summary>
    public class ChromPeakList<T> : QuantChromPeakList
    {
        /// <summary>
        /// Stores the caller's list reference as given.
        /// </summary>
        private List<IUnitsAndPrecision> m_upList;

        public ChromPeakList()
        {
        }

        public ChromPeakList(List<IUnitsAndPrecision> upList)
        {
            m_upList = upList;
        }

        public int AnalysisPass { get; set; }
        public int BaselinePoints { get; set; }
        public double FilterWidth { get; set; }
        /// <summary>
        /// This MessageList is one string, separate from ILastOperation.MessageList, which is a
        /// list.
        /// </summary>
        public string MessageList { get; set; }

        /// <summary>
        /// The first message is stored alone, and later ones follow after Environment.NewLine, so
        /// "a" then "b" gives "a", a newline, then "b".
        /// </summary>
        public void AppendToMessageList(string message)
        {
            MessageList = String.IsNullOrEmpty(MessageList) ? message : MessageList + Environment.NewLine + message;
        }

        /// <summary>
        /// The class does not re-list IPeakHiding, so the call through the interface reaches the
        /// inherited implementation rather than this method, and it does not recurse. Sort below
        /// follows the same pattern, passing CenterX on as RetentionTime and every other attribute
        /// unchanged.
        /// </summary>
        public void FilterPeaks(IPSetPeakFilter filters)
        {
            ((IPeakHiding)this).FilterPeaks(filters);
        }

        /// <summary>
        /// CenterX is the retention time of a chromatographic peak.
        /// </summary>
        public void Sort(ResultAttribute attribute)
        {
            ((ISortByAttribute)this).Sort(attribute == ResultAttribute.CenterX ? ResultAttribute.RetentionTime : attribute);
        }
    }

    #endregion
}

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes
{
    /// <summary>
    /// Signal-to-noise of a chromatogram from the data-file reader: the noise of each region of its
    /// store's arrays by the chosen rule, the largest (average for FullPeakToPeak, times the
    /// multiplier for RootMeanSquare) stored on the chromatogram, and each peak's height over it.
    /// </summary>
    public class SignalToNoise : ISignalToNoise
    {
        /// <summary>
        /// Runs the whole calculation, so any peaks already on the chromatogram also get new
        /// signal-to-noise values.
        /// </summary>
        public void CalculateNoise(IFXData data, IPSetSignalToNoise snrParameters)
        {
            CalculateSignalToNoise(data, snrParameters);
        }

        /// <summary>
        /// The data must be an IChromatogram. Its peak list is replaced by the finder's result
        /// before the noise is measured.
        /// </summary>
        public void CalculateSignalToNoise(IFXData data, IPSetSignalToNoise snrParameters, IFindPeaks peakFinder, IFindPeaksParameters peakFindParameters)
        {
            IChromatogram chromatogram = (IChromatogram)data;
            IPeakList peakList;
            peakFinder.FindPeaks(data, peakFindParameters, out peakList);
            chromatogram.PeakList = peakList;
            CalculateSignalToNoise(data, snrParameters);
        }

        public void CalculateSignalToNoise(IFXData data, IPSetSignalToNoise snrParameters)
        {
            // The store must implement IFXArrayStore. The arrays are read without copying.
            IFXArrayStore store = (IFXArrayStore)data.XYStore;
            double[] x = store.GetXArray();
            float[] y = store.GetYArray();
            IXYMath xyMath = new XYMath();
            NoiseType noiseType = snrParameters.NoiseTypeDefinition;
            double noise = 0;
            int regions = 0;
            foreach (IRange range in snrParameters.NoiseRegions)
            {
                List<double> rx = new List<double>();
                List<float> ry = new List<float>();
                // Every point is scanned for each region, with both bounds included. A point
                // inside two overlapping regions is measured in both.
                for (int i = 0; i < x.Length; i++)
                {
                    if (x[i] >= range.Start && x[i] <= range.End) { rx.Add(x[i]); ry.Add(y[i]); }
                }
                // A region is skipped, and not counted, when it is empty (End <= Start) or holds
                // fewer than two points. So a 2.0 to 2.0 region is skipped even if a point sits at
                // 2.0.
                if (range.IsEmpty() || rx.Count < 2)
                    continue;
                float regionNoise = 0;
                // PeakToPeakDrift and FullPeakToPeak both fall to the drift measure, which also
                // takes the region's X.
                if (noiseType == NoiseType.RootMeanSquare)
                    xyMath.RootMeanSquareNoise(ry.ToArray(), ref regionNoise);
                else if (noiseType == NoiseType.PeakToPeak)
                    xyMath.PeakToPeakNoise(ry.ToArray(), ref regionNoise);
                else
                    xyMath.PeakToPeakDriftNoise(rx.ToArray(), ry.ToArray(), ref regionNoise);
                // With two regions measuring 3 and 5, FullPeakToPeak sums them to 8 and later
                // averages to 4, while every other kind keeps 5.
                noise = noiseType == NoiseType.FullPeakToPeak ? noise + regionNoise : Math.Max(noise, regionNoise);
                regions++;
            }
            // The regions > 0 test avoids dividing by zero. With no usable region the noise stays
            // 0.
            if (noiseType == NoiseType.FullPeakToPeak && regions > 0)
                noise /= regions;
            // An RMS noise of 2.0 with a multiplier of 5 becomes 10.0. For every other kind the
            // recorded multiplier is 1.0.
            double multiplier = noiseType == NoiseType.RootMeanSquare ? snrParameters.NoiseMultiplier : 1.0;
            noise *= multiplier;

            IChromatogram chromatogram = (IChromatogram)data;
            chromatogram.NoiseResult = new NoiseResult
            {
                NoiseMultiplier = multiplier,
                NoiseRegions = snrParameters.NoiseRegions,
                NoiseType = noiseType,
                NoiseValue = noise
            };
            // Without a peak list, only the noise result is stored.
            if (chromatogram.PeakList == null)
                return;
            foreach (IPeak peak in chromatogram.PeakList)
            {
                QuantChromPeak chromPeak = peak as QuantChromPeak;
                // Peaks that are not QuantChromPeak keep their earlier value. For the others, a
                // height of 500 over a noise of 10 gives 50, and a noise of 0 gives positive
                // infinity.
                if (chromPeak != null)
                    chromPeak.SetSignalToNoise(noise == 0 ? double.PositiveInfinity : peak.Height / noise);
            }
        }
    }
}
