/*
 * Runs peak finding through the MsMsInt entry point of MsMsIntQqQuantitation, stores the resulting
 * peak, spike and summary data in the Inner properties, and returns the outcome as a
 * FindPeaksMsMsChromError. The solvent vent window and isScan are accepted for the override
 * signature but are not used. Status translation and handling of ApplicationException match the
 * other integrator wrappers.
 */
using System;
using System.Diagnostics;
using Agilent.MassSpectrometry.DataAnalysis;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// QuantLCMsMsIntFlatBase class
    /// </summary>
    public sealed class QuantLcMsMsIntFlatBase : QuantMsMsIntBase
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

        // errorMessage must be assigned on every path because it is an out parameter. It starts
        // empty and is overwritten by TranslateErrorMessage or by the caught exception.
        errorMessage = "";

        try
        {
            SordidError sordidError = default(SordidError);

            MsMsIntQqQuantitation integrator = new MsMsIntQqQuantitation();
            // The peak and spike arrays start as null and come back filled by ref, and sordidError
            // starts at its default value and carries back the status.
            integrator.MsMsInt(ref inputData, ref resultsPeakList,
                                               ref resultsSummary, ref filePath,
                                               ref resultsSpikeList,
                                               ref sordidError);

            // only set if call returns ok
            this.InnerPkArray = resultsPeakList;
            this.InnerSpikeArray = resultsSpikeList;
            this.InnerSummary = resultsSummary;
            // The returned code comes from the status, the summary's messages and the first
            // inputData element cast to int.
            canFindPeaksOutError = QuantMsMsIntBase.TranslateErrorMessage(sordidError, resultsSummary.messages, (int)inputData[0, 0], out errorMessage);
        }
        catch (ApplicationException ae)
        {
            // Only an ApplicationException is logged and turned into EXCEPTION_OCCURED. Other
            // exceptions propagate.
            Trace.WriteLineIf(ts.TraceVerbose, "MsMsIntQqQuantitation.MsMsInt exception: " + ae.Message);
            errorMessage = ae.Message;
            canFindPeaksOutError = FindPeaksMsMsChromError.EXCEPTION_OCCURED;
        }

            return canFindPeaksOutError;
    }
}
}
