/*
 * Writes audit trail events to the Windows Application event log under its own source, using event
 * definitions loaded once from an XML file in the executing assembly's directory. The constructor
 * deserializes that file and flattens its product, category and event tree into a dictionary keyed
 * by lowercase "product::category::eventid". It also registers the event source if it is missing.
 * ProcessEvent looks up each incoming event by the same key, picks a message format for the
 * current culture, and writes a message that ends with a CEF line built by GetCEFFormatString.
 * Events with no matching definition, or whose definition has no formats, are not written and
 * return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Diagnostics;
using System.Text;
using AuditTrail;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.AuditTrail.Common;


namespace Zalmevik.DirectAudit.AuditTrail
{
    class AuditTrailTargetEventViewer : AuditTrailTarget
    {
        /// <summary>
        /// Resolved against the directory of the executing assembly, not the working directory.
        /// </summary>
        private const string outputFileName = "AuditTrailEvents.xml";
        private const string eventSourceName = "Zalmevik AuditTrail V2";
        private const string EventLogName = "Application";
        private const string EqualSign = "=";
        private const string EqualSignReplacement = "\\=";

        /// <summary>
        /// Keyed by GetIdentifier, so lookups ignore case in product and category names. It stays
        /// empty when the definition file is absent, and then every ProcessEvent call returns
        /// false.
        /// </summary>
        private Dictionary<String, AuditEventDefinitionObject> AuditEventDefinitionList = new Dictionary<string, AuditEventDefinitionObject>();

        /// <summary>
        /// CEF severity values on the 0 to 10 scale; GetCEFEventType writes them into the severity
        /// field of the CEF header.
        /// </summary>
        internal enum CEFenumLevel : int
        {
            ECefCritical = 10,
            ECefError = 9,
            ECefWarning = 7,
            ECefInformation = 5,
            ECefVerbose = 3,
            ECefTrace = 1
        }
        public AuditTrailTargetEventViewer()
        {
            string fileFullPath = System.IO.Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), outputFileName);
            if (File.Exists(fileFullPath))
            {
                AuditEventDefinition message = GetAuditEventDefinition(fileFullPath);
                CreateAuditEventList(message);
            }
            else
            {
                Log.Information("No Event log message file exists");
            }

            // The source is created under the Application log only when it is not registered yet;
            // LogEvent later registers a handle by this same name.
            if (!EventLog.SourceExists(eventSourceName))
            {
                EventLog.CreateEventSource(eventSourceName, EventLogName);
            }
        }

        /// <summary>
        /// Visits every event of every category of every product. A repeated product, category and
        /// event combination overwrites the earlier entry, so the last one in the file wins.
        /// </summary>
        private void CreateAuditEventList(AuditEventDefinition definition)
        {
            foreach (AuditEventDefinitionProduct product in definition.Products)
            {
                foreach (AuditEventDefinitionCategory category in product.Categories)
                {
                    foreach (AuditEventDefinitionEvent eventDef in category.EventIDs)
                    {
                        // The Windows event ID combines the category and event numbers: category 2
                        // and event 15 give 2 * 3000 + 15 = 6015.
                        int eventID = (category.CategoryID * 3000) + eventDef.EventID;
                        Log.Verbose("processing  Product {0},  category  {1}, event {2}", product.Name, category.Name, eventDef.EventID);
                        AuditEventDefinitionList[GetIdentifier(product.Name, category.Name, eventDef.EventID)] = new AuditEventDefinitionObject(eventDef, eventID, product.Version);
                    }
                }
            }
        }

        /// <summary>
        /// Lowercasing makes "Agent::Login::7" and "agent::login::7" the same key; ProcessEvent
        /// builds its lookup key here as well, so both sides match.
        /// </summary>
        private static string GetIdentifier(string productName, string categoryName, int eventDefinitionEventEventID)
        {
            return String.Format("{0}::{1}::{2}", productName, categoryName, eventDefinitionEventEventID).ToLower();
        }

        public override bool ProcessEvent(AuditTrailEventData eventObject)
        {
            string identifier = GetIdentifier(eventObject.Product, eventObject.Category, eventObject.EventId);

            if (!AuditEventDefinitionList.ContainsKey(identifier))
            {
                Log.Verbose("failed to log event because the message does not exist in the resource file {0} ", identifier);
                return false;
            }

            AuditEventDefinitionObject eventXMLObject = AuditEventDefinitionList[identifier];
            AuditEventDefinitionEvent eventDefinitionEvent = eventXMLObject.AuditEventDefinitionEventData;
            if (eventDefinitionEvent.Formats.Count == 0)
            {
                return false;
            }

            // Falls back to the first format when no format's Locale equals the current culture's
            // LCID, for example 1033 for en-US.
            AuditEventXMLDefinitionDisplayFormat messageDef = eventDefinitionEvent.Formats[0];
            foreach (AuditEventXMLDefinitionDisplayFormat format in eventDefinitionEvent.Formats)
            {
                if (CultureInfo.CurrentCulture.LCID == format.Locale)
                {
                    messageDef = format;
                    break;
                }
            }
            // Built outside the try block. If building it fails, GetCEFFormatString returns an
            // empty string, so the message is still written without the CEF part.
            string cefFormatedString = GetCEFFormatString(eventXMLObject, eventObject);

            try
            {
                // Critical and error definitions become Error entries, warnings become Warning,
                // and every other level becomes Information.
                EventLogEntryType eventType = GetWindowsEventType(ConvertToELevel(eventDefinitionEvent.Level));

                //Write message details
                string winEventMessage = String.Format(CultureInfo.CurrentCulture, global::AuditTrail.Properties.Resources.PRODUCT_NAME, eventObject.Product) + Environment.NewLine;
                winEventMessage += String.Format(CultureInfo.CurrentCulture, global::AuditTrail.Properties.Resources.CATEGORY_NAME, eventObject.Category) + Environment.NewLine;
                winEventMessage += String.Format(CultureInfo.CurrentCulture, global::AuditTrail.Properties.Resources.EVENT_NAME, eventDefinitionEvent.EventName) + Environment.NewLine;

                // Array parameters are flattened first so each fills one placeholder. A Message
                // whose placeholder index exceeds the parameter count throws FormatException,
                // which the catch below turns into a false return.
                string DisplayMessage = String.Format(messageDef.Message, GetOneDimensionalArray(eventObject.Parameters));
                winEventMessage += String.Format(CultureInfo.CurrentCulture, global::AuditTrail.Properties.Resources.MESSAGE_NAME, DisplayMessage);
                winEventMessage += Environment.NewLine + Environment.NewLine + cefFormatedString;

                // The Windows event ID is the derived category-and-event number, not the raw
                // EventId of the incoming event.
                LogWindowsEvent.LogEvent(eventSourceName, eventObject.UserSid, (ushort)eventType, (uint)eventXMLObject.ZalmevikEventID, winEventMessage);

                Log.Verbose("Sent Windows event log Event  {0}", winEventMessage);
                return true;
            }
            catch (Exception ex2)
            {
                Log.Error("Failed to sent windows event Error {0} ", ex2.Message);
            }
            return false;
        }

        /// <summary>
        /// Joins array parameters with commas so each one fills a single format placeholder, for
        /// example {1,2} becomes "1,2"; a null parameter stays null and formats as empty.
        /// </summary>
        public static object[] GetOneDimensionalArray(object[] parameters)
        {
            // Produces one output entry per input parameter, in the same order, so placeholder {n}
            // still refers to the n-th parameter.
            List<object> retVal = new List<object>();

            foreach (object obj in parameters)
            {
                if (obj != null && obj.GetType().IsArray)
                {
                    string r = "";
                    foreach (object o in ((System.Collections.IEnumerable)obj))
                    {
                        // Elements are converted with ToString and joined with no trailing comma:
                        // {3, 4, 5} becomes "3,4,5".
                        r += String.IsNullOrEmpty(r) ? o.ToString() : "," + o.ToString();
                    }
                    retVal.Add(r);
                }
                else
                {
                    retVal.Add(obj);
                }
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Builds a syslog-style prefix ("MMM dd HH:mm:ss host process[pid]: LEVEL"), then the
        /// header "AUDIT_TRAIL|product|category|version|eventid|eventname|severity|", then
        /// space-separated key=value extensions. Returns an empty string if any step throws.
        /// </summary>
        private string GetCEFFormatString(AuditEventDefinitionObject aEventDefinitionObject, AuditTrailEventData eventObject)
        {
            StringBuilder cefLinesb = new StringBuilder(1000);
            string space = " ";
            string pipe = "|";
            string cefEqual = "=";
            string agentName = "AUDIT_TRAIL";

            try
            {
                AuditEventDefinitionEvent eventDefinitionEvent = aEventDefinitionObject.AuditEventDefinitionEventData;
                //cef header
                //add seelog format -MMM dd HH:mm:ss hostname PID = Process id {extract the product name.exe} [PID] :
                cefLinesb.Append(eventObject.TimeStamp.ToLocalTime().ToString("MMM dd HH:mm:ss", CultureInfo.CurrentUICulture));
                // A null host is written as the literal text "null".
                cefLinesb.Append(space + (eventObject.Host ?? "null"));
                Process currentProcess = Process.GetCurrentProcess();
                cefLinesb.Append(space + currentProcess.ProcessName + "[" + currentProcess.Id + "]: ");
                cefLinesb.Append(GetCEFEventTypeString(ConvertToELevel(eventDefinitionEvent.Level)));    //CEF level
                cefLinesb.Append(space + agentName);   //AGENT NAME
                cefLinesb.Append(pipe + eventObject.Product); // Product name
                cefLinesb.Append(pipe + eventObject.Category);  //Category
                cefLinesb.Append(pipe + aEventDefinitionObject.ProductVersion); //version
                cefLinesb.Append(pipe + eventObject.EventId);   //EventID
                cefLinesb.Append(pipe + eventDefinitionEvent.EventName);    //EventName
                cefLinesb.Append(pipe + GetCEFEventType(ConvertToELevel(eventDefinitionEvent.Level)));  //severity
                cefLinesb.Append(pipe);
                //CEF EXTENSION
                if (eventObject.User != String.Empty)
                {
                    // Reached for any value other than an exact empty string, including null,
                    // which the format call renders as empty.
                    cefLinesb.Append(string.Format(CultureInfo.CurrentCulture, global::AuditTrail.Properties.Resources.USER_NAME4CEF, eventObject.User) + space);
                }

                if (eventObject.UserSid != String.Empty)
                {
                    cefLinesb.Append(string.Format(CultureInfo.CurrentCulture, global::AuditTrail.Properties.Resources.USER_SID4CEF, eventObject.UserSid) + space);
                }
                if (eventObject.Session != String.Empty)
                {
                    cefLinesb.Append(string.Format(CultureInfo.CurrentCulture, global::AuditTrail.Properties.Resources.SESSION_ID4CEF, eventObject.Session) + space);
                }

                // Always written, and carries the same derived ID that LogEvent uses as the
                // Windows event ID.
                cefLinesb.AppendFormat("zalmevikEventID={0} ", aEventDefinitionObject.ZalmevikEventID);

                // add rest of the fields
                List<AuditEventDefinitionParameter> parameters = eventDefinitionEvent.Parameters;
                object[] processParameters = GetOneDimensionalArray(eventObject.Parameters);
                // Definition parameters and event parameters are paired by index. The loop stops
                // at the shorter list, so extra entries on either side are left out.
                for (int i = 0; (i < parameters.Count) && (i < eventObject.Parameters.Length); i++)
                {
                    {
                        // Each key is the definition's parameter name with spaces removed and
                        // lowercased, so "Target User" becomes "targetuser"; each value is escaped
                        // by processAValue.
                        cefLinesb.Append((parameters[i].Name.Replace(" ", "").ToLower(CultureInfo.CurrentCulture)) + cefEqual + processAValue(Convert.ToString(processParameters[i], CultureInfo.CurrentCulture)) + space);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to create CEF format sting , error {0}", ex.Message);
                return string.Empty;
            }

            return cefLinesb.ToString();
        }

        private string GetCEFEventTypeString(eLevel elevel)
        {
            // CEF Types -  FATAL, ERROR, WARN, INFO, DIAG, TRACE
            string CEFELevel = "INFO";
            // Index 0 is a placeholder so that eLevel values 1 to 6 index their names directly:
            // ECritical (1) gives "FATAL" and ETrace (6) gives "TRACE".
            string[] CEFELevelTypes = new string[] { "dummy", "FATAL", "ERROR", "WARN", "INFO", "DIAG", "TRACE" };

            if ((int)elevel <= CEFELevelTypes.Length)
            {
                return CEFELevelTypes[(int)elevel];
            }
            else
            {
                Log.Error("Invalid type {0}, sending it as 'INFO' ", elevel);
                return CEFELevel;
            }
        }

        /// <summary>
        /// Returns 0 for any value outside the six levels; values passed through ConvertToELevel
        /// are always one of the six.
        /// </summary>
        private int GetCEFEventType(eLevel elevel)
        {
            if (elevel == eLevel.ECritical)
            {
                return (int)CEFenumLevel.ECefCritical;
            }
            if (elevel == eLevel.EError)
            {
                return (int)CEFenumLevel.ECefError;
            }
            if (elevel == eLevel.EWarning)
            {
                return (int)CEFenumLevel.ECefWarning;
            }
            if (elevel == eLevel.EInformation)
            {
                return (int)CEFenumLevel.ECefInformation;
            }
            if (elevel == eLevel.EVerbose)
            {
                return (int)CEFenumLevel.ECefVerbose;
            }
            if (elevel == eLevel.ETrace)
            {
                return (int)CEFenumLevel.ECefTrace;
            }
            return 0;
        }

        /// <summary>
        /// Backslashes are doubled first so the escapes added for '=' and '|' are not doubled
        /// again: a=b|c\d becomes a\=b\|c\\d.
        /// </summary>
        private string processAValue(string value)
        {
            return value.Replace("\\", "\\\\").Replace(EqualSign, EqualSignReplacement).Replace("|", "\\|");
        }



        /// <summary>
        /// Levels 1 to 6 map directly onto eLevel; any other value, such as 0 or 9, is treated as
        /// EInformation.
        /// </summary>
        private eLevel ConvertToELevel(int level)
        {
            eLevel elevel = eLevel.EInformation;
            if ((level >= 1) && (level <= 6))
            {
                elevel = (eLevel)level;
            }
            return elevel;
        }

        private EventLogEntryType GetWindowsEventType(eLevel type)
        {
            EventLogEntryType evType = EventLogEntryType.Information;
            if ((type == eLevel.ECritical) || (type == eLevel.EError))
            {
                evType = EventLogEntryType.Error;
            }
            else if (type == eLevel.EWarning)
            {
                evType = EventLogEntryType.Warning;
            }

            return evType;
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Returns null when filename is null or deserialization throws, after logging the
        /// exception message and its inner exception's message, where XmlSerializer reports parse
        /// details.
        /// </summary>
        private AuditEventDefinition GetAuditEventDefinition(string filename)
        {
            try
            {
                if (filename != null)
                {
                    return Serializer.DeserializeFromXML<AuditEventDefinition>(filename);
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Failed to deserilze the events error {0} , innerError {1}", e.Message, (null != e.InnerException) ? e.InnerException.Message : "null"));
            }
            return null;
        }

        /// <summary>
        /// Pairs a parsed event definition with the Windows event ID derived from its category, and
        /// with its product's version, which fills the CEF version field.
        /// </summary>
        internal class AuditEventDefinitionObject
        {
            public AuditEventDefinitionEvent AuditEventDefinitionEventData { get; set; }
            public string ProductVersion { get; set; }

            public int ZalmevikEventID { get; set; }

            public AuditEventDefinitionObject(AuditEventDefinitionEvent eventData, int zalmevikEventID, string version)
            {
                this.AuditEventDefinitionEventData = eventData;
                this.ZalmevikEventID = zalmevikEventID;
                this.ProductVersion = version;
            }
        }
    }
}
