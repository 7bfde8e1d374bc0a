/*
 * Holds one chromatographic peak and a list of peaks, exposing their values through
 * IChromPeak/IChromPeakList members and a ResultAttribute lookup. In QuantChromPeak, a static
 * table of attribute keys answers HasValueImpl, GetValue reads the matching field, and other
 * attributes go to QuantPeak. Baseline heights are not stored: they are evaluated from up to three
 * polynomial coefficients measured from StartX, so ConvertXAxisUnits rescales StartX and the
 * coefficients together. QuantChromPeakList reports only baseline offset and standard deviation
 * through the lookup, scans its peaks for the largest height and area, and keeps a last error code
 * and message that are set publicly and read through ILastOperation.
 */
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    #region Using Directives
    using Agilent.MassSpectrometry.DataAnalysis;
    using System;
    using System.Collections.Generic;
    #endregion

    #region class QuantChromPeak
    public class QuantChromPeak : QuantPeak, IChromPeak, IPeak, ICloneable, IConvertibleValueContainer, System.Runtime.Serialization.ISerializable
    {
        #region Member Data
        /// <summary>
        /// Only the keys matter: an attribute listed here is reported as present by HasValueImpl
        /// and read from a field or computed by GetValue.
        /// </summary>
        private static readonly Dictionary<ResultAttribute, bool> s_supportedAttributes;

        private double m_area;
        private double m_endX;
        private double m_endY;
        private double m_signalToNoise;
        private double m_startX;
        private double m_startY;
        private double m_symmetry;
        private double m_fullWidthHalfMaximum;
        private double m_width;
        /// <summary>
        /// Baseline polynomial in (x - StartX), lowest order first, with at most three terms. It is
        /// null until the BaselineCoefficients setter runs and is only ever replaced by copies, so
        /// no caller shares this array and in-place scaling stays private.
        /// </summary>
        private Double[] m_baselineCoefficients;

        #endregion

        #region Constructor | Destructors

        static QuantChromPeak()
        {
            s_supportedAttributes = new Dictionary<ResultAttribute, bool>();
            s_supportedAttributes.Add(ResultAttribute.Area, true);
            s_supportedAttributes.Add(ResultAttribute.EndBaselineY, true);
            s_supportedAttributes.Add(ResultAttribute.EndX, true);
            s_supportedAttributes.Add(ResultAttribute.EndY, true);
            s_supportedAttributes.Add(ResultAttribute.StartBaselineY, true);
            s_supportedAttributes.Add(ResultAttribute.StartX, true);
            s_supportedAttributes.Add(ResultAttribute.StartY, true);
            s_supportedAttributes.Add(ResultAttribute.Symmetry, true);
            s_supportedAttributes.Add(ResultAttribute.Width, true);
            s_supportedAttributes.Add(ResultAttribute.SignalToNoise, true);
        }
        #endregion

        #region Virtual Method Impl
        /// <summary>
        /// Attributes in the table are answered here without asking QuantPeak; any other attribute
        /// falls through to the base check, so the peak reports the union of both sets.
        /// </summary>
        protected override bool HasValueImpl(ResultAttribute attribute)
        {
            bool hasValue = s_supportedAttributes.ContainsKey(attribute);
            if (!hasValue)
                hasValue = base.HasValueImpl(attribute);

            return hasValue;
        }

        /// <summary>
        /// Returns each value boxed as a double; the two baseline Y attributes are computed from
        /// the coefficients on each call rather than stored, and unknown attributes go to
        /// QuantPeak.
        /// </summary>
        protected override object GetValue(ResultAttribute attribute)
        {
            switch (attribute)
            {
                case ResultAttribute.Area:
                    return m_area;

                case ResultAttribute.EndBaselineY:
                    // Goes through the interface property, so this attribute and
                    // IChromPeak.EndBaselineY give the same value.
                    return ((IChromPeak)this).EndBaselineY;

                case ResultAttribute.EndX:
                    return m_endX;

                case ResultAttribute.EndY:
                    return m_endY;

                case ResultAttribute.StartBaselineY:
                    return ((IChromPeak)this).StartBaselineY;

                case ResultAttribute.StartX:
                    return m_startX;

                case ResultAttribute.StartY:
                    return m_startY;
    
                case ResultAttribute.Symmetry:
                    return m_symmetry;

                case ResultAttribute.Width:
                    return m_width;

                case ResultAttribute.SignalToNoise:
                    return m_signalToNoise;
                default:
                    return base.GetValue(attribute);
            }
        }

        protected override double GetBaselineYAtX(double x)
        {
            // Shifting by StartX makes coefficient 0 the baseline height at the peak start, so
            // StartBaselineY equals the first coefficient whenever at least one is set.
            x -= m_startX;

            double baselineY = 0;
            if (m_baselineCoefficients != null)
            {
                // Evaluates a constant, linear or quadratic baseline by array length, and a null
                // or empty array leaves the result 0. For example, coefficients [10, 2, 0.5] with
                // StartX 4 and x 6 give dx 2 and 10 + 2*2 + 2*2*0.5 = 16.
                switch (m_baselineCoefficients.Length)
                {
                    case 1:
                        baselineY = m_baselineCoefficients[0];
                        break;
                    case 2:
                        baselineY = m_baselineCoefficients[0] + (x * m_baselineCoefficients[1]);
                        break;
                    case 3:
                        baselineY = m_baselineCoefficients[0] + (x * m_baselineCoefficients[1]) + (x * x * m_baselineCoefficients[2]);
                        break;
                }
            }

            return baselineY;
        }

        /// <summary>
        /// The X positions, Width and FullWidthAtHalfMaximum are scaled, and the baseline
        /// coefficients with them, so a sloped baseline keeps its Y values.
        /// </summary>
        internal override void ConvertXAxisUnits(double conversionFactor)
        {
            base.ConvertXAxisUnits(conversionFactor);
            // Worked example with factor 60: StartX 4 becomes 240 and [10, 2, 0.5] becomes [10,
            // 2/60, 0.5/3600]. The old x 6 is now 360, so dx is 120 and the baseline still
            // evaluates to 10 + 4 + 2 = 16. This override leaves the Y values and m_area
            // unchanged. A factor of 0 turns nonzero slope and curve terms into infinities.
            m_endX *= conversionFactor;
            m_startX *= conversionFactor;
            m_width *= conversionFactor;
            m_fullWidthHalfMaximum *= conversionFactor;
            // The baseline is a polynomial in (x - StartX), so its slope and curve scale inversely.
            for (int i = 1; m_baselineCoefficients != null && i < m_baselineCoefficients.Length; i++)
                m_baselineCoefficients[i] /= Math.Pow(conversionFactor, i);
        }
        #endregion

        /// <summary>
        /// In the code shown, this is the only place the signal-to-noise field is assigned, since
        /// IChromPeak.SignalToNoise has no setter; reads give 0 until it is called.
        /// </summary>
        internal void SetSignalToNoise(double signalToNoise)
        {
            m_signalToNoise = signalToNoise;
        }

        #region ICloneable Members

        object ICloneable.Clone()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IConvertibleValueContainer Members

        bool IConvertibleValueContainer.UpdatePrecision()
        {
            throw new NotImplementedException();
        }

        bool IConvertibleValueContainer.ConvertUnits(IPSetUnits units, IUnitsConverter converter)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ISerializable Members

        void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IChromPeak Members

        void IChromPeak.AdjustPeakDelay(double oldDelay, double newDelay)
        {
            throw new NotImplementedException();
        }

        double IChromPeak.Area
        {
            get
            {
                return m_area;
            }
            set
            {
                m_area = value;
            }
        }

        double IChromPeak.AreaPercent
        {
            get { throw new NotImplementedException(); }
        }

        double IChromPeak.AreaSumPercent
        {
            get { throw new NotImplementedException(); }
        }

        double IChromPeak.BasePeakMz
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        double[] IChromPeak.BaselineCoefficients
        {
            get
            {
                // Returns a copy, so editing the result doesn't change the peak; an unset baseline
                // reads as an empty array rather than null.
                if (m_baselineCoefficients != null)
                    return m_baselineCoefficients.Clone() as double[];
                return new double[0];
            }
            set
            {
                // Null is stored as an empty array, which GetBaselineYAtX evaluates to 0 at every
                // x, the same as never setting it.
                if (value == null)
                {
                    m_baselineCoefficients = new double[0];
                    return;
                }
                // More than three terms throws before anything is stored, so the previous
                // coefficients stay. The accepted array is copied, so later edits by the caller
                // don't reach the peak.
                if (value.Length > 3)
                    throw new ArgumentException("IChromPeak.BaselineCoefficients must be an array with no more than three values");
                m_baselineCoefficients = value.Clone() as double[];
            }
        }

        bool IChromPeak.BaselineIsLinear
        {
            get
            {
                // Linear when there is no quadratic term or it is exactly 0; for example, [10, 2,
                // 0] is linear but [10, 2, 0.5] is not.
                return ((m_baselineCoefficients == null) || (m_baselineCoefficients.Length <= 2) || ((m_baselineCoefficients.Length == 3) && (m_baselineCoefficients[2] == 0)));
            }
        }

        string IChromPeak.BaselineType
        {
            get { throw new NotImplementedException(); }
        }

        double IChromPeak.BaselineYAtX(double x)
        {
            return GetBaselineYAtX(x);
        }

        double IChromPeak.CapacityFactor
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        string IChromPeak.CompoundName
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        int IChromPeak.CompoundNumber
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        double IChromPeak.EndBaselineY
        {
            get
            {
                // Computed from the current EndX and coefficients on each read; with [10, 2, 0.5],
                // StartX 4 and EndX 6, this gives 16.
                return GetBaselineYAtX(m_endX);
            }
        }

        double IChromPeak.EndX
        {
            get
            {
                return m_endX;
            }
            set
            {
                m_endX = value;
            }
        }

        double IChromPeak.EndY
        {
            get
            {
                return m_endY;
            }
            set
            {
                m_endY = value;
            }
        }

        double IChromPeak.FullWidthAtHalfMaximum
        {
            get
            {
                return m_fullWidthHalfMaximum;
            }
            set
            {
                m_fullWidthHalfMaximum = value;
            }
        }

        double IChromPeak.HeightPercent
        {
            get { throw new NotImplementedException(); }
        }

        double IChromPeak.NormalizedHeightPct
        {
            get { throw new NotImplementedException(); }
        }

        PeakFlags IChromPeak.PeakType
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        double IChromPeak.Plates
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        double IChromPeak.PlatesPerMeter
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        double IChromPeak.Resolution
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        double IChromPeak.SignalToNoise
        {
            get { return m_signalToNoise; }
        }

        double IChromPeak.StartBaselineY
        {
            get
            {
                // Evaluated at StartX itself, so dx is 0 and the result is the first coefficient,
                // or 0 when there are none.
                return GetBaselineYAtX(m_startX);
            }
        }

        double IChromPeak.StartX
        {
            get
            {
                return m_startX;
            }
            // Setting StartX moves the point the polynomial is measured from without adjusting the
            // coefficients, so baseline values at a fixed x shift with it.
            set
            {
                m_startX = value;
            }
        }

        double IChromPeak.StartY
        {
            get
            {
                return m_startY;
            }
            set
            {
                m_startY = value;
            }
        }

        double IChromPeak.Symmetry
        {
            get
            {
                return m_symmetry;
            }
            set
            {
                m_symmetry = value;
            }
        }

        double IChromPeak.TailingFactor
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        double IChromPeak.Width
        {
            get
            {
                return m_width;
            }
            set
            {
                m_width = value;
            }
        }

        double IChromPeak.WidthInMinutes
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
    #endregion

    #region class QuantChromPeakList
    public class QuantChromPeakList : QuantPeakList, System.Runtime.Serialization.ISerializable, IChromPeakList, ILastOperation, IAdjustDelayTime
    {
        #region Member Data
        private static readonly Dictionary<ResultAttribute, bool> s_supportedAttributes;

        /// <summary>
        /// Plain stored values that nothing in this class computes; callers set them and GetValue
        /// reports them.
        /// </summary>
        private double m_baselineOffset;
        private double m_baselineStdDev;

        private int m_lastError;
        private string m_lastErrorMessage;

        #endregion

        #region Constructor | Destructor
        static QuantChromPeakList()
        {
            //list of attributes supported by QuantChromPeakList
            s_supportedAttributes = new Dictionary<ResultAttribute, bool>();
            s_supportedAttributes.Add(ResultAttribute.BaselineOffset, true);
            s_supportedAttributes.Add(ResultAttribute.BaselineStdDev, true);
        }

        #endregion

        #region Public Properties
        public double BaselineOffset
        {
            get
            {
                return m_baselineOffset;
            }
            set
            {
                m_baselineOffset = value;
            }
        }

        public double BaselineStdDev
        {
            get
            {
                return m_baselineStdDev;
            }
            set
            {
                m_baselineStdDev = value;
            }
        }

        /// <summary>
        /// Write-only here; the stored code and message are read back only through the
        /// ILastOperation members below, and they hold 0 and null until set.
        /// </summary>
        public int LastError
        {
            set
            {
                m_lastError = value;
            }
        }

        public string LastErrorMessage
        {
            set
            {
                m_lastErrorMessage = value;
            }
        }
        #endregion

        #region Virtual Method Impl

        /// <summary>
        /// Only BaselineOffset and BaselineStdDev are reported, and unlike in QuantChromPeak, the
        /// base class check is never called here.
        /// </summary>
        protected override bool HasValueImpl(ResultAttribute attribute)
        {
            return s_supportedAttributes.ContainsKey(attribute);
        }

        protected override object GetValue(ResultAttribute attribute)
        {
            switch (attribute)
            {
                case ResultAttribute.BaselineOffset:
                    return m_baselineOffset;

                case ResultAttribute.BaselineStdDev:
                    return m_baselineStdDev;

                default:
                    // Any other attribute yields null rather than being passed to QuantPeakList.
                    return null;
            }
        }
        #endregion

        #region ISerializable Members

        void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IChromPeakList Members

        double IChromPeakList.MaxHeight
        {
            get
            {
                // Starts at 0, so an empty list, or one whose heights are all 0 or negative,
                // reports 0. The foreach casts each element to IChromPeak, so an element that
                // isn't one throws InvalidCastException.
                double maxHeight = 0;
                foreach (IChromPeak peak in this)
                {
                    if (peak.Height > maxHeight)
                        maxHeight = peak.Height;
                }
                return maxHeight;
            }
        }

        double IChromPeakList.MaxArea
        {
            get
            {
                // Runs the same scan as MaxHeight over Area; for areas 3.5, 8 and 2 it returns 8,
                // and it returns 0 for an empty list.
                double maxArea = 0;
                foreach (IChromPeak peak in this)
                {
                    if (peak.Area > maxArea)
                        maxArea = peak.Area;
                }
                return maxArea;
            }
        }

        double IChromPeakList.AreaSum
        {
            get { throw new NotImplementedException(); }
        }
        #endregion

        #region ILastOperation Members
        int ILastOperation.LastError
        {
            get { return m_lastError; }
        }

        string ILastOperation.LastErrorMessage
        {
            get { return m_lastErrorMessage; }
        }

        List<string> ILastOperation.MessageList
        {
            get { throw new NotImplementedException(); }
        }
        #endregion

        #region IAdjustDelayTime Members

        void IAdjustDelayTime.AdjustDelayTime(double oldDelay, double newDelay)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
    #endregion
}
