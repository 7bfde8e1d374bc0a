/*
 * Integrates chromatograms with the RTE integrator, either over the whole trace or for one peak
 * under a manually drawn baseline. Each entry point first validates its parameter object and
 * copies its parameter sets into the fields that the later steps read, so validation must run
 * before any search. Y values are negated when needed, shifted by an offset and multiplied by a
 * scale factor. They are then handed over interleaved with X in milliseconds. Results come back in
 * integrator units and are converted back to minutes and Y units. When a corrected area reaches
 * Int32.MaxValue, the scale factor is divided by ten and the integration is repeated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Agilent.MassSpectrometry.DataAnalysis;
using RTEIntAlgorithm = Agilent.MassSpectrometry.DataAnalysis.RTEIntAlgorithm;
using MSINT_PARAMS = Agilent.MassSpectrometry.DataAnalysis.MSINT_PARAMS;
using RTEIntegrableData = Agilent.MassSpectrometry.DataAnalysis.RTEIntegrableData;
using WhereBuffer = Agilent.MassSpectrometry.DataAnalysis.WhereBuffer;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class QuantFindPeaksGeneralChrom : IFindPeaks
    {
        #region Private Fields
        /// <summary>
        /// The integrator works in milliseconds, so times in minutes from the data are multiplied
        /// by this; 1.5 minutes becomes 90000.
        /// </summary>
        private const int MILLISECONDS_PER_MINUTE = 60000;
        /// <summary>
        /// Reciprocal used to turn integrator times back into minutes, e.g. 90000 ms becomes 1.5.
        /// </summary>
        private const double MINUTES_PER_MILLISECOND = 1.0 / MILLISECONDS_PER_MINUTE;

        /// <summary>
        /// Filled by ValidateInputs or ValidateManIntInputs and read by DoFindPeaks,
        /// DoFindManualPeak and the helpers; each validator overwrites the sets it assigns, so an
        /// instance carries the settings of its last call.
        /// </summary>
        private IPSetRTEIntegrator m_rteParams;
        private IPSetPeakFilter m_filterParams;
        /// <summary>
        /// Assigned only by ValidateInputs, which puts a new collection with UseRanges off here
        /// when none is supplied.
        /// </summary>
        private IPSetRangeCollection m_rangeParams;
        /// <summary>
        /// Assigned only by ValidateManIntInputs; supplies the two baseline endpoints and the
        /// bad-baseline test flag.
        /// </summary>
        private IPSetManualIntegration m_manIntParams;
        #endregion

        #region IFindPeaks Implementation

        /// <summary>
        /// Validation stores the parameter sets that DoFindPeaks reads, so it must come first.
        /// </summary>
        void Agilent.MassSpectrometry.DataAnalysis.IFindPeaks.FindPeaks(IFXData data, IFindPeaksParameters parameters, out IPeakList peakList)
        {
            ValidateInputs(data, parameters);
            DoFindPeaks(data, out peakList);
        }

        /// <summary>
        /// True because ManualPeak below is implemented.
        /// </summary>
        bool Agilent.MassSpectrometry.DataAnalysis.IFindPeaks.SupportsManualPeakFinding { get { return true; } }

        /// <summary>
        /// Adds one peak under the manual baseline to peakList, creating the list when it is null,
        /// and returns that peak.
        /// </summary>
        IPeak Agilent.MassSpectrometry.DataAnalysis.IFindPeaks.ManualPeak(IFXData fxData, IFindPeaksParameters parameters, ref IPeakList peakList)
        {
            ValidateManIntInputs(fxData, parameters);

            IPeak iNewPeak;
            DoFindManualPeak(fxData, ref peakList, out iNewPeak);
            return iNewPeak;
        }
        #endregion

        #region ValidateInputs() Method
        /// <summary>
        /// Throws ArgumentException when the data is not an integratable chromatogram, when the
        /// parameters are not FindPeaksGeneralChromParameters, or when the integrator or filter set
        /// is missing; a missing range set is not an error.
        /// </summary>
        private void ValidateInputs(IFXData fxData, IFindPeaksParameters parameters)
        {
            if (!QuantMsMsIntBase.IsIntegrateableChromatogram(fxData))
                throw new ArgumentException("General Integrator: Input data is not an integratable chromatogram");

            FindPeaksGeneralChromParameters peaksParams = parameters as FindPeaksGeneralChromParameters;
            if (peaksParams == null)
                throw new ArgumentException("General Integrator requires parameters of type FindPeaksGeneralChromParameters.");

            m_rteParams = peaksParams.PeakFinderParameters;
            m_filterParams = peaksParams.PeakFilterParameters;
            m_rangeParams = peaksParams.TimeRangeRestrictions;
            // A default collection replaces a missing range set, so m_rangeParams is not null
            // afterwards.
            if (m_rangeParams == null)
            {
                m_rangeParams = new PSetTimeRangeCollection();
                m_rangeParams.UseRanges = false;
            }

            if (m_rteParams == null)
                throw new ArgumentException("General Integrator: Missing required input parameters of type PSetRTEIntegrator");
            if (m_filterParams == null)
                throw new ArgumentException("General Integrator: Missing required input parameters of type PSetChromPeakFilter");
        }
        #endregion

        #region ValidateManIntInputs() Method
        /// <summary>
        /// Same checks as ValidateInputs, but for the manual parameter type; the manual integration
        /// set is also required, and no range set is read.
        /// </summary>
        private void ValidateManIntInputs(IFXData fxData, IFindPeaksParameters parameters)
        {
            if (!QuantMsMsIntBase.IsIntegrateableChromatogram(fxData))
                throw new ArgumentException("General Integrator: Input data is not an integratable chromatogram");

            FindPeaksManualGeneralChromParameters manIntParams = parameters as FindPeaksManualGeneralChromParameters;
            if (manIntParams == null)
                throw new ArgumentException("General manual integrator requires a parameter of type FindPeaksManualGeneralChromParameters");

            m_rteParams = manIntParams.PeakFinderParameters;
            m_filterParams = manIntParams.PeakFilterParameters;
            m_manIntParams = manIntParams.ManualPeakParameters;
            if (m_rteParams == null)
                throw new ArgumentException("General Integrator: Missing required input parameters of type PSetRTEIntegrator");
            if (m_filterParams == null)
                throw new ArgumentException("General Integrator: Missing required input parameters of type PSetChromPeakFilter");

            if (m_manIntParams == null)
                throw new ArgumentException("General Integrator: Missing required input parameters of type PSetManualIntegrationParameters");
        }

        #endregion

        #region DoFindPeaks() Method
        /// <summary>
        /// Integrates the whole X range of the data, retrying with a smaller scale after an
        /// overflowing area. It then keeps peaks whose apex lies in a configured time range and
        /// passes the list to the peak filter.
        /// </summary>
        private void DoFindPeaks(IFXData fxData, out IPeakList peakList)
        {
            IXYStore xyStore = fxData as IXYStore;
            // The time window spans the data limits, truncated to whole milliseconds.
            int startTime = (int)(MILLISECONDS_PER_MINUTE * fxData.Limits.XMin);
            int endTime = (int)(MILLISECONDS_PER_MINUTE * fxData.Limits.XMax);

            double yOffset;
            // The same scale factor and offset must be applied to the data and later undone on
            // area, height and baseline, or results come back in the wrong units.
            double yScaleFactor = YScaleFactor(fxData, false, false, out yOffset);
            bool retry = false;
            WhereBuffer[] whereArray = null;
            // Set by int_VCmd to the number of valid where entries; when it is 0 the returned list
            // is empty.
            short newPeaks = 0;
            do
            {
                // The data are rebuilt on every pass because the scale factor may have changed;
                // sign 1 keeps Y as it is.
                RTEIntegrableData rteData = ConvertChromatogramToRTE(fxData, 1.0, yScaleFactor, yOffset);

                MSINT_PARAMS msip = SetRTEParameters(m_rteParams, m_filterParams, yScaleFactor);

                RTEIntAlgorithm ia = new RTEIntAlgorithm();
                // Peak count is capped at the where buffer's size here and in max_peaks; newPeaks
                // receives how many entries of the where buffer are valid.
                ia.int_VCmd(rteData, fxData.Limits.Count, 1, fxData.Limits.YMax, fxData.Limits.YMin,
                            endTime, startTime, msip, RTEIntAlgorithm.MSINT_RSLT_SIZE, ref newPeaks, 1, 0.0);
                whereArray = ia.where;

                // Check s_corr for possible overflow
                // If overflow, scale down and then do integration
                retry = false;
                // Scanning stops at the first overflowing area. From a start of 1e6 the passes run
                // at 1e6, 1e5 and so on down to 1, then 0.1. Below 1 the loop breaks without
                // retrying, so the last pass's results are used as they are.
                for (int i = 0; i < newPeaks; i++)
                {
                    if (whereArray[i].s_corr >= int.MaxValue)
                    {
                        if (yScaleFactor < 1)
                            break;
                        retry = true;
                        yScaleFactor /= 10;
                        break;
                    }
                }
            } while (retry);

            // Get the array of ranges to restrict the integration (empty if no ranges)
            IMinMaxRange[] rangeLimits = GetRangeLimits(m_rangeParams);

            // Only peaks passing the range test are added; the whole list then goes to FilterPeaks
            // with the filter set.
            peakList = new QuantChromPeakList();
            for (int whereIndex = 0; whereIndex < newPeaks; whereIndex++)
            {
                WhereBuffer wb = whereArray[whereIndex];
                if (IsRTEPeakInRange(wb, rangeLimits))
                {
                    IChromPeak iNewPeak = ConvertRTEPeakToQuant(wb, xyStore, yScaleFactor);

                    // Automatic integration never negates the data, so the baseline needs only the
                    // scale and offset undone.
                    double sign = 1;
                    SetBaselineCoefficients(iNewPeak, wb, yScaleFactor, yOffset, sign);

                    peakList.Add(iNewPeak);
                }
            }

            ((IPeakHiding)peakList).FilterPeaks(m_filterParams);
        }
        #endregion

        #region DoFindManualPeak() Method
        /// <summary>
        /// Integrates one peak between two user-given baseline points. For chromatograms that are
        /// not IMSChromatogram, it first decides whether the signal dips below the baseline. Such
        /// data are negated so the integrator sees an upward peak, and the sign is carried through
        /// to undo it on the baseline.
        /// </summary>
        private void DoFindManualPeak(IFXData fxData, ref IPeakList iPkList, out IPeak iNewPeak)
        {
            double startX = m_manIntParams.Baseline1X;
            double startY = m_manIntParams.Baseline1Y;
            double endX = m_manIntParams.Baseline2X;
            double endY = m_manIntParams.Baseline2Y;

            IFXStore store = fxData.XYStore;

            // If the Y value of at least one point inside the area checked is greater 
            // than Y of the baseline as well as greater than the Y of the line to discover flat 218A-4D-5-31 
            bool negateY = false;
            // Multiplier applied to Y before integration and divided out of the baseline
            // afterwards; 1 or -1.
            double sign = 1;
            if (!(fxData is IMSChromatogram))
            {
                // Looks for any point in the X window that lies above both the lower endpoint and
                // the baseline line at its X. If none does, the peak is treated as negative.
                // Example: for a baseline from (1, 10) to (2, 20), a point at x 1.5 with y 12 is
                // above 10 but below the line value 15, so it does not count.
                bool isExistYGreaterWindow = false;
                double startXWindow = startX - Double.Epsilon;
                double endXWindow = endX + Double.Epsilon;
                double minYWindow = endY;
                if (startY < minYWindow)
                    minYWindow = startY;
                minYWindow += Double.Epsilon;

                for (int i = 0; i < store.Limits.Count; i++)
                {
                    double x = store.GetX(i);

                    if (x > endXWindow) // x are sorted so doesn't need to continue
                        break;

                    if (x < startXWindow)
                        continue;

                    // from this point, x is greater than the start of the peak area

                    double y = store.GetY(i);

                    // A point not above the lower endpoint cannot lie above the line between the
                    // endpoints inside the window, so the interpolation is skipped for it.
                    if (y <= minYWindow)
                        continue;

                    // from this point, y is greater than the lower of startY and endY

                    double yCalc = startY + ((endY - startY) * (x - startX)) / (endX - startX);

                    // yCalc is the baseline's Y at this X, linearly interpolated between the two
                    // endpoints.
                    if (y > yCalc)
                    {
                        isExistYGreaterWindow = true;
                        break;
                    }
                }

                if (!isExistYGreaterWindow)
                {
                    negateY = true;
                    sign = -1;
                }
            }

            // Scale for integration parameters
            int startTime = (int)(MILLISECONDS_PER_MINUTE * startX);
            int endTime = (int)(MILLISECONDS_PER_MINUTE * endX);
            double yOffset;
            // evenForMs is true, so MS chromatograms are scaled here too. With negateY the range
            // is measured on the negated data: values from -50 to 10 give yMin -10, yMax 50 and an
            // offset of 10.
            double yScaleFactor = YScaleFactor(fxData, negateY, true, out yOffset);

            bool retry = false;
            WhereBuffer[] whereRTEArray = null;
            do
            {
                bool testForBadBaselines = m_manIntParams.TestForBadBaselines;

                // The baseline endpoints get the same sign, offset and scale as the data, so the
                // integrator compares them in its own units; they are truncated to int for mi_it.
                // Example: startY -5, sign 1, offset 10, scale 1000 gives 5000.
                double baselinestartY = (sign * startY + yOffset) * yScaleFactor;
                double baselineendY = (sign * endY + yOffset) * yScaleFactor;
                RTEIntegrableData rteData = ConvertChromatogramToRTE(fxData, sign, yScaleFactor, yOffset);

                MSINT_PARAMS msip = SetRTEParameters(m_rteParams, m_filterParams, yScaleFactor);

                RTEIntAlgorithm ia = new RTEIntAlgorithm();
                // One manual peak is requested, so only where[0] is read afterwards.
                short newPeaks = 1;   // No of manual peaks
                int integratedSpikes = 1;
                uint manIntAlg = 0;
                try
                {
                    ia.mi_it(msip, rteData, startTime, endTime, (int)baselinestartY, (int)baselineendY, newPeaks,
                             testForBadBaselines, integratedSpikes, manIntAlg);
                }
                catch (ArgumentOutOfRangeException e)
                {
                    // An illegal manual integration is reported as a zero integrated area; any
                    // other out-of-range error is rethrown unchanged.
                    if (e.Message.Contains("Illegal Manual Integration"))
                        throw new ApplicationException(CoreTypesMessages.IntegratedAreaIsZero.ToString());
                    throw;
                }

                // Check s_corr for possible overflow
                // If overflow, scale down and then do integration
                whereRTEArray = ia.where;
                retry = false;
                // Same overflow rule as DoFindPeaks, applied to the single peak: retries continue
                // while the factor is at least 1, so the last possible pass runs at 0.1.
                if (whereRTEArray[0].s_corr >= int.MaxValue &&    // Overflow
                    (yScaleFactor >= 1))                                 // Scale factor limit
                {
                    retry = true;
                    yScaleFactor /= 10;
                }
            } while (retry);

            // Do we need to make a new list? (retrieved from the doc)
            if (iPkList == null)
            {
                // The caller's reference is replaced, so the caller receives the new list.
                iPkList = new QuantChromPeakList();
            }

            IChromPeak iNewPeak2 = ConvertRTEPeakToQuant(whereRTEArray[0], store, yScaleFactor);

            // adjust y-baselines in proportion with the weighting factor
            SetBaselineCoefficients(iNewPeak2, whereRTEArray[0], yScaleFactor, yOffset, sign);
            // Existing peaks overlapping the new one are removed before it is added.
            iPkList.RemoveOverlappingPeaks(iNewPeak2); //Removing any existing peaks that overlap with the newPeak

            iPkList.Add(iNewPeak2);
            // The new peak was appended at the end, so the list is re-sorted by retention time
            // afterwards.
            iNewPeak = iNewPeak2;

            ((ISortByAttribute)iPkList).Sort(ResultAttribute.RetentionTime);
        }

        // Calculates formula based on two baselines
        // Y = y0 + ( (y1-y0) / (x1-x0) ) * (X-x0)
        // where
        // y0 = Baseline1 at start
        // y1 = Baseline2 at end
        // x0 = peak start time
        // x1 = peak end time
        private void SetBaselineCoefficients(IChromPeak ipk, WhereBuffer buf, double yScaleFactor, double yOffset, double sign)
        {
            double t0 = ipk.StartX;
            double t1 = ipk.EndX;
            // Each baseline value is divided by the scale, has the offset subtracted and is
            // divided by sign, reversing ConvertChromatogramToRTE. Example: s_trap 5000, scale
            // 1000, offset 10, sign -1 gives (5 - 10) / -1 = 5.
            double y0 = (buf.s_trap / yScaleFactor - yOffset) / sign;
            double y1 = (buf.s_bl_d / yScaleFactor - yOffset) / sign;
            // The two coefficients are the baseline value at StartX and the slope per minute; a
            // zero-width peak gets slope 0 instead of a division by zero.
            ipk.BaselineCoefficients = new double[]
                                           {
                                               y0,
                                               t1 == t0 ? 0 : (y1 - y0)/(t1 - t0)
                                           };
        }
        #endregion


        #region GetRangeLimits() Method
        /// <summary>
        /// Converts each range to milliseconds to match the integrator's apex times, e.g. 1 to 2
        /// minutes becomes 60000 to 120000. Null ranges and ranges whose start equals their end are
        /// dropped.
        /// </summary>
        private IMinMaxRange[] GetRangeLimits(IPSetRangeCollection rangeParams)
        {
            List<IMinMaxRange> rangeLimits = new List<IMinMaxRange>();
            if (rangeParams != null)
            {
                foreach (IRange range in rangeParams.Ranges)
                {
                    // Skip empty and null ranges
                    if (range != null && range.Start != range.End)
                    {
                        // Convert minutes to milliseconds
                        IMinMaxRange rteRange = new MinMaxRange(MILLISECONDS_PER_MINUTE * range.Start,
                                                                MILLISECONDS_PER_MINUTE * range.End);
                        rangeLimits.Add(rteRange);
                    }
                }
            }
            return rangeLimits.ToArray(); // Empty array if no ranges
        }
        #endregion

        #region YScaleFactor() method
        /// <summary>
        /// Returns the factor Y is multiplied by before integration, and through yOffset the shift
        /// that lifts a negative minimum to zero. With evenForMs false, an IMSChromatogram gets 1
        /// and offset 0.
        /// </summary>
        private double YScaleFactor(IFXData fxData, bool negateY, bool evenForMs, out double yOffset)
        {
            yOffset = 0;
            // for total ion chrom return 1
            if (!evenForMs && fxData is IMSChromatogram)
                return 1.0;

            // Calculate for TIC(y-value = intensity of total chrom < 0.0)
            // or EIC(y-value = intensity of extracted ions chrom > 1.0E38)

            // Find y-range for given chromatogram
            IFXLimits limits = fxData.Limits;
            double yMin = limits.YMin;
            double yMax = limits.YMax;

            if (negateY)
            {
                yMin = -limits.YMax;
                yMax = -limits.YMin;
            }

            // Example: yMin -10 gives yOffset 10, so the lowest point reaches the integrator as 0.
            if (yMin < 0.0)
                yOffset = -yMin;

            // Picks the largest of 1e6, 1000 or 1 that keeps yMax times the factor within Int32,
            // the integrator's rounding range; for example yMax 1e5 gives about 21475, so the
            // factor is 1000.
            double scaleFactor = Int32.MaxValue / yMax;
            // A yMax of 0 makes the quotient positive infinity and selects 1e6; a negative yMax
            // gives a negative quotient and selects 1.
            if (scaleFactor > 1.0e6)
                return 1.0e6;
            if (scaleFactor > 1000.0)
                return 1000.0;
            return 1.0;
        }
        #endregion

        #region ConvertChromatogramToRTE() Method
        /// <summary>
        /// Builds the integrator buffer as X,Y pairs in even and odd slots, so n points need 2n
        /// values. X goes from minutes to milliseconds and Y becomes (sign × y + offset) × scale.
        /// Example: y 2.5, sign 1, offset 0, scale 1000 gives 2500.
        /// </summary>
        private RTEIntegrableData ConvertChromatogramToRTE(IFXData fxData, double sign, double yScaleFactor, double yOffset)
        {
            // The data must also implement IFXArrayStore to supply both arrays.
            IFXArrayStore arrayStore = fxData as IFXArrayStore;
            double[] xData = arrayStore.GetXArray();
            float[] yData = arrayStore.GetYArray();

            RTEIntegrableData rteData = new RTEIntegrableData(xData.Length * 2);
            for (int i = 0; i < xData.Length; i++)
            {
                rteData.PokeData(2 * i, xData[i] * MILLISECONDS_PER_MINUTE);
                double newY = (sign * yData[i] + yOffset) * yScaleFactor;
                rteData.PokeData(2 * i + 1, newY);
            }
            return rteData;
        }
        #endregion

        #region SetRTEParameters() Method
        /// <summary>
        /// Maps the integrator set and the area filter choice onto a fresh MSINT_PARAMS record for
        /// one pass.
        /// </summary>
        private MSINT_PARAMS SetRTEParameters(IPSetRTEIntegrator rteParams, IPSetPeakFilter filterParameters, double yScaleFactor)
        {
            MSINT_PARAMS msip = new MSINT_PARAMS();
            msip.bunch = (short)rteParams.DataPointSampling;
            // Smoothing is signalled by a negative bunch; sampling 3 with smoothing gives -3.
            if (rteParams.Smoothing)
                msip.bunch = (short)-msip.bunch;

            msip.digital_filter = (byte)rteParams.DetectionFiltering;
            // The thresholds are relative: the finder compares each slope with a threshold times
            // the signal, so the scale factor cancels and is not applied to them.
            msip.start_dthresh = rteParams.StartThreshold;
            msip.stop_dthresh = rteParams.StopThreshold;
            msip.peak_location = (byte)rteParams.PeakLocation;
            msip.bline_reset = (short)rteParams.BaselineReset;
            msip.valley = rteParams.BaselineValley;
            msip.baseline_pref = (byte)rteParams.BaselinePreference;
            // Left at 1 because ConvertChromatogramToRTE has already multiplied Y by yScaleFactor.
            msip.scale_factor = 1.0;
            // Matches the where buffer size passed to int_VCmd.
            msip.max_peaks = RTEIntAlgorithm.MSINT_RSLT_SIZE;

            // Abs filter => percent_thresh == 0 & use area_threshold 
            if (filterParameters.FilterTypeIsEnabled(PeakFilterType.Area))
            {
                msip.percent_thresh = '\0';
                msip.area_threshold = filterParameters.PeakAreaAbsThreshold;
            }
            else // Relative filter => percent_thresh == 1 & area_threshold == 0
            {
                msip.percent_thresh = '\u0001';
                msip.area_threshold = 0;
            }
            return msip;
        }
        #endregion

        #region IsRTEPeakInRange
        /// <summary>
        /// Accepts a peak when no ranges are given, or when its apex time s_max falls within any
        /// range, ends included; apex 90000 ms passes the range 60000 to 120000.
        /// </summary>
        private static bool IsRTEPeakInRange(WhereBuffer where, IMinMaxRange[] rangeLimits)
        {
            bool isInRange = true;
            if (rangeLimits.Length > 0)
            {
                isInRange = false;
                foreach (IMinMaxRange range in rangeLimits)
                {
                    if (where.s_max >= range.Start && where.s_max <= range.End)
                    {
                        isInRange = true;
                        break;
                    }
                }
            }
            return isInRange;
        }
        #endregion

        #region ConvertRTEPeakToQuant() Method
        // Converts RTE Peak to Quant Peak - but keeps the baseline in the Y units of the original data
        private static IChromPeak ConvertRTEPeakToQuant(WhereBuffer where, IXYStore xyStore, double yScaleFactor)
        {
            IChromPeak ipk = new QuantChromPeak();
            // Times go back from milliseconds to minutes: s_start 60000 and s_stop 90000 give
            // StartX 1, EndX 1.5 and Width 0.5.
            ipk.CenterX = where.s_max * MINUTES_PER_MILLISECOND;
            ipk.StartX = where.s_start * MINUTES_PER_MILLISECOND;
            ipk.EndX = where.s_stop * MINUTES_PER_MILLISECOND;
            ipk.Width = (where.s_stop - where.s_start) * MINUTES_PER_MILLISECOND;
            ipk.StartIndex = where.first_scan;
            ipk.EndIndex = where.last_scan;
            // Area and height undo only the scale factor.
            ipk.Area = where.s_corr / yScaleFactor;
            ipk.Height = where.s_pkht / yScaleFactor;
            // MaxY, StartY and EndY are read from the data store by scan index, so they are in the
            // data's own Y units.
            ipk.MaxY = xyStore.GetY(where.max_scan);
            ipk.StartY = xyStore.GetY(where.first_scan);
            ipk.EndY = xyStore.GetY(where.last_scan);
            return ipk;
        }
        #endregion

        #region Debugging Code
        /// <summary>
        /// Writes value as UTF-8 bytes; GetBytes emits no byte-order mark even though the encoding
        /// is created with one.
        /// </summary>
        private static void AddText(FileStream fs, string value)
        {
            UTF8Encoding encoding = new UTF8Encoding(true);
            byte[] info = encoding.GetBytes(value);
            fs.Write(info, 0, info.Length);
        }
        /// <summary>
        /// Writes one CSV row per data point with the index, X, X times scaleFactor and Y, deleting
        /// any earlier file first.
        /// </summary>
        private void DumpInputData(IFXData fxData, double scaleFactor)
        {
            IXYStore xyStore = fxData.XYStore;
            string path = @"D:/Temp/RTEIn.csv";
            if (File.Exists(path))
                File.Delete(path);
            using (FileStream fs = File.Create(path))
            {
                AddText(fs, "point, X, ScaledX, Y\r\n");
                for (int i = 0; i < fxData.Limits.Count; i++)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("{0}, {1}, {2}, {3}\r\n", i,
                        xyStore.GetX(i), xyStore.GetX(i) * scaleFactor, xyStore.GetY(i));
                    AddText(fs, sb.ToString());
                }
            }
        }
        /// <summary>
        /// Writes each MSINT_PARAMS field as a name, value row, replacing any earlier file.
        /// </summary>
        private void DumpRTEParameters(MSINT_PARAMS msip)
        {
            string path = @"D:/Temp/RTEParms.csv";
            if (File.Exists(path))
                File.Delete(path);
            using (FileStream fs = File.Create(path))
            {
                AddText(fs, "Parameter, Value\r\n");
                AddText(fs, "area_threshold, " + msip.area_threshold.ToString() + "\r\n");
                AddText(fs, "baseline_pref, " + msip.baseline_pref.ToString() + "\r\n");
                AddText(fs, "bline_reset, " + msip.bline_reset.ToString() + "\r\n");
                AddText(fs, "bunch, " + msip.bunch.ToString() + "\r\n");
                AddText(fs, "digital_filter, " + msip.digital_filter.ToString() + "\r\n");
                AddText(fs, "max_peaks, " + msip.max_peaks.ToString() + "\r\n");
                AddText(fs, "peak_location, " + msip.peak_location.ToString() + "\r\n");
                AddText(fs, "percent_thresh, " + msip.percent_thresh.ToString() + "\r\n");
                AddText(fs, "scale_factor, " + msip.scale_factor.ToString() + "\r\n");
                AddText(fs, "start_dthresh, " + msip.start_dthresh.ToString() + "\r\n");
                AddText(fs, "stop_dthresh, " + msip.stop_dthresh.ToString() + "\r\n");
                AddText(fs, "valley, " + msip.valley.ToString() + "\r\n");
            }
        }
        /// <summary>
        /// Writes the first newPeaks where entries, adding s_max and s_start divided by scaleFactor
        /// beside the raw values.
        /// </summary>
        private void DumpRTEResults(WhereBuffer[] where, int newPeaks, double scaleFactor)
        {
            string path = @"D:/Temp/RteOut.csv";
            if (File.Exists(path))
                File.Delete(path);
            using (FileStream fs = File.Create(path))
            {
                AddText(fs, "I, StartIndex, ApexIndex, EndIndex, Area, , CenterX, , StartX\r\n");
                AddText(fs, "peak, first_scan, max_scan, last_scan, s_corr, s_max, scaled s_max, s_start, scaled s_start\r\n");
                for (int i = 0; i < newPeaks; i++)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("{0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}\r\n", i,
                        where[i].first_scan, where[i].max_scan, where[i].last_scan, where[i].s_corr,
                        where[i].s_max, where[i].s_max / scaleFactor,
                        where[i].s_start, where[i].s_start / scaleFactor);
                    AddText(fs, sb.ToString());
                }
            }
        }
        #endregion
    }
}
