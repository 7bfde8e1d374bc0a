/*
 * Holds the two parameter sets a peak finder reads for a manual integration, a peak filter set and
 * a manual integration set, each kept in its own field and passed through get/set properties
 * without checks or copying.
 */
using System;
using System.Collections.Generic;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
  internal class AgileManualIntParameters : IFindPeaksParameters
  {
    #region Data Members 

    /// <summary>
    /// Starts null and stays null until a caller assigns PeakFilterParameters.
    /// </summary>
    private IPSetPeakFilter m_peakFilterParams = null;
    /// <summary>
    /// Starts null; ManualPeakParameters is the only member that reads or writes it.
    /// </summary>
    private IPSetManualIntegration m_manualIntParams = null;

    #endregion Data Members 

    #region Properties 

    internal IPSetManualIntegration ManualPeakParameters
    {
      get { return m_manualIntParams; }
      set { m_manualIntParams = value; }
    }


    #endregion Properties 

    #region IFindPeaksParameters Members 

    public List<IParameterSet> ParameterSets
    {
      get { throw new NotImplementedException(); }
      set { throw new NotImplementedException(); }
    }

    public IPSetPeakFilter PeakFilterParameters
    {
      get { return m_peakFilterParams; }
      set { m_peakFilterParams = value; }
    }

    public IParameterSet ParameterSetByType(Type desiredType)
    {
      throw new NotImplementedException();
    }

    #endregion
  }
}
