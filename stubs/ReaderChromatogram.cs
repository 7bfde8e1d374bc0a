// Stand-in for a chromatogram as the data-file reader returns it: an FXDataBase that is an
// IMSChromatogram, with an IMSChromDescription and an FXArrayStore in minutes, so the code's
// non-Quant branches (reader-format finders and lists, SignalToNoise) can run.
using System;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    [Serializable]
    public class ReaderChromatogram : FXDataBase, IMSChromatogram, IMSChromDescription, IMSDetails
    {
        private FXArrayStore m_store;
        private DataDescription m_source;

        public ReaderChromatogram(double[] x, float[] y, MSScanType scanType, bool isCycleSummed)
        {
            m_store = new FXArrayStore(x, y);
            m_source = new DataDescription(System.IO.Path.GetTempPath());
            MSScanType = scanType;
            IsCycleSummed = isCycleSummed;
        }

        public override IFXStore XYStore { get { return m_store; } }
        public override IDataDescription Description { get { return this; } }
        public override IDataUnits DataUnits { get { return m_source; } }

        public IDataSource DataSource { get { return m_source; } }
        public IMSDetails MSDetails { get { return this; } }
        public bool IsCycleSummed { get; private set; }
        public MSScanType MSScanType { get; private set; }

        [field: NonSerialized]
        public IPeakList PeakList { get; set; }
        [field: NonSerialized]
        public INoiseResult NoiseResult { get; set; }
    }
}
