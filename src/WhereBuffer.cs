using System;
using System.Globalization;

namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// Where buffer - associated with digital filter information.
    /// </summary>
    public struct WhereBuffer
    {
        /// <summary>
        /// Index of leading edge of peak.
        /// </summary>
        public int s_start;
        /// <summary>
        /// Index of apex of peak.
        /// </summary>
        public int s_max;
        /// <summary>
        /// Index of trailing edge of peak.
        /// </summary>
        public int s_stop;
        /// <summary>
        /// Raw area of peak.
        /// </summary>
        public double s_raw;
        /// <summary>
        /// Corrected area of peak.
        /// </summary>
        public double s_corr;
        /// <summary>
        /// Area under peak.
        /// </summary>
        public double s_trap;
        /// <summary>
        /// Baseline area of peak.
        /// </summary>
        public double s_bl_d;
        /// <summary>
        /// Peak height.
        /// </summary>
        public double s_pkht;
        /// <summary>
        /// Leading edge peak type detected by digital filter.
        /// </summary>
        public char lType;
        /// <summary>
        /// Trailing edge peak type detected by digital filter.
        /// </summary>
        public char rType;
        /// <summary>
        /// First good scan.
        /// </summary>
        public ushort first_scan;
        /// <summary>
        /// Last good scan.
        /// </summary>
        public ushort max_scan;
        /// <summary>
        /// Last scan.
        /// </summary>
        public ushort last_scan;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="dummy">Unused integer.</param>
        public WhereBuffer(int dummy)
        {
            // A struct constructor must assign every field; the argument exists only because the
            // C# versions for .NET Framework do not allow a parameterless struct constructor.
            this.s_start = 0;
            this.s_max = 0;
            this.s_stop = 0;
            this.s_raw = 0.0;
            this.s_corr = 0.0;
            this.s_trap = 0.0;
            this.s_bl_d = 0.0;
            this.s_pkht = 0.0;
            this.lType = '\0';
            this.rType = '\0';
            this.first_scan = 0;
            this.max_scan = 0;
            this.last_scan = 0;
        }

        /// <summary>
        /// Increase peak stop point by given amount.
        /// </summary>
        /// <param name="a">Number of points to increase peak by.</param>
        public void IncreaseStop(int a)
        {
            // No bounds check: a negative value moves the stop backward, and nothing keeps s_stop
            // at or after s_max.
            this.s_stop += a;
        }

        /// <summary>
        /// Returns a string containing relevant debug/rich information about this object (for
        /// the Broad Audience).
        /// </summary>
        /// <returns>The Description.</returns>
        public override string ToString()
        {
            string results;
            // Uses CurrentUICulture, so decimal separators follow the UI language; the text is not
            // meant to be parsed back. The char and scan fields are left out.
            results = s_start.ToString(CultureInfo.CurrentUICulture) + " " +
                      s_max.ToString(CultureInfo.CurrentUICulture) + " " +
                      s_stop.ToString(CultureInfo.CurrentUICulture) + " " +
                      s_raw.ToString(CultureInfo.CurrentUICulture) + " " +
                      s_corr.ToString(CultureInfo.CurrentUICulture) + " " +
                      s_trap.ToString(CultureInfo.CurrentUICulture) + " " +
                      s_bl_d.ToString(CultureInfo.CurrentUICulture) + " " +
                      s_pkht.ToString(CultureInfo.CurrentUICulture);
            return results;
        }
    }
}
