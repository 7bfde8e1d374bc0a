/*
 * Supplies integration through a PFIWrapper peak finder, using a PSetClaireIntegrator built from
 * the target compound's stored integration parameters when present and from defaults otherwise.
 */
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  public class ClaireIntegrator : Integrator
  {
    private PSetClaireIntegrator m_parameters;

    public ClaireIntegrator() : base(new PFIWrapper())
    {
      m_parameters = new PSetClaireIntegrator();
    }

    internal ClaireIntegrator(QuantitationDataSet.TargetCompoundRow compoundRow) : base(new PFIWrapper(), compoundRow)
    {
      if (!compoundRow.IsIntegrationParametersNull())
        m_parameters = new PSetClaireIntegrator(compoundRow.IntegrationParameters);
      else
        m_parameters = new PSetClaireIntegrator();
    }

    /// <summary>
    /// A qualifier has no settings of its own here; it uses the parent compound's integration
    /// parameters.
    /// </summary>
    internal ClaireIntegrator(QuantitationDataSet.TargetQualifierRow qualifierRow) : base(new PFIWrapper(), qualifierRow)
    {
      QuantitationDataSet.TargetCompoundRow compoundRow = qualifierRow.TargetCompoundRowParent;
      if (!compoundRow.IsIntegrationParametersNull())
        m_parameters = new PSetClaireIntegrator(compoundRow.IntegrationParameters);
      else
        m_parameters = new PSetClaireIntegrator();

    }

    public override IPSetPeakFind Parameters
    {
      get { return null; }
    }

    public override IntegratorType GetType()
    {
      return IntegratorType.Claire;
    }

    /// <summary>
    /// Returns the one stored parameter set rather than a copy and overwrites its filter parameters
    /// on each call, so a set handed out earlier also sees the latest filter.
    /// </summary>
    protected override IFindPeaksParameters CreateFindPeaksParameters(IPSetPeakFilter peakFilterParams)
    {
      IFindPeaksParameters pfParams = m_parameters;
      pfParams.PeakFilterParameters = peakFilterParams;
      return pfParams;
    }
  }
}
