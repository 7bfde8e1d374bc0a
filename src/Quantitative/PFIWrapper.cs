/*
 * Runs peak finding on a chromatogram through the MsMsIntQqQuantitation routines, and also drives
 * a two-step learning flow built on manual integrations. For peak finding, ValidateInputs checks
 * the input and stores the filter and range settings in fields. DoFindPeaks then packs the points
 * into a 1-based array with x in minutes, runs MsMsClaire, and turns the returned peaks and
 * summary into a ChromPeakList with 0-based indices, baselines and error flags, before filtering,
 * sorting and converting units. For manual integration, one call serializes the chromatogram to a
 * randomly named file beside its source. A later call reads that file back, runs MsMsOneStop on
 * both chromatograms, deletes the file and returns the learned Clairvoyance string. One call's
 * state is carried in instance fields, so an instance holds the state of one run at a time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// This class manages calls to Claire algorithm.
    /// It converts input parameters from IntegratorParameterSet+IFindPeaksParameters to
    /// the format required by algorithm.
    /// It converts output from DataAnalysis.MSQuant.MSCommon.BaseDataTypes.ChromPeakList
    /// to IPeakList.
    /// </summary>
    public class PFIWrapper : IFindPeaks
    {
        /// <summary>
        /// Every trace line in this class is gated by this switch, at Info level for start/finish
        /// markers, Verbose for progress notes and Error for exceptions that are then rethrown.
        /// </summary>
        protected static TraceSwitch ts = new TraceSwitch("FindPeaksChrom", "");

        /// <summary>
        /// Divisor that turns the integrator's half-height width into InitialWidthInMinutes in
        /// ConvertPeak.
        /// </summary>
        private const int SECONDS_PER_MINUTE = 60;

        /// <summary>
        /// Set by ValidateInputs, either from the caller's parameters or as a default
        /// PSetChromPeakFilter, and applied by FilterPeaks only after the algorithm has finished.
        /// </summary>
        private IPSetPeakFilter m_filterParams = null;
        /// <summary>
        /// Read by GetRangeLimits to keep only peaks whose retention time falls inside one of its
        /// ranges; when it is null, no range restriction applies.
        /// </summary>
        private IPSetRangeCollection m_rangeParams = null;

        /// <summary>
        /// Index arrays returned by the algorithm count from 1, matching the data rows that
        /// ConvertChromatogramToInnerFormat starts at row 1. This value is subtracted so that the
        /// indices address the store from 0.
        /// </summary>
        private const int INDEX_ADJUSTMENT = 1;

        /// <summary>
        /// Built by SetUnitsAndPrecision at the start of DoFindPeaks. It must be set before
        /// CreatePeakList and ConvertPeak run, because both hand it to new peak objects.
        /// </summary>
        List<IUnitsAndPrecision> m_upList = null;

        /// <summary>
        /// Set to true only after MsMsClaire returns, and to false when it throws an
        /// ApplicationException. It gates both the copying of summary values and the filtering and
        /// sorting of peaks.
        /// </summary>
        private bool m_algorithmFinished = false;



        public PFIWrapper()
        {
            // Does no work beyond tracing, so a new instance has null field values until
            // ValidateInputs and DoFindPeaks fill them.
            Trace.WriteLineIf(PFIWrapper.ts.TraceInfo, Tm.Start);

            try
            {
            }
            finally
            {
                Trace.WriteLineIf(PFIWrapper.ts.TraceInfo, Tm.Finish);
            }
        }



        #region IFindPeaks Members

        /// <summary>
        /// Validation must come first, because ValidateInputs fills m_filterParams and
        /// m_rangeParams, which DoFindPeaks and its helpers read later.
        /// </summary>
        void IFindPeaks.FindPeaks(IFXData fxData, IFindPeaksParameters parameters, out IPeakList peakList)
        {
            try
            {
                Trace.WriteLineIf(PFIWrapper.ts.TraceInfo, Tm.Start);

                ValidateInputs(fxData, parameters);
                DoFindPeaks(fxData, parameters, out peakList);
            }
            catch (Exception exc)
            {
                // Exceptions are traced at error level and rethrown with "throw;", so the caller
                // sees the original exception and stack.
                Trace.WriteLineIf(PFIWrapper.ts.TraceError, exc.Message);

                throw;
            }
            finally
            {
                Trace.WriteLineIf(PFIWrapper.ts.TraceInfo, Tm.Finish); 
            }
        }

        /// <summary>
        /// Always false, which tells callers not to use ManualPeak on this integrator.
        /// </summary>
        bool IFindPeaks.SupportsManualPeakFinding
        {
            get { return false; }
        }

        IPeak IFindPeaks.ManualPeak(IFXData fxData, IFindPeaksParameters parameters, ref IPeakList peakList)
        {
            // Manual peaks are never built here; manual integrations instead go through
            // ProcessManualIntegrationResultForClaire.
            throw new NotSupportedException();
        }
        #endregion

        /// <summary>
        /// Process manual integration result for Claire. Learn the my bias if possible
        /// </summary>
        /// <param name="compoundRow">target compound row</param>
        /// <param name="chrom">chromatogram</param>
        /// <param name="manualIntLimits">manual integration peak limits</param>
        /// <returns>Parameter set for Claire</returns>
        public PSetClaireIntegrator ProcessManualIntegrationResultForClaire(QuantitationDataSet.TargetCompoundRow compoundRow, IChromatogram chrom, MinMaxRange manualIntLimits)
        {
            // Rejects the call unless the compound row names the Claire integrator and both the
            // chromatogram and the limits are present; a row with a null Integrator column fails
            // here as well.
            if ((compoundRow.IsIntegratorNull()) || (compoundRow.Integrator != IntegratorType.Claire.ToString()) || (chrom == null) || (manualIntLimits == null))
            {
                throw new ArgumentException();
            }

            PSetClaireIntegrator ms = null;
            // If PCFile is empty, then this is the half-baked.
            if (compoundRow.IsIntegrationParametersNull() || (compoundRow.IntegrationParameters == String.Empty))
            {
                // With no stored parameters, this is the first manual integration, so the
                // chromatogram is saved to a file and the limits are kept for a later learning
                // step.
                ms = SaveHalfBakedResults(chrom, manualIntLimits);
            }
            else
            {
                ms = new PSetClaireIntegrator();
                // The stored XML is parsed into the parameter set. When learning is not yet
                // completed, the set is taken to describe a saved earlier integration, and its
                // file path and limits feed LearnMyBias.
                ms.ReadXML(compoundRow.IntegrationParameters);
                if (ms.IsLearnCompleted == false)
                {
                    ms = LearnMyBias(chrom, manualIntLimits, ms);
                }
                else
                {
                    // Once learning is completed, a new manual integration starts the cycle again
                    // by saving a fresh file, and the returned set replaces the learned one.
                    ms = SaveHalfBakedResults(chrom, manualIntLimits);
                }
            }
            return ms;
        }

        /// <summary>
        /// Saves manual integration result in half-baked manner in the chromatogram's source path.
        /// </summary>
        /// <param name="chrom">chromatogram</param>
        /// <param name="manualIntLimits">manual integration peak limits interactively set by user </param>
        private PSetClaireIntegrator SaveHalfBakedResults(IChromatogram chrom, MinMaxRange manualIntLimits)
        {
            // Take the source path of the chromatogram and serialize the chromatogram
            // there as binary, with a random file name.
            String path = chrom.Description.DataSource.SourcePath;

            // GetRandomFileName gives a name with no fixed pattern, so repeated saves in the same
            // source folder get distinct files; FileMode.Create would overwrite a file that
            // already had that name.
            String fileName = System.IO.Path.GetRandomFileName();

            // The file is written in the chromatogram's own source path, so that folder must be
            // writable.
            String newPath = System.IO.Path.Combine(path, fileName);

            using (Stream stream = new FileStream(newPath, FileMode.Create, FileAccess.Write))
            {
                IFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, chrom);
            }

            // The set returned here carries the new file path and the manual start and end.
            // LearnMyBias later reads these back as ManualIntegrationResultFilePath, XStart and
            // XEnd.
            return new PSetClaireIntegrator(newPath, manualIntLimits.Min, manualIntLimits.Max);
        }

        /// <summary>
        /// Learn bias for Claire integrator.
        /// </summary>
        /// <param name="chrom">Unknown target chromaogram without expert integration peak information </param>
        /// <param name="manualIntLimits">User's manual integration limits in interactive manual integration</param>
        /// <param name="halfBaked">Half baked result for this compound</param>
        /// <returns>intergrator parameterset text</returns>
        public PSetClaireIntegrator LearnMyBias(IChromatogram chrom, MinMaxRange manualIntLimits, PSetClaireIntegrator halfBaked)
        {
            // The chromatogram saved earlier by SaveHalfBakedResults is read back and acts as the
            // expert reference, A, against the current chromatogram, B.
            IChromatogram expertChrom = null;
            string expertChromFilePath = halfBaked.ManualIntegrationResultFilePath;
            using (Stream stream = new FileStream(expertChromFilePath, FileMode.Open, FileAccess.Read))
            {
                IFormatter formatter = new BinaryFormatter();
                // Deserialization goes through OwnTypesBinder, so a file naming a type outside
                // this assembly throws SerializationException before any object is created.
                formatter.Binder = new OwnTypesBinder();
                expertChrom = (IChromatogram)formatter.Deserialize(stream);
            }

            double[,] A = ConvertChromatogramToInnerFormat(expertChrom);
            double[,] B = ConvertChromatogramToInnerFormat(chrom);
            // Both limit arrays hold a leading 0.0 followed by start and end: baseLimit uses the
            // saved limits and midLimit the current manual limits.
            double[] baseLimit = { 0.0, halfBaked.XStart, halfBaked.XEnd };
            double[] midLimit = { 0.0, manualIntLimits.Min, manualIntLimits.Max };

            MsMsIntQqQuantitation msms = new MsMsIntQqQuantitation();

            MsMsIntSummary summary = new MsMsIntSummary();
            // The summary's message array is allocated with two slots before the call so that
            // MsMsOneStop has somewhere to write its messages.
            summary.messages = new string[2];
            string peaklistpath = expertChrom.Description.DataSource.SourcePath;
            string quantchrompath = chrom.Description.DataSource.SourcePath;


            // Run the algorithm:
            MsMsClairvoyance claireData = new MsMsClairvoyance();
            // All arguments are passed by ref, so the algorithm may replace any of them. None is
            // read again here except through the msms object itself.
            msms.MsMsOneStop(ref A, ref B, ref baseLimit, ref midLimit, ref summary, ref peaklistpath, ref quantchrompath, ref claireData);

            // Clean up.
            File.Delete(expertChromFilePath);

            // The learned data is read back from the msms object as a string. Only Clairvoyance is
            // set on the returned set; the file path and limits are not carried over.
            string clairvoyance = null;
            msms.ClaireDataString(ref clairvoyance);
            return new PSetClaireIntegrator() { Clairvoyance = clairvoyance };
        }

        #region Private methods

        /// <summary>
        /// The saved result is a chromatogram of this library, so only this library's types are
        /// bound; a file naming any other type is refused before that type is created.
        /// </summary>
        private sealed class OwnTypesBinder : SerializationBinder
        {
            /// <summary>
            /// The type is resolved only within this assembly. Resolution also fails when the
            /// assembly name written in the stream differs from this assembly's full name, so a
            /// file written under another full name is refused.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = typeof(PFIWrapper).Assembly.GetType(typeName);
                if (type == null || assemblyName != typeof(PFIWrapper).Assembly.FullName)
                    throw new SerializationException("Not a type of the saved chromatogram: " + typeName);
                return type;
            }
        }

        /// <summary>
        /// Validates all inputs params. Throws exceptions if inputs are not valid.
        /// </summary>
        /// <param name="fxData">input data</param>
        /// <param name="parameters">find peaks parameters</param>
        private void ValidateInputs(IFXData fxData, IFindPeaksParameters parameters)
        {
            // Checks run in order: chromatogram type, integrateability, then an FXArrayStore
            // behind XYStore. The first failure throws ArgumentException and leaves the fields as
            // they were.
            if (!(fxData is IChromatogram))
            {
                throw new ArgumentException(@"Claire Integrator: Input data is not a chromatogram");
            }
            // Validate that it's an "integrateable" chromatogram.
            if (!IsIntegrateableChromatogram(fxData))
            {
                throw new ArgumentException(@"MSG_Non_Integrateable_Chromatogram");
            }

            FXArrayStore store = fxData.XYStore as FXArrayStore;
            if (store == null)
            {
                throw new ArgumentException(@"Claire Integrator: Inner data is not FXArrayStore");
            }
            if (parameters == null)
            {
                // With no parameters, a default filter is used and a fresh range collection is
                // made with UseRanges set to false.
                m_filterParams = new PSetChromPeakFilter();
                m_rangeParams = new PSetTimeRangeCollection();
                m_rangeParams.UseRanges = false;
            }
            else
            {
                m_filterParams = parameters.PeakFilterParameters;
                if (m_filterParams == null)
                {
                    // The caller's filter is used when present, otherwise a default one, so
                    // m_filterParams is never null once validation passes.
                    m_filterParams = new PSetChromPeakFilter();
                }
            }
            return;
        }


        /// <summary>
        /// Validate that it's an "integrateable" chromatogram.
        /// </summary>
        /// <param name="fxData">input data</param>
        /// <returns>true if valid, else false</returns>
        private bool IsIntegrateableChromatogram(IFXData fxData)
        {
            // Starts from true and only narrows it, so any chromatogram that is not an MS
            // chromatogram passes once it is an IChromatogram.
            bool result = true;
            if (!(fxData is IChromatogram)) result = false;

            if (result && fxData is IMSChromatogram)
            {
                IMSChromDescription msChromDescr = fxData.Description as IMSChromDescription;
                MSScanType scanType = msChromDescr.MSDetails.MSScanType;
                // For example, an MS chromatogram whose scan type is mixed MS/MS-MS is refused
                // unless it is cycle-summed; other scan types are accepted.
                if(BaseUtilities.IsScanTypeMixedMSMS_MS(scanType) && !msChromDescr.IsCycleSummed)
                {
                    result = false;
                }
            }
            return result;
        }


        /// <summary>
        /// Main method for runing algorithm and converting input and output params to correct format
        /// </summary>
        /// <param name="fxData">input data</param>
        /// <param name="parameters">find peaks parameters</param>
        /// <param name="peakList">output peak list</param>
        private void DoFindPeaks(IFXData fxData, IFindPeaksParameters parameters, out IPeakList peakList)
        {
            // Only ApplicationException from the algorithm is turned into a message on the peak
            // list. Any other exception, including the cast of parameters below, reaches the outer
            // catch and is rethrown.
            try
            {
                Trace.WriteLineIf(PFIWrapper.ts.TraceInfo, Tm.Start);

                // Initialize output peaklist
                IFXStore store = fxData.XYStore;
                // Pass 'store' here instead of 'fxDaata' because DataValueType.XMinimum must be adjusted for R2N1 Integrator.
                m_upList = this.SetUnitsAndPrecision(store);
                // The list is created after m_upList is assigned, because it takes that units
                // list.
                ChromPeakList<MsMsChromPeak> pkl = this.CreatePeakList();

                MsMsIntPeak[] innerPkList = null;
                MsMsIntSpike[] innerSpikeList = null;

                // Summary variable is used by Matlab algorithm to put summary baseline info.
                MsMsIntSummary innerSummary = new MsMsIntSummary();

                // Convert chromatogram to the shape that agileE algo accept.
                int pointNum = fxData.Count;
                // An empty chromatogram skips the algorithm entirely. The peak list gets error
                // code 4 and a message, and the inner peak arrays stay null, so no peaks are
                // added.
                if (pointNum == 0)
                {
                    pkl.LastError = 4;
                    pkl.LastErrorMessage = "The chromatogram did not contain any data points";
                    Trace.WriteLineIf(PFIWrapper.ts.TraceVerbose, "LastError/Message initialized to 'empty chromatogram'");
                }
                else // Else we are good to run the peak finding.
                {
                    // The packed array has the point count in row 0 and the data from row 1, and
                    // it is passed by ref to MsMsClaire.
                    double[,] innerChrom = ConvertChromatogramToInnerFormat(fxData);

                    string pathA = fxData.Description.DataSource.SourcePath;
                    MsMsIntQqQuantitation msms = new MsMsIntQqQuantitation();
                    try
                    {
                        // Initialize misc. integration params
                        PSetClaireIntegrator paraSetClaire = (PSetClaireIntegrator)parameters;

                        // Run the algorithm:
                        MsMsClairvoyance claireData = new MsMsClairvoyance();
                        // The cast above throws InvalidCastException for any non-null parameters
                        // that are not a PSetClaireIntegrator. With null parameters, or no
                        // Clairvoyance string, the algorithm runs with a fresh MsMsClairvoyance
                        // and no learned data.
                        string clairvoyance = paraSetClaire == null ? null : paraSetClaire.Clairvoyance;
                        if (clairvoyance != null)
                        {
                            msms.NewInitClaireData(ref clairvoyance, ref claireData);
                        }
                        SordidError error = SordidError.ERR_NONE;
                        string errMsg = String.Empty;
                        msms.MsMsClaire(ref innerChrom, ref innerPkList, ref innerSummary, ref pathA, ref innerSpikeList, ref claireData, ref error);
                        // Reaching this line means the algorithm returned normally, whatever code
                        // it set in error. The flag then enables summary copying, filtering and
                        // sorting.
                        m_algorithmFinished = true;
                        // Row 0 of innerChrom holds the point count written by
                        // ConvertChromatogramToInnerFormat. It is passed as an int together with
                        // the error code and summary messages to build the text stored on the
                        // list.
                        QuantMsMsIntBase.TranslateErrorMessage(error, innerSummary.messages, (int)innerChrom[0, 0], out errMsg);
                        pkl.LastErrorMessage = errMsg;
                    }
                    catch (ApplicationException exc)
                    {
                        Trace.WriteLineIf(PFIWrapper.ts.TraceVerbose, @"MsMsClaire algorithm exception: " + exc.Message);
                        // Nulling the inner lists makes the conversion below add no peaks, and the
                        // false flag stops summary copying and filtering, so the list keeps only
                        // the exception's message.
                        m_algorithmFinished = false;
                        pkl.LastErrorMessage = exc.Message;
                        innerPkList = null;
                        innerSpikeList = null;
                    }
                }

                // Convert all info in innerPkList, innerSpikeList and innerSummary to Output peakList object.
                ConvertPeakListFromInnerFormat(pkl, innerPkList, innerSpikeList, innerSummary, fxData);

                // Convert Units of all peaks and their baseline start/end from index to original units.
                ConvertUnits(pkl, fxData);

                // Set output data.
                peakList = pkl;
            }
            catch (Exception exc)
            {
                Trace.WriteLineIf(PFIWrapper.ts.TraceError, exc.Message);

                throw;
            }
            finally
            {
                Trace.WriteLineIf(PFIWrapper.ts.TraceInfo, Tm.Finish);
            }
        }


        /// <summary>
        /// Create output peak list.
        /// </summary>
        /// <returns>output peak list</returns>
        private ChromPeakList<MsMsChromPeak> CreatePeakList()
        {
            // Every new list starts with error 0 and an empty message, which DoFindPeaks then
            // overwrites when the chromatogram is empty or the algorithm reports an error.
            ChromPeakList<MsMsChromPeak> pkl = new ChromPeakList<MsMsChromPeak>(m_upList);
            pkl.LastError = 0;
            pkl.LastErrorMessage = String.Empty;

            return pkl;
        }

        /// <summary>
        /// Converts ouput param from agilent.d algorithm format to IFindPeaks format.
        /// </summary>
        /// <param name="pkl">output param</param>
        /// <param name="innerPkList">inner peak list that algorithm returned</param>
        /// <param name="innerSpikeList">inner spiked list that algorithm returned</param>
        /// <param name="innerSummary">inner summary that algorithm returned</param>
        /// <param name="fxData">input data</param>
        private void ConvertPeakListFromInnerFormat(ChromPeakList<MsMsChromPeak> pkl, MsMsIntPeak[] innerPkList, MsMsIntSpike[] innerSpikeList, MsMsIntSummary innerSummary, IFXData fxData)
        {
            // The summary is copied first. It only has an effect when m_algorithmFinished is true.
            ConvertSummaryInfo(pkl, innerSummary);

            // Peaks
            if (innerPkList != null)
            {
                // Peaks
                Trace.WriteLineIf(PFIWrapper.ts.TraceVerbose, "Adding peaks");
                // An empty range array means every peak is kept. The ranges are converted to
                // minutes, the unit the x values were passed to the algorithm in.
                IMinMaxRange[] rangeParams = this.GetRangeLimits(fxData, m_rangeParams);

                for (int i = 0; i <= innerPkList.GetUpperBound(0); i++)
                {

                    // Add this peak if we either don't have ranges or if it falls within the ranges.
                    bool addPeak = true;

                    if (rangeParams.Length > 0)
                    {
                        addPeak = false;
                        double currentPeakCenter =  innerPkList[i].retentiontime;
                        // Both bounds are inclusive, and the loop stops at the first range that
                        // matches. With ranges [1.0, 2.0] and [5.0, 6.0], a peak at 2.0 is kept
                        // and one at 3.0 is dropped.
                        for( int j = 0; (addPeak == false) && (j < rangeParams.Length); j++ )
                        {
                            IMinMaxRange range = rangeParams[j]; 

                            if( currentPeakCenter >= range.Start && currentPeakCenter <= range.End )
                            {
                                addPeak = true;
                            }
                        }
                    }

                    if( addPeak )
                    {
                        IMsMsChromPeak peak = ConvertPeak(pkl, innerPkList[i], fxData);
                        pkl.Add(peak);
                    }
                }
            }

            if (m_algorithmFinished == true)
            {
                // Filter peaks after setting them in the find peaks result.
                Trace.WriteLineIf(PFIWrapper.ts.TraceVerbose, "Filtering peaks");
                // Filtering happens after all peaks are added, and sorting by CenterX after
                // filtering, so the final order does not depend on the algorithm's output order.
                pkl.FilterPeaks(m_filterParams);
                pkl.Sort(ResultAttribute.CenterX);
            }
        }

        /// <summary>
        /// Converts summarized baseline info.
        /// </summary>
        /// <param name="pkl">peak list</param>
        /// <param name="innerSummary">inner summary</param>
        private void ConvertSummaryInfo(ChromPeakList<MsMsChromPeak> pkl, MsMsIntSummary innerSummary)
        {
            // When the algorithm did not finish, the list keeps its default summary values and
            // message list.
            if (m_algorithmFinished == true)
            {
                pkl.AnalysisPass = innerSummary.passes;
                pkl.BaselineOffset = innerSummary.bl;
                pkl.BaselinePoints = innerSummary.seglength;
                pkl.BaselineStdDev = innerSummary.sd;
                pkl.FilterWidth = innerSummary.filterwidth;

                // The message list is cleared before appending, so messages from the summary
                // replace anything set earlier and keep their order.
                pkl.MessageList = string.Empty;

                if (innerSummary.messages != null)
                {
                    for (int i = 0, len = innerSummary.messages.Length; i < len; i++)
                    {
                        pkl.AppendToMessageList(innerSummary.messages[i]);
                    }
                }

            }
        }


        /// <summary>
        /// Converts peak info from the innerPeak that algo returned.
        /// </summary>
        /// <param name="pkl">peak list</param>
        /// <param name="innerPk">inner peak</param>
        /// <param name="fxData">input data</param>
        /// <returns>agilent.d peak</returns>
        private IMsMsChromPeak ConvertPeak(ChromPeakList<MsMsChromPeak> pkl, MsMsIntPeak innerPk, IFXData fxData)
        {
            // Each peak takes the shared units list, so it reports values with the same types and
            // precisions as the list it joins.
            IMsMsChromPeak p = new MsMsChromPeak(m_upList);

            double signal_offset = innerPk.signal_offset;
            // signal_offset is added back to the absolute heights (max, start, end) but not to
            // correctedht, which is stored as Height as is.
            p.MaxY = innerPk.maxht + signal_offset;
            p.Height = innerPk.correctedht;
            p.StartY = innerPk.earliestht + signal_offset;
            p.EndY = innerPk.latestht + signal_offset;
            // The algorithm's 1-based locations become 0-based store indices; for example,
            // earliestloc 1 becomes StartIndex 0.
            p.StartIndex = innerPk.earliestloc - PFIWrapper.INDEX_ADJUSTMENT;
            p.EndIndex = innerPk.latestloc - PFIWrapper.INDEX_ADJUSTMENT;
            p.ValidIndices = true;
            // Area is net area: positive area minus negative area, so posarea 120 and negarea 20
            // give 100.
            p.Area = innerPk.posarea - innerPk.negarea;
            p.CenterX = innerPk.retentiontime;
            p.StartX = innerPk.startingtime;
            p.EndX = innerPk.endingtime;
            p.MergedPeakCount = innerPk.merged;
            p.MaxMergeHeight = innerPk.mergehtpct;

            // If interpolated width is < 0 then the algorithm did not calculate width.
            double dblIntegratorWidth = innerPk.interpolated_width_at_half_height;

            if (dblIntegratorWidth > 0.0D)
            {
                p.Width = dblIntegratorWidth;
                // For example, a width of 3.0 gives InitialWidthInMinutes 0.05. When the width is
                // not positive, Width is left untouched and the initial width becomes 0.
                p.InitialWidthInMinutes = p.Width / PFIWrapper.SECONDS_PER_MINUTE;
            }
            else
            {
                p.InitialWidthInMinutes = 0.0D;
            }

            // Baseline Start and End

            ConvertBaselineStartEnd(p, innerPk, fxData);

            // Baseline Coefficients

            ConvertBaselineCoefficients(p, innerPk, fxData);

            // Peak symmetry
            if (innerPk.backarea != 0.0)
            {
                // Symmetry is front area over back area as a magnitude, so front 2 and back -4
                // give 0.5. A zero back area gives 0 instead of a division by zero.
                p.Symmetry = Math.Abs(innerPk.frontarea / innerPk.backarea);
            }
            else
            {
                p.Symmetry = 0.0;
            }

            // PeakStatus
            ConvertPeakStatus(p, innerPk);

            // PeakError
            ConvertPeakErrors(p, innerPk);

            return p;
        }


        /// <summary>
        /// Converts baseline start and end from inner index format to IFindPeaks format.
        /// </summary>
        /// <param name="p">output peak</param>
        /// <param name="innerPk">inner peak</param>
        /// <param name="fxData">input data</param>
        private void ConvertBaselineStartEnd(IMsMsChromPeak p, MsMsIntPeak innerPk, IFXData fxData)
        {
            // -1 marks a missing baseline segment. A segment whose smaller index is 0 also ends up
            // at -1 after the adjustment, so it is treated as missing.
            int fromIndex1 = -1;
            int toIndex1 = -1;
            int fromIndex2 = -1;
            int toIndex2 = -1;

            // Baseline start/end
            if (innerPk.base1end > 0)
            {
                // Segment 1 is considered only when its end index is positive, and segment 2 below
                // only when its start index is positive. Each pair is ordered so that from is not
                // greater than to; for example, start 10 and end 4 give from 3 and to 9.
                if (innerPk.base1end >= innerPk.base1start)
                {
                    fromIndex1 = innerPk.base1start - PFIWrapper.INDEX_ADJUSTMENT;
                    toIndex1 = innerPk.base1end - PFIWrapper.INDEX_ADJUSTMENT;
                }
                else
                {
                    fromIndex1 = innerPk.base1end - PFIWrapper.INDEX_ADJUSTMENT;
                    toIndex1 = innerPk.base1start - PFIWrapper.INDEX_ADJUSTMENT;
                }
            }
            if (innerPk.base2start > 0)
            {
                if (innerPk.base2end >= innerPk.base2start)
                {
                    fromIndex2 = innerPk.base2start - PFIWrapper.INDEX_ADJUSTMENT;
                    toIndex2 = innerPk.base2end - PFIWrapper.INDEX_ADJUSTMENT;
                }
                else
                {
                    fromIndex2 = innerPk.base2end - PFIWrapper.INDEX_ADJUSTMENT;
                    toIndex2 = innerPk.base2start - PFIWrapper.INDEX_ADJUSTMENT;
                }
            }


            // Convert to seconds.
            IFXStore fxStore = fxData.XYStore;
            // The x values are converted to minutes only when the x unit is not already minutes
            // and the data is an FXDataBase with acquisition metadata. Otherwise they stay in the
            // store's own unit.
            FXDataBase fxdb = fxData as FXDataBase;
            DataUnit unit = fxData.DataUnits.XUnit;
            if (fromIndex1 < 0)
            {
                // A missing segment is reported as -1.0 for both its start and its end.
                p.Base1Start = -1.0;
                p.Base1End = -1.0;
            }
            else
            {
                p.Base1Start = fxStore.GetX(fromIndex1);
                p.Base1End = fxStore.GetX(toIndex1);
                if (unit != DataUnit.Minute && fxdb != null)
                {
                    p.Base1Start = fxdb.AcquisitionMetaData.Convert(unit, DataUnit.Minute, p.Base1Start);
                    p.Base1End = fxdb.AcquisitionMetaData.Convert(unit, DataUnit.Minute, p.Base1End);
                }
            }

            if (fromIndex2 < 0)
            {
                p.Base2Start = -1.0;
                p.Base2End = -1.0;
            }
            else
            {
                p.Base2Start = fxStore.GetX(fromIndex2);
                p.Base2End = fxStore.GetX(toIndex2);
                if (unit != DataUnit.Minute && fxdb != null)
                {
                    p.Base2Start = fxdb.AcquisitionMetaData.Convert(unit, DataUnit.Minute, p.Base2Start);
                    p.Base2End = fxdb.AcquisitionMetaData.Convert(unit, DataUnit.Minute, p.Base2End);
                }
            }
        }

        /// <summary>
        /// Converts baseline coefficients from innerIndex format to IFindPeaks format.
        /// </summary>
        /// <param name="p">output peak</param>
        /// <param name="innerPk">inner peak</param>
        /// <param name="fxData">input data</param>
        private void ConvertBaselineCoefficients(IMsMsChromPeak p, MsMsIntPeak innerPk, IFXData fxData)
        {
            // Convert to correct coefficients with correct units. 
            double fitintercept = innerPk.fitintercept + innerPk.signal_offset;
            // The fitted quadratic is in 0-based point index, and the intercept includes
            // signal_offset. The steps below turn it into a polynomial in (X - StartX), using
            // xSlope points per x unit.
            double fitslope = innerPk.fitslope;
            double fitxsquared = innerPk.fitxsquared;
            double earliest = innerPk.earliestloc - 1;      // baseline is based on 0-indexed data...
            double latest = innerPk.latestloc - 1;

            double x = earliest;
            // This relies on StartX and EndX having been set by ConvertPeak before this call. When
            // they are equal, the division gives an infinite or NaN value.
            double xSlope = (latest - earliest) / (p.EndX - p.StartX);

            // Substituting n = earliest + xSlope*t gives a, b and c as the constant, linear and
            // squared terms in t. For example, earliestloc 11, latestloc 21, StartX 1.0, EndX 1.5,
            // intercept 2, slope 0.5 and no squared term give x 10, xSlope 20, a 7 and b 10.
            double a = fitintercept + (fitslope * x) + (fitxsquared * x * x);
            double b = xSlope * (fitslope + (fitxsquared * 2.0 * x));
            double c = fitxsquared * xSlope * xSlope;

            double[] baselineCoefficients = null;
            // A zero squared term yields a two-element, straight-line coefficient array; otherwise
            // all three terms are kept.
            if (fitxsquared == 0)
            {
                baselineCoefficients = new double[2];
                baselineCoefficients[0] = a;
                baselineCoefficients[1] = b;
            }
            else
            {
                baselineCoefficients = new double[3];
                baselineCoefficients[0] = a;
                baselineCoefficients[1] = b;
                baselineCoefficients[2] = c;
            }

            p.BaselineCoefficients = baselineCoefficients;
        }

        /// <summary>
        /// Converts peak status from inner peak status.
        /// </summary>
        /// <param name="p">output peak</param>
        /// <param name="innerPk">inner peak</param>
        private void ConvertPeakStatus(IMsMsChromPeak p, MsMsIntPeak innerPk)
        {
            MsMsIntJudgement judgement = innerPk.judgement;
            // Only three judgements are mapped. Any other value leaves PeakStatus as the new peak
            // already had it.
            switch (judgement)
            {
                case MsMsIntJudgement.INTEGRATE_TYPE_VALLEY:
                    p.PeakStatus = PeakStatus.ForcedPositiveHeight;
                    break;

                case MsMsIntJudgement.INTEGRATE_TYPE_COMPLETE:
                    p.PeakStatus = PeakStatus.EoP;
                    break;

                case MsMsIntJudgement.INTEGRATE_TYPE_BASELINE_FOUND:
                    p.PeakStatus = PeakStatus.IoP;
                    break;
            }
        }

        /// <summary>
        /// Converts peak error from inner peak status.
        /// </summary>
        /// <param name="p">output peak</param>
        /// <param name="innerPk">inner peak</param>
        private void ConvertPeakErrors(IMsMsChromPeak p, MsMsIntPeak innerPk)
        {
            // Each algorithm quality bit that is set adds one matching PeakErrorFlags value, and
            // bits with no mapping here are ignored. For example, the split-peak and poor-fit bits
            // together give E_SPLIT_PEAK | E_POOR_BL_FIT.
            quality_bits judgment = (quality_bits)innerPk.qualitybits;
            PeakErrorFlags peakErrors = PeakErrorFlags.None;

            // Fold qual bits into peak errors
            if ((judgment & (quality_bits.QUAL_BL_NOT_CONVERGED)) > 0)
            {
                peakErrors = peakErrors | PeakErrorFlags.E_BL_NOT_CONVERGED;
            }
            if ((judgment & (quality_bits.QUAL_SPLIT_PEAK)) > 0)
            {
                peakErrors = peakErrors | PeakErrorFlags.E_SPLIT_PEAK;
            }
            if ((judgment & (quality_bits.QUAL_HIDDEN_PEAK)) > 0)
            {
                peakErrors = peakErrors | PeakErrorFlags.E_HIDDEN_PEAK;
            }
            if ((judgment & (quality_bits.QUAL_AREA_IGNORED_NEG)) > 0)
            {
                // The negative-area-ignored bit maps to the general E_AREA_IGNORED flag, while the
                // internal-baseline variant keeps its own flag below.
                peakErrors = peakErrors | PeakErrorFlags.E_AREA_IGNORED;
            }
            if ((judgment & (quality_bits.QUAL_AREA_IGNORED_INTBL)) > 0)
            {
                peakErrors = peakErrors | PeakErrorFlags.E_AREA_IGNORED_INTBL;
            }
            if ((judgment & (quality_bits.QUAL_BASELINE_TOO_LONG)) > 0)
            {
                peakErrors = peakErrors | PeakErrorFlags.E_BASELINE_TOO_LONG;
            }
            if ((judgment & (quality_bits.QUAL_BASELINE_TOO_SHORT)) > 0)
            {
                peakErrors = peakErrors | PeakErrorFlags.E_BASELINE_TOO_SHORT;
            }
            if ((judgment & (quality_bits.QUAL_BL_FIT_POOR)) > 0)
            {
                peakErrors = peakErrors | PeakErrorFlags.E_POOR_BL_FIT;
            }
            if ((judgment & (quality_bits.QUAL_BASELINE_RMSD_HIGH)) > 0)
            {
                peakErrors = peakErrors | PeakErrorFlags.E_HIGH_BL_RMSD;
            }
            p.PeakError = peakErrors;
        }

        /// <summary>
        /// Converts Units of all peaks and their baseline start/end from index to original units.
        /// </summary>
        /// <param name="pkl">output peak list</param>
        /// <param name="fxData">input data</param>
        private void ConvertUnits(ChromPeakList<MsMsChromPeak> pkl, IFXData fxData)
        {
            // Delegates the unit conversion of the whole list to the input data object. It runs
            // after filtering and sorting, which therefore work on values as produced by
            // ConvertPeak.
            fxData.ConvertToXUnit(pkl);
        }

        /// <summary>
        /// Set peak list data types and precisions.
        /// </summary>
        /// <param name="fxStore">input data store</param>
        /// <returns>units and precisions of the peak list</returns>
        private List<IUnitsAndPrecision> SetUnitsAndPrecision(IFXStore fxStore)
        {
            // The list order is fixed: integer minutes, double counts, the store's Y units, four
            // retyped copies of those Y units, then four minute-based entries.
            List<IUnitsAndPrecision> upList = new List<IUnitsAndPrecision>();

            upList.Add(new DvTypeAndUnits(DataValueType.Integer, DataUnit.Minute));
            upList.Add(new DvTypeAndUnits(DataValueType.Double, DataUnit.Counts));
            IUnitsAndPrecision chromUpMinutes = fxStore.YUnitsAndPrecision;
            upList.Add(chromUpMinutes);
            DataValueType dvt = chromUpMinutes.DataValueType;

            // The four copies keep the store's Y units and precision but take seconds-based value
            // types. Their DataUnit is chosen from the Y value type in the switch below.
            IUnitsAndPrecision chromUpSec = new DvTypeAndUnits(chromUpMinutes);

            // Do we still have to set DataUnit here to because Enum type is different between "XDataUnit" and "YDataUnit?"
            chromUpSec.DataValueType = DataValueType.DoubleSeconds;
            IUnitsAndPrecision chromUpSecStart = new DvTypeAndUnits(chromUpMinutes);
            chromUpSecStart.DataValueType = DataValueType.DoubleSeconds_BaselineStart;
            IUnitsAndPrecision chromUpSecEnd = new DvTypeAndUnits(chromUpMinutes);
            chromUpSecEnd.DataValueType = DataValueType.DoubleSeconds_BaselineEnd;
            IUnitsAndPrecision chromUpSecHeightAtValley = new DvTypeAndUnits(chromUpMinutes);
            chromUpSecHeightAtValley.DataValueType = DataValueType.DoubleSeconds_HeightAtValley;
            switch (dvt)
            {
                case DataValueType.DoubleMassChargeRatio:
                    chromUpSec.DataUnit = DataUnit.MassChargeRatio;
                    chromUpSecStart.DataUnit = DataUnit.MassChargeRatio;
                    chromUpSecEnd.DataUnit = DataUnit.MassChargeRatio;
                    chromUpSecHeightAtValley.DataUnit = DataUnit.MassChargeRatio;
                    break;
                case DataValueType.DoubleMinutes:
                    chromUpSec.DataUnit = DataUnit.Minute;
                    chromUpSecStart.DataUnit = DataUnit.Minute;
                    chromUpSecEnd.DataUnit = DataUnit.Minute;
                    chromUpSecHeightAtValley.DataUnit = DataUnit.Minute;
                    break;
                case DataValueType.IntensityCountsPerSecond:
                    chromUpSec.DataUnit = DataUnit.CountsPerSecond;
                    chromUpSecStart.DataUnit = DataUnit.CountsPerSecond;
                    chromUpSecEnd.DataUnit = DataUnit.CountsPerSecond;
                    chromUpSecHeightAtValley.DataUnit = DataUnit.CountsPerSecond;
                    break;
                // Any Y value type other than the three listed gives these entries the Second
                // unit.
                default:
                    chromUpSec.DataUnit = DataUnit.Second;
                    chromUpSecStart.DataUnit = DataUnit.Second;
                    chromUpSecEnd.DataUnit = DataUnit.Second;
                    chromUpSecHeightAtValley.DataUnit = DataUnit.Second;
                    break;
            }
            upList.Add(chromUpSec);
            upList.Add(chromUpSecStart);
            upList.Add(chromUpSecEnd);
            upList.Add(chromUpSecHeightAtValley);

            // These four entries are always added with the MassChargeRatio unit, whatever the
            // chromatogram's units are.
            upList.Add(new DvTypeAndUnits(DataValueType.DoubleMinutes_BaselineStart, DataUnit.MassChargeRatio));
            upList.Add(new DvTypeAndUnits(DataValueType.DoubleMinutes_BaselineEnd, DataUnit.MassChargeRatio));
            upList.Add(new DvTypeAndUnits(DataValueType.DoubleMinutes_HeightAtValley, DataUnit.MassChargeRatio));
            upList.Add(new DvTypeAndUnits(DataValueType.DoubleMinutes_StartXData, DataUnit.MassChargeRatio));

            return upList;
        }




        /// <summary>
        /// Get min/max range limits in IMinMaxRange format.
        /// </summary>
        /// <param name="fxData">input data</param>
        /// <param name="rangeParams">IPSetRangeCollection</param>
        /// <returns>IMinMaxRange of given IPSetRangeCollection</returns>
        private IMinMaxRange[] GetRangeLimits(IFXData fxData, IPSetRangeCollection rangeParams)
        {
            // Null parameters, an empty collection, null ranges and zero-width ranges where Start
            // equals End all contribute nothing. The result can therefore be an empty array, which
            // means no range restriction.
            List<IMinMaxRange> localRangeParams = new List<IMinMaxRange>();

            try
            {
                Trace.WriteLineIf(PFIWrapper.ts.TraceInfo, Tm.Start);

                if (rangeParams != null)
                {
                    RangeCollection rc = rangeParams.Ranges;
                    if (!rc.IsEmpty())
                    {
                        DataUnit du = rc.DataUnit;
                        IAcqMetaData amd = fxData.AcquisitionMetaData;
                        for (int i = 0; i < rc.Count; i++)
                        {
                            IRange r = rc[i];
                            if (r != null && r.Start != r.End)
                            {
                                // Each bound is converted from the collection's DataUnit to
                                // minutes through the data's acquisition metadata, to match the
                                // minute-based retention times it is compared with.
                                double start = amd.Convert(du, DataUnit.Minute, rc[i].Start);
                                double end = amd.Convert(du, DataUnit.Minute, rc[i].End);
                                localRangeParams.Add(new MinMaxRange(start, end));
                            }
                        }
                    }
                }

                IMinMaxRange[] minMaxArray = new IMinMaxRange[localRangeParams.Count];
                localRangeParams.CopyTo(minMaxArray);

                return minMaxArray;
            }
            finally
            {
                Trace.WriteLineIf(PFIWrapper.ts.TraceInfo, Tm.Finish);
            }
        }
        #endregion

        #region Convert Chromatogram from agilent.d to Claire agorithm types

        /// <summary>
        /// Convert IFXData chromatogram to Claire algorithm required format
        /// </summary>
        /// <param name="fxData">input chromatogram data</param>
        /// <returns>input parameter in double[,] for Claire algorithm</returns>
        private double[,] ConvertChromatogramToInnerFormat(IFXData fxData)
        {
            // Produces an (n+1) x 2 array: row 0 holds the point count in both columns and rows
            // 1..n hold x in minutes and y. For example, 3 points give row 0 = (3, 3) and data in
            // rows 1 to 3.
            double[,] innerChrom = null;
            try
            {
                Trace.WriteLineIf(PFIWrapper.ts.TraceInfo, Tm.Start);

                int pointNum = fxData.Count;
                DataUnit unitX = fxData.DataUnits.XUnit;
                IFXArrayStore fxArray = fxData.XYStore as IFXArrayStore;
                IFXStore fxStore = fxArray as IFXStore;
                FXDataBase fxdb = fxData as FXDataBase;
                innerChrom = new double[pointNum + 1, 2];

                if (unitX != DataUnit.Minute)
                {
                    // For a non-minute x unit, the x values are copied and converted to minutes in
                    // place. Without an array store the copy stays all zeros, and without an
                    // FXDataBase the values are left unconverted.
                    double[] xArray = new double[pointNum];
                    if (fxArray != null)
                    {
                        fxArray.GetXArray().CopyTo(xArray, 0);
                    }
                    if (fxdb != null)
                    {
                        fxdb.AcquisitionMetaData.Convert(unitX, DataUnit.Minute, xArray);
                    }
                    for (int i = 0; i < pointNum; i++)
                    {
                        innerChrom[i + 1, 0] = xArray[i];
                        innerChrom[i + 1, 1] = fxData.XYStore.GetY(i);
                    }
                }
                else
                {
                    for (int i = 0; i < pointNum; i++)
                    {
                        innerChrom[i + 1, 0] = fxData.XYStore.GetX(i);
                        innerChrom[i + 1, 1] = fxData.XYStore.GetY(i);
                        // GetPoint writes the same two cells again through refs, so the values
                        // from GetPoint are the ones that remain. On the FindPeaks path,
                        // ValidateInputs has already required an FXArrayStore for fxStore.
                        fxStore.GetPoint(i, ref innerChrom[i + 1, 0], ref innerChrom[i + 1, 1]);
                    }
                }

                // The count is written last, so an empty chromatogram yields a single row of
                // zeros.
                innerChrom[0, 1] = innerChrom[0, 0] = pointNum;
            }
            finally
            {
                Trace.WriteLineIf(PFIWrapper.ts.TraceInfo, Tm.Finish);
            }
            return innerChrom;
        }

        #endregion Convert Chromatogram from agilent.d to Claire agorithm types

    }
}
