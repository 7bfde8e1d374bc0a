/*
 * Runs peak finding through the MsMsBase entry point of MsMsIntQqQuantitation and keeps the
 * returned peaks, spikes and summary on the base class's Inner properties. Unlike the GC variants,
 * it never passes solventVentStart, solventVentEnd or isScan to the integrator. The integrator's
 * status becomes a FindPeaksMsMsChromError through TranslateErrorMessage, and an
 * ApplicationException becomes EXCEPTION_OCCURED.
 */
using System;
using System.Diagnostics;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// QuantLCMsMsIntCurvedBase class
    /// </summary>
    public sealed class QuantLcMsMsIntCurvedBase : QuantMsMsIntBase
    {
        /// <summary>
        /// Calls the inner algorithm - no running of inputs required.
        /// Possible side effects.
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
        // The arrays start as null and the summary as a new instance, and the integrator fills all
        // three by ref.
        MsMsIntSummary resultsSummary = new MsMsIntSummary();
        FindPeaksMsMsChromError canFindPeaksOutError;

        errorMessage = String.Empty;

        try
        {
            SordidError sordidError = default(SordidError);
            MsMsIntQqQuantitation integrator = new MsMsIntQqQuantitation();
            // Only the data, the result holders, the file path and the status go to the integrator
            // here.
            integrator.MsMsBase(ref inputData, ref resultsPeakList,
                                               ref resultsSummary, ref filePath,
                                               ref resultsSpikeList,
                                               ref sordidError);

            // only set if call returns ok
            this.InnerPkArray = resultsPeakList;
            this.InnerSpikeArray = resultsSpikeList;
            this.InnerSummary = resultsSummary;
            // The first input value is truncated to int before it is passed to
            // TranslateErrorMessage.
            canFindPeaksOutError = QuantMsMsIntBase.TranslateErrorMessage(sordidError, resultsSummary.messages, (int)inputData[0, 0], out errorMessage);
        }
        catch (ApplicationException ae)
        {
            // On an ApplicationException the Inner properties are not updated, and errorMessage
            // takes the exception's message.
            Trace.WriteLineIf(ts.TraceVerbose, "MsMsIntQqQuantitation.MsMsBase exception: " + ae.Message);
            errorMessage = ae.Message;
            canFindPeaksOutError = FindPeaksMsMsChromError.EXCEPTION_OCCURED;
        }

            return canFindPeaksOutError;
    }
}
}
