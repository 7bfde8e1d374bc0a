/*
 * Holds the settings for a peak integration that is either learned or not yet learned. Before
 * learning, it carries a manual-integration result file path and an X range; once learned, it
 * carries only a Clairvoyance string. IsLearnCompleted, which is true when that string is
 * non-empty, picks which of the two sets WriteXML emits. ReadXML reads the same element names
 * back, so a WriteXML string passed to the XML constructor rebuilds the same state. A peak filter
 * can also be attached through the IFindPeaksParameters members.
 */
namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    #region Using Directives
    using System;
    #endregion

    #region Class: PSetClaireIntegrator
    public class PSetClaireIntegrator : IFindPeaksParameters
    {
        #region Private Constants
        private const String ROOT_ELEMENT = "PSetClaireIntegrator";
        private const String CLAIRVOYANCE_ELEMENT = "Clairvoyance";
        private const String PATH_ELEMENT = "ManualIntResultFilePath";
        private const String X_START_ELEMENT = "StartX";
        private const String X_END_ELEMENT = "EndX";
        #endregion

        #region Private Data Members
        private String m_manIntResultFilePath;
        private String m_clairvoyance;
        private double m_xStart;
        private double m_xEnd;

        private IPSetPeakFilter m_peakFilter;
        #endregion

        #region Constructor
        public PSetClaireIntegrator()
        {
        }

        /// <summary>
        /// </summary>
        /// <param name="clairParamsXml"></param>
        public PSetClaireIntegrator(String clairParamsXml)
        {
            // A null string throws ArgumentException here, before XmlDocument.Load is reached;
            // malformed XML instead fails inside ReadXML with the XmlException that Load raises.
            if (clairParamsXml == null)
                throw new ArgumentException();

            ReadXML(clairParamsXml);
        }

        /// <summary>
        /// </summary>
        /// <param name="manIntResultFilePath"></param>
        /// <param name="xStart"></param>
        /// <param name="xEnd"></param>
        public PSetClaireIntegrator(String manIntResultFilePath, double xStart, double xEnd)
        {
            if (manIntResultFilePath == null)
                throw new ArgumentException();

            // The file must exist when the object is built; its contents are not read here, and
            // its existence is not checked again later.
            if (!System.IO.File.Exists(manIntResultFilePath))
                throw new ArgumentException();

            m_manIntResultFilePath = manIntResultFilePath;
            m_xStart = xStart;
            m_xEnd = xEnd;
            m_clairvoyance = null;
        }
        #endregion

        #region Public Properties
        public String Clairvoyance
        {
            get { return m_clairvoyance; }
            set { m_clairvoyance = value; }
        }

        public String ManualIntegrationResultFilePath
        {
            get { return m_manIntResultFilePath; }
        }

        public double XStart
        {
            get { return m_xStart; }
        }

        public double XEnd
        {
            get { return m_xEnd; }
        }

        public bool IsLearnCompleted
        {
            get { return !String.IsNullOrEmpty(m_clairvoyance);  }
        }

        #endregion

        #region Public Methods

        public void ReadXML(String xmlString)
        {
            System.Xml.XmlDocument xmlDoc = new System.Xml.XmlDocument();
            // With no resolver, external DTDs or entities named in the string are not fetched
            // while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(new System.IO.StringReader(xmlString));

            System.Xml.XmlNode root = xmlDoc.DocumentElement;
            // If this yields a non-empty string, the object is learned and the path and X range
            // below keep their prior values, which are null and 0 after the XML constructor.
            m_clairvoyance = XmlUtil.GetElementText(root, CLAIRVOYANCE_ELEMENT, false);

            // An empty Clairvoyance element counts as "not learned" here. The path and X range are
            // then required, in the invariant culture WriteXML uses.
            if (m_clairvoyance == null || m_clairvoyance == String.Empty)
            {
                m_manIntResultFilePath = XmlUtil.GetElementText(root, PATH_ELEMENT);
                // Text that Double.Parse can't read under the invariant culture, such as "1,5",
                // throws FormatException; "1.5" gives 1.5.
                m_xStart = Double.Parse(XmlUtil.GetElementText(root, X_START_ELEMENT), System.Globalization.CultureInfo.InvariantCulture);
                m_xEnd = Double.Parse(XmlUtil.GetElementText(root, X_END_ELEMENT), System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        public String WriteXML()
        {
            System.Text.StringBuilder xml = new System.Text.StringBuilder();
            // The writer targets the StringBuilder directly, and with this target
            // WriteStartDocument declares utf-16 encoding in the header.
            System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(xml);
            writer.WriteStartDocument();
            writer.WriteStartElement(ROOT_ELEMENT);

            // Exactly one of the two element sets is written, matching the branch ReadXML takes:
            // either a Clairvoyance-only document, or the path with StartX and EndX.
            if (IsLearnCompleted)
            {
                writer.WriteElementString(CLAIRVOYANCE_ELEMENT, m_clairvoyance);
            }
            else
            {
                writer.WriteElementString(PATH_ELEMENT, m_manIntResultFilePath);
                // The invariant culture, so ReadXML reads the same values under any culture.
                writer.WriteElementString(X_START_ELEMENT, m_xStart.ToString(System.Globalization.CultureInfo.InvariantCulture));
                writer.WriteElementString(X_END_ELEMENT, m_xEnd.ToString(System.Globalization.CultureInfo.InvariantCulture));
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
            // Flush pushes buffered output into the StringBuilder; without it, ToString could
            // return a truncated document.
            writer.Flush();

            return xml.ToString();
        }
        #endregion

        #region IFindPeaksParameters Members

        System.Collections.Generic.List<IParameterSet> IFindPeaksParameters.ParameterSets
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

        IPSetPeakFilter IFindPeaksParameters.PeakFilterParameters
        {
            get
            {
                return m_peakFilter;
            }
            set
            {
                m_peakFilter = value;
            }
        }

        /// <summary>
        /// Matching is by exact Type equality, so only typeof(IPSetPeakFilter) returns the filter;
        /// a concrete filter class or any other type gets null, as does any request made while no
        /// filter is set.
        /// </summary>
        IParameterSet IFindPeaksParameters.ParameterSetByType(Type desiredType)
        {
            if (desiredType == typeof(IPSetPeakFilter))
                return m_peakFilter;

            return null;
        }

        #endregion
    }
    #endregion

}
