/*
 * Builds a peak list from a spectrum. In a centroid spectrum every data point becomes one peak,
 * and the filter set then decides which peaks remain. Profile spectra and manual peak finding are
 * rejected with NotSupportedException.
 */
using System;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class QuantFindPeaksMS : IFindPeaks
    {
        #region Implementation of IPeakFind
        /// <summary>
        /// Throws ArgumentNullException for null parameters and ArgumentException when the filter
        /// set is missing; peakList starts as null and is then filled by the profile or centroid
        /// path.
        /// </summary>
        void IFindPeaks.FindPeaks(IFXData data, IFindPeaksParameters parameters, out IPeakList peakList)
        {
            if (parameters == null)
            {
                throw new ArgumentNullException("parameters");
            }

            FindPeaksMSParameters pms = parameters as FindPeaksMSParameters;
            IPSetPeakFilter peakFilter = pms.PeakFilterParameters;

            if (peakFilter == null)
                throw new ArgumentException("QuantFindPeaksMS: Missing peak filter parameter set");
            peakList = null;
            IMassSpectrum ms = data as IMassSpectrum;
            if (ms.IsProfile)
            {
                FindProfileSpectrumPeaks(data, peakFilter, out peakList);
            }

            else if (!ms.IsProfile)
            {
                FindCentroidSpectrumPeaks(data, peakFilter, out peakList);
            }
        }

        IPeak IFindPeaks.ManualPeak(IFXData data, IFindPeaksParameters parameters, ref IPeakList peakList)
        {
            throw new NotSupportedException("QuantFindPeaksMS does not support manual peak finding");
        }

        bool IFindPeaks.SupportsManualPeakFinding { get { return false; } }
        #endregion

        #region FindCentroidSpectrumPeaks() Method
        private void FindCentroidSpectrumPeaks(IFXData data, IPSetPeakFilter peakFilter, out IPeakList peakList)
        {
            // The data must be a QuantXYData. Points (100.1, 500) and (200.2, 20) yield two peaks
            // with CenterX 100.1 and 200.2 before filtering.
            QuantXYData quantXYData = data as QuantXYData;
            peakList = new QuantMSPeakList();
            long Count = data.Limits.Count;
            double[] xArray = quantXYData.GetXArray(false);
            float[] yArray = quantXYData.GetYArray(false);
            for (int i = 0; i < Count; i++)
            {
                IMsPeak msNewPeak = new QuantMSPeak();
                msNewPeak.CenterX = xArray[i];
                // Height and MaxY both take the point's Y, since a centroid point is its own apex.
                msNewPeak.Height = msNewPeak.MaxY = yArray[i];
                peakList.Add(msNewPeak);
            }
            ((IPeakHiding)peakList).FilterPeaks(peakFilter);
        }
        #endregion

        #region FindProfileSpectrumPeaks() Method
        private void FindProfileSpectrumPeaks(IFXData fxData, IPSetPeakFilter peakFilter, out IPeakList peakList)
        {
            throw new NotSupportedException("QuantFindPeaksMS does not support profile spectra");
        }
        #endregion
    }
}
