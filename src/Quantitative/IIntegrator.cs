/*
 * Declares an integrator contract: automatic peak finding on a chromatogram, manual integration
 * between two points that updates a passed peak list, and access to its finder and parameter sets.
 */
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public interface IIntegrator
    {
        IntegratorType GetType();
        IChromPeakList FindPeaks(IChromatogram chromatogram);
        IChromPeak ManualIntegrate(IChromatogram chromatogram, double xStart, double yStart, double xEnd, double yEnd, ref IChromPeakList peaklist);

        IFindPeaks PeakFinder { get; }
        IPSetPeakFind Parameters { get; }
        IPSetPeakFilter PeakFilters { get; }
    }
}
