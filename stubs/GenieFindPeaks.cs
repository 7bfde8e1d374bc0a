// Stand-in for the outside Genie peak finder. A small working replacement written from its
// callers (GenieIntegrator and its parameter set): on Quant data it smooths over the peak width,
// keeps peaks whose rise passes the threshold and whose area passes the area reject, applies the
// timed events from their time on, and returns straight-baseline QuantChromPeaks.
using System;
using System.Collections.Generic;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class GenieFindPeaks : IFindPeaks
    {
        private class Settings
        {
            public double PeakWidth, Threshold, AreaReject;
            public bool IntegrationOn = true;
        }

        void IFindPeaks.FindPeaks(IFXData fxData, IFindPeaksParameters parameters, out IPeakList peakList)
        {
            QuantXYData data = fxData as QuantXYData;
            GenieFindPeaksParameters genieParameters = parameters as GenieFindPeaksParameters;
            if (data == null || genieParameters == null)
                throw new NotSupportedException("The Genie peak finder takes Quant data and GenieFindPeaksParameters");
            IPSetGenieIntegrator pset = genieParameters.Parameters;

            double[] x = data.GetXArray(false);
            double[] y = StandInPeakPicker.ToDouble(data.GetYArray(false));
            double scale = 1;
            if (pset.UseDataScaleFactor)
            {
                double max = 0;
                foreach (double v in y) max = Math.Max(max, Math.Abs(v));
                scale = max == 0 ? 1 : 1 / max;
            }
            double dt = x.Length > 1 ? (x[x.Length - 1] - x[0]) / (x.Length - 1) : 1;
            double[] s = StandInPeakPicker.Smooth(y, i => (int)Math.Round(At(pset, x[i]).PeakWidth / dt) | 1);

            QuantChromPeakList list = new QuantChromPeakList();
            foreach (PickedPeak p in StandInPeakPicker.Pick(x, s, 0, x.Length, i => At(pset, x[i]).Threshold / scale))
            {
                Settings settings = At(pset, x[p.Apex]);
                double slope = (y[p.End] - y[p.Start]) / (x[p.End] - x[p.Start]);
                double area = StandInPeakPicker.AreaAboveLine(x, y, p.Start, p.End, y[p.Start], y[p.End]);
                if (!settings.IntegrationOn || area * scale < settings.AreaReject)
                    continue;
                int apex = StandInPeakPicker.Apex(x, y, p.Start, p.End, y[p.Start], slope);
                IChromPeak peak = new QuantChromPeak();
                peak.StartIndex = p.Start;
                peak.EndIndex = p.End;
                peak.StartX = x[p.Start];
                peak.EndX = x[p.End];
                peak.CenterX = x[apex];
                peak.StartY = y[p.Start];
                peak.EndY = y[p.End];
                peak.MaxY = y[apex];
                peak.Height = y[apex] - (y[p.Start] + slope * (x[apex] - x[p.Start]));
                peak.Area = area;
                peak.Width = x[p.End] - x[p.Start];
                peak.BaselineCoefficients = new double[] { y[p.Start], slope };
                list.Add(peak);
            }
            ((IPeakHiding)list).FilterPeaks(genieParameters.PeakFilterParameters);
            peakList = list;
        }

        bool IFindPeaks.SupportsManualPeakFinding
        {
            get { return false; }
        }

        IPeak IFindPeaks.ManualPeak(IFXData fxData, IFindPeaksParameters parameters, ref IPeakList peakList)
        {
            throw new NotSupportedException("The Genie peak finder does not integrate manual peaks");
        }

        /// <summary>
        /// The settings in force at a time: the initial values changed by every event up to it.
        /// </summary>
        private static Settings At(IPSetGenieIntegrator pset, double time)
        {
            Settings settings = new Settings
            {
                PeakWidth = pset.InitialPeakWidth,
                Threshold = pset.InitialThreshold,
                AreaReject = pset.InitialAreaReject
            };
            foreach (IGenieTimedEvent te in pset.TimedEvents)
            {
                if (te.Time > time)
                    continue;
                switch (te.Code)
                {
                    case GenieTimedEventCode.PeakWidth: settings.PeakWidth = te.Value; break;
                    case GenieTimedEventCode.Threshold: settings.Threshold = te.Value; break;
                    case GenieTimedEventCode.AreaReject: settings.AreaReject = te.Value; break;
                    case GenieTimedEventCode.IntegrationOff: settings.IntegrationOn = false; break;
                    case GenieTimedEventCode.IntegrationOn: settings.IntegrationOn = true; break;
                }
            }
            return settings;
        }
    }
}
