/*
 * Records one audit event and returns a status code and a count. It first runs
 * AuditTrailBaseEventGet to find the base event, then checks the comma-separated parameterString
 * against the expected parameter count. It then inserts an AuditTrailEvent row carrying the base
 * event's Id and captures the identity of that row. For each parameter whose type code is 7, 10 or
 * 15, it inserts rows into AuditTrailEventParameterValues, splitting multi-part type 15 values on
 * ';' into numbered pieces. A SqlException anywhere in the lookup or the inserts becomes status
 * -3, and count is 1 only when status ends as Success.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailEventAdd : AuditDatabaseStoredProcedure<AuditTrailEventAdd, AuditTrailEventAdd.Input, AuditTrailEventAdd.Output, AuditTrailEventAdd.Variables>
    {
        /// <summary>
        /// These are the only values status can end with: 0 added, -1 no matching base event, -2
        /// parameter count mismatch, -3 a SqlException was caught.
        /// </summary>
        private const int Success = 0;
        private const int UndefinedEvent = -1;
        private const int ParametersMismatch = -2;
        private const int SqlExceptionStatus = -3;

        [SqlProcedure(Name = "AuditTrailEventAdd")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        public static void StoredProcedure(string clientVersion, DateTime eventTime, string machine, string username, [SqlFacet(IsNullable = true, IsFixedLength = true, MaxSize = 85)] byte[] userSid, [SqlFacet(IsNullable = true)] Guid sessionID, string product, string category, int eventID, string parameterString, string processSessionId, out int status, out int count)
        {
            CheckVersion(clientVersion);

            // status stays Success unless a branch below changes it, and count stays 0 until the
            // final check.
            status = Success;
            count = 0;

            AuditTrailBaseEventGet.Input auditTrailBaseEventGetInput = new AuditTrailBaseEventGet.Input(product, category, eventID);
            try
            {
                // The lookup's Found, ParametersCount, UniqueEventID and ParameterTypes drive
                // every later step in this method.
                AuditTrailBaseEventGet.Output auditTrailBaseEventGetOutput = StoredProcedure<AuditTrailBaseEventGet, AuditTrailBaseEventGet.Input, AuditTrailBaseEventGet.Output, AuditTrailBaseEventGet.Variables>.ExecuteNonQuery("context connection=true", auditTrailBaseEventGetInput);

                if (auditTrailBaseEventGetOutput.Found == 0)
                {
                    // Event is not found.  So we return that the event is undefined.
                    status = UndefinedEvent;
                }
                else
                {   // Event is known, now check parameters for the event.
                    // Both the count from NumberOfParameters and the number of split entries must
                    // equal ParametersCount. For example, ParametersCount 3 with a split of two
                    // entries gives -2 and inserts nothing.
                    int numParameterValues = AuditTrailUtils.NumberOfParameters(parameterString);
                    string[] parameterValues = AuditTrailUtils.splitString(parameterString, ',');

                    if (numParameterValues != auditTrailBaseEventGetOutput.ParametersCount || numParameterValues != parameterValues.Length)
                    {
                        status = ParametersMismatch;
                    }
                    else
                    {   // parameters are valid, and number of parameters is valid, so add the event!

                        // The base event's Id is formatted into the text as a literal, and the
                        // other columns are bound as parameters. @@IDENTITY, read right after the
                        // insert, gives the identity value last generated in this session, which
                        // is the new event row's key.
                        string sqlString = string.Format(
                            " INSERT INTO " + " " +
                            "[AuditTrailEvent]" +
                            " " + " ( " + "  " +
                            "[AuditTrailEvent]" + "." + "[Id]" + " " + ", " + "" + "  " +
                            "[AuditTrailEvent]" + "." + "[EventTime]" + " " + ", " + "" + "  " +
                            "[AuditTrailEvent]" + "." + "[Machine]" + " " + ", " + "" + "  " +
                            "[AuditTrailEvent]" + "." + "[Username]" + " " + ", " + "" + "  " +
                            "[AuditTrailEvent]" + "." + "[UserSid]" + " " + ", " + "" + "  " +
                            "[AuditTrailEvent]" + "." + "[SessionID]" + " " + ", " + "" + "  " +
                            "[AuditTrailEvent]" + "." + "[Parameters]" + " " + ", " + "" + "  " +
                            "[AuditTrailEvent]" + "." + "[ProcessSessionId]" + " " + "" + "  " +
                            " )  VALUES (  " +
                            " " + " " + "  " +
                            "" + "{0}" + " " + ", " + "" + "  " +
                            "@EventTime" + " " + ", " + "" + "  " +
                            "@Machine" + " " + ", " + "" + "  " +
                            "@Username" + " " + ", " + "" + "  " +
                            "@UserSid" + " " + ", " + "" + "  " +
                            "@SessionID" + " " + ", " + "" + "  " +
                            "@ParameterString" + " " + ", " + "" + "  " +
                            "@ProcessSessionId" + " " + "" + "  " +
                            "   ) ; " +
                            " SET " + "  " + "@AuditTrailEventUniqueId" + " " + "=" + "@@IDENTITY" + "" +
                            " "
                            , auditTrailBaseEventGetOutput.UniqueEventID);

                        using (SqlConnection sqlConnection = new SqlConnection("context connection=true"))
                        {
                            sqlConnection.Open();

                            long auditTrailEventUniqueId;
                            using (SqlCommand sqlCommand = CreateCommand(sqlConnection, sqlString, false))
                            {

                                // This variable first holds the base event Id and is overwritten
                                // with the inserted row's identity once the command has run.
                                auditTrailEventUniqueId = auditTrailBaseEventGetOutput.UniqueEventID;
                                // @AuditTrailEventUniqueId is built directly as a BigInt output
                                // parameter, so that after execution it carries the identity
                                // assigned by SET.
                                sqlCommand.Parameters.AddRange(new[]
                                {
                                    InputParameter("@UniqueEventID", typeof(long), auditTrailEventUniqueId),
                                    InputParameter("@EventTime", typeof(DateTime), eventTime),
                                    InputParameter("@Machine", typeof(string), machine),
                                    InputParameter("@Username", typeof(string), username),
                                    InputParameter("@UserSid", typeof(byte[]), userSid),
                                    InputParameter("@SessionID", typeof(Guid), sessionID),
                                    InputParameter("@ParameterString", typeof(string), parameterString),
                                    InputParameter("@ProcessSessionId", typeof(string), processSessionId),
                                    OutputParameter("@Status", SqlDbType.Int, 0),
                                    OutputParameter("@Count", SqlDbType.Int, 0),

                                    // Using a out parameter to get the identity created from the Insert.
                                    new SqlParameter("@AuditTrailEventUniqueId", SqlDbType.BigInt)
                                        {Direction = ParameterDirection.Output},
                                });

                                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                                // The cast needs a non-null bigint. The value becomes the
                                // EventInstanceId of every parameter row inserted below.
                                auditTrailEventUniqueId = (Int64) (sqlCommand.Parameters["@AuditTrailEventUniqueId"].Value);
                            }

                            // One type code per parameter, in the same order as parameterValues,
                            // so the two arrays share parameterIndex.
                            string[] parameterTypes = auditTrailBaseEventGetOutput.ParameterTypes.Split(',');

                            // Each execution inserts one value row: ParameterPosition is the
                            // zero-based index within parameterString, and SequenceNumber orders
                            // the pieces of one split value.
                            sqlString =
                                " INSERT INTO " + " " +
                                "[AuditTrailEventParameterValues]" +
                                " " + " ( " + "  " +
                                "[AuditTrailEventParameterValues]" + "." + "[EventInstanceId]" + " " + ", " + "" +
                                "  " +
                                "[AuditTrailEventParameterValues]" + "." + "[ParameterPosition]" + " " + ", " + "" +
                                "  " +
                                "[AuditTrailEventParameterValues]" + "." + "[SequenceNumber]" + " " + ", " + "" + "  " +
                                "[AuditTrailEventParameterValues]" + "." + "[TextValue]" + " " + "" + "  " +
                                " )  VALUES (  " +
                                " " + " " + "  " +
                                "@EventInstanceId" + " " + "," + "" + "  " +
                                "@ParameterPosition" + " " + ", " + "" + "  " +
                                "@SequenceNumber" + " " + ", " + "" + "  " +
                                "@TextValue" + " " + "" + "  " +
                                "   ); ";
                            // One command is reused for every value row. Its parameters are
                            // cleared and added again before each execution, so each name is bound
                            // exactly once per insert.
                            using (SqlCommand sqlCommand = CreateCommand(sqlConnection, sqlString, false))
                            {
                                // Parameters whose type code is anything other than 7, 10 or 15
                                // get no value row at all, although they still count toward the
                                // earlier length check.
                                for (int parameterIndex = 0; parameterIndex < parameterValues.Length; parameterIndex++)
                                {
                                    // we only handle a few types right now....no date, or complex
                                    if (string.Equals("7", parameterTypes[parameterIndex],
                                        StringComparison.OrdinalIgnoreCase) ||
                                        string.Equals("10", parameterTypes[parameterIndex],
                                            StringComparison.OrdinalIgnoreCase)
                                        ||
                                        string.Equals("15", parameterTypes[parameterIndex],
                                            StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Delimited values in a single parameter for this parameter index:
                                        string param = parameterValues[parameterIndex];
                                        // Splitting happens only for type 15 when
                                        // NumberOfParameterValues reports more than one
                                        // ';'-separated value. Type 7 and 10 values are always
                                        // stored whole, even when they contain ';'.
                                        if (AuditTrailUtils.NumberOfParameterValues(param, ';') > 1 &&
                                            string.Equals("15", parameterTypes[parameterIndex],
                                                StringComparison.OrdinalIgnoreCase))
                                        {
                                            string[] subValues = AuditTrailUtils.splitStringValues(
                                                parameterValues[
                                                    parameterIndex], ';' /* value seperator */);
                                            // For a type 15 value split into "x", "y" and "z",
                                            // three rows are written with the same
                                            // ParameterPosition and SequenceNumber 0, 1 and 2.
                                            for (int seqNum = 0; seqNum < subValues.Length; seqNum++)
                                            {
                                                sqlCommand.Parameters.Clear();
                                                sqlCommand.Parameters.Add(new SqlParameter("@EventInstanceId",
                                                    auditTrailEventUniqueId));
                                                sqlCommand.Parameters.Add(new SqlParameter("@ParameterPosition",
                                                    parameterIndex));
                                                sqlCommand.Parameters.Add(new SqlParameter("@SequenceNumber",
                                                    seqNum));
                                                // A null piece is stored as a single space. Other
                                                // pieces are formatted first and then truncated, in
                                                // that order.
                                                sqlCommand.Parameters.Add(new SqlParameter("@TextValue",
                                                    subValues[seqNum] == null
                                                        ? " "
                                                        : AuditTrailUtils.TruncateParameterValue(
                                                            AuditTrailUtils.FormatAStingParameter(
                                                                subValues[seqNum]))));
                                                SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                                            }
                                        }
                                        else
                                        {
                                            // The single-row path: the whole value is formatted,
                                            // truncated and stored at its position.
                                            sqlCommand.Parameters.Clear();

                                            sqlCommand.Parameters.Add(new SqlParameter("@EventInstanceId",
                                                auditTrailEventUniqueId));
                                            sqlCommand.Parameters.Add(new SqlParameter("@ParameterPosition",
                                                parameterIndex));
                                            int seq = 0; // Always 0, the whole value is stored as one entry
                                            sqlCommand.Parameters.Add(new SqlParameter("@SequenceNumber", seq));
                                            sqlCommand.Parameters.Add(new SqlParameter("@TextValue",
                                                AuditTrailUtils.TruncateParameterValue(
                                                    AuditTrailUtils.FormatAStingParameter(
                                                        parameterValues[parameterIndex]))));
                                            SqlContext.Pipe.ExecuteAndSend(sqlCommand);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException)
            {
                // This catch handles only SqlException; exceptions of other types leave the
                // method. Rows inserted before the failure are not deleted here.
                status = SqlExceptionStatus;
            }

            if (status == Success)
            {
                // count reports one added event only when every step reached Success. On -1, -2 or
                // -3 it stays 0.
                count = 1;
            }
        }


        /// <summary>
        /// The ordinals are the indices used by the mapping attributes below. Product, Category and
        /// UniqueEventID appear here and in Input even though the procedure method itself takes no
        /// UniqueEventID.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)] EventTime,
            [Variable(Direction.Input)] Machine,
            [Variable(Direction.Input)] Username,
            [Variable(Direction.Input)] UserSid,
            [Variable(Direction.Input)] SessionID,
            [Variable(Direction.Input)] Product,
            [Variable(Direction.Input)] Category,
            [Variable(Direction.Input)] UniqueEventID,
            [Variable(Direction.Input)] ParameterString,
            [Variable(Direction.Input)] ProcessSessionId,
            [Variable(Direction.Output)] Status,
            [Variable(Direction.Output)] Count,
        }

        /// <summary>
        /// Arguments for invoking this procedure through the generic StoredProcedure machinery. The
        /// fields mirror the procedure's inputs, except that clientVersion is absent and
        /// UniqueEventID is added.
        /// </summary>
        public struct Input
        {
            [InputMapping((int) Variables.EventTime)]
            public DateTime EventTime;

            [InputMapping((int) Variables.Machine)]
            public string Machine;

            [InputMapping((int) Variables.Username)]
            public string Username;

            [InputMapping((int) Variables.UserSid)]
            public byte[] UserSid;

            [InputMapping((int) Variables.SessionID)]
            public Guid SessionID;

            [InputMapping((int) Variables.Product)]
            public string Product;

            [InputMapping((int) Variables.Category)]
            public string Category;

            [InputMapping((int) Variables.UniqueEventID)]
            public Int64 UniqueEventID;

            [InputMapping((int) Variables.ParameterString)]
            public string ParameterString;

            [InputMapping((int) Variables.ProcessSessionId)]
            public string ProcessSessionId;

            public Input(DateTime eventTime, string machine, string username, byte[] userSid, Guid sessionID,
                         string product, string category, long uniqueEventID, string parameterString, string processSessionId)
            {
                Product = product;
                Category = category;
                EventTime = eventTime;
                Machine = machine;
                Username = username;
                UserSid = userSid;
                SessionID = sessionID;
                UniqueEventID = uniqueEventID;
                ParameterString = parameterString;
                ProcessSessionId = processSessionId;
            }
        }

        /// <summary>
        /// Receives the status code and count through their Int output mappings.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int) Variables.Status, SqlDbType.Int)]
            public int Status;

            [OutputMapping((int) Variables.Count, SqlDbType.Int)]
            public int Count;
        }
    }
}
