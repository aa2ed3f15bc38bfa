/*
 * Parses an XML document of localized format strings and inserts one AuditEventStrings row per
 * AuditEventXMLDefinitionDisplayFormat element, all under the same eventStringID. The Locale,
 * Message and Description children of each element are collected and checked by
 * ValidateEventFormatStrings. The row is then inserted by a statement that reports @@ROWCOUNT back
 * through an output parameter. Entries are handled in document order, and the procedure returns at
 * the first one that fails validation or inserts no row, so earlier entries from the same call
 * stay inserted. Status is 0 on success, -7 for bad values, -6 for an insert of zero rows, and -3
 * on a SqlException, which is rethrown.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using System.Xml;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditEventStringsXmlInsert : AuditDatabaseStoredProcedure<AuditEventStringsXmlInsert, AuditEventStringsXmlInsert.Input, AuditEventStringsXmlInsert.Output, AuditEventStringsXmlInsert.Variables>
    {
        #region Stored procedure return values

        /// <summary>
        /// Of these codes, this procedure assigns only 0, -3, -6 and -7.
        /// </summary>
        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;
        private const int status_NoAuditStringID = -6;
        private const int status_ParameterError = -7;
        #endregion Stored procedure return values

        #region Xml tags

        //XML Event ParameterInfo TAGs
        private const string EventStringTag = "AuditEventXMLDefinitionDisplayFormat";
        /// <summary>
        /// These child element names are compared case-insensitively below, whereas EventStringTag
        /// is matched by GetElementsByTagName, which is case-sensitive.
        /// </summary>
        private const string EventStringTagLocale = "Locale";
        private const string EventStringTagFormatString = "Message";
        private const string EventStringTagDescription = "Description";
        #endregion Xml tags

        #region Stored procedure parameters

        public struct Input
        {            
            /// <summary>
            /// Indices 0 and 1 equal the positions of ID and FormatStrings in Variables, and the
            /// output index 2 of Status equals its position there.
            /// </summary>
            [InputMapping(0)]
            public int ID;
            [InputMapping(1)]
            public string FormatStrings;
            public Input(int id, string eventFormatStrings)
            {
                ID = id;
                FormatStrings = eventFormatStrings;
            }
        }

        public enum Variables
        {          
            [Variable(Direction.Input)]
            ID,
            [Variable(Direction.Input)]
            FormatStrings,
            [Variable(Direction.Output)]
            Status
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.SmallInt)]
            public short Status;
        }

        #endregion Stored procedure parameters

        [SqlProcedure(Name = "AuditEventStringsXmlInsert")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int eventStringID, string formatStrings, out int status)
        {
            // Give a default status.
            status = status_Success;
            //Check client version
            CheckVersion(clientVersion);
            int insertResult = 0;
            try
            {
                //Load the Event FormatStrings string. 
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources that the XML refers to, such as an external
                // DTD, are not fetched while loading.
                doc.XmlResolver = null;
                // Malformed XML throws XmlException here, which the SqlException handler below
                // does not catch, so it propagates to the caller.
                doc.LoadXml(formatStrings);
                XmlElement root = doc.DocumentElement;
                // GetElementsByTagName searches all descendants, not just direct children, and
                // returns them in document order.
                XmlNodeList formatStringList = root.GetElementsByTagName(EventStringTag);

                //iterate through each format string and insert them into the AuditStrings table
                for (int i = 0; i < formatStringList.Count; i++)
                {
                    // These values are reset for each entry, so no field carries over from the
                    // previous one. A missing Locale leaves eventFormat at 0, and a missing
                    // Description inserts an empty string.
                    string eventFormatStr = "";
                    short eventFormat = 0;
                    string eventDescription = "";
                    string eventFormatString = "";
                    
                    // Non-element children such as text or comments are skipped. If a child name
                    // repeats, the last occurrence wins.
                    foreach (object childNode in formatStringList[i].ChildNodes)
                    {
                        XmlElement node = childNode as XmlElement;
                        if (node == null)
                        {
                            continue;
                        }

                        if (string.Equals(node.Name, EventStringTagLocale, StringComparison.OrdinalIgnoreCase))
                        {
                            eventFormatStr = node.InnerText;
                            // short.Parse turns "1033" into 1033, but throws FormatException for
                            // non-numeric text and OverflowException outside -32768..32767.
                            // Neither exception is caught here.
                            eventFormat = short.Parse(eventFormatStr);
                        }
                        else if (string.Equals(node.Name, EventStringTagFormatString, StringComparison.OrdinalIgnoreCase))
                        {
                            eventFormatString = node.InnerText;
                        }
                        else if (string.Equals(node.Name, EventStringTagDescription, StringComparison.OrdinalIgnoreCase))
                        {
                            eventDescription = node.InnerText;
                        }       
                    }

                    // Validate the event localized strings.
                    status = ValidateEventFormatStrings(eventFormat, eventFormatString, eventDescription);

                    if (status != status_Success)
                    {
                        return;
                    }

                    // Just INSERT
                    string statement = Build
                    (
                        "INSERT INTO", typeof(AuditEventStrings), "(",
                        List(Tables.AuditEventStrings.Id, Tables.AuditEventStrings.LocaleID, Tables.AuditEventStrings.FormatString, Tables.AuditEventStrings.ShortDescription),
                        ") VALUES (", List(Variables.ID, "@LocaleID", "@FormatString", "@ShortDescription"), ");",
                        "SET", "@Count", "=@@ROWCOUNT"
                    );
                    using (SqlCommand insert = CreateCommand(statement))
                    {
                        insert.Parameters.Add(new SqlParameter("@ID", eventStringID));
                        insert.Parameters.Add(new SqlParameter("@LocaleID", eventFormat));
                        insert.Parameters.Add(new SqlParameter("@FormatString", eventFormatString));
                        insert.Parameters.Add(new SqlParameter("@ShortDescription", eventDescription != null ? (object)eventDescription : DBNull.Value));
                        // The output parameter has to be added before execution so that @Count in
                        // the batch is bound and its value can be read back afterwards.
                        insert.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });

                        Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(insert);

                        // Get result
                        insertResult = (int)insert.Parameters["@Count"].Value;
                    }

                    // When no row was inserted, the procedure stops with -6 and the entries after
                    // this one are not processed.
                    if (insertResult == 0)
                    {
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
        /// Returns 0 when localeID is positive and the format string is non-empty, and -7
        /// otherwise. The description is accepted as it is, including when empty.
        /// </summary>
        private static int ValidateEventFormatStrings(int localeID, string eventFormatString, string eventDescription)
        {
            int result = 0;

            if (localeID <= 0)
            {
                result = status_ParameterError;
                return result;
            }

            if (eventFormatString == null || eventFormatString.Length == 0)
            {
                result = status_ParameterError;
                return result;
            }

            return result;
        }
    }
}
