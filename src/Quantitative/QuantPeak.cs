/*
 * A lightweight peak record that stores start and end indices, center X, height and maximum Y, and
 * exposes them only through explicit interface implementations. Each interface member outside that
 * small set throws NotSupportedException, so callers must limit themselves to the indices, center,
 * height, max Y, baseline and attribute queries. Attribute queries on both the peak and
 * result-attribute interfaces go through the virtual HasValueImpl and GetValue pair, backed by the
 * static table of supported attributes. The baseline at the center comes from the virtual
 * GetBaselineYAtX. QuantMSPeak adds the MS-peak interface and maps calculated m/z onto the same
 * center X field.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public abstract class QuantPeak : IPeak, ICloneable, IPeakInternals, IResultAttributes, IConsistency, IChangeNotify, ISerializable
    {
        /// <summary>
        /// Only the keys are consulted, by HasValueImpl; the bool values are never read in this
        /// class. The dictionary is filled once by the static constructor and is shared by every
        /// instance.
        /// </summary>
        private static readonly Dictionary<ResultAttribute, bool> s_supportedAttributes;

        /// <summary>
        /// Neither index is checked against the other, so a caller can store a start greater than
        /// the end.
        /// </summary>
        private int m_startIdx;
        private int m_endIdx;
        /// <summary>
        /// Shared by CenterX, the PeakCenterX attribute, BaselineAtCenterX and, in QuantMSPeak,
        /// CalculatedMz, so writing through any of them changes all.
        /// </summary>
        private double m_centerX;
        private double m_height;
        private double m_maxY;

        /// <summary>
        /// Runs once before the first use of the type; Dictionary.Add throws on a duplicate key, so
        /// each attribute may be added only once here.
        /// </summary>
        static QuantPeak()
        {
            s_supportedAttributes = new Dictionary<ResultAttribute, bool>();
            s_supportedAttributes.Add(ResultAttribute.PeakCenterX, true);
            s_supportedAttributes.Add(ResultAttribute.Height, true);
            s_supportedAttributes.Add(ResultAttribute.MaximumY, true);
        }

        protected QuantPeak() { }

        /// <summary>
        /// Reports whether an attribute is supported, not whether it was set: a freshly built peak
        /// answers true for Height even though the field still holds its default 0.
        /// </summary>
        protected virtual bool HasValueImpl(ResultAttribute attribute)
        {
            return s_supportedAttributes.ContainsKey(attribute);
        }

        /// <summary>
        /// Returns the field boxed as a double for the three supported attributes and null for
        /// anything else. A subclass that overrides HasValueImpl to add an attribute needs to
        /// override this too, or HasValue will say true while Value returns null.
        /// </summary>
        protected virtual object GetValue(ResultAttribute attribute)
        {
            switch (attribute)
            {
                case ResultAttribute.PeakCenterX: return m_centerX;
                case ResultAttribute.Height: return m_height;
                case ResultAttribute.MaximumY: return m_maxY;
                default: return null;
            }
        }

        /// <summary>
        /// The base returns a flat zero baseline for any x, so BaselineAtCenterX is 0 unless a
        /// subclass overrides this.
        /// </summary>
        protected virtual double GetBaselineYAtX(double x)
        {
            return 0;
        }

        /// <summary>
        /// Only the center is rescaled; indices, height and max Y stay as they are. For example, a
        /// center of 2.5 with a factor of 60 becomes 150.
        /// </summary>
        internal virtual void ConvertXAxisUnits(double conversionFactor)
        {
            m_centerX *= conversionFactor;
        }

        #region IPeakInternals Implementation

        /// <summary>
        /// Every member of this interface throws, so a peak of this type cannot be given an ID, a
        /// list, a number, a visibility or a unit dictionary.
        /// </summary>
        IUnitDictionary IPeakInternals.UnitDictionary
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        int IPeakInternals.ID
        {
            set
            {
                throw new NotSupportedException();
            }
        }

        IPeakList IPeakInternals.PeakList
        {
            set
            {
                throw new NotSupportedException();
            }
        }

        int IPeakInternals.PeakNumber
        {
            set
            {
                throw new NotSupportedException();
            }
        }

        bool IPeakInternals.Visible
        {
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion IPeakInternals Implementation

        #region IConsistency Implementation

        /// <summary>
        /// All consistency members throw, including the getters, so a caller cannot even query
        /// whether checking is suspended.
        /// </summary>
        bool IConsistency.CheckingSuspended
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        bool IConsistency.HasChanged
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        void IConsistency.MakeConsistent()
        {
            throw new NotSupportedException();
        }

        #endregion IConsistency Implementation

        #region IResultAttributes Implementation

        /// <summary>
        /// Of this interface, only HasValue and Value return results; clearing, rounding,
        /// formatting and the valued-attribute list all throw.
        /// </summary>
        void IResultAttributes.ClearValues(ResultAttribute attribute)
        {
            throw new NotSupportedException();
        }

        void IResultAttributes.ClearAllValues()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gives the same answer as IPeak.HasValue, because both route through HasValueImpl.
        /// </summary>
        bool IResultAttributes.HasValue(ResultAttribute attribute)
        {
            return HasValueImpl(attribute);
        }

        object IResultAttributes.RoundedValue(ResultAttribute attribute)
        {
            throw new NotSupportedException();
        }

        IUnitsAndPrecision IResultAttributes.UnitsAndPrecision(DataValueType dvType)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the raw stored value with no rounding or units applied, since RoundedValue and
        /// ValueString are not supported.
        /// </summary>
        object IResultAttributes.Value(ResultAttribute attribute)
        {
            return GetValue(attribute);
        }

        string IResultAttributes.ValueString(ResultAttribute attribute)
        {
            throw new NotSupportedException();
        }

        List<ResultAttribute> IResultAttributes.ValuedAttributes
        {
            get { throw new NotSupportedException(); }
        }

        #endregion IResultAttributes Implementation

        #region IPeak Implementation

        bool IPeak.HasValue(ResultAttribute attribute)
        {
            return HasValueImpl(attribute);
        }

        bool IPeak.IsSpecial
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Evaluates the baseline at the current center, so after ConvertXAxisUnits it is queried
        /// at the rescaled x.
        /// </summary>
        double IPeak.BaselineAtCenterX
        {
            get { return GetBaselineYAtX(m_centerX); }
        }

        /// <summary>
        /// The setter stores the value directly with no range check and no change notification,
        /// since IChangeNotify members throw.
        /// </summary>
        double IPeak.CenterX
        {
            get
            {
                return m_centerX;
            }
            set
            {
                m_centerX = value;
            }
        }

        /// <summary>
        /// A plain stored index with no bounds check against any data array.
        /// </summary>
        int IPeak.EndIndex
        {
            get
            {
                return m_endIdx;
            }
            set
            {
                m_endIdx = value;
            }
        }

        double IPeak.Height
        {
            get
            {
                return m_height;
            }
            set
            {
                m_height = value;
            }
        }

        bool IPeak.Highlighted
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        int IPeak.ID
        {
            get { throw new NotSupportedException(); }
        }

        string IPeak.Label
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Stored separately from Height; nothing here keeps the two consistent.
        /// </summary>
        double IPeak.MaxY
        {
            get
            {
                return m_maxY;
            }
            set
            {
                m_maxY = value;
            }
        }

        IPeakList IPeak.PeakList
        {
            get { throw new NotSupportedException(); }
        }

        int IPeak.PeakNumber
        {
            get { throw new NotSupportedException(); }
        }

        IResultAttributeDefinitions IPeak.ResultAttributeDefinitions
        {
            get { throw new NotSupportedException(); }
        }

        int IPeak.StartIndex
        {
            get
            {
                return m_startIdx;
            }
            set
            {
                m_startIdx = value;
            }
        }

        bool IPeak.ValidIndices
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Always true, and there is no setter on this interface, so the peak can never be reported
        /// as hidden.
        /// </summary>
        bool IPeak.Visible
        {
            get
            {
                return true;
            }
        }

        IUnitsAndPrecision IPeak.UnitsAndPrecision(DataValueType dvType)
        {
            throw new NotSupportedException();
        }

        DataValueType[] IPeak.UnitChangeTypes
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Both cloning routes, this one and ICloneable.Clone, throw, so copies must be made by
        /// building a new peak and setting its fields.
        /// </summary>
        IPeak IPeak.Clone()
        {
            throw new NotSupportedException();
        }

        #endregion IPeak Implementation

        #region ICloneable Implementation

        object ICloneable.Clone()
        {
            throw new NotSupportedException();
        }

        #endregion ICloneable Implementation

        #region IChangeNotify Implementation

        void IChangeNotify.AddDelegate(ChangeNotifyDelegate del)
        {
            throw new NotSupportedException();
        }

        void IChangeNotify.RemoveDelegate(ChangeNotifyDelegate del)
        {
            throw new NotSupportedException();
        }

        #endregion IChangeNotify Implementation

        #region ISerializable Implementation

        /// <summary>
        /// Throws, so a serializer that calls GetObjectData fails on this type.
        /// </summary>
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotSupportedException();
        }

        #endregion ISerializable Implementation
    } // End class QuantPeak

    /// <summary>
    /// An MS peak view over the same stored fields; its only working member is CalculatedMz, and
    /// every other MS-peak member throws NotSupportedException.
    /// </summary>
    public class QuantMSPeak : QuantPeak, IMsPeak
    {
        public QuantMSPeak() { }

        #region IMsPeak Implementation

        double IMsPeak.AbsoluteMzDifference
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The cast is needed because CenterX is implemented explicitly; setting the calculated m/z
        /// therefore also changes CenterX, the PeakCenterX attribute and the value scaled by
        /// ConvertXAxisUnits.
        /// </summary>
        double IMsPeak.CalculatedMz
        {
            get { return ((IPeak)this).CenterX; }
            set { ((IPeak)this).CenterX = value; }
        }

        bool IMsPeak.CalculatedMzIsAnchor
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        int IMsPeak.ChargeState
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        string IMsPeak.CompoundName
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        string IMsPeak.GeneratedFormulaIonSpecies
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        string IMsPeak.GeneratedMolecularFormula
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        double IMsPeak.HeightPercent
        {
            get { throw new NotSupportedException(); }
        }

        string IMsPeak.IonSpecies
        {
            get { throw new NotSupportedException(); }
        }

        int IMsPeak.IsotopeCluster
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        string IMsPeak.ReferenceIonSpecies
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        string IMsPeak.ReferenceMolecularFormula
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        double IMsPeak.RelativeMzDifference
        {
            get { throw new NotSupportedException(); }
        }

        bool IMsPeak.SaturationWarning
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        string IMsPeak.SummaryMolecularFormula
        {
            get { throw new NotSupportedException(); }
        }

        string IMsPeak.TargetCpdIonSpecies
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        string IMsPeak.TargetMolecularFormula
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        #endregion IMsPeak Implementation
    } // End class QuantMsPeak
}
