/*
 * Runs peak finding through the GcMsInt entry point of MsMsIntQqQuantitation, stores the resulting
 * peak list, spike list and summary in InnerPkArray, InnerSpikeArray and InnerSummary, and reports
 * the outcome as a FindPeaksMsMsChromError. The solvent vent window and the scan flag go to the
 * integrator unchanged. Its status goes through TranslateErrorMessage, and an ApplicationException
 * is logged when verbose tracing is on and mapped to EXCEPTION_OCCURED.
 */
using System;
using System.Diagnostics;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// QuantGCMsIntFlatBase class
    /// </summary>
    public sealed class QuantGcMsIntFlatBase : QuantMsMsIntBase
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
        // The summary is created up front, and the integrator writes into it by ref.
        MsMsIntSummary resultsSummary = new MsMsIntSummary();
        FindPeaksMsMsChromError canFindPeaksOutError;

        errorMessage = String.Empty;

        // The integrator takes the scan flag twice: isScan as given and isAlt as its negation.
        bool isAlt = !isScan;

        try
        {
            SordidError sordidError = default(SordidError);
            MsMsIntQqQuantitation integrator = new MsMsIntQqQuantitation();
            // Since inputData is passed by ref, the integrator may replace the local array
            // reference, and the later read of inputData[0, 0] uses whatever array it holds after
            // the call.
            integrator.GcMsInt(ref inputData, ref resultsPeakList,
                                               ref resultsSummary, ref filePath,
                                               ref resultsSpikeList,
                                               ref solventVentStart,
                                               ref solventVentEnd,
                                               ref isAlt,
                                               ref isScan,
                                               ref sordidError);

            // only set if call returns ok
            this.InnerPkArray = resultsPeakList;
            this.InnerSpikeArray = resultsSpikeList;
            this.InnerSummary = resultsSummary;
            // The status, the summary's messages and the truncated first input value together
            // decide the returned code and errorMessage.
            canFindPeaksOutError = QuantMsMsIntBase.TranslateErrorMessage(sordidError, resultsSummary.messages, (int)inputData[0, 0], out errorMessage);
        }
        catch (ApplicationException ae)
        {
            // Other exception types are not caught and propagate to the caller, as does an
            // IndexOutOfRangeException from an empty inputData.
            Trace.WriteLineIf(ts.TraceVerbose, "MsMsIntQqQuantitation.GcMsInt exception: " + ae.Message);
            errorMessage = ae.Message;
            canFindPeaksOutError = FindPeaksMsMsChromError.EXCEPTION_OCCURED;
        }

        return canFindPeaksOutError;
    }
}
}
