/*
 * Parses an XML string of display formats and inserts one AuditEventStrings row for each
 * AuditEventXMLDefinitionDisplayFormat element, with every row sharing the same eventStringID. For
 * each element it reads the Locale, Message and Description children, validates them, and then
 * runs a parameterized INSERT that reports @@ROWCOUNT back through an output parameter. Processing
 * stops at the first element that fails validation or inserts no row. Rows inserted for earlier
 * elements are not removed by this code. The outcome is returned through the status out parameter:
 * 0 for success, -7 for bad values, -6 when no row is inserted and -3 on a SqlException.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Xml;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System.Collections.Generic;
using System;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditEventStringsXmlInsert
        : AuditDatabaseStoredProcedure<
               AuditEventStringsXmlInsert, AuditEventStringsXmlInsert.Input, AuditEventStringsXmlInsert.Output, AuditEventStringsXmlInsert.Variables>
    {
        #region Constants

        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;
        private const int status_NoAuditStringID = -6;
        private const int status_ParameterError = -7;
        /// <summary>
        /// Child element names are compared case-insensitively. The outer tag is found with
        /// GetElementsByTagName, which matches case-sensitively.
        /// </summary>
        private const string EventStringTag = "AuditEventXMLDefinitionDisplayFormat";
        private const string EventStringTagLocale = "Locale";
        private const string EventStringTagFormatString = "Message";
        private const string EventStringTagDescription = "Description";

        #endregion

        #region Input / Output

        /// <summary>
        /// FormatStrings is declared as an input, but the INSERT below uses only the ID
        /// placeholder; the XML content reaches SQL as separate parameters.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            ID,
            [Variable(Direction.Input)]
            FormatStrings,
            [Variable(Direction.Output)]
            Status
        }

        public struct Input
        {
            [InputMapping((int)Variables.ID)]
            public int ID;
            [InputMapping((int)Variables.FormatStrings)]
            public string FormatStrings;

            public Input(int id, string eventFormatStrings)
            {
                ID = id;
                FormatStrings = eventFormatStrings;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Status, SqlDbType.SmallInt)]
            public short Status;
        }

        #endregion

        // * The method defined here is the code of the stored
        // * procedure that is declared in code in other layers
        // * of the database library.
        [SqlProcedure(
           Name = "AuditEventStringsXmlInsert"
           )]
        [StoredProcedure(
           ExecuteAs = WellKnownSidType.LocalSystemSid,
           ExecuteBy = "managementdb"
           )]
        public static void StoredProcedure(
           string clientVersion,
           Int32 eventStringID,
           string formatStrings,
           out int status)
        {
            status = status_Success;

            CheckVersion(clientVersion);

            // This holds the @@ROWCOUNT of the most recent INSERT and is checked after every
            // element.
            int recordCount = 0;

            try
            {
                XmlDocument load_xml_event_strings_doc = new XmlDocument();
                // With a null resolver, external DTDs and entities referenced by the XML are not
                // fetched while the document loads.
                load_xml_event_strings_doc.XmlResolver = null;
                // Malformed XML throws an XmlException here. Only SqlException is caught below, so
                // this error propagates without setting a status.
                load_xml_event_strings_doc.LoadXml(formatStrings);

                XmlElement root = load_xml_event_strings_doc.DocumentElement;
                // GetElementsByTagName matches at any depth below the root. If nothing matches,
                // the loop does not run and status stays 0.
                XmlNodeList definitionNodeList = root.GetElementsByTagName(EventStringTag);
                for (Int32 x = 0; x < definitionNodeList.Count; x++)
                {
                    // These values are reset for each element. A missing Locale therefore leaves
                    // localeID at 0, which fails validation, and a missing Description stores an
                    // empty string rather than NULL.
                    string localeID_text = "";
                    Int16 localeID = 0;
                    string eventDescription = "";
                    string eventFormatString = "";

                    // Only element children are read, so text and comment nodes are skipped. If a
                    // child tag repeats, the last one wins.
                    foreach (XmlNode node in definitionNodeList[x].ChildNodes)
                    {
                        XmlElement element = node as XmlElement;
                        if (element == null)
                            continue;

                        //now parse
                        if (StringComparer.OrdinalIgnoreCase.Compare(element.Name, EventStringTagLocale) == 0)
                        {
                            localeID_text = element.InnerText;
                            // For example, "1033" parses to 1033. Text like "40000" overflows
                            // Int16 and throws, and that exception is not caught here.
                            localeID = Int16.Parse(localeID_text);
                        }
                        else
                        if (StringComparer.OrdinalIgnoreCase.Compare(element.Name, EventStringTagFormatString) == 0)
                        {
                            eventFormatString = element.InnerText;
                        }
                        else
                        if (StringComparer.OrdinalIgnoreCase.Compare(element.Name, EventStringTagDescription) == 0)
                        {
                            eventDescription = element.InnerText;
                        }
                    }

                    // Validation failure returns -7 immediately. The INSERT for this element never
                    // runs.
                    status = ValidateEventFormatStrings(localeID, eventFormatString, eventDescription);
                    if (status != status_Success)
                        return;

                    // SET @Count=@@ROWCOUNT in the same batch captures how many rows the INSERT
                    // just added, so the code can check it after execution.
                    string query = Build(
                        "INSERT INTO", typeof(AuditEventStrings),
                        "(",
                        List(
                            AuditEventStrings.Id,
                            AuditEventStrings.LocaleID,
                            AuditEventStrings.FormatString,
                            AuditEventStrings.ShortDescription
                        ),
                        ") VALUES (",
                        List(
                            Variables.ID,
                            "@LocaleID", "@FormatString",  "@ShortDescription"
                        ),
                        ");",
                        "SET",
                        "@Count",
                        "=@@ROWCOUNT");

                    using (SqlCommand command = CreateCommand(query))
                    {
                        command.Parameters.Add(new SqlParameter("@ID", eventStringID));
                        command.Parameters.Add(new SqlParameter("@LocaleID", localeID));
                        command.Parameters.Add(new SqlParameter("@FormatString", eventFormatString));
                        command.Parameters.Add(new SqlParameter("@ShortDescription", eventDescription ?? (object)DBNull.Value));
                        
                        // @Count is declared as an output parameter so the batch can hand the row
                        // count back to the C# code.
                        command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });

                        SqlContext.Pipe.ExecuteAndSend(command);
                        // The output value can only be read after ExecuteAndSend has completed.
                        recordCount = (int)command.Parameters["@Count"].Value;
                    }

                    if (recordCount == 0)
                    {
                        // An INSERT that added no row ends the loop with -6, and the remaining
                        // elements are not processed.
                        status = status_NoAuditStringID;
                        return;
                    }

                }
            }
            catch (SqlException)
            {
                status = status_SqlExceptionStatus;
                throw;
            }
        }

        /// <summary>
        /// Returns -7 when localeID is 0 or below, or when the format string is null or empty.
        /// Otherwise it returns 0. The description is not checked. For example, locale 1033 with
        /// message "x" returns 0, and locale 0 returns -7.
        /// </summary>
        private static int ValidateEventFormatStrings(int localeID, string eventFormatString, string eventDescription)
        {
            int status = status_Success;

            if (localeID <= 0)
            {
                status = status_ParameterError;
                return status;
            }

            if (eventFormatString == null || eventFormatString.Length == 0)
            {
                status = status_ParameterError;
                return status;
            }

            return status;
        }
    }
}
