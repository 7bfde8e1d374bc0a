/*
 * Turns an IntegratorType, or the integrator name stored on a method's compound row, into a new
 * IIntegrator. The plain overload builds an integrator with no row and throws on a type it does
 * not list. The row overloads pass the compound or qualifier row to the integrator's constructor
 * and fall back to GeneralIntegrator for any type they don't list. A qualifier row uses the
 * integrator of its parent compound, read through the data set's relation. GeneralIntegrator pairs
 * the base Integrator with a QuantFindPeaksGeneralChrom finder and one static PSetRTEIntegrator
 * that every instance shares.
 */
using System;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Members are matched by name against the text in the compound table's Integrator column, so
    /// renaming one makes existing rows with the old name fail to parse.
    /// </summary>
    public enum IntegratorType
    {
        General,
        Agile,
        Genie,
        Claire,
        MsIntegrator,
        GenieIntegrator_GC,
        GenieIntegrator_LC,
        ConfirmingIonIntegrator_GC,
        ConfirmingIonIntegrator_LC,
        OriginalConfirmingIonIntegrator
    }

    /// <summary>
    /// Creates a new integrator of the requested type, plain or for a method row.
    /// </summary>
    public static class IntegratorFactory
    {
        public static IIntegrator GetIntegrator(IntegratorType type)
        {
            // Every call builds a new instance, so callers never share an integrator through this
            // method; General and MsIntegrator both yield a GeneralIntegrator.
            switch (type)
            {
                case IntegratorType.Agile: return new AgileIntegrator();
                case IntegratorType.General: return new GeneralIntegrator();
                case IntegratorType.Genie: return new GenieIntegrator();
                case IntegratorType.Claire: return new ClaireIntegrator();
                case IntegratorType.ConfirmingIonIntegrator_GC: return new MsMsIntegrator_GC();
                case IntegratorType.ConfirmingIonIntegrator_LC: return new MsMsIntegrator_LC();
                case IntegratorType.OriginalConfirmingIonIntegrator: return new MsMsIntegrator();
                case IntegratorType.GenieIntegrator_GC: return new MsIntegrator_GC();
                case IntegratorType.GenieIntegrator_LC: return new MsIntegrator_LC();
                // Manual MS integration needs a finder that takes FindPeaksManualGeneralChromParameters.
                case IntegratorType.MsIntegrator: return new GeneralIntegrator();
                // Only values outside the declared members reach this, for example a cast such as
                // (IntegratorType)99.
                default: throw new ArgumentException("Unknown integrator type: " + type);
            }
        }

        public static IIntegrator GetIntegrator(QuantitationDataSet.TargetCompoundRow compoundRow)
        {
            // Unlike the plain overload, nothing throws here once the type is parsed: General,
            // MsIntegrator and any undefined number all land on the default GeneralIntegrator
            // built with the row.
            switch (GetIntegratorType(compoundRow))
            {
                case IntegratorType.Agile: return new AgileIntegrator(compoundRow);
                case IntegratorType.Genie: return new GenieIntegrator(compoundRow);
                case IntegratorType.Claire: return new ClaireIntegrator(compoundRow);
                case IntegratorType.ConfirmingIonIntegrator_GC: return new MsMsIntegrator_GC(compoundRow);
                case IntegratorType.ConfirmingIonIntegrator_LC: return new MsMsIntegrator_LC(compoundRow);
                case IntegratorType.OriginalConfirmingIonIntegrator: return new MsMsIntegrator(compoundRow);
                case IntegratorType.GenieIntegrator_GC: return new MsIntegrator_GC(compoundRow);
                case IntegratorType.GenieIntegrator_LC: return new MsIntegrator_LC(compoundRow);
                default: return new GeneralIntegrator(compoundRow);
            }
        }

        public static IIntegrator GetIntegrator(QuantitationDataSet.TargetQualifierRow qualifierRow)
        {
            // The type comes from the parent compound, so a compound and its qualifiers always get
            // the same kind of integrator. A qualifier with no parent row, such as one with a
            // DBNull CompoundID, gives null here and fails with a NullReferenceException inside
            // GetIntegratorType.
            switch (GetIntegratorType(qualifierRow.TargetCompoundRowParent))
            {
                case IntegratorType.Agile: return new AgileIntegrator(qualifierRow);
                case IntegratorType.Genie: return new GenieIntegrator(qualifierRow);
                case IntegratorType.Claire: return new ClaireIntegrator(qualifierRow);
                case IntegratorType.ConfirmingIonIntegrator_GC: return new MsMsIntegrator_GC(qualifierRow);
                case IntegratorType.ConfirmingIonIntegrator_LC: return new MsMsIntegrator_LC(qualifierRow);
                case IntegratorType.OriginalConfirmingIonIntegrator: return new MsMsIntegrator(qualifierRow);
                case IntegratorType.GenieIntegrator_GC: return new MsIntegrator_GC(qualifierRow);
                case IntegratorType.GenieIntegrator_LC: return new MsIntegrator_LC(qualifierRow);
                default: return new GeneralIntegrator(qualifierRow);
            }
        }

        /// <summary>
        /// The compound's integrator name, or the configured default when the row has none.
        /// </summary>
        private static IntegratorType GetIntegratorType(QuantitationDataSet.TargetCompoundRow compoundRow)
        {
            // A row whose Integrator column is DBNull gets the default held on Integrator instead
            // of a parse failure.
            if (compoundRow.IsIntegratorNull())
                return Integrator.DefaultIntegratorType;
            // Enum.Parse is case-sensitive here: "Genie" gives IntegratorType.Genie, while "genie"
            // or a name not in the enum throws ArgumentException. A numeric string such as "2"
            // also parses, giving Genie by its position.
            return (IntegratorType)Enum.Parse(typeof(IntegratorType), compoundRow.Integrator);
        }
    }

    /// <summary>
    /// IntegratorType.General integrator: the RTE algorithm through QuantFindPeaksGeneralChrom.
    /// </summary>
    public class GeneralIntegrator : Integrator
    {
        /// <summary>
        /// Default RTE settings: every point used (sampling 1), no smoothing, the 9-point detection
        /// filter (3), start and stop thresholds of 0.05 and 0.025 (relative to the signal), peak location
        /// by apex (0), baseline reset after 6 points (0), valley ratio 100 percent (0), drop-line
        /// baseline (0).
        /// </summary>
        internal static IPSetRTEIntegrator sDefaultRTEParams = new PSetRTEIntegrator();

        /// <summary>
        /// Each instance gets its own finder object; only the RTE settings are shared.
        /// </summary>
        public GeneralIntegrator() : base(new QuantFindPeaksGeneralChrom())
        {
        }

        internal GeneralIntegrator(QuantitationDataSet.TargetCompoundRow compoundRow)
            : base(new QuantFindPeaksGeneralChrom(), compoundRow)
        {
        }

        internal GeneralIntegrator(QuantitationDataSet.TargetQualifierRow qualifierRow)
            : base(new QuantFindPeaksGeneralChrom(), qualifierRow)
        {
        }

        /// <summary>
        /// Reports General even for integrators the factory created for
        /// IntegratorType.MsIntegrator.
        /// </summary>
        public override IntegratorType GetType()
        {
            return IntegratorType.General;
        }

        /// <summary>
        /// Returns the static set itself, not a copy, so a change made through it reaches every
        /// GeneralIntegrator in the process.
        /// </summary>
        public override IPSetPeakFind Parameters
        {
            get { return sDefaultRTEParams; }
        }

        /// <summary>
        /// Only the peak filter comes from the caller. The finder settings are always the shared
        /// static set, whether or not the integrator was built from a compound or qualifier row.
        /// </summary>
        protected override IFindPeaksParameters CreateFindPeaksParameters(IPSetPeakFilter peakFilterParams)
        {
            FindPeaksGeneralChromParameters findPeaksParams = new FindPeaksGeneralChromParameters();
            findPeaksParams.PeakFinderParameters = sDefaultRTEParams;
            findPeaksParams.PeakFilterParameters = peakFilterParams;
            return findPeaksParams;
        }
    }

    /// <summary>
    /// Properties not set in the constructor keep the C# defaults of 0 and false.
    /// </summary>
    public class PSetRTEIntegrator : IPSetRTEIntegrator
    {
        public PSetRTEIntegrator()
        {
            DataPointSampling = 1;
            DetectionFiltering = 3;
            StartThreshold = 0.05;
            StopThreshold = 0.025;
        }

        public int DataPointSampling { get; set; }
        public bool Smoothing { get; set; }
        public int DetectionFiltering { get; set; }
        public double StartThreshold { get; set; }
        public double StopThreshold { get; set; }
        public int PeakLocation { get; set; }
        public int BaselineReset { get; set; }
        public double BaselineValley { get; set; }
        public int BaselinePreference { get; set; }
    }
}
