/*
 * Reads the levels of the trace switch named IntegratorWrapper once, when the type is first used,
 * and exposes them as static error, warning, info and verbose flags.
 */
using System.Diagnostics;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative {
    class ts {
        const string TraceSwitchName = "IntegratorWrapper";

        static TraceSwitch traceSwitch 
            = new TraceSwitch(TraceSwitchName, TraceSwitchName+ " trace switch");   
        internal static bool TraceError {
            get { return traceError; }
        }
        internal static bool TraceWarning {
            get { return traceWarning; }
        }
        internal static bool TraceInfo {
            get { return traceInfo; }
        }
        internal static bool TraceVerbose {
            get { return traceVerbose; }
        }

        /// <summary>
        /// These initializers run in textual order after traceSwitch is built, so they see its
        /// configured level. Later changes to the switch are not reflected.
        /// </summary>
        static bool traceError = traceSwitch.TraceError;
        static bool traceWarning = traceSwitch.TraceWarning;
        static bool traceInfo = traceSwitch.TraceInfo;
        static bool traceVerbose = traceSwitch.TraceVerbose;
    }
}
