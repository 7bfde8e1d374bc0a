/*
 * Adapts an integrator that works on raw x/y arrays to the peak-finding interfaces. It pulls the
 * chromatogram arrays out of the incoming data and hands them either to the integrator for
 * automatic finding or to the manual integration routine, then filters or merges the resulting
 * peaks. The wrapper passes itself as the peak-list provider, so the integrator calls back into it
 * to create lists and peaks. The format flag set while reading the arrays is shared state that
 * decides which list and peak types those callbacks build, so the arrays must be read before each
 * integration call.
 */
using System;
using System.Collections.Generic;
using Agilent.MassSpectrometry.DataAnalysis.AgileIntegrator;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  public class AgileWrapper : IFindPeaks, IPeakListProvider
  {
    /// <summary>
    /// Created once by the constructor and reused for every automatic search.
    /// </summary>
    LocalIntegrator m_integrator;
    /// <summary>
    /// True when the last data read was QuantXYData; every FindPeaks and ManualPeak call overwrites
    /// it, and the provider callbacks and converters read it.
    /// </summary>
    bool m_quantDataFormat;

    public AgileWrapper()
    {
      m_integrator = new LocalIntegrator();
    }

    #region IFindPeaks Members

    void IFindPeaks.FindPeaks(IFXData fxData, IFindPeaksParameters parameters, out IPeakList peakList)
    {
      // Parameters of any other type are accepted: the search then runs with no time segments and
      // a kernel size of 0, and only the peak filter settings are used.
      AgileParameters agileParameters = parameters as AgileParameters;
      double[] timeSegments = null;
      int smoothingKernelSize = 0;
      if (agileParameters != null)
      {
        timeSegments = agileParameters.TimeSegments;
        smoothingKernelSize = agileParameters.SmoothingKernelSize;
      }
      // An AgileParameters with no segments set is treated the same as none, so the integrator
      // never receives a null array.
      if (timeSegments == null)
      {
        timeSegments = new double[0];
      }
      
      double[] xArray;
      float[] yArray;
      // Must run before the integrator call below, because the integrator's calls back to
      // MakeChromPeakList and MakeChromPeak read the format flag set here.
      GetChromArrays(fxData, out xArray, out yArray, out m_quantDataFormat);
      // The integrator builds the list through this wrapper, and the filter step afterwards casts
      // it to IPeakHiding, so the provider's list types must implement that interface or the cast
      // throws.
      peakList = m_integrator.FindPeaks(xArray, yArray, timeSegments, smoothingKernelSize, this);
      ((IPeakHiding)peakList).FilterPeaks(parameters.PeakFilterParameters);
    }

    bool IFindPeaks.SupportsManualPeakFinding
    {
      get { return true; }
    }

    IPeak IFindPeaks.ManualPeak(IFXData fxData, IFindPeaksParameters parameters, ref IPeakList peakList)
    {
      // A hard cast, so parameters of any other type throw InvalidCastException; the manual
      // baseline comes from the two x/y point pairs passed below.
      AgileManualIntParameters pfParams = (AgileManualIntParameters)parameters;
      IPSetManualIntegration pSetManualInt = pfParams.ManualPeakParameters;
      double[] xArray;
      float[] yArray;
      GetChromArrays(fxData, out xArray, out yArray, out m_quantDataFormat);
      IMsMsChromPeak chromPeak = Peak.DoManualIntegration(xArray, yArray, pSetManualInt.Baseline1X, pSetManualInt.Baseline2X,
          pSetManualInt.Baseline1Y, pSetManualInt.Baseline2Y, this);
      // Quant-format data yields a quant peak, but when the existing list is not a
      // QuantChromPeakList the peak is copied into a plain MsMsChromPeak before it joins that
      // list.
      if (m_quantDataFormat && !(peakList is QuantChromPeakList))
        chromPeak = ConvertToArcherPeak(chromPeak);
      // remove any existing peaks that overlap with the newly manual integrated peak
      peakList.RemoveOverlappingPeaks(chromPeak);
      // Overlaps are removed before the add so the new peak is never dropped as overlapping
      // itself; sorting by retention time afterwards restores the list order.
      peakList.Add(chromPeak);
      ((ISortByAttribute)peakList).Sort(ResultAttribute.RetentionTime);
      return chromPeak;
    }

    /// <summary>
    /// Only QuantXYData sets the flag; every other IFXData is read through its XYStore as an
    /// IFXArrayStore, with x values as doubles and intensities as floats.
    /// </summary>
    private void GetChromArrays(IFXData fxData, out double[] xArray, out float[] yArray, out bool quantDataFormat)
    {
      xArray = null;
      yArray = null;
      quantDataFormat = false;
      // hmmmm..not enough info with just the IFXData interface
      QuantXYData qFxData = fxData as QuantXYData;
      if (qFxData != null)
      {
        quantDataFormat = true;
        xArray = qFxData.GetXArray(false);
        yArray = qFxData.GetYArray(false);
      }
      else
      {
        IFXArrayStore arrayStore = fxData.XYStore as IFXArrayStore;
        xArray = arrayStore.GetXArray();
        yArray = arrayStore.GetYArray();
      }
    }

    #endregion

    #region IPeakList Converter

    /// <summary>
    /// The list type follows the flag from the latest array read, so a call before any read yields
    /// the non-quant ChromPeakList.
    /// </summary>
    IPeakList IPeakListProvider.MakeChromPeakList()
    {
      if (m_quantDataFormat)
        return new QuantChromPeakList();
      else
        return new ChromPeakList<ChromPeak>();
    }

    IMsMsChromPeak IPeakListProvider.MakeChromPeak()
    {
      if (m_quantDataFormat)
        return new QuantMsMsChromPeak();
      else
        return new MsMsChromPeak();
    }

    /// <summary>
    /// Converts the peaks one by one in input order; an empty input gives an empty list of the type
    /// chosen by the flag.
    /// </summary>
    private IPeakList ConvertPeakList(List<Peak> peaks)
    {
      IChromPeakList chromPeakList = null;
      if (m_quantDataFormat)
      {
        chromPeakList = new QuantChromPeakList();
        foreach (Peak peak in peaks)
        {
          IMsMsChromPeak msmsPeak = new QuantMsMsChromPeak();
          ConvertPeakToChromPeak(peak, msmsPeak);
          chromPeakList.Add(msmsPeak);
        }
      }
      else
      {
        chromPeakList = new ChromPeakList<MsMsChromPeak>();
        foreach (Peak peak in peaks)
        {
          IMsMsChromPeak msmsPeak = new MsMsChromPeak();
          ConvertPeakToChromPeak(peak, msmsPeak);
          chromPeakList.Add(msmsPeak);
        }
      }
      return chromPeakList;      
    }

    /// <summary>
    /// Width is derived from the x bounds: StartX 1.2 and EndX 1.5 give 0.3. The baseline is stored
    /// as two coefficients, the start baseline y followed by the slope.
    /// </summary>
    private void ConvertPeakToChromPeak(Peak peak, IMsMsChromPeak chromPeak)
    {
      chromPeak.Area = peak.Area;
      chromPeak.Height = peak.Height;
      chromPeak.StartIndex = peak.StartIndex;
      chromPeak.EndIndex = peak.EndIndex;
      chromPeak.StartX = peak.StartX;
      chromPeak.CenterX = peak.CenterX;
      chromPeak.EndX = peak.EndX;
      chromPeak.StartY = peak.StartY;
      chromPeak.MaxY = peak.MaxY;
      chromPeak.EndY = peak.EndY;
      chromPeak.Symmetry = peak.Symmetry;
      chromPeak.FullWidthAtHalfMaximum = peak.FullWidthHalfMaximum;
      chromPeak.Width = peak.EndX - peak.StartX;
      chromPeak.BaselineCoefficients = new double[2] { peak.StartBaselineY, peak.BaselineSlope };
      chromPeak.Base1Start = peak.Base1Start;
      chromPeak.Base1End = peak.Base1End;
      chromPeak.Base2Start = peak.Base2Start;
      chromPeak.Base2End = peak.Base2End;
      ConvertPeakStatus(peak.AgilePeakStatus, chromPeak);
    }

    /// <summary>
    /// Copies the peak field by field, including a separate copy of the baseline coefficients, so
    /// the result shares no array with its source.
    /// </summary>
    private IMsMsChromPeak ConvertToArcherPeak(IMsMsChromPeak peak)
    {
      IMsMsChromPeak chromPeak = new MsMsChromPeak();
      chromPeak.Area = peak.Area;
      chromPeak.Height = peak.Height;
      chromPeak.StartIndex = peak.StartIndex;
      chromPeak.EndIndex = peak.EndIndex;
      chromPeak.StartX = peak.StartX;
      chromPeak.CenterX = peak.CenterX;
      chromPeak.EndX = peak.EndX;
      chromPeak.StartY = peak.StartY;
      chromPeak.MaxY = peak.MaxY;
      chromPeak.EndY = peak.EndY;
      chromPeak.Symmetry = peak.Symmetry;
      chromPeak.FullWidthAtHalfMaximum = peak.FullWidthAtHalfMaximum;
      chromPeak.Width = peak.Width;
      chromPeak.BaselineCoefficients = (double[])peak.BaselineCoefficients.Clone();
      chromPeak.Base1Start = peak.Base1Start;
      chromPeak.Base1End = peak.Base1End;
      chromPeak.Base2Start = peak.Base2Start;
      chromPeak.Base2End = peak.Base2End;
      chromPeak.PeakStatus = peak.PeakStatus;
      chromPeak.PeakError = peak.PeakError;
      return chromPeak;
    }

    /// <summary>
    /// PeakError is cleared first so flags from an earlier use of the peak do not survive. Any
    /// status other than Good becomes Error, and each recognized bit adds one error flag;
    /// AreaLessThanMinimum together with BaselinesOverlap gives AreaLess | Overlapped. A non-Good
    /// status with none of the six bits gives Error with no flags.
    /// </summary>
    private void ConvertPeakStatus(AgilePeakStatus peakStatus, IMsMsChromPeak chromPeak)
    {
      chromPeak.PeakError = (PeakErrorFlags)0;
      if (peakStatus == AgilePeakStatus.Good)
        chromPeak.PeakStatus = PeakStatus.Success;
      else
      {
        chromPeak.PeakStatus = PeakStatus.Error;

        if ((peakStatus & AgilePeakStatus.AreaLessThanMinimum) > 0)
          chromPeak.PeakError |= PeakErrorFlags.AreaLess;
        if ((peakStatus & AgilePeakStatus.RightBaselineExceedsApex) > 0)
          chromPeak.PeakError |= PeakErrorFlags.EndApex;
        if ((peakStatus & AgilePeakStatus.LeftBaselineExceedsApex) > 0)
          chromPeak.PeakError |= PeakErrorFlags.StartApex;
        if ((peakStatus & AgilePeakStatus.BaselinesOverlap) > 0)
          chromPeak.PeakError |= PeakErrorFlags.Overlapped;
        if ((peakStatus & AgilePeakStatus.InnerInvalid) > 0)
          chromPeak.PeakError |= PeakErrorFlags.InvalidInner;
        if ((peakStatus & AgilePeakStatus.OuterInvalid) > 0)
          chromPeak.PeakError |= PeakErrorFlags.InvalidOuter;
      }
    }

    #endregion
  }
}
