using System;
using System.IO;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes
{
    /// <summary>
    /// Quant x/y data in minutes: the data object is its own store, so the finders can read its
    /// arrays directly.
    /// </summary>
    [Serializable]
    public class QuantXYData : FXArrayStore, IFXData
    {
        private DataDescription m_description;
        private IAcqMetaData m_acqMetaData = new AcquisitionMetaData();

        /// <summary>
        /// Without a source path the data is taken to come from the temporary folder.
        /// </summary>
        public QuantXYData(double[] x, float[] y, string sourcePath = null)
            : base(x, y)
        {
            m_description = new DataDescription(sourcePath ?? Path.GetTempPath());
        }

        public IFXStore XYStore { get { return this; } }
        public IDataDescription Description { get { return m_description; } }
        public IDataUnits DataUnits { get { return m_description; } }
        public IAcqMetaData AcquisitionMetaData { get { return m_acqMetaData; } }

        public void ConvertToXUnit(IConvertibleValueContainer valueContainer)
        {
            ((AcquisitionMetaData)m_acqMetaData).ConvertPeaksFromMinutes(valueContainer, DataUnits.XUnit);
        }
    }

    [Serializable]
    public class QuantChromFilter
    {
        public MSScanType MSScanTypeFilter { get; set; }
    }

    /// <summary>
    /// A chromatogram in minutes. Its peak list and noise result belong to one processing run and
    /// are not serialized with the data.
    /// </summary>
    [Serializable]
    public class QuantChromatogram : QuantXYData, IChromatogram
    {
        [NonSerialized]
        private IPeakList m_peakList;
        [NonSerialized]
        private INoiseResult m_noiseResult;
        private QuantChromFilter m_chromFilter = new QuantChromFilter();

        public QuantChromatogram(double[] x, float[] y, string sourcePath = null)
            : base(x, y, sourcePath)
        {
        }

        public QuantChromFilter ChromFilter { get { return m_chromFilter; } }

        public IPeakList PeakList
        {
            get { return m_peakList; }
            set { m_peakList = value; }
        }

        public INoiseResult NoiseResult
        {
            get { return m_noiseResult; }
            set { m_noiseResult = value; }
        }
    }

    [Serializable]
    public class QuantMSChromatogram : QuantChromatogram, IMSChromatogram
    {
        public QuantMSChromatogram(double[] x, float[] y, string sourcePath = null)
            : base(x, y, sourcePath)
        {
        }
    }

    /// <summary>
    /// A mass spectrum: x is m/z, y the abundance; a centroid spectrum holds one point per peak.
    /// </summary>
    [Serializable]
    public class QuantMassSpectrum : QuantXYData, IMassSpectrum
    {
        public QuantMassSpectrum(double[] x, float[] y, bool isProfile)
            : base(x, y)
        {
            IsProfile = isProfile;
        }

        public bool IsProfile { get; private set; }
    }

    /// <summary>
    /// Noise of a chromatogram as the signal-to-noise calculation found it.
    /// </summary>
    public class NoiseResult : INoiseResult
    {
        public double NoiseMultiplier { get; set; }
        public RangeCollection NoiseRegions { get; set; }
        public NoiseType NoiseType { get; set; }
        public double NoiseValue { get; set; }
    }

    /// <summary>
    /// Signal-to-noise parameters of Quant data; the same settings as the reader's set.
    /// </summary>
    public class QuantPSetSignalToNoise : PSetSignalToNoise
    {
    }

    public class XYMath : IXYMath
    {
        public void PeakToPeakNoise(float[] y, ref float noise)
        {
            float min = y[0], max = y[0];
            foreach (float v in y)
            {
                if (v < min) min = v;
                if (v > max) max = v;
            }
            noise = max - min;
        }

        /// <summary>
        /// Root mean square deviation from the mean.
        /// </summary>
        public void RootMeanSquareNoise(float[] y, ref float noise)
        {
            double mean = 0;
            foreach (float v in y) mean += v;
            mean /= y.Length;
            double sum = 0;
            foreach (float v in y) sum += (v - mean) * (v - mean);
            noise = (float)Math.Sqrt(sum / y.Length);
        }

        /// <summary>
        /// Peak-to-peak noise after a least-squares straight line is taken away.
        /// </summary>
        public void PeakToPeakDriftNoise(double[] x, float[] y, ref float noise)
        {
            int n = x.Length;
            double sx = 0, sy = 0, sxx = 0, sxy = 0;
            for (int i = 0; i < n; i++)
            {
                sx += x[i]; sy += y[i]; sxx += x[i] * x[i]; sxy += x[i] * y[i];
            }
            double denominator = n * sxx - sx * sx;
            double slope = denominator == 0 ? 0 : (n * sxy - sx * sy) / denominator;
            double intercept = (sy - slope * sx) / n;
            float[] residuals = new float[n];
            for (int i = 0; i < n; i++)
                residuals[i] = (float)(y[i] - (intercept + slope * x[i]));
            PeakToPeakNoise(residuals, ref noise);
        }
    }
}
