/*
 * Parses an XML string of event parameter definitions and inserts one AuditParameter row for each
 * AuditEventDefinitionParameter element, with every row under the same auditEventID. For each
 * element it reads the Parameter, Type, Name and Description children, validates the type, then
 * runs a parameterized INSERT that returns @@ROWCOUNT through an output parameter. An invalid type
 * stops the loop with -7. An INSERT that adds no row sets -5, but the loop keeps going. A
 * SqlException sets -3 and is rethrown, while XML and number-parsing errors propagate without
 * setting any status.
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
    public class AuditParametersXMLInsert
        : AuditDatabaseStoredProcedure<
              AuditParametersXMLInsert, AuditParametersXMLInsert.Input, AuditParametersXMLInsert.Output, AuditParametersXMLInsert.Variables>
    {
        #region Constants

        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        private const int status_NoAuditEventID = -5;
        private const int status_ParameterError = -7;
        /// <summary>
        /// The child tags below are matched case-insensitively. This outer tag is located with
        /// GetElementsByTagName, which is case-sensitive.
        /// </summary>
        private const string EventParameterTag		= "AuditEventDefinitionParameter";
        private const string EventParameterTagName = "Name";
        private const string EventParameterTagType = "Type";
        private const string EventParameterTagDescription = "Description";
        private const string EventParameterTagParameter = "Parameter";

        #endregion

        #region Input / Output

        /// <summary>
        /// Parameters carries the XML text. Only AuditEventID is used as a placeholder in the
        /// INSERT, and the parsed values are bound as separate parameters.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditEventID,
            [Variable(Direction.Input)]
            Parameters,
            [Variable(Direction.Output)]
            Status
        }

        public struct Input
        {
            [InputMapping((int)Variables.AuditEventID)]
            public int AuditEventID;
            [InputMapping((int)Variables.Parameters)]
            public string Parameters;
            public Input(int auditEventID, string eventParameters)
            {
                AuditEventID = auditEventID;
                Parameters = eventParameters;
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
           Name = "AuditParametersXMLInsert"
           )]
        [StoredProcedure(
           ExecuteAs = WellKnownSidType.LocalSystemSid,
           ExecuteBy = "managementdb"
           )]
        public static void StoredProcedure(
           string clientVersion,
           int auditEventID,
           string parameters,
           out int status)
        {
            status = status_Success;

            CheckVersion(clientVersion);

            // This holds the row count reported by the latest INSERT.
            int recordCount = 0;

            try
            {
                XmlDocument load_xml_event_parameters_doc = new XmlDocument();
                // A null resolver keeps external DTDs and entities named in the XML from being
                // fetched during LoadXml.
                load_xml_event_parameters_doc.XmlResolver = null;
                // Malformed XML throws an XmlException. That exception is not caught by the
                // SqlException handler below.
                load_xml_event_parameters_doc.LoadXml(parameters);

                XmlElement root = load_xml_event_parameters_doc.DocumentElement;
                // Matching elements are found at any depth. If none exist, nothing is inserted and
                // status remains 0.
                XmlNodeList definitionNodeList = root.GetElementsByTagName(EventParameterTag);
                for (Int32 x = 0; x < definitionNodeList.Count; x++)
                {
                    // These defaults are reset for each element. A missing Parameter or Type stays
                    // 0, and a missing Name or Description is stored as an empty string rather
                    // than NULL.
                    string parameter_text = "";
                    Int16 parameter = 0;
                    string parameterType_text = "";
                    Int16 parameterType = 0;
                    string description = "";
                    string name = "";

                    // Non-element children are skipped. If a tag appears more than once, its last
                    // occurrence wins.
                    foreach (XmlNode node in definitionNodeList[x].ChildNodes)
                    {
                        XmlElement element = node as XmlElement;
                        if (element == null)
                            continue;

                        //now parse
                        if (StringComparer.OrdinalIgnoreCase.Compare(element.Name, EventParameterTagParameter) == 0)
                        {
                            parameter_text = element.InnerText;
                            // Int16.Parse throws on non-numeric text or values outside
                            // -32768..32767. Such an exception leaves this method uncaught.
                            parameter = Int16.Parse(parameter_text);
                        }
                        else
                        if (StringComparer.OrdinalIgnoreCase.Compare(element.Name, EventParameterTagType) == 0)
                        {
                            parameterType_text = element.InnerText;
                            // The parsed type is the only value that validation looks at.
                            parameterType = Int16.Parse(parameterType_text);
                        }
                        else
                        if (StringComparer.OrdinalIgnoreCase.Compare(element.Name, EventParameterTagDescription) == 0)
                        {
                            description = element.InnerText;
                        }
                        else
                        if (StringComparer.OrdinalIgnoreCase.Compare(element.Name, EventParameterTagName) == 0)
                        {
                            name = element.InnerText;
                        }
                    }

                    //Do some error checking here..
                    status = ValidateEventParameters(parameter, parameterType, name, description);
                    // A type of 0 or below, which includes a missing Type element, returns -7 at
                    // once. Rows already inserted for earlier elements remain.
                    if (status != status_Success)
                        return;

                    // The trailing SET @Count=@@ROWCOUNT runs in the same batch, so it reports how
                    // many rows this INSERT added.
                    string query = Build(
                        "INSERT INTO", typeof(AuditParameter),
                        "(",
                        List(
                            AuditParameter.AuditEventID,
                            AuditParameter.Parameter,
                            AuditParameter.ParameterType,
                            AuditParameter.Description,
                            AuditParameter.Name
                        ),
                        ") VALUES (",
                        List(
                            Variables.AuditEventID,
                            "@Parameter", "@ParameterType", "@ParameterDescription","@ParameterName"
                        ),
                        ");",
                        "SET",
                        "@Count",
                        "=@@ROWCOUNT");

                    using (SqlCommand command = CreateCommand(query))
                    {
                        command.Parameters.Add(new SqlParameter("@AuditEventID", auditEventID));
                        command.Parameters.Add(new SqlParameter("@Parameter", parameter));
                        command.Parameters.Add(new SqlParameter("@ParameterType", parameterType));
                        command.Parameters.Add(new SqlParameter("@ParameterDescription", description ?? (object)DBNull.Value));
                        command.Parameters.Add(new SqlParameter("@ParameterName", name ?? (object)DBNull.Value));    
                        
                        // @Count is declared as an output so the batch can pass the row count back
                        // to the code.
                        command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });

                        SqlContext.Pipe.ExecuteAndSend(command);
                        recordCount = (int)command.Parameters["@Count"].Value;
                    }

                    // The loop is not left here. The next element's validation reassigns status,
                    // so -5 survives only when this is the last element.
                    if (recordCount == 0)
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
        /// Returns -7 when eventParameterType is 0 or below, and 0 otherwise. The parameter number,
        /// name and description are accepted without checks. For example, type 3 gives 0 and type 0
        /// gives -7.
        /// </summary>
        private static int ValidateEventParameters(Int16 eventParameter, Int16 eventParameterType, string eventParameterName, string eventParameterDescription)
        {
            int status = status_Success;

            if (eventParameterType <= 0)
            {
                status = status_ParameterError;
                return status;
            }
            
            return status;
        }
    }
}
