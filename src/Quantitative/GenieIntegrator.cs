/*
 * Connects the Genie peak finder to quantitation rows and handles the XML strings that hold its
 * integration parameters. Constructors read the parameter XML from a compound row or a qualifier
 * row and resolve it through ParseIntegratorParameters. That method caches parsed objects by their
 * exact string in a static cache, and it falls back to a shared default object when the string is
 * empty or fails to parse. The static helpers parse parameter XML with CreateFromXML to compare
 * two strings, list their differences, or render them as one readable line. Timed events are
 * compared and formatted in collection order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Agilent.MassSpectrometry.DataAnalysis;
using Agilent.MassSpectrometry.DataAnalysis.Quantitative.Properties;
using System.Diagnostics;

namespace Agilent.MassSpectrometry.DataAnalysis.Quantitative
{
    public class GenieIntegrator : Integrator
    {
        #region static attributes
        /// <summary>
        /// Marker text that both strings must contain before AreParametersEqual will parse and
        /// compare them field by field.
        /// </summary>
        public const string PSET_CLASS = "PSetGenie";
        /// <summary>
        /// Process-wide cache of parsed parameter objects, keyed by the raw XML string; the empty
        /// string is the key used when a row has no parameters.
        /// </summary>
        private static Cache<string, PSetGenieIntegrator>
            peakFinderParamCache = new Cache<string, PSetGenieIntegrator>();
        /// <summary>
        /// Shared fallback parameters, and the template that is cloned before XML is read onto it,
        /// so any value missing from the XML keeps its default.
        /// </summary>
        internal static readonly PSetGenieIntegrator sDefaultGenieParams
            = new PSetGenieIntegrator();
        #endregion

        #region attributes
        /// <summary>
        /// May be the shared default, or an instance returned from the cache, rather than an object
        /// owned by this integrator alone.
        /// </summary>
        private PSetGenieIntegrator parameters;
        #endregion

        #region static methods
        static GenieIntegrator()
        {
        }

        
        private static Cache<string, PSetGenieIntegrator> GetParameterCache()
        {
            return peakFinderParamCache;
        }
        #endregion

        #region constructors
        /// <summary>
        /// No row is available here, so the shared default parameters are used directly without
        /// going through the cache.
        /// </summary>
        public GenieIntegrator() : base(new GenieFindPeaks())
        {
            parameters = sDefaultGenieParams;
        }
        
        /// <summary>
        /// Builds a GenieIntegrator using property values provided in 
        /// <param name="compoundRow">compoundRow</param>.
        /// </summary>
        /// <param name="compoundRow">
        /// Parent TargetCompoundRow.
        /// </param>
        internal GenieIntegrator(
            QuantitationDataSet.TargetCompoundRow compoundRow
            ) : 
			base(new GenieFindPeaks(), compoundRow)
        {
			// A null IntegrationParameters column is passed as null, which
			// ParseIntegratorParameters maps to the empty key and the default parameters.
			parameters
				= ParseIntegratorParameters(
					compoundRow.IsIntegrationParametersNull()
							? null : compoundRow.IntegrationParameters);
        }

        internal GenieIntegrator(QuantitationDataSet.TargetQualifierRow qualifierRow)
            : 
			base(new GenieFindPeaks(), qualifierRow)
        {
            // The qualifier's own parameters come first, then its parent compound's; if both are
            // null, the null string makes the parse return the defaults.
            string parameterString = null;
            
            if (!qualifierRow.IsIntegrationParametersNull())
            {
                parameterString = qualifierRow.IntegrationParameters;
            }
            else
            {
                QuantitationDataSet.TargetCompoundRow compoundRow 
                    = qualifierRow.TargetCompoundRowParent;
                if (!compoundRow.IsIntegrationParametersNull())
                {
                    parameterString = compoundRow.IntegrationParameters;
                }
            }
            parameters = ParseIntegratorParameters(parameterString);
        }
        #endregion

        #region properties
        /// <summary>
        /// Returns the parameter object chosen at construction, so integrators built from the same
        /// string can share one instance.
        /// </summary>
        public override IPSetPeakFind Parameters
        {
            get { return parameters; }
        }
        #endregion

        #region public methods

        /// <summary>
        /// Returns the type of this Integrator.
        /// </summary>
        /// <returns></returns>
        public override IntegratorType GetType()
        {
            // Identifies the algorithm without any reflection over the runtime type.
            return IntegratorType.Genie;
        }

        /// <summary>
        /// Constructs a PSetGenieIntegrator from the xml contained in the 
        /// <param name="parameterString">string</param>.  
        /// Parsed parameters are cached by their string.
        /// </summary>
        /// <param name="parameterString">
        /// xml string of integrator properties
        /// </param>
        /// <returns>
        /// PSetGenieIntegrator object.
        /// </returns>
        public PSetGenieIntegrator ParseIntegratorParameters(String parameterString)
		{
			// Null is normalised to the empty string so that rows without parameters share one
			// cache key.
			if (parameterString == null)
				parameterString = string.Empty;

            Cache<string, PSetGenieIntegrator> paramCache = GetParameterCache();
            // A null result from the cache is treated as a miss and triggers parsing.
            PSetGenieIntegrator peakFinderParams = paramCache.Get(parameterString);
            
            if (peakFinderParams == null)
            {
                // The shared default is the result for the empty string and the fallback for any
                // parse failure.
                peakFinderParams = sDefaultGenieParams;
                if (parameterString != string.Empty)
                {
                    try
                    {
                        // A clone is parsed into so the shared default is never modified and
                        // unspecified fields keep their default values.
                        peakFinderParams = (PSetGenieIntegrator)sDefaultGenieParams.Clone();
                        XmlTextReader reader 
                            = new XmlTextReader(new StringReader(parameterString));
                        // With no resolver, the reader does not fetch external DTDs or entities
                        // referenced by the stored string.
                        reader.XmlResolver = null;
                        peakFinderParams.ReadXml(reader);
                    }
                    catch (Exception ex)
                    {
                        // The failure is only traced; callers get default parameters rather than
                        // an exception.
                        Trace.WriteLine(String.Format(
                            CultureInfo.InvariantCulture,
                            "Failed to parse integrator parameters {0}: {1}",
                            parameterString,
                            ex.Message));
                        peakFinderParams = sDefaultGenieParams;
                    }
                }
                // A clone is cached, so the object returned on this miss is separate from the
                // cached one, while later calls with the same string return the cached instance
                // itself.
                paramCache.Put(parameterString, (PSetGenieIntegrator)peakFinderParams.Clone());
            }
            return peakFinderParams;
        }
        #endregion

        #region public static methods

        /// <summary>
        /// Packs this integrator's parsed parameters together with the filter passed in into one
        /// Genie parameter object for the peak finder.
        /// </summary>
        protected override IFindPeaksParameters CreateFindPeaksParameters(IPSetPeakFilter peakFilterParams)
        {
            IGenieFindPeaksParameters findPeaksParams = new GenieFindPeaksParameters();
            findPeaksParams.Parameters = parameters;
            findPeaksParams.Filter = peakFilterParams;
            return findPeaksParams;
        }

        /// <summary>
        /// Returns true if the paramter xml strings are equal.  
        /// Assumes these are parseable xml strings as these parameters
        /// can be stored in the sample or method information objects.
        /// </summary>
        /// <param name="paramXML1">
        /// string of Xml format.
        /// </param>
        /// <param name="paramXML2">
        /// string of Xml format.
        /// </param>
        /// <returns>
        /// true if strings contain equivalent integrator parameters.
        /// </returns>
        public static bool AreParametersEqual(String paramXML1, String paramXML2)
        {
            // Starts true so that identical strings, including two nulls, count as equal without
            // any parsing.
            bool equal = true;
            
            // short circuit if they are equal
            if (paramXML1 != paramXML2)
            {
                // if one is null or missing the class the they can't be equal.
                if (paramXML1 == null ||
                    paramXML2 == null ||
                    !paramXML1.Contains(PSET_CLASS) ||
                    !paramXML2.Contains(PSET_CLASS))
                {
                    // For example, a null on one side or a string from another integrator type
                    // makes the result false at once.
                    return false;
                }

                // both parameters contain PSetClassName for this integration type,
                // check for equality between values.
                equal = false;
                try
                {
                    // These casts succeed because CreateFromXML only ever builds
                    // PSetGenieIntegrator objects; a parse failure returns null, which leaves
                    // equal false.
                    PSetGenieIntegrator genieParams1 = (PSetGenieIntegrator)CreateFromXML(paramXML1);
                    PSetGenieIntegrator genieParams2 = (PSetGenieIntegrator)CreateFromXML(paramXML2);
                    if (genieParams1 != null && genieParams2 != null)
                    {
                        // Doubles are compared exactly, so 0.1 and 0.10000001 count as different.
                        equal =
                            genieParams1.InitialAreaReject == genieParams2.InitialAreaReject &&
                            genieParams1.InitialEnableShoulders == genieParams2.InitialEnableShoulders &&
                            genieParams1.InitialPeakWidth == genieParams2.InitialPeakWidth &&
                            genieParams1.InitialThreshold == genieParams2.InitialThreshold &&
                            genieParams1.UseDataScaleFactor == genieParams2.UseDataScaleFactor;
                        if (equal)
                        {
                            // Timed events are checked only once every scalar field matches.
                            equal = AreTimedEventsEqual(genieParams1.TimedEvents, genieParams2.TimedEvents);
                        }
                    }
                }
                catch (Exception)
                {
                    equal = false;
                }
            }
            return equal;
        }

        /// <summary>
        /// Order matters: two lists holding the same events in a different order are reported as
        /// unequal.
        /// </summary>
        private static bool AreTimedEventsEqual(IGenieTimedEventCollection ateList, IGenieTimedEventCollection bteList)
        {
            // A difference in count decides the result before any element is compared.
            bool equal = (ateList.Count == bteList.Count);
            
            if (equal)
            {
                // The loop stops at the first pair whose Equals returns false.
                for (int i = 0; i < ateList.Count && equal != false; i++)
                {
                    IGenieTimedEvent ate = ateList[i];
                    IGenieTimedEvent bte = bteList[i];
                    equal = ate.Equals(bte);
                }
            }
            return equal;
        }

        /// <summary>
        /// Maps a display label to a pair {first value, second value} for each field that differs.
        /// For example, if only InitialPeakWidth differs (0.1 versus 0.2), the result has one entry
        /// under the Genie_InitialPeakWidth label holding {0.1, 0.2}. Identical strings give an
        /// empty dictionary.
        /// </summary>
        public static Dictionary<string, object[]> GetGenieParamDifference(string paramXML1, string paramXML2)
        {
            Dictionary<string, object[]> diffList = 
                new Dictionary<string, object[]>();
            if (paramXML1 != paramXML2)
            {
                try
                {                
                    // attempt to parse out Genie integration params from method
                    IPSetGenieIntegrator genieParams1 
                         = CreateFromXML(paramXML1);
                    IPSetGenieIntegrator genieParams2
                         = CreateFromXML(paramXML2);
                        
                    if (genieParams1.InitialAreaReject != 
                        genieParams2.InitialAreaReject)
                    {
                        diffList.Add(Resources.Genie_InitialAreaReject,
                            new object[] {
                                genieParams1.InitialAreaReject,
                                genieParams2.InitialAreaReject
                            });
                    }
                    if (genieParams1.InitialEnableShoulders != 
                        genieParams2.InitialEnableShoulders)
                    {
                        diffList.Add(Resources.Genie_InitialEnableShoulders,
                            new object[] {
                                genieParams1.InitialEnableShoulders,
                                genieParams2.InitialEnableShoulders
                            });
                    }
                    if (genieParams1.InitialPeakWidth != 
                        genieParams2.InitialPeakWidth)
                    {
                        diffList.Add(Resources.Genie_InitialPeakWidth,
                            new object[] {
                                genieParams1.InitialPeakWidth,
                                genieParams2.InitialPeakWidth
                            });
                    }
                    if (genieParams1.InitialThreshold != 
                        genieParams2.InitialThreshold)
                    {
                        diffList.Add(Resources.Genie_InitialThreshold,
                            new object[] {
                                genieParams1.InitialThreshold,
                                genieParams2.InitialThreshold
                            });
                    }
                    if (genieParams1.UseDataScaleFactor != 
                        genieParams2.UseDataScaleFactor)
                    {
                        diffList.Add(Resources.Genie_UseDataScaleFactor,
                            new object[] {
                                genieParams1.UseDataScaleFactor,
                                genieParams2.UseDataScaleFactor
                            });
                    }
                    if (!AreTimedEventsEqual(genieParams1.TimedEvents, genieParams2.TimedEvents))
                    {
                        // Timed events are reported as whole formatted lists rather than event by
                        // event.
                        diffList.Add(Resources.Genie_TimedEvents,
                            new object[] { 
                                GetTimedEventString(genieParams1.TimedEvents), 
                                GetTimedEventString(genieParams2.TimedEvents) 
                            }
                        );
                    }
                }
                catch (Exception)
                {
                    // Any failure discards partial findings and reports a single entry with an
                    // empty key that holds both raw strings.
                    diffList.Clear();
                    diffList.Add(string.Empty, new object[] { paramXML1, paramXML2 });
                }
            }
            return diffList;
        }

        /// <summary>
        /// Parses with ReadXml onto a fresh object rather than with CreateFromXML; if that throws,
        /// the raw XML is returned unchanged, so the caller always gets something to display.
        /// </summary>
        public static string GetCondensedParameterString(string paramXML)
        {
            if (paramXML == null)
            {
                return null;
            }
            try
            {
                // attempt to parse out Genie integration params from the xml parameter string
                IPSetGenieIntegrator genieParams 
                     = new PSetGenieIntegrator();
                XmlTextReader reader = new XmlTextReader(new StringReader(paramXML));
                reader.XmlResolver = null;
                genieParams.ReadXml(reader);
                // return a multi-line string of the parameters
                return GetCondensedParameterString(genieParams);
            }
            catch (Exception)
            {
                return paramXML;
            }            
        }

        /// <summary>
        /// Produces one line in the form label=value for the five scalar fields, separated by
        /// commas and formatted with the installed UI culture, then appends the timed events in
        /// brackets.
        /// </summary>
        public static string GetCondensedParameterString(IPSetGenieIntegrator genieParams)
        {
            StringBuilder condensedParameters =
                    new StringBuilder( 1024 );

            condensedParameters.Append(
                String.Format(CultureInfo.InstalledUICulture,
                "{0}={1}, {2}={3}, {4}={5}, {6}={7}, {8}={9}",
                Resources.Genie_InitialAreaReject,
                genieParams.InitialAreaReject,
                Resources.Genie_InitialEnableShoulders,
                genieParams.InitialEnableShoulders,
                Resources.Genie_InitialPeakWidth,
                genieParams.InitialPeakWidth,
                Resources.Genie_InitialThreshold,
                genieParams.InitialThreshold,
                Resources.Genie_UseDataScaleFactor,
                genieParams.UseDataScaleFactor));
            // Nothing is appended for an empty event list, so the brackets appear only when events
            // exist.
            if (genieParams.TimedEvents.Count > 0)
            {
                condensedParameters.Append(
                    String.Format(CultureInfo.InstalledUICulture,
                    ", {0}=[{1}]",
                    Resources.Genie_TimedEvents,
                    GetTimedEventString(genieParams.TimedEvents))
                );
            }
            return condensedParameters.ToString();
        }

        /// <summary>
        /// Fills the localized Genie_TimedEvent format with Code, Time and Value as arguments 0, 1
        /// and 2, in that order.
        /// </summary>
        public static string GetTimedEventString(IGenieTimedEvent te)
        {
            if (te == null)
            {
                return null;
            }
            return (String.Format(CultureInfo.CurrentUICulture,
                Resources.Genie_TimedEvent,
                te.Code,
                te.Time,
                te.Value));
        }

        /// <summary>
        /// Joins the formatted events with "; " and no trailing separator; three events give "a; b;
        /// c", and an empty collection gives an empty string.
        /// </summary>
        public static string GetTimedEventString(IGenieTimedEventCollection teList)
        {
            StringBuilder te = new StringBuilder();
            int i = 0;
            int n = teList.Count;
            foreach (IGenieTimedEvent timedEvent in teList)
            {
                te.Append(GetTimedEventString(timedEvent));
                // The pre-increment compares the count of events written so far with the total, so
                // the separator is skipped after the last event.
                if (++i < n)
                {
                    te.Append("; ");
                }
            }
            return te.ToString();
        }
        
        /// <summary>
        /// Reads the Parameters/Parameter elements under the document root onto a new object;
        /// fields that are not listed keep the object's initial values. Any problem returns null
        /// instead of a partly filled object.
        /// </summary>
        public static IPSetGenieIntegrator CreateFromXML(string paramXML)
        {
            try
            {
                IPSetGenieIntegrator genieParams = new PSetGenieIntegrator();
                XmlDocument xmlDocument = new XmlDocument();
                // External DTDs and entities are not resolved while the stored string is loaded.
                xmlDocument.XmlResolver = null;
                xmlDocument.LoadXml(paramXML);
                XmlNodeList nl = xmlDocument.DocumentElement.SelectNodes("Parameters/Parameter");
                foreach (XmlNode n in nl)
                {
                    // An element without an id attribute throws here, and the catch below turns
                    // that into a null result.
                    string parameterName = n.Attributes["id"].InnerText;
                    if (parameterName != "TimedEvents")
                    {
                        // Every parameter other than TimedEvents must have a Value child element.
                        string parameterValue = n.SelectSingleNode("Value").InnerText;
                        switch (parameterName)
                        {
                            case "InitialAreaReject":
                                // Stored values use the invariant culture, whatever the machine's.
                                genieParams.InitialAreaReject = double.Parse(parameterValue, CultureInfo.InvariantCulture);
                                break;
                            case "InitialEnableShoulders":
                                // bool.Parse accepts "True" or "False" in any letter case and
                                // throws for anything else.
                                genieParams.InitialEnableShoulders = bool.Parse(parameterValue);
                                break;
                            case "InitialPeakWidth":
                                genieParams.InitialPeakWidth = double.Parse(parameterValue, CultureInfo.InvariantCulture);
                                break;
                            case "InitialThreshold":
                                genieParams.InitialThreshold = double.Parse(parameterValue, CultureInfo.InvariantCulture);
                                break;
                            case "UseDataScaleFactor":
                                genieParams.UseDataScaleFactor = bool.Parse(parameterValue);
                                break;
                            default:
                                // An unknown parameter id rejects the whole string, so the method
                                // returns null.
                                throw new ArgumentException();
                        }
                    }
                    else
                    {
                        // Each TimedEvent child supplies its Code, Time and Value as attributes,
                        // and the events are added in document order.
                        XmlNodeList teList = n.SelectNodes("TimedEvent");
                        foreach (XmlNode te in teList)
                        {
                            GenieTimedEvent timedEvent = new GenieTimedEvent();
                            // The Code attribute must name a GenieTimedEventCode member;
                            // Enum.Parse matches it case-sensitively here.
                            timedEvent.Code = (GenieTimedEventCode)Enum.Parse(typeof(GenieTimedEventCode), te.Attributes["Code"].InnerText);
                            timedEvent.Time = double.Parse(te.Attributes["Time"].InnerText, CultureInfo.InvariantCulture);
                            timedEvent.Value = double.Parse(te.Attributes["Value"].InnerText, CultureInfo.InvariantCulture);
                            genieParams.TimedEvents.Add(timedEvent);
                        }
                    }
                }
                return genieParams;
            }
            catch (Exception)
            {
                // Returning null instead of throwing is what AreParametersEqual relies on to
                // report false.
                return null;
            }
        }
        #endregion        
    }
}
