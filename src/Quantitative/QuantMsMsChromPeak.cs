/*
 * Extends QuantChromPeak with MS/MS peak values: two baseline ranges, merge figures, error flags
 * and status. Attribute queries reach this class first. HasValueImpl and GetValue answer for the
 * attributes in the static table and hand any other attribute to the base class. The values are
 * read and written through the explicit IMsMsChromPeak members, and ConvertXAxisUnits rescales the
 * four baseline bounds together with the inherited X values.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using Agilent.MassSpectrometry.DataAnalysis.Quantitative.CoreDataTypes;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class QuantMsMsChromPeak : QuantChromPeak, IMsMsChromPeak
    {
        /// <summary>
        /// Only the keys matter; the bool values are never read. A key here means this class
        /// answers for that attribute instead of the base class.
        /// </summary>
        private static readonly Dictionary<ResultAttribute, bool> s_supportedAttributes;
        private double m_base1Start;
        private double m_base1End;
        private double m_base2Start;
        private double m_base2End;
        private double m_maxMergeHeight;
        private int m_mergedPeakCount = 0;
        private PeakErrorFlags m_peakError;
        private PeakStatus m_peakStatus;
        private double m_initialWidthInMinutes;

        static QuantMsMsChromPeak()
        {
            // Runs once before the type is first used, so the table is filled before any lookup.
            s_supportedAttributes = new Dictionary<ResultAttribute, bool>();
            s_supportedAttributes.Add(ResultAttribute.Base1End, true);
            s_supportedAttributes.Add(ResultAttribute.Base1Start, true);
            s_supportedAttributes.Add(ResultAttribute.Base2End, true);
            s_supportedAttributes.Add(ResultAttribute.Base2Start, true);
            s_supportedAttributes.Add(ResultAttribute.MaxMergeHeight, true);
            s_supportedAttributes.Add(ResultAttribute.MergedPeakCount, true);
            s_supportedAttributes.Add(ResultAttribute.PeakError, true);
            s_supportedAttributes.Add(ResultAttribute.PeakStatus, true);
            // These are not yet supported: AccumulationTime, MfApexIndex
        }

        public QuantMsMsChromPeak()
            : base()
        {
        }

        protected override bool HasValueImpl(ResultAttribute attribute)
        {
            // True for each listed attribute whether or not a value was ever assigned, since the
            // fields always hold at least their defaults.
            bool hasValue = s_supportedAttributes.ContainsKey(attribute);
            if (false == hasValue)
            {
                hasValue = base.HasValueImpl(attribute);
            }
            return hasValue;
        }

        /// <summary>
        /// Values come back boxed as a double, an int or an enum, according to the field.
        /// </summary>
        protected override object GetValue(ResultAttribute attribute)
        {
            switch (attribute)
            {
                case ResultAttribute.Base1End:
                    return m_base1End;

                case ResultAttribute.Base1Start:
                    return m_base1Start;

                case ResultAttribute.Base2End:
                    return m_base2End;

                case ResultAttribute.Base2Start:
                    return m_base2Start;

                case ResultAttribute.MaxMergeHeight:
                    return m_maxMergeHeight;

                case ResultAttribute.MergedPeakCount:
                    return m_mergedPeakCount;

                case ResultAttribute.PeakError:
                    return m_peakError;

                case ResultAttribute.PeakStatus:
                    return m_peakStatus;

                default:
                    // Attributes outside this class's table fall through to the base lookup.
                    return base.GetValue(attribute);
            }
        }

        internal override void ConvertXAxisUnits(double conversionFactor)
        {
            // The base conversion runs first; then the four baseline bounds are multiplied, so a
            // factor of 2 turns 1.5 into 3.
            base.ConvertXAxisUnits(conversionFactor);
            m_base1Start *= conversionFactor;
            m_base1End *= conversionFactor;
            m_base2Start *= conversionFactor;
            m_base2End *= conversionFactor;
        }

        #region ISerializable Members

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new System.NotImplementedException();
        }

        #endregion

        #region IMsMsChromPeak Members

        double IMsMsChromPeak.AccumulationTime
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Explicit implementation: these properties are reachable only through an IMsMsChromPeak
        /// reference.
        /// </summary>
        double IMsMsChromPeak.Base1End
        {
            get
            {
                return m_base1End;
            }
            set
            {
                m_base1End = value;
            }
        }

        double IMsMsChromPeak.Base1Start
        {
            get
            {
                return m_base1Start;
            }
            set
            {
                m_base1Start = value;
            }
        }

        double IMsMsChromPeak.Base2End
        {
            get
            {
                return m_base2End;
            }
            set
            {
                m_base2End = value;
            }
        }

        double IMsMsChromPeak.Base2Start
        {
            get
            {
                return m_base2Start;
            }
            set
            {
                m_base2Start = value;
            }
        }

        double IMsMsChromPeak.MaxMergeHeight
        {
            get
            {
                return m_maxMergeHeight;
            }
            set
            {
                m_maxMergeHeight = value;
            }
        }

        int IMsMsChromPeak.MergedPeakCount
        {
            get
            {
                return m_mergedPeakCount;
            }
            set
            {
                m_mergedPeakCount = value;
            }
        }

        int IMsMsChromPeak.MfApexIndex
        {
            get
            {
                throw new System.NotImplementedException();
            }
            set
            {
                throw new System.NotImplementedException();
            }
        }

        PeakErrorFlags IMsMsChromPeak.PeakError
        {
            get
            {
                return m_peakError;
            }
            set
            {
                m_peakError = value;
            }
        }

        PeakStatus IMsMsChromPeak.PeakStatus
        {
            get
            {
                return m_peakStatus;
            }
            set
            {
                m_peakStatus = value;
            }
        }

        double IMsMsChromPeak.InitialWidthInMinutes
        {
            get
            {
                return m_initialWidthInMinutes;
            }
            set
            {
                m_initialWidthInMinutes = value;
            }
        }

        #endregion
    }
}
