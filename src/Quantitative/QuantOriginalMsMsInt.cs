/*
 * Runs MsMsIntQqQuantitation on a chromatogram and hands its peak, spike and summary results to
 * the base class through the Inner properties.
 */
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public sealed class QuantOriginalMsMsInt : QuantMsMsIntBase
    {
        /// <summary>
        /// Returns the code from TranslateErrorMessage, which gets the summary messages and
        /// inputData[0, 0] cast to int. An ApplicationException becomes ChromPeaksGenericError,
        /// with its message returned and traced when ts.TraceVerbose is set. Other exceptions
        /// propagate.
        /// </summary>
        protected override FindPeaksMsMsChromError VCallInnerAlgorithm(double[,] inputData, string filePath, double solventVentStart, double solventVentEnd, bool isScan, out string errorMessage)
        {
            MsMsIntPeak[] peakArray = null;
            MsMsIntSpike[] spikeArray = null;
            MsMsIntSummary summary = new MsMsIntSummary();
            FindPeaksMsMsChromError chromError = FindPeaksMsMsChromError.NoError;
            errorMessage = string.Empty;
            try
            {
                SordidError discreditError = SordidError.None;
                MsMsIntQqQuantitation msmsint = new MsMsIntQqQuantitation();
                msmsint.DiscreditedVestigialInt(
                    // from CallInnerAlgorithm parameters
                    ref inputData, ref peakArray, ref summary, ref filePath, ref spikeArray,
                    ref discreditError);
                InnerPkArray = peakArray;
                InnerSpikeArray = spikeArray;
                InnerSummary = summary;
                chromError = TranslateErrorMessage(discreditError, summary.messages, (int)inputData[0, 0], out errorMessage);
            }
            catch (System.ApplicationException ex)
            {
                if (ts.TraceVerbose)
                {
                    System.Diagnostics.Trace.WriteLine("MsMsIntQqQuantitation.OriginalMsMsInt exception: " + ex.Message);
                }
                errorMessage = ex.Message;
                chromError = FindPeaksMsMsChromError.ChromPeaksGenericError;
            }
            return chromError;
        }

    }
}
