/*
 * Runs peak finding through the GCMsBase entry point of MsMsIntQqQuantitation and publishes the
 * peaks, spikes and summary it returns on the base class's Inner properties. The integrator's
 * status code and summary messages are then turned into a FindPeaksMsMsChromError plus message
 * text, and an ApplicationException becomes EXCEPTION_OCCURED carrying its own message.
 */
using System;
using System.Diagnostics;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// QuantGCMsIntCurvedBase class
    /// </summary>
    public sealed class QuantGcMsIntCurvedBase : QuantMsMsIntBase
    {
        /// <summary>
        /// Calls the inner algorithm - no running of inputs required.
        /// </summary>
        /// <param name="inputData">Input data.</param>
        /// <param name="filePath">File path.</param>
        /// <param name="solventVentStart">Solvent vent start.</param>
        /// <param name="solventVentEnd">Solvent vent end.</param>
        /// <param name="isScan">Scan checker.</param>
        /// <param name="errorMessage">Error message.</param>
        protected override FindPeaksMsMsChromError VCallInnerAlgorithm(double[,] inputData, string filePath,
                                                                             double solventVentStart, double solventVentEnd,
                                                                             bool isScan, out string errorMessage)
    {
        MsMsIntPeak[] resultsPeakList = null;
        MsMsIntSpike[] resultsSpikeList = null;
        MsMsIntSummary resultsSummary = new MsMsIntSummary();
        FindPeaksMsMsChromError canFindPeaksOutError;

        errorMessage = String.Empty;

        // isAlt is always the inverse of isScan, so the integrator gets both flags as a
        // complementary pair.
        bool isAlt = !isScan;

        try
        {
            SordidError sordidError = default(SordidError);
            MsMsIntQqQuantitation integrator = new MsMsIntQqQuantitation();
            // Every argument goes by ref, so the integrator fills the null peak and spike arrays
            // and the summary in place; sordidError starts at its default value and carries back
            // the status.
            integrator.GCMsBase(ref inputData, ref resultsPeakList,
                                               ref resultsSummary, ref filePath,
                                               ref resultsSpikeList,
                                               ref solventVentStart,
                                               ref solventVentEnd,
                                               ref isAlt,
                                               ref isScan,
                                               ref sordidError);

            // only set if call returns ok
            this.InnerPkArray = resultsPeakList;
            // These assignments run whenever the integrator returns without throwing, before
            // sordidError is examined.
            this.InnerSpikeArray = resultsSpikeList;
            this.InnerSummary = resultsSummary;
            // The first element of inputData, read after the call and truncated to int, is passed
            // to TranslateErrorMessage along with the status and the summary messages.
            canFindPeaksOutError = QuantMsMsIntBase.TranslateErrorMessage(sordidError, resultsSummary.messages, (int)inputData[0, 0], out errorMessage);
        }
        catch (ApplicationException ae)
        {
            // Only ApplicationException is caught here, and the Inner properties keep their
            // earlier values. Any other exception leaves the method, including an
            // IndexOutOfRangeException from an empty inputData.
            Trace.WriteLineIf(ts.TraceVerbose, "MsMsIntQqQuantitation.GCMsBase exception: " + ae.Message);
            errorMessage = ae.Message;
            canFindPeaksOutError = FindPeaksMsMsChromError.EXCEPTION_OCCURED;
        }

        return canFindPeaksOutError;
    }
}
}
