/*
 * Builds by hand a typed DataSet for a quantitation method. It holds a TargetCompound table keyed
 * by CompoundID, a TargetQualifier table keyed by QualifierID, and a named relation joining them
 * on CompoundID. Each table makes its own row class through NewRowFromBuilder. The row classes
 * expose the columns as typed properties plus IsXNull checks. Typed getters cast the stored
 * object, so a column holding DBNull must be tested with its IsXNull method before it is read, as
 * the integrator factory does with Integrator.
 */
using System;
using System.Data;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Typed data set of a quantitation method: its target compounds and their qualifiers, each
    /// qualifier linked to its compound by CompoundID.
    /// </summary>
    public class QuantitationDataSet : DataSet
    {
        /// <summary>
        /// Created once in the constructor and never replaced, so the properties below always
        /// return the tables held in Tables.
        /// </summary>
        private TargetCompoundDataTable m_targetCompound;
        private TargetQualifierDataTable m_targetQualifier;

        public QuantitationDataSet()
        {
            DataSetName = "QuantitationDataSet";
            m_targetCompound = new TargetCompoundDataTable();
            m_targetQualifier = new TargetQualifierDataTable();
            // The tables must be in Tables before the relation is added, since a relation between
            // columns of tables outside this DataSet is refused.
            Tables.Add(m_targetCompound);
            Tables.Add(m_targetQualifier);
            // This overload also creates constraints. CompoundID in TargetCompound must be unique,
            // and a qualifier's CompoundID must match a compound or be DBNull. Deleting a compound
            // deletes its qualifiers by the default cascade rule. TargetCompoundRowParent looks
            // this relation up again by this name.
            Relations.Add("TargetCompound_TargetQualifier",
                m_targetCompound.Columns["CompoundID"], m_targetQualifier.Columns["CompoundID"]);
        }

        public TargetCompoundDataTable TargetCompound { get { return m_targetCompound; } }
        public TargetQualifierDataTable TargetQualifier { get { return m_targetQualifier; } }

        /// <summary>
        /// Every column but CompoundID accepts DBNull, which is the value of each column in a new
        /// row.
        /// </summary>
        public class TargetCompoundDataTable : DataTable
        {
            public TargetCompoundDataTable() : base("TargetCompound")
            {
                Columns.Add("CompoundID", typeof(int));
                Columns.Add("Integrator", typeof(string));
                Columns.Add("IntegrationParameters", typeof(string));
                Columns.Add("PeakFilterThreshold", typeof(string));
                Columns.Add("PeakFilterThresholdValue", typeof(double));
                Columns.Add("ThresholdNumberOfPeaks", typeof(int));
                Columns.Add("RetentionTime", typeof(double));
                Columns.Add("LeftRetentionTimeDelta", typeof(double));
                Columns.Add("RightRetentionTimeDelta", typeof(double));
                Columns.Add("Smoothing", typeof(string));
                Columns.Add("SmoothingFunctionWidth", typeof(int));
                // Setting the key makes CompoundID non-null and unique. A row must therefore get
                // an ID before it is added, and a second row with the same ID is rejected with a
                // ConstraintException.
                PrimaryKey = new DataColumn[] { Columns["CompoundID"] };
            }

            /// <summary>
            /// The cast holds only because NewRowFromBuilder below returns a TargetCompoundRow;
            /// without that override it throws InvalidCastException.
            /// </summary>
            public TargetCompoundRow NewTargetCompoundRow() { return (TargetCompoundRow)NewRow(); }
            public void AddTargetCompoundRow(TargetCompoundRow row) { Rows.Add(row); }
            /// <summary>
            /// Tells DataTable which row class it holds, which it uses when it allocates typed row
            /// arrays.
            /// </summary>
            protected override Type GetRowType() { return typeof(TargetCompoundRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TargetCompoundRow(builder); }
        }

        public class TargetQualifierDataTable : DataTable
        {
            public TargetQualifierDataTable() : base("TargetQualifier")
            {
                Columns.Add("QualifierID", typeof(int));
                // The child side of the relation, so adding a qualifier with a CompoundID that no
                // compound has fails the foreign key check.
                Columns.Add("CompoundID", typeof(int));
                Columns.Add("IntegrationParameters", typeof(string));
                Columns.Add("PeakFilterThreshold", typeof(string));
                Columns.Add("PeakFilterThresholdValue", typeof(double));
                Columns.Add("ThresholdNumberOfPeaks", typeof(int));
                // As for compounds, QualifierID must be set and unique before
                // AddTargetQualifierRow.
                PrimaryKey = new DataColumn[] { Columns["QualifierID"] };
            }

            public TargetQualifierRow NewTargetQualifierRow() { return (TargetQualifierRow)NewRow(); }
            public void AddTargetQualifierRow(TargetQualifierRow row) { Rows.Add(row); }
            protected override Type GetRowType() { return typeof(TargetQualifierRow); }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) { return new TargetQualifierRow(builder); }
        }

        /// <summary>
        /// Getters throw InvalidCastException on a DBNull column, for example reading Integrator on
        /// a new row; check the matching IsXNull method first.
        /// </summary>
        public class TargetCompoundRow : DataRow
        {
            /// <summary>
            /// Internal, so rows are only made by the table's NewRow, which ties them to their
            /// table and its columns.
            /// </summary>
            internal TargetCompoundRow(DataRowBuilder builder) : base(builder) { }

            public int CompoundID { get { return (int)this["CompoundID"]; } set { this["CompoundID"] = value; } }
            public string Integrator { get { return (string)this["Integrator"]; } set { this["Integrator"] = value; } }
            public string IntegrationParameters { get { return (string)this["IntegrationParameters"]; } set { this["IntegrationParameters"] = value; } }
            public string PeakFilterThreshold { get { return (string)this["PeakFilterThreshold"]; } set { this["PeakFilterThreshold"] = value; } }
            public double PeakFilterThresholdValue { get { return (double)this["PeakFilterThresholdValue"]; } set { this["PeakFilterThresholdValue"] = value; } }
            public int ThresholdNumberOfPeaks { get { return (int)this["ThresholdNumberOfPeaks"]; } set { this["ThresholdNumberOfPeaks"] = value; } }
            public double RetentionTime { get { return (double)this["RetentionTime"]; } set { this["RetentionTime"] = value; } }
            public double LeftRetentionTimeDelta { get { return (double)this["LeftRetentionTimeDelta"]; } set { this["LeftRetentionTimeDelta"] = value; } }
            public double RightRetentionTimeDelta { get { return (double)this["RightRetentionTimeDelta"]; } set { this["RightRetentionTimeDelta"] = value; } }
            public string Smoothing { get { return (string)this["Smoothing"]; } set { this["Smoothing"] = value; } }
            public int SmoothingFunctionWidth { get { return (int)this["SmoothingFunctionWidth"]; } set { this["SmoothingFunctionWidth"] = value; } }

            /// <summary>
            /// True for every column of a new row until it is set; for Integrator that makes the
            /// factory use its default type.
            /// </summary>
            public bool IsIntegratorNull() { return IsNull("Integrator"); }
            public bool IsIntegrationParametersNull() { return IsNull("IntegrationParameters"); }
            public bool IsPeakFilterThresholdNull() { return IsNull("PeakFilterThreshold"); }
            public bool IsPeakFilterThresholdValueNull() { return IsNull("PeakFilterThresholdValue"); }
            public bool IsThresholdNumberOfPeaksNull() { return IsNull("ThresholdNumberOfPeaks"); }
            public bool IsRetentionTimeNull() { return IsNull("RetentionTime"); }
            public bool IsLeftRetentionTimeDeltaNull() { return IsNull("LeftRetentionTimeDelta"); }
            public bool IsRightRetentionTimeDeltaNull() { return IsNull("RightRetentionTimeDelta"); }
            public bool IsSmoothingNull() { return IsNull("Smoothing"); }
            public bool IsSmoothingFunctionWidthNull() { return IsNull("SmoothingFunctionWidth"); }
        }

        public class TargetQualifierRow : DataRow
        {
            internal TargetQualifierRow(DataRowBuilder builder) : base(builder) { }

            public int QualifierID { get { return (int)this["QualifierID"]; } set { this["QualifierID"] = value; } }
            public int CompoundID { get { return (int)this["CompoundID"]; } set { this["CompoundID"] = value; } }
            public string IntegrationParameters { get { return (string)this["IntegrationParameters"]; } set { this["IntegrationParameters"] = value; } }
            public string PeakFilterThreshold { get { return (string)this["PeakFilterThreshold"]; } set { this["PeakFilterThreshold"] = value; } }
            public double PeakFilterThresholdValue { get { return (double)this["PeakFilterThresholdValue"]; } set { this["PeakFilterThresholdValue"] = value; } }
            public int ThresholdNumberOfPeaks { get { return (int)this["ThresholdNumberOfPeaks"]; } set { this["ThresholdNumberOfPeaks"] = value; } }

            public TargetCompoundRow TargetCompoundRowParent
            {
                // Follows the relation by name. It returns null when the CompoundID is DBNull or
                // no compound has it, and the cast passes that null on.
                get { return (TargetCompoundRow)GetParentRow(Table.DataSet.Relations["TargetCompound_TargetQualifier"]); }
            }

            public bool IsIntegrationParametersNull() { return IsNull("IntegrationParameters"); }
            public bool IsPeakFilterThresholdNull() { return IsNull("PeakFilterThreshold"); }
            public bool IsPeakFilterThresholdValueNull() { return IsNull("PeakFilterThresholdValue"); }
            public bool IsThresholdNumberOfPeaksNull() { return IsNull("ThresholdNumberOfPeaks"); }
        }
    }
}
