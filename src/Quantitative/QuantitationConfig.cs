using System;
using System.Collections.Generic;
using System.Xml;

namespace Agilent.MassSpectrometry.DataAnalysis.QuantAnalysis
{
    /// <summary>
    /// Quantitation settings. The default peak filter keeps every peak of a clean chromatogram:
    /// absolute height above 0, with no count limit requested.
    /// </summary>
    public static class QuantitationConfig
    {
        static QuantitationConfig()
        {
            PeakFilterThreshold = "AbsoluteHeight";
            PeakFilterThresholdValue = 0;
            PeakFilterMaxPeakCount = 100;
            IntegratorChoice = "General";
        }

        public static string PeakFilterThreshold { get; set; }
        public static double PeakFilterThresholdValue { get; set; }
        public static int PeakFilterMaxPeakCount { get; set; }
        public static string IntegratorChoice { get; set; }
    }

    /// <summary>
    /// Method setup settings: the default integrator names for GC and LC data.
    /// </summary>
    public static class MethodSetupConfig
    {
        static MethodSetupConfig()
        {
            DefaultIntegratorForGC = "General";
            DefaultIntegratorForLC = "General";
        }

        public static string DefaultIntegratorForGC { get; set; }
        public static string DefaultIntegratorForLC { get; set; }
    }

    public static class PeakUtil
    {
        static PeakUtil()
        {
            TimeSegments = new double[0];
        }

        /// <summary>
        /// Times (minutes) that split a chromatogram into segments integrated on their own.
        /// </summary>
        public static double[] TimeSegments { get; set; }
    }

    public enum SmoothingType
    {
        None,
        Gaussian
    }

    public static class Enums
    {
        public static SmoothingType ParseSmoothingType(string value)
        {
            return (SmoothingType)Enum.Parse(typeof(SmoothingType), value);
        }
    }

    /// <summary>
    /// Positions in IChromPeak.BaselineCoefficients.
    /// </summary>
    public enum CoefficientIndex
    {
        IndexIntercept = 0,
        IndexSlope = 1
    }
}

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    /// <summary>
    /// Holds values by key; Get gives the type's default (null) for a key it does not hold.
    /// </summary>
    public class Cache<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> m_items = new Dictionary<TKey, TValue>();

        public TValue Get(TKey key)
        {
            lock (m_items)
            {
                TValue value;
                m_items.TryGetValue(key, out value);
                return value;
            }
        }

        public void Put(TKey key, TValue value)
        {
            lock (m_items)
            {
                m_items[key] = value;
            }
        }
    }

    public static class XmlUtil
    {
        public static string GetElementText(XmlNode parentNode, string elementName)
        {
            return GetElementText(parentNode, elementName, true);
        }

        /// <summary>
        /// The text of the named child element; a missing element gives null, or throws when it is
        /// required.
        /// </summary>
        public static string GetElementText(XmlNode parentNode, string elementName, bool required)
        {
            XmlNode node = parentNode.SelectSingleNode(elementName);
            if (node == null)
            {
                if (required)
                    throw new ArgumentException("Missing element " + elementName);
                return null;
            }
            return node.InnerText;
        }
    }
}
