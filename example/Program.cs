/*
 * Reads a two-column CSV into parallel time and intensity arrays and builds a chromatogram from
 * them. It then finds peaks with the chosen integrator and, if asked, adds one manual peak. It
 * attaches the resulting list to the chromatogram, computes signal-to-noise and prints one table
 * row per peak, followed by any last error the list reports.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;

// Reads a CSV of time (minutes), intensity; finds its peaks with the integrator named on the
// command line, or integrates one window: Example <file.csv> [IntegratorType] [--manual x1 y1 x2 y2]
class Program
{
    static int Main(string[] args)
    {
        // With no file argument the program prints the usage line and exits with code 1; every
        // other path exits with 0.
        if (args.Length < 1)
        {
            Console.WriteLine("usage: Example <file.csv> [IntegratorType] [--manual x1 y1 x2 y2]");
            return 1;
        }
        List<double> x = new List<double>();
        List<float> y = new List<float>();
        // A line is skipped when it has fewer than two fields or its first field is not a number,
        // as with a "time,intensity" header. A non-numeric second field makes float.Parse throw
        // instead.
        foreach (string line in File.ReadAllLines(args[0]))
        {
            string[] parts = line.Split(',');
            double t;
            if (parts.Length < 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out t))
                continue;
            x.Add(t);
            y.Add(float.Parse(parts[1], CultureInfo.InvariantCulture));
        }
        // x and y always have the same length here, because each kept line adds to both lists
        // together.
        QuantChromatogram chromatogram = new QuantChromatogram(x.ToArray(), y.ToArray());
        // The second argument names the integrator unless it starts with "--", so "Example f.csv
        // --manual 1 0 2 0" uses General. Enum.Parse is case-sensitive and throws on an unknown
        // name.
        IntegratorType type = args.Length > 1 && !args[1].StartsWith("--")
            ? (IntegratorType)Enum.Parse(typeof(IntegratorType), args[1]) : IntegratorType.General;
        IIntegrator integrator = IntegratorFactory.GetIntegrator(type);

        IChromPeakList peaks = integrator.FindPeaks(chromatogram);
        // "--manual" may appear anywhere in the arguments. The four values after it are read, and
        // fewer than four throws IndexOutOfRangeException.
        int manual = Array.IndexOf(args, "--manual");
        if (manual >= 0)
        {
            double[] v = new double[4];
            for (int i = 0; i < 4; i++)
                v[i] = double.Parse(args[manual + 1 + i], CultureInfo.InvariantCulture);
            // The list is passed by ref, so whatever list ManualIntegrate leaves in peaks is the
            // one that later gets signal-to-noise values and is printed.
            IChromPeak peak = integrator.ManualIntegrate(chromatogram, v[0], v[1], v[2], v[3], ref peaks);
            Console.WriteLine("Manual peak ({0}):", type);
            Print(new IChromPeak[] { peak });
        }

        // The signal-to-noise step receives only the chromatogram, so the peak list is attached
        // first.
        chromatogram.PeakList = peaks;
        // The noise is measured as root mean square, and 5.0 is the multiplier applied to it.
        SNRCalculator.ComputeSignalToNoise(chromatogram, SNRCalculator.GetNoiseRegions(chromatogram), NoiseType.RootMeanSquare, 5.0);
        Console.WriteLine("{0} peaks ({1}):", peaks.Count, type);
        List<IChromPeak> list = new List<IChromPeak>();
        // The list enumerates IPeak, so each item is cast to IChromPeak for Print. A peak of any
        // other type throws InvalidCastException.
        foreach (IPeak p in peaks) list.Add((IChromPeak)p);
        Print(list);
        // IPeakList does not derive from ILastOperation, so this cast is checked only at run time.
        string error = ((ILastOperation)peaks).LastErrorMessage;
        if (!string.IsNullOrEmpty(error))
            Console.WriteLine("Last error: " + error);
        return 0;
    }

    /// <summary>
    /// The header field widths match the row format, so the columns line up. The invariant culture
    /// keeps "." as the decimal mark.
    /// </summary>
    static void Print(IEnumerable<IChromPeak> peaks)
    {
        Console.WriteLine("{0,8} {1,8} {2,8} {3,10} {4,12} {5,7} {6,9} {7,8}", "start", "apex", "end", "height", "area", "fwhm", "symmetry", "s/n");
        foreach (IChromPeak p in peaks)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0,8:F3} {1,8:F3} {2,8:F3} {3,10:F1} {4,12:F2} {5,7:F4} {6,9:F3} {7,8:F1}",
                p.StartX, p.CenterX, p.EndX, p.Height, p.Area, p.FullWidthAtHalfMaximum, p.Symmetry, p.SignalToNoise));
        }
    }
}
