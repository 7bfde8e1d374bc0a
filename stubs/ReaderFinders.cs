// Stand-ins for the data-file reader's own MS/MS and MS peak finders (GcMsIntFlatBase,
// LcMsMsIntFlatBase, OriginalMsMsInt, GcMsIntCurvedBase, LcMsMsIntCurvedBase), which the
// integrators swap in for chromatograms that are not Quant data. Each runs the same engine method
// as its Quant twin on the chromatogram's store arrays and returns a ChromPeakList<MsMsChromPeak>.
using System;
using System.Collections.Generic;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative.MsTransformData
{
    public abstract class ReaderMsMsIntBase : IFindPeaks
    {
        protected abstract void Run(MsMsIntQqQuantitation engine, ref double[,] data, ref MsMsIntPeak[] peaks,
            ref MsMsIntSummary summary, ref MsMsIntSpike[] spikes, ref SordidError error);

        void IFindPeaks.FindPeaks(IFXData fxData, IFindPeaksParameters parameters, out IPeakList peakList)
        {
            IFXArrayStore store = (IFXArrayStore)fxData.XYStore;
            double[] x = store.GetXArray();
            float[] y = store.GetYArray();
            double[,] data = new double[x.Length + 1, 2];
            data[0, 0] = data[0, 1] = x.Length;
            for (int i = 0; i < x.Length; i++)
            {
                data[i + 1, 0] = x[i];
                data[i + 1, 1] = y[i];
            }
            MsMsIntPeak[] peaks = null;
            MsMsIntSpike[] spikes = null;
            MsMsIntSummary summary = new MsMsIntSummary();
            SordidError error = SordidError.EVERYTHING_OKAY;
            Run(new MsMsIntQqQuantitation(), ref data, ref peaks, ref summary, ref spikes, ref error);

            ChromPeakList<MsMsChromPeak> list = new ChromPeakList<MsMsChromPeak>();
            string message;
            list.LastError = (int)QuantMsMsIntBase.TranslateErrorMessage(error, summary.messages, x.Length, out message);
            list.LastErrorMessage = message;
            list.BaselineOffset = summary.bl;
            list.BaselineStdDev = summary.sd;
            FindPeaksMsMsChromParameters msmsParameters = parameters as FindPeaksMsMsChromParameters;
            foreach (MsMsIntPeak inner in peaks)
            {
                if (msmsParameters != null && !InRanges(inner.retentiontime, msmsParameters.TimeRangeRestrictions))
                    continue;
                IMsMsChromPeak p = new MsMsChromPeak();
                p.StartIndex = inner.earliestloc - 1;
                p.EndIndex = inner.latestloc - 1;
                p.CenterX = inner.retentiontime;
                p.StartX = inner.startingtime;
                p.EndX = inner.endingtime;
                p.MaxY = inner.maxht + inner.signal_offset;
                p.StartY = inner.earliestht + inner.signal_offset;
                p.EndY = inner.latestht + inner.signal_offset;
                p.Height = inner.correctedht;
                p.Area = inner.posarea - inner.negarea;
                p.Width = inner.interpolated_width_at_half_height;
                double pointsPerTime = (p.EndIndex - p.StartIndex) / (p.EndX - p.StartX);
                p.BaselineCoefficients = new double[] {
                    inner.fitintercept + inner.signal_offset + inner.fitslope * p.StartIndex,
                    inner.fitslope * pointsPerTime };
                p.PeakStatus = inner.judgement == MsMsIntJudgement.NORMAL ? PeakStatus.Normal : PeakStatus.Conditional;
                list.Add(p);
            }
            if (parameters != null && parameters.PeakFilterParameters != null)
                list.FilterPeaks(parameters.PeakFilterParameters);
            peakList = list;
        }

        private static bool InRanges(double time, IPSetRangeCollection ranges)
        {
            if (ranges == null || ranges.Ranges.IsEmpty())
                return true;
            foreach (IRange range in ranges.Ranges)
                if (range.Start != range.End && time >= range.Start && time <= range.End)
                    return true;
            return false;
        }

        bool IFindPeaks.SupportsManualPeakFinding
        {
            get { return false; }
        }

        IPeak IFindPeaks.ManualPeak(IFXData fxData, IFindPeaksParameters parameters, ref IPeakList peakList)
        {
            throw new NotSupportedException("The reader's MS/MS finders do not integrate manual peaks");
        }
    }

    public class GcMsIntFlatBase : ReaderMsMsIntBase
    {
        protected override void Run(MsMsIntQqQuantitation engine, ref double[,] data, ref MsMsIntPeak[] peaks,
            ref MsMsIntSummary summary, ref MsMsIntSpike[] spikes, ref SordidError error)
        {
            string path = null;
            double ventStart = 0, ventEnd = 0;
            bool isAlt = true, isScan = false;
            engine.GcMsInt(ref data, ref peaks, ref summary, ref path, ref spikes, ref ventStart, ref ventEnd, ref isAlt, ref isScan, ref error);
        }
    }

    public class LcMsMsIntFlatBase : ReaderMsMsIntBase
    {
        protected override void Run(MsMsIntQqQuantitation engine, ref double[,] data, ref MsMsIntPeak[] peaks,
            ref MsMsIntSummary summary, ref MsMsIntSpike[] spikes, ref SordidError error)
        {
            string path = null;
            engine.MsMsInt(ref data, ref peaks, ref summary, ref path, ref spikes, ref error);
        }
    }

    public class OriginalMsMsInt : ReaderMsMsIntBase
    {
        protected override void Run(MsMsIntQqQuantitation engine, ref double[,] data, ref MsMsIntPeak[] peaks,
            ref MsMsIntSummary summary, ref MsMsIntSpike[] spikes, ref SordidError error)
        {
            string path = null;
            engine.DiscreditedVestigialInt(ref data, ref peaks, ref summary, ref path, ref spikes, ref error);
        }
    }
}

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    using Agilent.MassSpectrometry.DataAnalysis.Quantitative.MsTransformData;

    public class GcMsIntCurvedBase : ReaderMsMsIntBase
    {
        protected override void Run(MsMsIntQqQuantitation engine, ref double[,] data, ref MsMsIntPeak[] peaks,
            ref MsMsIntSummary summary, ref MsMsIntSpike[] spikes, ref SordidError error)
        {
            string path = null;
            double ventStart = 0, ventEnd = 0;
            bool isAlt = true, isScan = false;
            engine.GCMsBase(ref data, ref peaks, ref summary, ref path, ref spikes, ref ventStart, ref ventEnd, ref isAlt, ref isScan, ref error);
        }
    }

    public class LcMsMsIntCurvedBase : ReaderMsMsIntBase
    {
        protected override void Run(MsMsIntQqQuantitation engine, ref double[,] data, ref MsMsIntPeak[] peaks,
            ref MsMsIntSummary summary, ref MsMsIntSpike[] spikes, ref SordidError error)
        {
            string path = null;
            engine.MsMsBase(ref data, ref peaks, ref summary, ref path, ref spikes, ref error);
        }
    }
}
