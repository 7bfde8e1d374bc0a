using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.MsTransformData;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  /// <summary>
  /// This base class holds a peak finder of type IFindPeaks.
  /// 
  /// Derived classes determine the exact type/name of integrator.
  /// 
  /// If additional Integrator implementations are needed, this base class can be
  /// further sub-classed. For example, to create some integrator that employs
  /// version 2 algorithms: class Integrator_V2 : Integrator
  /// 
  /// </summary>
  public abstract class MsMsIntegratorBase : Integrator
  {
    #region ctors

    public MsMsIntegratorBase(IFindPeaks peakFinder) :
      base(peakFinder)
    {}

    #endregion

    #region friend ctors

    internal MsMsIntegratorBase(IFindPeaks peakFinder, QuantitationDataSet.TargetCompoundRow compoundRow)
      : base(peakFinder, compoundRow) { }

    internal MsMsIntegratorBase(IFindPeaks peakFinder, QuantitationDataSet.TargetQualifierRow qualifierRow)
      : base(peakFinder, qualifierRow) { }

    #endregion friend ctors
    #region Properties

    /// <summary>
    /// No peak-find parameter set is exposed; callers must handle a null result.
    /// </summary>
    public override IPSetPeakFind Parameters
    {
      get { return null; }
    }

    #endregion Properties

    /// <summary>
    /// Only the filter set is filled in; the peak finder is left to supply its own defaults.
    /// </summary>
    protected override IFindPeaksParameters CreateFindPeaksParameters(IPSetPeakFilter peakFilterParams)
    {
      var findPeaksParameters = new FindPeaksMsMsChromParameters();

      findPeaksParameters.PeakFilterParameters = peakFilterParams;

      return findPeaksParameters;
    }
  }


  /// <summary>
  /// using PS_PeakFilter_GC_Chrom for filters
  /// using PS_PeakFinder_MSwRTE_Integrator for integration
  /// using PS_ManualIntegration_Chrom for manual integration
  /// </summary>
  public class MsMsIntegrator_GC : MsMsIntegratorBase
  {
    #region ctors

    /// <summary>
    /// Each constructor creates its own peak finder instance, so integrators share no finder state.
    /// </summary>
    internal MsMsIntegrator_GC() : base(new QuantGcMsIntFlatBase()){}

    internal MsMsIntegrator_GC(QuantitationDataSet.TargetCompoundRow compoundRow)
      : base(new QuantGcMsIntFlatBase(), compoundRow)
    {
    }

    internal MsMsIntegrator_GC(QuantitationDataSet.TargetQualifierRow qualifierRow)
      : base(new QuantGcMsIntFlatBase(), qualifierRow)
    {
    }

    #endregion ctors

    #region Public Methods

    /// <summary>
    /// this method will allow a user to determine the type of integration that is used.
    /// </summary>
    /// <returns>the integration type</returns>
    public override IntegratorType GetType()
    {
      return IntegratorType.ConfirmingIonIntegrator_GC;
    }

    #endregion Public Methods

    #region Private or Protected Methods

    /// <summary>
    /// QuantXYData chromatograms keep the flat-baseline GC finder given at construction. Other
    /// chromatogram types get a new GcMsIntFlatBase.
    /// </summary>
    protected override IFindPeaks GetCompatibleWrapper(IFindPeaks peakFinder,
                                                       IChromatogram chrom)
    {
      IFindPeaks returnRef = peakFinder;

      if (!(chrom is QuantXYData))
      {
        returnRef = new GcMsIntFlatBase();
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
  public class MsMsIntegrator_LC : MsMsIntegratorBase
  {
    #region ctors

    internal MsMsIntegrator_LC() : base(new QuantLcMsMsIntFlatBase()) { }

    internal MsMsIntegrator_LC(QuantitationDataSet.TargetCompoundRow compoundRow)
      : base(new QuantLcMsMsIntFlatBase(), compoundRow)
    {
    }

    internal MsMsIntegrator_LC(QuantitationDataSet.TargetQualifierRow qualifierRow)
      : base(new QuantLcMsMsIntFlatBase(), qualifierRow)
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
      return IntegratorType.ConfirmingIonIntegrator_LC;
    }

    #endregion Public Methods

    #region Private or Protected Methods

    /// <summary>
    /// Only QuantXYData keeps the supplied flat-baseline LC finder; every other chromatogram type
    /// falls back to a new LcMsMsIntFlatBase.
    /// </summary>
    protected override IFindPeaks GetCompatibleWrapper(IFindPeaks peakFinder,
                                                       IChromatogram chrom)
    {
      IFindPeaks returnRef = peakFinder;

      if (!(chrom is QuantXYData))
      {
        returnRef = new LcMsMsIntFlatBase();
      }
      return returnRef;
    }

    #endregion Private or Protected Methods
  }

  /// <summary>
  /// using PS_PeakFilter_LC_Chrom for filters
  /// using PS_PeakFinder_SG_Integrator for integration
  /// </summary>
  public class MsMsIntegrator : MsMsIntegratorBase
  {
    #region ctors

    /// <summary>
    /// Unlike the GC and LC variants, this one is tied to no particular chromatography type and
    /// always starts with the QuantOriginalMsMsInt finder.
    /// </summary>
    internal MsMsIntegrator() : base(new QuantOriginalMsMsInt()) { }

    internal MsMsIntegrator(QuantitationDataSet.TargetCompoundRow compoundRow)
      : base(new QuantOriginalMsMsInt(), compoundRow)
    {
    }

    internal MsMsIntegrator(QuantitationDataSet.TargetQualifierRow qualifierRow)
      : base(new QuantOriginalMsMsInt(), qualifierRow)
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
      return IntegratorType.OriginalConfirmingIonIntegrator;
    }

    #endregion Public Methods

    #region Private or Protected Methods

    /// <summary>
    /// QuantXYData keeps the QuantOriginalMsMsInt finder. Other chromatogram types use a new
    /// OriginalMsMsInt, so the choice depends on the chromatogram's runtime type at each call.
    /// </summary>
    protected override IFindPeaks GetCompatibleWrapper(IFindPeaks peakFinder,
                                                       IChromatogram chrom)
    {
      IFindPeaks returnRef = peakFinder;

      if (!(chrom is QuantXYData))
      {
        returnRef = new OriginalMsMsInt();
      }
      return returnRef;
    }

    #endregion Private or Protected Methods
  }
}
