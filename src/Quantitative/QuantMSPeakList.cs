/*
 * A peak list for mass spectra that adds the IMsPeakList interface on top of QuantPeakList,
 * reusing its storage, locking, sorting and filtering; the constructor only runs the base
 * constructor.
 */
using System;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class QuantMSPeakList : QuantPeakList, IMsPeakList
    {
        public QuantMSPeakList()
            : base()
        {
        }

        #region IMsPeakList Members

        double IMsPeakList.MaxArea
        {
            get { throw new NotImplementedException(); }
        }

        double IMsPeakList.MaxHeight
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}
