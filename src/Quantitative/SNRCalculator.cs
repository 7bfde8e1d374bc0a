/*
 * Computes signal-to-noise ratios for chromatogram peaks. ComputeSignalToNoise picks a calculator
 * by chromatogram type, fills in the noise regions, noise type and multiplier, and runs it. For
 * QuantXYData, the points in each noise region are extracted and given a noise value. Those values
 * are merged into one noise figure, and each QuantChromPeak gets its height divided by that
 * figure. The NoiseResult is stored on the chromatogram. GetNoiseRegions and AddNoiseRegion build
 * the region list from the gaps between peaks.
 */
using System;
using System.Collections.Generic;

using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;

using CTrace = System.Diagnostics.Trace;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class SNRCalculator : ISignalToNoise
    {
        // Category ID for trace statements called within this class.
        private const string CatBase = "SNRCalculator";
        private const string CatInfo = "[INFO] " + CatBase;
        private const string CatError = "[ERROR] " + CatBase;
        private const string CatWarning = "[WARNING] " + CatBase;
        /// <summary>
        /// Shared by every call that takes the non-QuantXYData path; each such call overwrites its
        /// three settings before use.
        /// </summary>
        private static IPSetSignalToNoise archerSNRParams = new PSetSignalToNoise();

        public static void ComputeSignalToNoise(IChromatogram chromatogram, RangeCollection noiseRegions, NoiseType noiseType, double noiseMultiplier)
        {
            QuantXYData quantXYData = chromatogram as QuantXYData;
            IPSetSignalToNoise snrParams;
            ISignalToNoise snrCalc;

            // QuantXYData gets fresh parameters and this class's calculator; any other
            // chromatogram goes to SignalToNoise with the shared parameter set.
            if (quantXYData != null)
            {
                snrParams = new QuantPSetSignalToNoise();
                snrCalc = new SNRCalculator();
            }
            else
            {
                snrParams = archerSNRParams;
                snrCalc = new SignalToNoise();
            }

            snrParams.NoiseRegions = noiseRegions;    // SNR parameter.
            snrParams.NoiseTypeDefinition = noiseType;  // SNR parameter.
            snrParams.NoiseMultiplier = noiseMultiplier;    // SNR parameter.
            snrCalc.CalculateSignalToNoise(chromatogram, snrParams);
        }

        //
        // This method returns a set of valid noise regions for the chromatogram.
        // First, it goes through all the peaks of the chromatogram, and finds
        // the gaps between them that are wide enough for computing noise.
        // Next, it adds a single big noise region that covers the remainder of the chromatogram.
        //
        public static RangeCollection GetNoiseRegions(IChromatogram chrom)
        {
            RangeCollection noiseRegions = new RangeCollection();
            noiseRegions.DataValueType = Agilent.MassSpectrometry.DataAnalysis.DataValueType.MSResult;
            noiseRegions.DataUnit = Agilent.MassSpectrometry.DataAnalysis.DataUnit.Minutes;

            double minX = chrom.Limits.XMin;
            // Twice the average point spacing. Example: X from 0 to 10 with 100 points gives a
            // minimum gap of 0.2.
            double minNoiseRegionWidth = 2.0 * (chrom.Limits.XMax - minX) / chrom.Count;

            // Go through peak list to find valid noise regions.
            foreach (IChromPeak peak in chrom.PeakList)
            {
                // Peaks are taken in list order. Each gap runs from the previous peak's EndX, or
                // from XMin for the first peak, to this peak's StartX.
                if (peak.StartX - minX >= minNoiseRegionWidth)
                {
                    AddNoiseRegion(minX, peak.StartX, noiseRegions);
                }
                minX = peak.EndX;
            }
            // Add one big noise region that covers remainder of the chromatogram.
            AddNoiseRegion(minX, chrom.Limits.XMax, noiseRegions);
            return noiseRegions;
        }

        public static void AddNoiseRegion(double start, double end, RangeCollection noiseRegions)
        {
            // Reversed or zero-length ranges are skipped without notice.
            if (start < end)
            {
                MinMaxRange noiseRange = new MinMaxRange(start, end);
                noiseRange.DataValueType = Agilent.MassSpectrometry.DataAnalysis.DataValueType.MSResult;
                noiseRange.DataUnit = Agilent.MassSpectrometry.DataAnalysis.DataUnit.Minutes;
                noiseRegions.Add(noiseRange);
            }
        }


        #region ISignalToNoise Members

        void ISignalToNoise.CalculateNoise(IFXData data, IPSetSignalToNoise snrParameters)
        {
            throw new NotImplementedException();
        }

        void ISignalToNoise.CalculateSignalToNoise(IFXData data, IPSetSignalToNoise snrParameters, IFindPeaks peakFinder, IFindPeaksParameters peakFindParameters)
        {
            throw new NotImplementedException();
        }

        void ISignalToNoise.CalculateSignalToNoise(IFXData data, IPSetSignalToNoise snrParameters)
        {
            // Data that is not QuantXYData is left untouched.
            QuantXYData xyData = data as QuantXYData;

            if (xyData != null)
            {
                ComputeSNRQuant(xyData, snrParameters);
            }
        }

        /// <summary>
        /// Performs SNR calculation
        /// </summary>
        /// <param name="xyData"></param>
        private static void ComputeSNRQuant(QuantXYData xyData, IPSetSignalToNoise pset)
        {
            try
            {
                RangeCollection noiseRanges = pset.NoiseRegions;
                NoiseType noiseType = pset.NoiseTypeDefinition;
                double multiplier = pset.NoiseMultiplier;

                // Regions holding fewer than two points are skipped.
                const int MIN_NOISE_SAMPLE = 2;
                IXYMath xyMath = new XYMath();
                List<double> noiseList = new List<double>();

                // compute the noises in each noise region
                foreach (IRange range in noiseRanges)
                {
                    if (false == range.IsEmpty())
                    {
                        double[] noiseX = null;
                        float[] noiseY = null;
                        FindNoiseRegionArray(xyData.GetXArray(false), xyData.GetYArray(false), range.Start, range.End, out noiseX, out noiseY);
                        
                        if (noiseX.Length >= MIN_NOISE_SAMPLE)
                        {
                            float noise = 0;
                            switch (noiseType)
                            {
                                case NoiseType.PeakToPeak:
                                    xyMath.PeakToPeakNoise(noiseY, ref noise);
                                    break;
                                case NoiseType.RootMeanSquare:
                                    xyMath.RootMeanSquareNoise(noiseY, ref noise);
                                    break;
                                // Both drift types use the same routine; they differ only in how
                                // the region values are merged below.
                                case NoiseType.PeakToPeakDrift:
                                    xyMath.PeakToPeakDriftNoise(noiseX, noiseY, ref noise);
                                    break;
                                case NoiseType.FullPeakToPeak:
                                    xyMath.PeakToPeakDriftNoise(noiseX, noiseY, ref noise);
                                    break;
                                default:
                                    xyMath.PeakToPeakNoise(noiseY, ref noise);
                                    break;
                            }
                            noiseList.Add(noise);
                        }
                    }
                }

                // Use the average noise for full peak-to-peak, otherwise the largest found noise
                double maxNoise = 0;

                {
                    // Example: region noises of 2 and 4 give 3 for FullPeakToPeak and 4 for the
                    // other types.
                    if (noiseType == NoiseType.FullPeakToPeak)
                    {
                        if (noiseList.Count > 0)
                        {
                            for (int i = 0; i < noiseList.Count; i++)
                            {
                                maxNoise += noiseList[i];
                            }
                            maxNoise /= noiseList.Count;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < noiseList.Count; i++)
                        {
                            if (noiseList[i] > maxNoise)
                            {
                                maxNoise = noiseList[i];
                            }
                        }
                    }

                    // Only RMS noise is scaled; for the other types the multiplier is reset to 1,
                    // so the stored NoiseResult shows the factor actually applied. Example: an RMS
                    // noise of 3 with a multiplier of 5 gives 15.
                    if (noiseType == NoiseType.RootMeanSquare)
                    {
                        maxNoise *= multiplier;
                    }
                    else
                    {
                        multiplier = 1.0;
                    }

                    NoiseResult noiseResult = new NoiseResult();
                    noiseResult.NoiseMultiplier = multiplier;
                    noiseResult.NoiseRegions = noiseRanges;
                    noiseResult.NoiseType = noiseType;
                    noiseResult.NoiseValue = maxNoise;

                    // Get signals and calculate signal-to-noise for each peak
                    IChromatogram chromatogram = xyData as IChromatogram;
                    chromatogram.NoiseResult = noiseResult;
                    if (null != chromatogram.PeakList)
                    {
                        foreach (IPeak peak in chromatogram.PeakList)
                        {
                            double peakMax = peak.Height;

                            // Peaks of other types are passed over and get no ratio.
                            QuantChromPeak quantPeak = peak as QuantChromPeak;
                            if (quantPeak != null)
                            {
                                if (0.0d == maxNoise)
                                {
                                    quantPeak.SetSignalToNoise(double.PositiveInfinity);
                                }
                                else
                                {
                                    // Example: a height of 300 over a noise of 15 gives a ratio of
                                    // 20.
                                    quantPeak.SetSignalToNoise(peakMax / maxNoise);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is only traced and nothing is rethrown, so peaks handled before the
                // failure keep their new ratios.
                CTrace.WriteLineIf(ts.TraceError, "Quant Signal-to-Noise calculation failed: " + ex.Message, CatError);
            }
        }
        //----------------------------------------------------------------------

        /// <summary>
        /// Extracts the data points whose X values lie within the noise region [min, max]
        /// and copies them into noiseX and noiseY.
        /// </summary>
        /// <param name="xArray"></param>
        /// <param name="yArray"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="noiseX"></param>
        /// <param name="noiseY"></param>
        private static void FindNoiseRegionArray(double[] xArray, float[] yArray, double min, double max, out double[] noiseX, out float[] noiseY)
        {
            // Half the input is only a starting capacity; the lists grow as needed.
            int lenHalf = xArray.Length >> 1;  // 1/2 of a full array's length.
            List<double> dblListX = new List<double>(lenHalf);
            List<float> fltListY = new List<float>(lenHalf);
            for (int idx = 0; idx < xArray.Length; ++idx)
            {
                double xVal = xArray[idx];

                // Keeps X in [min, max] inclusive and stops at the first X above max, which relies
                // on X ascending. Example: X values 1 to 5 with min 2 and max 4 yield 2, 3 and 4,
                // then stop at 5.
                if (min <= xVal)
                {
                    if (false == (max >= xVal))
                    {
                        break;
                    }
                    dblListX.Add(xVal);
                    fltListY.Add(yArray[idx]);
                }
            }
            noiseX = dblListX.ToArray();
            noiseY = fltListY.ToArray();
        }
        //----------------------------------------------------------------------
        #endregion
    }
}
