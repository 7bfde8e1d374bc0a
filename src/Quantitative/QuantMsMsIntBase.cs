/*
 * Wraps a peak-finding integrator for MS/MS chromatograms behind IFindPeaks. FindPeaks first
 * validates the data and stores the filter and time-range parameters in fields. It then converts
 * the chromatogram into a 1-relative array with times in seconds and hands it to the subclass's
 * VCallInnerAlgorithm, which leaves its peaks, spikes and summary in the Inner properties. Those
 * results are kept only when the returned code is EVERYTHING_OKAY or THRESHOLDED_DATA. The kept
 * peaks are then checked, sorted by retention time, trimmed where they overlap, limited to the
 * time ranges, turned into QuantMsMsChromPeak objects and filtered, and their times are converted
 * from seconds back to minutes at the end.
 */
using System;
using System.Collections.Generic;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;
using System.Diagnostics;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Holds per-call state (the filter and range parameters and the finished flag) in fields that
    /// are written by ValidateInputs and DoFindPeaks and read later by the conversion steps, so two
    /// FindPeaks calls running at once on one instance would share that state.
    /// </summary>
    public abstract class QuantMsMsIntBase : IFindPeaks
    {
        /// <summary>
        /// Factor between the chromatogram's minute axis and the seconds the inner algorithm works
        /// in; times are multiplied by it on the way in and divided by it in ConvertUnits on the
        /// way out.
        /// </summary>
        const int SECONDS_PER_MINUTE = 60;
        const bool SPIKES_SUPPORTED = true;
        /// <summary>
        /// The inner arrays and peak locations are 1-relative while the chromatogram store is
        /// 0-relative; add this value going in and subtract it coming out, so inner location 1
        /// becomes store index 0.
        /// </summary>
        const int INDEX_ADJUSTMENT = 1;

        /// <summary>
        /// Shared by all instances; trace output at info level marks the start and finish of each
        /// traced method, and at error level logs exception messages before they are rethrown.
        /// </summary>
        protected static TraceSwitch ts = new TraceSwitch("FindPeaksChrom", "");
        /// <summary>
        /// Set by ValidateInputs; it is applied to the finished peak list only when the inner
        /// algorithm reported success.
        /// </summary>
        private IPSetPeakFilter m_filterParams;
        /// <summary>
        /// Set by ValidateInputs and never left null there; an empty collection means no
        /// retention-time restriction.
        /// </summary>
        private IPSetRangeCollection m_rangeParams;
        /// <summary>
        /// True only after the last run returned EVERYTHING_OKAY or THRESHOLDED_DATA; it gates both
        /// the baseline summary copy and peak filtering.
        /// </summary>
        private bool m_algorithmFinished;

        private MsMsIntPeak[] m_innerPkArray;               // MS/MS-specific info for each peak
        private MsMsIntSpike[] m_innerSpikeArray;           // MS/MS-specific info for each spike
        /// <summary>
        /// Summary from the inner run; its bl and sd values become the peak list's baseline offset
        /// and standard deviation.
        /// </summary>
        private MsMsIntSummary m_innerSummary;

        public QuantMsMsIntBase()
        { }

        // inner outputs
        //
        protected MsMsIntPeak[] InnerPkArray    { get { return m_innerPkArray;}  set { m_innerPkArray = value; } }
        /// <summary>
        /// Spike results from the inner run; they are read back after VCallInnerAlgorithm and
        /// passed along with the peaks.
        /// </summary>
        protected MsMsIntSpike[] InnerSpikeArray { get { return m_innerSpikeArray;}  set { m_innerSpikeArray = value; } }
        protected MsMsIntSummary InnerSummary { get { return m_innerSummary; } set { m_innerSummary = value; } }
        /// <summary>
        /// Subclasses run their integrator here on the array built by
        /// ConvertChromatogramToInnerFormat. DoFindPeaks reads InnerPkArray, InnerSpikeArray and
        /// InnerSummary right after this returns EVERYTHING_OKAY or THRESHOLDED_DATA, so an
        /// override must set them before returning. For any other code the arrays are discarded,
        /// and the code and errorMessage go into the peak list.
        /// </summary>
        protected abstract FindPeaksMsMsChromError VCallInnerAlgorithm(double[,] inputData, string filePath,
             double solventVentStart, double solventVentEnd, bool isScan, out string errorMessage);


        /// <summary>
        /// Maps a boxed SordidError onto the matching FindPeaksMsMsChromError and a resource
        /// message; an unboxing cast is used, so the argument must be a boxed SordidError or the
        /// cast throws. Codes with no case of their own become UNKNOWN_ERROR with its generic
        /// message.
        /// </summary>
        internal static FindPeaksMsMsChromError TranslateErrorMessage(object sordidError, string[] innerMessages, int numCgramPoints, out string newMessage)
        {
            SordidError error = (SordidError)sordidError;
            FindPeaksMsMsChromError fpError;
            newMessage = String.Empty;

            switch (error)
            {
                case SordidError.EVERYTHING_OKAY:
                    fpError = FindPeaksMsMsChromError.EVERYTHING_OKAY;
                    newMessage = String.Empty;
                    break;
                case SordidError.INSUFFICIENT_BASELINE:
                    fpError = FindPeaksMsMsChromError.INSUFFICIENT_BASELINE;
                    newMessage = Properties.Resources.PF_Integrator_Msg_InsufficientBaseline;
                    break;
                case SordidError.INSUFFICIENT_SIGNAL:
                    fpError = FindPeaksMsMsChromError.INSUFFICIENT_SIGNAL;
                    newMessage = Properties.Resources.PF_Integrator_Msg_InsufficientSignal;
                    break;
                // The points message is a format string, so the count is inserted here; for
                // example, a 3-point chromatogram reports 3 in the text.
                case SordidError.INSUFFICENT_POINTS:
                    fpError = FindPeaksMsMsChromError.INSUFFICENT_POINTS;
                    string msg = Properties.Resources.PF_Integrator_Msg_InsufficientPoints;
                    newMessage = string.Format(msg, numCgramPoints);
                    break;
                case SordidError.THRESHOLDED_DATA:
                    fpError = FindPeaksMsMsChromError.THRESHOLDED_DATA;
                    newMessage = Properties.Resources.PF_Integrator_Msg_ThresholdedData;
                    break;
                default:
                    fpError = FindPeaksMsMsChromError.UNKNOWN_ERROR;
                    newMessage = Properties.Resources.PF_Integrator_Msg_UnknownError;
                    break;
            }
            return fpError;
        }

        #region IFindPeaks Members

        /// <summary>
        /// Explicit interface entry point: validation runs before DoFindPeaks because DoFindPeaks
        /// relies on the fields it sets. Any exception is logged and rethrown with "throw;", which
        /// keeps the original stack trace.
        /// </summary>
        void IFindPeaks.FindPeaks(IFXData fxData, IFindPeaksParameters parameters,
            out IPeakList peakList)
        {
            try
            {
                Trace.WriteLineIf(ts.TraceInfo, Tm.Start);
                ValidateInputs(fxData, parameters);
                DoFindPeaks(fxData, parameters, out peakList);
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(ts.TraceError, e.Message);
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ts.TraceInfo, Tm.Finish);
            }
        }

        /// <summary>
        /// Always false, so callers can check this and avoid ManualPeak, which always throws.
        /// </summary>
        bool IFindPeaks.SupportsManualPeakFinding { get { return false; } }

        IPeak IFindPeaks.ManualPeak(IFXData fxData, IFindPeaksParameters parameters, ref IPeakList peakList)
        {
            throw new NotSupportedException("The parameterless MS/MS integrators do not support manual integration");
        }

        #endregion

        /// <summary>
        /// Checks that the data can be integrated and that the parameters are of the MS/MS type,
        /// then saves the peak filter and range restrictions into fields for the later conversion
        /// steps. A null range collection is replaced with an empty one, which means no
        /// restriction, while a null peak filter is rejected.
        /// </summary>
        private void ValidateInputs(IFXData fxData, IFindPeaksParameters parameters)
        {
            if (!IsIntegrateableChromatogram(fxData))
                throw new ArgumentException("MS/MS Integrator: Input data is not an integratable chromatogram");

            FindPeaksMsMsChromParameters myFPparams = parameters as FindPeaksMsMsChromParameters;
            if (myFPparams == null)
                throw new ArgumentException("MS/MS integrator requires parameters of type FindPeaksMsMsChromParameters.");

            // Do some basic validation of inputs and outputs.
            m_filterParams = myFPparams.PeakFilterParameters;
            m_rangeParams = myFPparams.TimeRangeRestrictions;
            if (m_rangeParams == null)
                m_rangeParams = new PSetTimeRangeCollection();
            if (m_filterParams == null)
                throw new ArgumentException("MS/MS Integrator: Missing required input parameters of type PSetChromPeakFilter");
        }

        /// <summary>
        /// Data that is a QuantChromatogram is judged only by its scan-type filter, so any mixed
        /// MS/MS–MS type is refused there. Other data must carry an IMSChromDescription, and a
        /// mixed scan type is accepted only when that description says the data is cycle-summed.
        /// </summary>
        internal static bool IsIntegrateableChromatogram(IFXData fxData)
        {
            // Returns true if the chromatogram is either Not-mixed MS/MS data or if it is mixed UNLESS it has been
            // cycle-summed already.

            bool isOK = true;
            QuantChromatogram qChrom = fxData as QuantChromatogram;
            if (qChrom != null)
            {
                // Generated by File Reader or Chrom Param
                MSScanType scanType = qChrom.ChromFilter.MSScanTypeFilter;
                isOK = !BaseUtilities.IsScanTypeMixedMSMS_MS(scanType);
            }
            else
            {
                // Generated by Agile Reader (Qual or Quant)
                IMSChromDescription desc = fxData.Description as IMSChromDescription;
                MSScanType scanType = desc.MSDetails.MSScanType;
                if (BaseUtilities.IsScanTypeMixedMSMS_MS(scanType) && !desc.IsCycleSummed)
                    isOK = false;
            }
            return isOK;
        }

        /// <summary>
        /// The peak list is created before anything else so that every path returns a list: an
        /// empty chromatogram or a failed inner run still goes through sorting and conversion with
        /// a null peak array, which yields an empty list carrying LastError and LastErrorMessage.
        /// </summary>
        private void DoFindPeaks(IFXData fxData, IFindPeaksParameters parameters, out IPeakList peakList)
        {
            try
            {
                Trace.WriteLineIf(ts.TraceInfo, Tm.Start);
                IXYStore xystore = fxData.XYStore;

                // Create a bucket to hold the results, in case the integrator fails.
                QuantChromPeakList pkl = CreatePeakList();

                // Initialize containers for the results of the wrapped analysis.
                // The arrays will be transferred to the peaklist in ConvertPeakListFromInnerFormat,
                // which handles sorting and fixing peaks.
                MsMsIntPeak[] innerPkArray = null;
                MsMsIntSpike[] innerSpikeArray = null;
                // On failure this freshly made summary is passed on, but ConvertSummaryInfo
                // ignores it because m_algorithmFinished is false.
                MsMsIntSummary innerSummary = new MsMsIntSummary();

                int numCgramPoints = fxData.Count;
                // With no points the inner algorithm is never called; code 4 is recorded directly
                // in the list.
                if (numCgramPoints == 0)
                {
                    pkl.LastError = 4;     // Arg exception
                    pkl.LastErrorMessage = "The chromatogram did not contain any data points";
                    Trace.WriteLineIf(ts.TraceVerbose, "LastError/Message initialized to 'empty chromatogram'");
                }
                else
                {
                    // Convert the chromatogram to a 2-D array
                    double[,] innerChromData = ConvertChromatogramToInnerFormat(fxData);

                    // Check whether the data is scan-based
                    bool isScan = IsBasedOnScanData(fxData);

                    // Get the filename for use with LOG peak detection
                    string filename = fxData.Description.DataSource.SourcePath;

                    // Integrate the chromatogram
                    double ventStartTime = 0.0;
                    double ventEndTime = 0.0;
                    String errorMessage;
                    // THRESHOLDED_DATA is treated like success below, so its peaks are kept and
                    // filtered; only other codes mark the run unfinished.
                    FindPeaksMsMsChromError error = this.VCallInnerAlgorithm(innerChromData, filename, ventStartTime, ventEndTime, isScan, out errorMessage);

                    // Process the innerError, which is not PEFF/CMPT specific
                    switch (error)
                    {
                        case FindPeaksMsMsChromError.EVERYTHING_OKAY:
                        case FindPeaksMsMsChromError.THRESHOLDED_DATA:
                            // reflect update into our data structures
                            m_algorithmFinished = true;
                            innerPkArray = InnerPkArray;
                            innerSpikeArray = InnerSpikeArray;
                            innerSummary = InnerSummary;
                            break;
                        default:
                            m_algorithmFinished = false;
                            pkl.LastError = (int)error;
                            pkl.LastErrorMessage = errorMessage;
                            innerPkArray = null;
                            innerSpikeArray = null;
                            break;
                    }
                }

                // Sort the peaks temporally
                List<MsMsIntPeak> pkList = RtSortedPeakList(innerPkArray);

                // Fix any overlaps in start/end boundaries
                FixOverlappingPeaks(pkList);

                // Convert the proxied data structures into the proper format for CompoundChromCache
                ConvertPeakListFromInnerFormat(pkl, pkList, innerSpikeArray, innerSummary, fxData);
                // Runs last because every earlier step, including range checks and baseline times,
                // works in seconds.
                ConvertUnits(pkl, fxData);

                peakList = pkl;
            }
            catch (Exception e)
            {
                Trace.WriteLineIf(ts.TraceError, e.Message);
                throw;
            }
            finally
            {
                Trace.WriteLineIf(ts.TraceInfo, Tm.Finish);
            }
        }

        /// <summary>
        /// Starts the list with error code 0 and an empty message, so a run that succeeds needs no
        /// further error bookkeeping.
        /// </summary>
        private QuantChromPeakList CreatePeakList()
        {
            QuantChromPeakList pkl = new QuantChromPeakList();

            pkl.LastError = 0;
            pkl.LastErrorMessage = String.Empty;
            return pkl;
        }

        /// <summary>
        /// Builds the data-model peaks from the sorted, overlap-fixed inner peaks. A peak whose
        /// start or end time is infinite is skipped. When any time ranges exist, a peak is kept
        /// only if its retention time lies within at least one of them, both ends included: with a
        /// 1.0–2.0 minute range (60–120 s), a peak at 90 s is kept and one at 130 s is dropped.
        /// </summary>
        private void ConvertPeakListFromInnerFormat(QuantChromPeakList pkl, List<MsMsIntPeak> innerPkList, MsMsIntSpike[] innerSpikeArray, MsMsIntSummary innerSummary, IFXData fxData)
        {
            ConvertSummaryInfo(pkl, innerSummary);

            if (innerPkList != null)
            {
                Trace.WriteLineIf(ts.TraceVerbose, "Adding peaks");
                IMinMaxRange[] rangeLimits = GetRangeLimits(fxData, m_rangeParams);
                for (int i = 0; i < innerPkList.Count; i++)
                {
                    bool addPeak = true;
                    MsMsIntPeak innerPk = innerPkList[i];
                    if ((!Double.IsInfinity(innerPk.endingtime)) && (!Double.IsInfinity(innerPk.startingtime)))
                    {
                        if (rangeLimits.Length > 0)
                        {
                            addPeak = false;
                            double rt = innerPk.retentiontime;
                            // The loop stops at the first matching range; a peak inside several
                            // overlapping ranges is still added only once.
                            for (int j = 0; !addPeak && j < rangeLimits.Length; j++)
                            {
                                IMinMaxRange mmr = rangeLimits[j];
                                if (rt >= mmr.Start && rt <= mmr.End)
                                {
                                    addPeak = true;
                                    break;
                                }
                            }
                        }
                        if (addPeak)
                        {
                            // if it's a peak, convert it from inner to data-model format
                            IMsMsChromPeak peak = ConvertPeak(pkl, innerPk, fxData);
                            pkl.Add(peak);
                        }
                    }
                }
            }
            // pass the detection filters onto the peak objects just after peak finding
            // so that hidden peaks don't contribute to shoulder calculations

            if (m_algorithmFinished)
            {
                // Filtering happens only after all peaks are added, and only for a finished run,
                // so a failed run returns its peaks unfiltered.
                Trace.WriteLineIf(ts.TraceVerbose, "Filtering peaks");
                ((IPeakHiding)pkl).FilterPeaks(m_filterParams);
            }
        }

        private void ConvertSummaryInfo(QuantChromPeakList pkl, MsMsIntSummary innerSummary)
        {
            if (m_algorithmFinished)
            {
                pkl.BaselineOffset = innerSummary.bl;
                pkl.BaselineStdDev = innerSummary.sd;
            }
        }

        /// <summary>
        /// Heights from the inner peak are relative to signal_offset and get it added back, except
        /// correctedht, which is copied as is. Area is net of negative area: posarea 100 and
        /// negarea 10 give 90. X values here are still in seconds; ConvertUnits changes them later.
        /// </summary>
        private IMsMsChromPeak ConvertPeak(QuantChromPeakList pkl, MsMsIntPeak innerPk, IFXData fxData)
        {
            IMsMsChromPeak p = new QuantMsMsChromPeak();
            double offset = innerPk.signal_offset;

            // Core data
            p.MaxY = innerPk.maxht + offset;
            p.Height = innerPk.correctedht;
            p.StartY = innerPk.earliestht + offset;
            p.EndY = innerPk.latestht + offset;
            p.StartIndex = innerPk.earliestloc - INDEX_ADJUSTMENT;
            p.EndIndex = innerPk.latestloc - INDEX_ADJUSTMENT;
            p.Area = innerPk.posarea - innerPk.negarea;
            p.CenterX = innerPk.retentiontime;
            p.StartX = innerPk.startingtime;
            p.EndX = innerPk.endingtime;

            // MS/MS specific data
            p.MergedPeakCount = innerPk.merged;
            p.MaxMergeHeight = innerPk.mergehtpct;

            // A zero or negative width means the inner algorithm had no valid width, and the peak
            // keeps its default Width.
            double interpolated_width_at_half_height = innerPk.interpolated_width_at_half_height;
            // this peak has a valid peak width when the returned value is bigger than 0.
            if (interpolated_width_at_half_height > 0)
                // we here use the MS/MS peak width
                p.Width = interpolated_width_at_half_height;

            // Baseline
            ConvertBaselineStartEnd(p, innerPk, fxData);
            ConvertBaselineCoefficients(p, innerPk, fxData);

            // Science
            AssignPeakSymmetry(p, innerPk);

            // Diagnostics
            ConvertPeakStatus(p, innerPk);
            ConvertPeakErrors(p, innerPk);

            return p;
        }

        /// <summary>
        /// Symmetry is the absolute ratio of front to back area: front 40 and back -50 give 0.8.
        /// When the back area is zero, Symmetry is left unset rather than dividing by zero.
        /// </summary>
        private void AssignPeakSymmetry(IMsMsChromPeak p, MsMsIntPeak innerPk)
        {
            if (innerPk.backarea != 0)
                p.Symmetry = Math.Abs(innerPk.frontarea / innerPk.backarea);
        }
        /// <summary>
        /// Turns the inner peak's two baseline segments from 1-relative point locations into X
        /// values in seconds. A reversed pair is swapped: base1start 12 and base1end 8 become
        /// indices 7 and 11. Segment one counts as present when base1end is positive and segment
        /// two when base2start is positive. A missing segment is reported as -1 at both ends.
        /// </summary>
        private void ConvertBaselineStartEnd(IMsMsChromPeak p, MsMsIntPeak innerPk, IFXData fxData)
        {
            int b1Start = -1;
            int b1End = -1;
            int b2Start = -1;
            int b2End = -1;

            // adjust the zero-based indices for the point index used in the calculations
            if (innerPk.base1end > 0)
            {
                if (innerPk.base1end >= innerPk.base1start)
                {
                    b1Start = innerPk.base1start - INDEX_ADJUSTMENT;
                    b1End = innerPk.base1end - INDEX_ADJUSTMENT;
                }
                else
                {
                    b1Start = innerPk.base1end - INDEX_ADJUSTMENT;
                    b1End = innerPk.base1start - INDEX_ADJUSTMENT;
                }
            }
            if (innerPk.base2start > 0)
            {
                if (innerPk.base2end >= innerPk.base2start)
                {
                    b2Start = innerPk.base2start - INDEX_ADJUSTMENT;
                    b2End = innerPk.base2end - INDEX_ADJUSTMENT;
                }
                else
                {
                    b2Start = innerPk.base2end - INDEX_ADJUSTMENT;
                    b2End = innerPk.base2start - INDEX_ADJUSTMENT;
                }
            }

            IFXStore fxStore = fxData.XYStore;
            if (b1Start < 0)
            {
                p.Base1Start = -1;
                p.Base1End = -1;
            }
            else
            {
                // GetX returns minutes from the store, and the value is multiplied to seconds to
                // match the other peak times until ConvertUnits runs.
                p.Base1Start = fxStore.GetX(b1Start) * SECONDS_PER_MINUTE;
                p.Base1End = fxStore.GetX(b1End) * SECONDS_PER_MINUTE;
            }
            if (b2Start < 0)
            {
                p.Base2Start = -1;
                p.Base2End = -1;
            }
            else
            {
                p.Base2Start = fxStore.GetX(b2Start) * SECONDS_PER_MINUTE;
                p.Base2End = fxStore.GetX(b2End) * SECONDS_PER_MINUTE;
            }
        }
        /// <summary>
        /// Rewrites the inner baseline fit, which is a polynomial in point location, as a
        /// polynomial in t by substituting location = pStart + D*t, where D is points per second
        /// across the peak. For example, pStart 10, pEnd 20, StartX 60 and EndX 90 give D = 1/3;
        /// with intercept 5, slope 2 and curve 0 the result is [25, 0.667].
        /// </summary>
        private void ConvertBaselineCoefficients(IMsMsChromPeak p, MsMsIntPeak innerPk, IFXData fxData)
        {
            // y-intercept in point location space
            double intercept = innerPk.fitintercept + innerPk.signal_offset;
            double slope = innerPk.fitslope;
            double curve = innerPk.fitxsquared;
            // Inner data is 1 relative, fx data is zero relative
            double pStart = innerPk.earliestloc - INDEX_ADJUSTMENT;
            double pEnd = innerPk.latestloc - INDEX_ADJUSTMENT;

            // Set up linear fit (y = x*D + B)
            double D = (pEnd - pStart) / (p.EndX - p.StartX);

            double quadraticCoefficient = curve * D * D;
            double linearCoefficient = D * (slope + curve * 2 * pStart);
            double constantCoefficient = intercept + slope * pStart + curve * (pStart * pStart);

            double[] baselineCoefficients = null;
            // With no curvature the baseline is stored as a straight line with two coefficients;
            // otherwise a third, quadratic term is added.
            if (curve == 0)
            {
                baselineCoefficients = new double[2];
                baselineCoefficients[0] = constantCoefficient;
                baselineCoefficients[1] = linearCoefficient;
            }
            else
            {
                baselineCoefficients = new double[3];
                baselineCoefficients[0] = constantCoefficient;
                baselineCoefficients[1] = linearCoefficient;
                baselineCoefficients[2] = quadraticCoefficient;
            }
            p.BaselineCoefficients = baselineCoefficients;
        }
        /// <summary>
        /// Judgements not listed here leave PeakStatus at whatever value the new peak already had.
        /// </summary>
        private void ConvertPeakStatus(IMsMsChromPeak p, MsMsIntPeak innerPk)
        {
            MsMsIntJudgement judgement = innerPk.judgement;
            switch (judgement)
            {
                default:
                    break;
                case MsMsIntJudgement.NORMAL:
                    p.PeakStatus = PeakStatus.Normal;
                    break;
                case MsMsIntJudgement.CONDITIONAL:
                    p.PeakStatus = PeakStatus.Conditional;
                    break;
                case MsMsIntJudgement.SUBMERGED:
                    p.PeakStatus = PeakStatus.Overlapped;
                    break;
            }
        }

        /// <summary>
        /// Each quality bit set on the inner peak adds its matching error flag, so HOOK together
        /// with MERGED gives Hook | MergedPeaks. Bits that are not tested here add nothing.
        /// </summary>
        private void ConvertPeakErrors(IMsMsChromPeak p, MsMsIntPeak innerPk)
        {
            quality_bits qualitybits = (quality_bits)innerPk.qualitybits;
            PeakErrorFlags errorFlags = PeakErrorFlags.None;

            if ((qualitybits & quality_bits.HOOK) > 0)
                errorFlags = errorFlags | PeakErrorFlags.Hook;
            if ((qualitybits & quality_bits.SPIKE_ON_PEAK) > 0)
                errorFlags = errorFlags | PeakErrorFlags.PeakOnSpike;
            if ((qualitybits & quality_bits.IN_NEGATIVE_GLITCH) > 0)
                errorFlags = errorFlags | PeakErrorFlags.PeakInNegativeGlitch;
            if ((qualitybits & quality_bits.SPIKE_IN_PEAK) > 0)
                errorFlags = errorFlags | PeakErrorFlags.SpikeInPeak;
            if ((qualitybits & quality_bits.SHOULDER) > 0)
                errorFlags = errorFlags | PeakErrorFlags.Shoulder;
            if ((qualitybits & quality_bits.BASELINE_OVERLAP) > 0)
                errorFlags = errorFlags | PeakErrorFlags.BaselineOverlap;
            if ((qualitybits & quality_bits.NONZERO_BASELINE_END) > 0)
                errorFlags = errorFlags | PeakErrorFlags.EndPointData;
            if ((qualitybits & quality_bits.UNFINISHED_PEAK) > 0)
                errorFlags = errorFlags | PeakErrorFlags.UnfinishedPeak;
            if ((qualitybits & quality_bits.MERGED) > 0)
                errorFlags = errorFlags | PeakErrorFlags.MergedPeaks;

            p.PeakError = errorFlags;
        }

        /// <summary>
        /// Applies the seconds-to-minutes factor to every peak in the list; each peak must be a
        /// QuantMsMsChromPeak or the foreach cast throws.
        /// </summary>
        private void ConvertUnits(QuantChromPeakList pkl, IFXData fxData)
        {
            // the peaks are stored alongside the data in minutes
            double conversion = 1.0 / SECONDS_PER_MINUTE;

            foreach (QuantMsMsChromPeak p in pkl)
                p.ConvertXAxisUnits(conversion);
        }

        /// <summary>
        /// Converts the user's time ranges from minutes into seconds to match the inner peak times:
        /// 1.5–2.0 minutes becomes 90–120 s. Null entries and ranges whose start equals their end
        /// are skipped, so a collection of only such ranges yields an empty array, which means no
        /// restriction.
        /// </summary>
        private IMinMaxRange[] GetRangeLimits(IFXData fxData, IPSetRangeCollection rangeParams)
        {
            List<IMinMaxRange> mmrList = new List<IMinMaxRange>();

            try
            {
                Trace.WriteLineIf(ts.TraceInfo, Tm.Start);

                if (rangeParams != null)
                {
                    RangeCollection rangeCollection = rangeParams.Ranges;

                    if (!rangeCollection.IsEmpty())
                    {
                        for (int i = 0; i < rangeCollection.Count; i++)
                        {
                            IRange r = rangeCollection[i];
                            if (r != null)
                            {
                                if (r.Start != r.End)
                                {
                                    // fill in array
                                    double start = rangeCollection[i].Start * SECONDS_PER_MINUTE;
                                    double end = rangeCollection[i].End * SECONDS_PER_MINUTE;
                                    IMinMaxRange mmr = new MinMaxRange(start, end);
                                    mmrList.Add(mmr);
                                }
                            }
                        }
                    }
                }
                IMinMaxRange[] result = new IMinMaxRange[mmrList.Count];
                mmrList.CopyTo(result);
                return result;
            }
            finally
            {
                Trace.WriteLineIf(ts.TraceInfo, Tm.Finish);
            }
        }

        /// <summary>
        /// Builds the input array for the inner algorithm: row 0 holds the point count in both
        /// columns, and rows 1 to n hold time in seconds and intensity. Three points at 0.5, 0.6
        /// and 0.7 minutes give rows [3,3], [30,I0], [36,I1], [42,I2]. The data must be a
        /// QuantXYData.
        /// </summary>
        private double[,] ConvertChromatogramToInnerFormat(IFXData fxData)
        {
            double[,] cgramArray = null;
            try
            {
                Trace.WriteLineIf(ts.TraceInfo, Tm.Start);
                QuantXYData xystore = fxData as QuantXYData;
                double[] timeArray = xystore.GetXArray(true);
                float[] intArray = xystore.GetYArray(false);

                int nPoints = fxData.Count;
                cgramArray = new double[nPoints + 1, 2];

                // Adjust time to be in seconds for the inner algorithm
                for (int i = 0; i < nPoints; i++)
                    timeArray[i] = timeArray[i] * SECONDS_PER_MINUTE;

                // Plot the cgram in 2-d format (numPoints, (time, intensity)) 
                // - Nx2 array with 1 extra row (to store number of points)
                // - 1 relative indexing
                for (int i = 0; i < nPoints; i++)
                {
                    int j = i + INDEX_ADJUSTMENT;
                    // 1 relative
                    cgramArray[j, 0] = timeArray[i];
                    cgramArray[j, 1] = intArray[i];
                }
                cgramArray[0, 0] = cgramArray[0, 1] = nPoints;
            }
            finally
            {
                Trace.WriteLineIf(ts.TraceInfo, Tm.Finish);
            }
            return cgramArray;
        }

        /// <summary>
        /// Keeps only peaks whose start is before their end and whose retention time lies within
        /// [start, end], with double.Epsilon of slack at each end. The survivors are then ordered
        /// by ascending retention time. A null array gives an empty list.
        /// </summary>
        private List<MsMsIntPeak> RtSortedPeakList(MsMsIntPeak[] pkArray)
        {
            /* sort peaks by time, discard invalid peaks */
            List<MsMsIntPeak> innerPkList = new List<MsMsIntPeak>();

            if (pkArray != null)
            {
                for (int i = 0; i <= pkArray.GetUpperBound(0); i++)
                {
                    double start = pkArray[i].startingtime;
                    double end = pkArray[i].endingtime;
                    double rt = pkArray[i].retentiontime;
                    if (start < end && start - double.Epsilon <= rt && rt <= end + double.Epsilon)
                    {
                        innerPkList.Add(pkArray[i]);
                    }
                }
                MsMsIntPeakComparer comparer = new MsMsIntPeakComparer();
                innerPkList.Sort(comparer);
            }
            return innerPkList;
        }
        /// <summary>
        /// Walks the list in retention-time order and, where a peak ends after the next one starts,
        /// moves both boundaries to their midpoint: an end of 65 s and a start of 61 s both become
        /// 63 s. The move is made only when that midpoint stays within the earlier peak's start and
        /// the later peak's end. Each changed peak is read out, modified and written back into the
        /// list.
        /// </summary>
        private void FixOverlappingPeaks(List<MsMsIntPeak> pkList)
        {
            if (pkList.Count > 1)
            {
                // Check for overlapping peaks, adjust temporally, 
                // sort for maximum height representation after processing
                for (int i = 1; i < pkList.Count; i++)
                {
                    int prevPk = i - 1;
                    double prevEnd = pkList[prevPk].endingtime;
                    double currStart = pkList[i].startingtime;
                    if (prevEnd > currStart)
                    {
                        double middle = (prevEnd + currStart) / 2.0;
                        if (middle >= pkList[prevPk].startingtime && middle <= pkList[i].endingtime)
                        {
                            MsMsIntPeak tmpP = pkList[prevPk];
                            tmpP.endingtime = middle;
                            pkList[prevPk] = tmpP;

                            MsMsIntPeak tmpC = pkList[i];
                            tmpC.startingtime = middle;
                            pkList[i] = tmpC;
                        }
                        else
                        {
                            // Cases where the midpoint falls outside are left unchanged; an
                            // infinite end only triggers a warning trace, and such peaks are later
                            // skipped in ConvertPeakListFromInnerFormat.
                            if (double.IsInfinity(prevEnd))
                            {
                                Trace.WriteLineIf(ts.TraceWarning, String.Format("Can't make sense of successive peak start/end times"));
                                // no op -endingtime has been set to infinity
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Data counts as scan-based only when it is a QuantMSChromatogram whose scan-type filter
        /// has none of the mixed, neutral-loss or CID/MRM flags set; any other kind of data reports
        /// false.
        /// </summary>
        private bool IsBasedOnScanData(IFXData fxData)
        {
            bool isScan = false;
            QuantMSChromatogram qChrom = fxData as QuantMSChromatogram;
            if (qChrom != null)
            {
                // Chromatogram was externally generated
                MSScanType scanType = qChrom.ChromFilter.MSScanTypeFilter;
                bool isMixedMSMS = ((scanType & MSScanType.CIDorMRM_Mixed) > 0);
                bool isNL = ((scanType & MSScanType.ConstantNeutralLoss) > 0);
                bool isCIDorMRM = ((scanType & MSScanType.CIDorMRM) > 0);

                if (!isCIDorMRM && !isMixedMSMS && !isNL)
                    isScan = true;
            }
            return isScan;
        }


        private class MsMsIntPeakComparer : IComparer<MsMsIntPeak>
        {
            #region IComparer<MsMsIntPeak> Members

            /// <summary>
            /// Orders by retention time alone, so peaks with equal times compare as equal and their
            /// relative order after sorting is not fixed.
            /// </summary>
            public int Compare(MsMsIntPeak x, MsMsIntPeak y)
            {
                if (x.retentiontime < y.retentiontime)
                    return -1;
                else if (x.retentiontime > y.retentiontime)
                    return 1;
                return 0;
            }

            #endregion
        }
    }
}
