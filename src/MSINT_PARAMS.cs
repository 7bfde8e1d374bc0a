namespace Agilent.MassSpectrometry.DataAnalysis
{
    /// <summary>
    /// The msint params
    /// </summary>
    public class MSINT_PARAMS
    {
        /// <summary>
        /// The area threshold
        /// </summary>
        public double area_threshold;
        /// <summary>
        /// The start dthresh
        /// </summary>
        public double start_dthresh;
        /// <summary>
        /// The stop dthresh
        /// </summary>
        public double stop_dthresh;
        /// <summary>
        /// The valley
        /// </summary>
        public double valley;
        /// <summary>
        /// The max peaks
        /// </summary>
        public short max_peaks;
        /// <summary>
        /// The bunch
        /// </summary>
        public short bunch;
        /// <summary>
        /// The bline reset
        /// </summary>
        public short bline_reset;
        /// <summary>
        /// The percent thresh
        /// </summary>
        public char percent_thresh;
        /// <summary>
        /// The digital filter
        /// </summary>
        public byte digital_filter;
        /// <summary>
        /// The baseline pref
        /// </summary>
        public byte baseline_pref;
        /// <summary>
        /// The peak location
        /// </summary>
        public byte peak_location;
        /// <summary>
        /// The scale factor
        /// </summary>
        public double scale_factor;

        /// <summary>
        /// Initializes a new instance of the MSINT_PARAMS class.
        /// Constructor.
        /// </summary>
        public MSINT_PARAMS()
        {
            // Every field starts at zero, so a caller has to set each threshold and limit before
            // use.
            area_threshold = 0.0;
            start_dthresh = 0.0;
            stop_dthresh = 0.0;
            valley = 0.0;
            max_peaks = 0;
            bunch = 0;
            bline_reset = 0;
            // Starts as the null character, which is the same as the default for a char field.
            percent_thresh = '\0';
            digital_filter = 0;
            baseline_pref = 0;
            peak_location = 0;
            scale_factor = 0.0;
        }
    }
}
