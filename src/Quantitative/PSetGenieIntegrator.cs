/*
 * Holds the Genie peak finder's settings: initial values, and a list of timed events that change
 * them at given times. It also reads both from XML and bundles the set with a peak filter for the
 * finder. Timed events compare by value. Clone copies the event list item by item, so a clone
 * never shares it. ReadXml overwrites only the parameters the document names.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Two events are equal when code, time and value match exactly as doubles, and the other side
    /// may be any IGenieTimedEvent implementation.
    /// </summary>
    public class GenieTimedEvent : IGenieTimedEvent
    {
        public GenieTimedEventCode Code { get; set; }
        public double Time { get; set; }
        public double Value { get; set; }

        public override bool Equals(object obj)
        {
            IGenieTimedEvent other = obj as IGenieTimedEvent;
            return other != null && other.Code == Code && other.Time == Time && other.Value == Value;
        }

        public override int GetHashCode()
        {
            // XOR of the parts, so an event with Time 1 and Value 2 hashes like one of the same
            // code with Time 2 and Value 1.
            return Code.GetHashCode() ^ Time.GetHashCode() ^ Value.GetHashCode();
        }
    }

    /// <summary>
    /// A list kept in insertion order, with no sorting, duplicate check or removal; an index past
    /// the end throws ArgumentOutOfRangeException from List.
    /// </summary>
    public class GenieTimedEventCollection : IGenieTimedEventCollection
    {
        private readonly List<IGenieTimedEvent> m_events = new List<IGenieTimedEvent>();

        public int Count { get { return m_events.Count; } }
        public IGenieTimedEvent this[int index] { get { return m_events[index]; } }
        public void Add(IGenieTimedEvent timedEvent) { m_events.Add(timedEvent); }
        public IEnumerator GetEnumerator() { return m_events.GetEnumerator(); }
    }

    /// <summary>
    /// Genie peak finder settings. The defaults find the peaks of an ordinary chromatogram: no
    /// area reject, no shoulders, a peak width of 0.005 minutes (no smoothing at usual sampling),
    /// a rise of 1 percent of the data's maximum (data scaled to 1).
    /// </summary>
    public class PSetGenieIntegrator : IPSetGenieIntegrator
    {
        /// <summary>
        /// Not readonly because Clone and ReadXml swap in a new collection. TimedEvents hands out
        /// the live one, so adding to it changes this set.
        /// </summary>
        private GenieTimedEventCollection m_timedEvents = new GenieTimedEventCollection();

        public PSetGenieIntegrator()
        {
            InitialPeakWidth = 0.005;
            InitialThreshold = 0.01;
            UseDataScaleFactor = true;
        }

        public double InitialAreaReject { get; set; }
        public bool InitialEnableShoulders { get; set; }
        public double InitialPeakWidth { get; set; }
        public double InitialThreshold { get; set; }
        public bool UseDataScaleFactor { get; set; }
        public IGenieTimedEventCollection TimedEvents { get { return m_timedEvents; } }

        public object Clone()
        {
            // MemberwiseClone copies the numeric and bool settings; without the next lines the
            // clone would share the event collection with this set.
            PSetGenieIntegrator clone = (PSetGenieIntegrator)MemberwiseClone();
            clone.m_timedEvents = new GenieTimedEventCollection();
            foreach (IGenieTimedEvent te in m_timedEvents)
                clone.m_timedEvents.Add(new GenieTimedEvent { Code = te.Code, Time = te.Time, Value = te.Value });
            return clone;
        }

        /// <summary>
        /// Reads the format GenieIntegrator.CreateFromXML reads: a root element named for the set,
        /// Parameters/Parameter[@id]/Value, and TimedEvent elements under the TimedEvents parameter.
        /// Values present replace the current ones; an unknown id throws.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            XmlDocument document = new XmlDocument();
            // With no resolver, Load does not fetch external resources the document refers to.
            document.XmlResolver = null;
            document.Load(reader);
            // A substring test, so any root name containing PSET_CLASS is accepted.
            if (!document.DocumentElement.Name.Contains(GenieIntegrator.PSET_CLASS))
                throw new ArgumentException("Not a Genie parameter set: " + document.DocumentElement.Name);
            // Only Parameter elements directly under the root's Parameters element are read; a
            // document without them leaves every setting as it was.
            foreach (XmlNode n in document.DocumentElement.SelectNodes("Parameters/Parameter"))
            {
                // A Parameter without an id attribute gets null from the attribute indexer and
                // fails with a NullReferenceException.
                string id = n.Attributes["id"].InnerText;
                if (id == "TimedEvents")
                {
                    // The whole list is replaced, so a TimedEvents parameter with no TimedEvent
                    // children clears the events; file order is kept.
                    m_timedEvents = new GenieTimedEventCollection();
                    foreach (XmlNode te in n.SelectNodes("TimedEvent"))
                    {
                        // Code must be an enum name or number. Time and Value use the invariant
                        // culture, so 0.5 parses and 0,5 does not.
                        m_timedEvents.Add(new GenieTimedEvent
                        {
                            Code = (GenieTimedEventCode)Enum.Parse(typeof(GenieTimedEventCode), te.Attributes["Code"].InnerText),
                            Time = double.Parse(te.Attributes["Time"].InnerText, CultureInfo.InvariantCulture),
                            Value = double.Parse(te.Attributes["Value"].InnerText, CultureInfo.InvariantCulture)
                        });
                    }
                    continue;
                }
                string value = n.SelectSingleNode("Value").InnerText;
                switch (id)
                {
                    case "InitialAreaReject": InitialAreaReject = double.Parse(value, CultureInfo.InvariantCulture); break;
                    // bool.Parse takes True or false in any letter case, but not 1 or 0.
                    case "InitialEnableShoulders": InitialEnableShoulders = bool.Parse(value); break;
                    case "InitialPeakWidth": InitialPeakWidth = double.Parse(value, CultureInfo.InvariantCulture); break;
                    case "InitialThreshold": InitialThreshold = double.Parse(value, CultureInfo.InvariantCulture); break;
                    case "UseDataScaleFactor": UseDataScaleFactor = bool.Parse(value); break;
                    // Settings read before an unknown id stay changed, because the exception does
                    // not roll them back.
                    default: throw new ArgumentException("Unknown Genie parameter " + id);
                }
            }
        }
    }

    /// <summary>
    /// Filter is another name for the base PeakFilterParameters.
    /// </summary>
    public class GenieFindPeaksParameters : FindPeaksParametersBase, IGenieFindPeaksParameters
    {
        public IPSetGenieIntegrator Parameters { get; set; }

        public IPSetPeakFilter Filter
        {
            get { return PeakFilterParameters; }
            set { PeakFilterParameters = value; }
        }
    }
}
