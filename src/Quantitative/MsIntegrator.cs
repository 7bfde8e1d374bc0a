using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  public abstract class MsIntegrator : Integrator
  {
    #region public ctors

    public MsIntegrator(IFindPeaks peakFinder) 
      :base (peakFinder)
    {}

    #endregion public ctors

    #region friend ctors

    internal MsIntegrator(IFindPeaks peakFinder, QuantitationDataSet.TargetCompoundRow compoundRow)
      : base(peakFinder, compoundRow) { }

    internal MsIntegrator(IFindPeaks peakFinder, QuantitationDataSet.TargetQualifierRow qualifierRow)
      : base(peakFinder, qualifierRow) { }

    #endregion friend ctors
    
    #region Properties

    /// <summary>
    /// No peak-find parameter set is exposed for MS integrators; callers must handle a null result.
    /// </summary>
    public override IPSetPeakFind Parameters
    {
      get { return null; }
    }
    
    #endregion Properties

    #region Public Methods

    // Manually integrate the peak
    public override IChromPeak ManualIntegrate(
      IChromatogram chromatogram,
      double xStart,
      double yStart,
      double xEnd,
      double yEnd,
      ref IChromPeakList peaklist)
    {
      // Create PS manual integration
      var manualIntParams = CreatePSetManualIntegration(
        xStart, yStart, xEnd, yEnd);

      var findPeaksParameters = CreateManualPeakParameters(PeakFilters, manualIntParams);

      // The peak finder comes from a fresh integrator returned by the factory, not from this
      // instance, so subclass peak finders are not used for manual peaks.
      IIntegrator integrator = IntegratorFactory.GetIntegrator(IntegratorType.MsIntegrator);

      // The peak list is passed by ref through an interface-typed local, and whatever the finder
      // stores in peakListOut is copied back into peaklist.
      IPeakList peakListOut = peaklist;

      // Call the peak finder
      var peak = integrator.PeakFinder.ManualPeak(
        chromatogram,
        findPeaksParameters,
        ref peakListOut);
      peaklist = (IChromPeakList)peakListOut;

      // Returns null when the finder's result is not an IChromPeak.
      return peak as IChromPeak;
    }

    #endregion Public Methods

    #region Private or Protected Methods

    protected override IFindPeaksParameters CreateFindPeaksParameters(IPSetPeakFilter peakFilterParams)
    {
      var findPeaksParameters = new FindPeaksMsMsChromParameters();

      findPeaksParameters.PeakFilterParameters = peakFilterParams;

      return findPeaksParameters;
    }

    /// <summary>
    /// Manual integration reuses the shared default RTE integrator settings.
    /// </summary>
    protected override IFindPeaksParameters CreateManualPeakParameters(
      IPSetPeakFilter peakFilterParams, IPSetManualIntegration manualIntParams)
    {
      var mip = new FindPeaksManualGeneralChromParameters();
      mip.PeakFinderParameters = GeneralIntegrator.sDefaultRTEParams;
      mip.PeakFilterParameters = peakFilterParams;
      mip.ManualPeakParameters = manualIntParams;
      return mip;
    }

    #endregion Private or Protected Methods
  }

  /// <summary>
  /// using PS_PeakFilter_GC_Chrom for filters
  /// using PS_PeakFinder_RTE_Integrator for integration
  /// using PS_ManualIntegration_Chrom for manual integration
  /// </summary>
  internal class MsIntegrator_GC : MsIntegrator
  {
    #region ctors

    internal MsIntegrator_GC() : base(new QuantGcMsIntCurvedBase()) { }

    public MsIntegrator_GC(QuantitationDataSet.TargetCompoundRow compoundRow)
      : base(new QuantGcMsIntCurvedBase(), compoundRow)
    {
    }

    internal MsIntegrator_GC(QuantitationDataSet.TargetQualifierRow qualifierRow)
      : base(new QuantGcMsIntCurvedBase(), qualifierRow)
    {
    }

    #endregion ctors

    #region Public Methods

    // return an Integrator type based on the specific type of integrator, ie: LC, MS
    /// <summary>
    /// this method will allow a user to determine the type of integration that is used.
    /// </summary>
    /// <returns>the integration type</returns>
    public override IntegratorType GetType()
    {
      // Reports the GC type, not IntegratorType.MsIntegrator, even though manual integration asks
      // the factory for MsIntegrator.
      return IntegratorType.GenieIntegrator_GC;
    }

    #endregion Public Methods

    #region Private or Protected Methods

    /// <summary>
    /// QuantXYData chromatograms keep the curved-baseline GC peak finder given at construction. Any
    /// other chromatogram type gets a plain GcMsIntCurvedBase instead.
    /// </summary>
    protected override IFindPeaks GetCompatibleWrapper(IFindPeaks peakFinder,
                                                       IChromatogram chrom)
    {
      IFindPeaks returnRef = peakFinder;

      if (!(chrom is QuantXYData))
      {
        returnRef = new GcMsIntCurvedBase();
      }
      return returnRef;
    }

    #endregion Private or Protected Methods
  }

  /// <summary>
  /// using PS_PeakFilter_LC_Chrom for filters
  /// using PS_PeakFinder_RTE_Integrator for integration
  /// using PS_ManualIntegration_Chrom for manual integration
  /// </summary>
  internal class MsIntegrator_LC : MsIntegrator
  {
    #region ctors

    public MsIntegrator_LC() : base(new QuantLcMsMsIntCurvedBase()) { }

    internal MsIntegrator_LC(QuantitationDataSet.TargetCompoundRow compoundRow)
      : base(new QuantLcMsMsIntCurvedBase(), compoundRow)
    {
    }

    internal MsIntegrator_LC(QuantitationDataSet.TargetQualifierRow qualifierRow)
      : base(new QuantLcMsMsIntCurvedBase(), qualifierRow)
    {
    }

    #endregion ctors

    #region Public Methods

    // return an Integrator type based on the specific type of integrator, ie: LC, MS
    /// <summary>
    /// this method will allow a user to determine the type of integration that is used.
    /// </summary>
    /// <returns>the integration type</returns>
    public override IntegratorType GetType()
    {
      return IntegratorType.GenieIntegrator_LC;
    }

    #endregion Public Methods

    #region Private or Protected Methods

    /// <summary>
    /// Same rule for LC: only QuantXYData keeps the supplied peak finder. Other chromatogram types
    /// fall back to a new LcMsMsIntCurvedBase.
    /// </summary>
    protected override IFindPeaks GetCompatibleWrapper(IFindPeaks peakFinder,
                                                       IChromatogram chrom)
    {
      IFindPeaks returnRef = peakFinder;

      if (!(chrom is QuantXYData))
      {
        returnRef = new LcMsMsIntCurvedBase();
      }
      return returnRef;
    }

    #endregion Private or Protected Methods
  }
}
