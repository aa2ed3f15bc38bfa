/*
 * Records one audit-trail event instance. It resolves product, category and event number to a base
 * event through AuditTrailBaseEventGet and checks that the comma-separated parameter string has
 * exactly the expected number of values. It then inserts the event row and stores selected
 * parameter values in a separate table keyed by the new row's identity. Lookup failures, count
 * mismatches and SQL errors are reported through status codes. The steps run in this order because
 * each parameter-value row needs the identity produced by the event insert, and the type list from
 * the lookup decides which values are stored.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class AuditTrailEventAdd : AuditDatabaseStoredProcedure<AuditTrailEventAdd, AuditTrailEventAdd.Input, AuditTrailEventAdd.Output, AuditTrailEventAdd.Variables>
    {
        /// <summary>
        /// Status codes returned through the status output; only Success leads to count being 1.
        /// </summary>
        const int Success = 0;
        const int UndefinedEvent = -1;
        const int ParametersMismatch = -2;
        const int SqlExceptionStatus = -3;

        public struct Input
        {
            [InputMapping(5)] public long UniqueEventID;
            [InputMapping(0)] public DateTime EventTime;
            [InputMapping(1)] public string Machine;
            [InputMapping(2)] public string Username;
            [InputMapping(3)] public byte[] UserSid;
            [InputMapping(4)] public Guid SessionID;
            [InputMapping(6)] public string ParameterString;
            [InputMapping(7)] public string ProcessSessionId;

            public Input(
                long uniqueEventID,
                DateTime eventTime,
                string machine,
                string username,
                byte[] userSid,
                Guid sessionID,
                string parameterString,
                string processSessionId)
            {
                this.EventTime = eventTime;
                this.Machine = machine;
                this.Username = username;
                this.UserSid = userSid;
                this.SessionID = sessionID;
                this.UniqueEventID = uniqueEventID;
                this.ParameterString = parameterString;
                this.ProcessSessionId = processSessionId;
            }
        }

        /// <summary>
        /// Status holds one of the codes above and Count is 1 after a successful insert, otherwise
        /// 0.
        /// </summary>
        public struct Output
        {
            [OutputMapping(8, System.Data.SqlDbType.Int)]
            public int Status;

            [OutputMapping(9, System.Data.SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            EventTime,
            [Variable(Direction.Input)]
            Machine,
            [Variable(Direction.Input)]
            Username,
            [Variable(Direction.Input)]
            UserSid,
            [Variable(Direction.Input)]
            SessionID,
            [Variable(Direction.Input)]
            UniqueEventID,
            [Variable(Direction.Input)]
            ParameterString,
            [Variable(Direction.Input)]
            ProcessSessionId,
            [Variable(Direction.Output)]
            Status,
            [Variable(Direction.Output)]
            Count
        }

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditTrailEventAdd")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        public static void StoredProcedure(
            string clientVersion,
            DateTime eventTime,
            string machine,
            string username,
            [SqlFacet(IsFixedLength = true, MaxSize = 85, IsNullable = true)] byte[] userSid,
            [SqlFacet(IsNullable = true)] Guid sessionID,
            string product,
            string category,
            int eventID,
            string parameterString,
            string processSessionId,
            out int status,
            out int count)
        {
            // declare variable
            int numberOfParameters = 0;
            long insertedRowIdValue = 0;
            long getAuditTrailEventUniqueId = 0;
            CheckVersion(clientVersion);

            // status and count initialization
            status = Success;
            count = 0;

            // Lookup key for the base event; product and category are matched by name, not by id.
            AuditTrailBaseEventGet.Input input = new AuditTrailBaseEventGet.Input(product, category, eventID);
            try
            {
                // Runs the lookup as a separate call on the context connection; a SqlException
                // raised inside it is caught below and becomes SqlExceptionStatus.
                AuditTrailBaseEventGet.Output output = ExecuteNonQuery("context connection=true", input);
                // Found is the number of matching base events, so 0 means the product, category
                // and event combination is not defined and nothing is inserted.
                if (output.Found == 0)
                {
                    status = UndefinedEvent;
                }
                else
                {
                    // Check whether parameters number match
                    numberOfParameters = AuditTrailUtils.NumberOfParameters(parameterString);
                    // Both the helper's count and the length of the comma split must equal the
                    // event's declared ParametersCount; for an event declared with 3 parameters,
                    // "a,b,c" passes only if both give 3, and any disagreement returns
                    // ParametersMismatch before anything is written.
                    String[] paramValuesList = AuditTrailUtils.splitString(parameterString, ',');
                    if (numberOfParameters != output.ParametersCount || numberOfParameters != paramValuesList.Length)
                    {
                        status = ParametersMismatch;
                    }
                    else
                    {
                        // The base event id goes into the SQL text through String.Format and
                        // becomes the event row's Id; it is a number taken from the lookup, not
                        // caller text. The trailing SET reads @@IDENTITY, the identity value
                        // generated by this insert, which later links the parameter-value rows to
                        // this instance.
                        var sql = String.Format(" INSERT INTO  [AuditTrailEvent]  (   [AuditTrailEvent].[Id]"
                            + " ,  [AuditTrailEvent].[EventTime]"
                            + " ,  [AuditTrailEvent].[Machine]"
                            + " ,  [AuditTrailEvent].[Username]"
                            + " ,  [AuditTrailEvent].[UserSid]"
                            + " ,  [AuditTrailEvent].[SessionID]"
                            + " ,  [AuditTrailEvent].[Parameters]"
                            + " ,  [AuditTrailEvent].[ProcessSessionId]"
                            + "   ) VALUES ("
                            + "   {0}"
                            + " ,  @EventTime"
                            + " ,  @Machine"
                            + " ,  @Username"
                            + " ,  @UserSid"
                            + " ,  @SessionID"
                            + " ,  @ParameterString"
                            + " ,  @ProcessSessionId"
                            + "   );"
                            + "  SET  @AuditTrailEventUniqueId  =@@IDENTITY " , output.UniqueEventID);

                        using (SqlConnection connection = new SqlConnection("context connection=true"))
                        {
                            connection.Open();
                            using (SqlCommand command = CreateCommand(connection, sql, false))
                            {
                                insertedRowIdValue = output.UniqueEventID;
                                command.Parameters.AddRange(new SqlParameter[] {
                                    InputParameter("@UniqueEventID", typeof(long),  insertedRowIdValue),
                                    InputParameter("@EventTime", typeof(DateTime),  eventTime),
                                    InputParameter("@Machine", typeof(string),  machine),
                                    InputParameter("@Username", typeof(string),  username),
                                    InputParameter("@UserSid", typeof(byte[]),  userSid),
                                    InputParameter("@SessionID", typeof(Guid),  sessionID),
                                    InputParameter("@ParameterString", typeof(string),  parameterString),
                                    InputParameter("@ProcessSessionId", typeof(string),  processSessionId),
                                    OutputParameter("@Status", SqlDbType.Int,  0),
                                    OutputParameter("@Count", SqlDbType.Int,  0)
                                });

                                // insert Audit Trail event
                                command.Parameters.Add(new SqlParameter("@AuditTrailEventUniqueId", SqlDbType.BigInt));
                                // Marked as output so the value SET from @@IDENTITY can be read
                                // back after execution.
                                command.Parameters["@AuditTrailEventUniqueId"].Direction = ParameterDirection.Output;
                                // Runs the insert and the SET as one batch; the identity is then
                                // read from the parameter and cast to long, which expects the
                                // insert to have produced an identity value.
                                SqlContext.Pipe.ExecuteAndSend(command);

                                // get the value of inserted Audit Trail event id
                                getAuditTrailEventUniqueId = (long)command.Parameters["@AuditTrailEventUniqueId"].Value;
                            }

                            // split output.ParameterTypes by ','
                            string[] paramTypesList = output.ParameterTypes.Split(',');

                            // insert parameter values
                            sql = @" INSERT INTO  [AuditTrailEventParameterValues]  (   [AuditTrailEventParameterValues].[EventInstanceId]"
                                + " ,  [AuditTrailEventParameterValues].[ParameterPosition]"
                                + " ,  [AuditTrailEventParameterValues].[SequenceNumber]"
                                + " ,  [AuditTrailEventParameterValues].[TextValue]"
                                + "   ) VALUES ("
                                + "   @EventInstanceId"
                                + " ,  @ParameterPosition"
                                + " ,  @SequenceNumber"
                                + " ,  @TextValue"
                                + "   ); ";
                            // One command is reused for every value row; its parameters are
                            // cleared and rebuilt before each execution so nothing from the
                            // previous row carries over.
                            using (SqlCommand command = CreateCommand(connection, sql, false))
                            {
                                // Walks the values by position and indexes paramTypesList with the
                                // same position, so the type list must hold at least as many codes
                                // as there are values; each value keeps its zero-based position as
                                // ParameterPosition.
                                for (int index = 0; index < paramValuesList.Length; index++)
                                {
                                    // Only values whose type code is 7, 10 or 15 are stored as
                                    // text rows; a value of any other type gets no row in this
                                    // table.
                                    if (String.Equals("7", paramTypesList[index], StringComparison.OrdinalIgnoreCase) ||
                                        String.Equals("10", paramTypesList[index], StringComparison.OrdinalIgnoreCase) ||
                                        String.Equals("15", paramTypesList[index], StringComparison.OrdinalIgnoreCase))
                                    {
                                        String paramString = paramValuesList[index];
                                        // Only type 15 may expand into several rows, and only when
                                        // the helper counts more than one ';'-separated value; a
                                        // type 7 or 10 value containing ';' is still stored whole.
                                        bool parameterListValue = ((AuditTrailUtils.NumberOfParameterValues(paramString, ';') > 1) && String.Equals("15", paramTypesList[index], StringComparison.OrdinalIgnoreCase));

                                        if (parameterListValue)
                                        {
                                            String[] paramsList = AuditTrailUtils.splitStringValues(paramValuesList[index], ';');
                                            // Each piece gets its own row, with SequenceNumber
                                            // counting from 0. If the helpers split the value at
                                            // position 2 into "x" and "y", the rows written are
                                            // (2, 0, x) and (2, 1, y).
                                            for (int seqNum = 0; seqNum < paramsList.Length; seqNum++)
                                            {
                                                command.Parameters.Clear();

                                                command.Parameters.Add(new SqlParameter("@EventInstanceId", getAuditTrailEventUniqueId));
                                                command.Parameters.Add(new SqlParameter("@ParameterPosition", index));
                                                command.Parameters.Add(new SqlParameter("@SequenceNumber", seqNum));
                                                // A null piece is stored as a single space instead
                                                // of being formatted; any other piece passes through
                                                // FormatAStingParameter and then
                                                // TruncateParameterValue.
                                                command.Parameters.Add(new SqlParameter("@TextValue", paramsList[seqNum] == null ? " " : AuditTrailUtils.TruncateParameterValue(AuditTrailUtils.FormatAStingParameter(paramsList[seqNum]))));

                                                // insert Audit Trail event parameter values
                                                SqlContext.Pipe.ExecuteAndSend(command);
                                            }
                                        }
                                        else
                                        {
                                            command.Parameters.Clear();

                                            command.Parameters.Add(new SqlParameter("@EventInstanceId", getAuditTrailEventUniqueId));

                                            command.Parameters.Add(new SqlParameter("@ParameterPosition", index));
                                            // A single value always uses sequence number 0, the
                                            // same number as the first piece of a split list.
                                            int seqNum = 0;

                                            command.Parameters.Add(new SqlParameter("@SequenceNumber", seqNum));
                                            command.Parameters.Add(new SqlParameter("@TextValue", AuditTrailUtils.TruncateParameterValue(AuditTrailUtils.FormatAStingParameter(paramValuesList[index]))));

                                            // insert Audit Trail event parameter values
                                            SqlContext.Pipe.ExecuteAndSend(command);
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
                // Only SqlException is turned into a status here; other exceptions leave the
                // procedure uncaught.
                status = SqlExceptionStatus;
            }
            // count reports one stored event only when no check failed and no SqlException
            // occurred; every other path leaves it at 0.
            if (status == Success)
            {
                count = 1;
            }
        }
    }
}
