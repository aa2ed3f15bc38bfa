/*
 * Parses an XML list of event parameter definitions and inserts one AuditParameter row per
 * AuditEventDefinitionParameter element for a single audit event. For each element, the Parameter,
 * Type, Name and Description children are read and the entry is checked by
 * ValidateEventParameters. An INSERT then reports its @@ROWCOUNT through an output parameter.
 * Entries go in document order. A validation failure returns at once with -7 and leaves earlier
 * rows inserted, while an insert of zero rows sets -5 without stopping the loop. A SqlException
 * sets -3 and is rethrown.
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
    public class AuditParametersXMLInsert : AuditDatabaseStoredProcedure<AuditParametersXMLInsert, AuditParametersXMLInsert.Input, AuditParametersXMLInsert.Output, AuditParametersXMLInsert.Variables>
    {
        #region Stored procedure return values

        /// <summary>
        /// Of these codes, this procedure assigns only 0, -3, -5 and -7.
        /// </summary>
        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;
        private const int status_ParameterError = -7;
        #endregion Stored procedure return values

        #region XML Parameter Tags
        //XML Parameters TAGs
        private const string EventParameterTag = "AuditEventDefinitionParameter";
        /// <summary>
        /// These child names are compared case-insensitively below, while EventParameterTag is
        /// matched case-sensitively by GetElementsByTagName.
        /// </summary>
        private const string EventParameterTagName = "Name";
        private const string EventParameterTagType = "Type";
        private const string EventParameterTagDescription = "Description";
        private const string EventParameterTagParameter = "Parameter";
        #endregion XML Parameter Tags

        #region Stored procedure parameters

        public struct Input
        {   
            /// <summary>
            /// Indices 0 and 1 equal the positions of AuditEventID and Parameters in Variables, and
            /// the output index 2 of Status equals its position there.
            /// </summary>
            [InputMapping(0)]
            public int AuditEventID;
            [InputMapping(1)]
            public string Parameters;
            public Input(int auditEventID, string eventParameters)
            {
                AuditEventID = auditEventID;
                Parameters = eventParameters;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditEventID,
            [Variable(Direction.Input)]
            Parameters,
            [Variable(Direction.Output)]
            Status
        }

        public struct Output
        {   
            [OutputMapping(2, SqlDbType.SmallInt)]
            public short Status;
        }

        #endregion Stored procedure parameters
        
        [SqlProcedure(Name = "AuditParametersXMLInsert")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int auditEventID, string parameters, out int status)
        {
            // Give a default status.
            status = status_Success;
            CheckVersion(clientVersion);
            int insertResult = 0;
            try
            {
                //Load the event parameters. 
                XmlDocument doc = new XmlDocument();
                // With no resolver, external resources that the XML refers to, such as an external
                // DTD, are not fetched.
                doc.XmlResolver = null;
                // Malformed XML throws XmlException, which the SqlException handler does not
                // catch, so it reaches the caller.
                doc.LoadXml(parameters);
                XmlElement root = doc.DocumentElement;
                // This matches descendants at any depth, in document order, so nested parameter
                // elements are picked up as well.
                XmlNodeList parameterList = root.GetElementsByTagName(EventParameterTag);

                //iterate through each parameter and insert them into the AuditParameter table
                for (int i = 0; i < parameterList.Count; i++)
                {
                    // These values are reset for each entry. A missing Parameter or Type leaves 0,
                    // and a missing Name or Description inserts an empty string.
                    string eventParameterStr = "";
                    short eventParameter = 0;
                    string eventParameterTypeStr = "";
                    short eventParameterType = 0;
                    string eventParameterDescription = "";
                    string eventParameterName = "";

                    // Non-element children are skipped. If a child name repeats, its last
                    // occurrence is the one inserted.
                    foreach (object childNode in parameterList[i].ChildNodes)
                    {
                        XmlElement node = childNode as XmlElement;
                        if (node == null)
                        {
                            continue;
                        }
                        if (string.Equals(node.Name, EventParameterTagParameter, StringComparison.OrdinalIgnoreCase))
                        {
                            eventParameterStr = node.InnerText;
                            // Parameter and Type are both parsed with short.Parse, which throws
                            // FormatException on text such as "abc" and OverflowException on
                            // "40000". Neither exception is caught here.
                            eventParameter = short.Parse(eventParameterStr);
                        }
                        else if (string.Equals(node.Name, EventParameterTagType, StringComparison.OrdinalIgnoreCase))
                        {
                            eventParameterTypeStr = node.InnerText;
                            eventParameterType = short.Parse(eventParameterTypeStr);
                        }
                        else if (string.Equals(node.Name, EventParameterTagDescription, StringComparison.OrdinalIgnoreCase))
                        {
                            eventParameterDescription = node.InnerText;
                        }
                        else if (string.Equals(node.Name, EventParameterTagName, StringComparison.OrdinalIgnoreCase))
                        {
                            eventParameterName = node.InnerText;
                        }
                    }

                    // Validate the event parameter.
                    status = ValidateEventParameters(eventParameter, eventParameterType, eventParameterName,
                        eventParameterDescription);

                    if (status != status_Success)
                    {
                        return;
                    }

                    // Just INSERT
                    string statement = Build
                    (
                        "INSERT INTO", typeof(AuditParameter), "(",
                        List(Tables.AuditParameter.AuditEventID, Tables.AuditParameter.Parameter, Tables.AuditParameter.ParameterType, Tables.AuditParameter.Description, Tables.AuditParameter.Name),
                        ") VALUES (", List(Variables.AuditEventID, "@Parameter", "@ParameterType", "@ParameterDescription", "@ParameterName"), ");",
                        "SET", "@Count", "=@@ROWCOUNT"
                    );

                    using (SqlCommand insert = CreateCommand(statement))
                    {
                        insert.Parameters.Add(new SqlParameter("@AuditEventID", auditEventID));
                        insert.Parameters.Add(new SqlParameter("@Parameter", eventParameter));
                        insert.Parameters.Add(new SqlParameter("@ParameterType", eventParameterType));
                        insert.Parameters.Add(new SqlParameter("@ParameterDescription", eventParameterDescription != null ? (object)eventParameterDescription : DBNull.Value));
                        insert.Parameters.Add(new SqlParameter("@ParameterName", eventParameterName != null ? (object)eventParameterName : DBNull.Value));
                        // This is added as an output parameter so that the value of @Count in the
                        // batch can be read after execution.
                        insert.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });

                        Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(insert);

                        // Get result
                        insertResult = (int)insert.Parameters["@Count"].Value;
                    }

                    // Unlike a validation failure, this does not return, so the remaining entries
                    // are still inserted.
                    if (insertResult == 0)
                    {
                        status = status_NoAuditEventID;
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
        /// Returns -7 when eventParameterType is 0 or negative, and 0 otherwise. The other
        /// arguments do not affect the result.
        /// </summary>
        private static int ValidateEventParameters(short eventParameter, short eventParameterType, string eventParameterName, string eventParameterDescription)
        {
            int result = 0;

            if (eventParameterType <= 0)
            {
                result = status_ParameterError;
                return result;
            }

            return result;
        }
    }
}
