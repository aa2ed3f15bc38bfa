/*
 * Looks up a BaseAuditTrailEvent row by its category and event numbers and either updates that
 * row's descriptive columns or inserts a new row, returning the row's ID and a status code through
 * out parameters. The SELECT, UPDATE and INSERT statements are composed with Build from column
 * references, literal SQL fragments and Variables members, and each command is given SqlParameters
 * named after those members. The lookup must run first, because its output @ID decides which of
 * the two write paths runs. A SqlException inside the work sets the error status and is rethrown.
 */
using System;
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using System.Xml.XPath;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using T = Zalmevik.DirectAudit.AuditDatabase.Tables;
using SP = Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
using TBL = Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class BaseAuditTrailEventInsertUpdateV2 : AuditDatabaseStoredProcedure<BaseAuditTrailEventInsertUpdateV2, BaseAuditTrailEventInsertUpdateV2.Input, BaseAuditTrailEventInsertUpdateV2.Output, BaseAuditTrailEventInsertUpdateV2.Variables>
    {
        /// <summary>
        /// Codes written to the status output: zero means success, and every failure code is
        /// negative.
        /// </summary>
        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;

        /// <summary>
        /// The InputMapping positions 0 to 7 follow the order of StoredProcedure's parameters after
        /// clientVersion, from categoryID through hasRole.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public int CategoryID;
            [InputMapping(1)]
            public int EventID;
            [InputMapping(2)]
            public short Level;
            [InputMapping(3)]
            public short ParameterCount;
            [InputMapping(4)]
            public string EventName;
            [InputMapping(5)]
            public int Result;
            [InputMapping(6)]
            public int Type;
            [InputMapping(7)]
            public bool HasRole;

            public Input(
                int categoryID,
                int eventID,
                short level,
                short parametersCount,
                string eventName,
                int result,
                int type,
                bool hasRole)
            {
                this.CategoryID = categoryID;
                this.EventID = eventID;
                this.Level = level;
                this.ParameterCount = parametersCount;
                this.EventName = eventName;
                this.Result = result;
                this.Type = type;
                this.HasRole = hasRole;
            }
        }

        /// <summary>
        /// The output positions 8 and 9 continue after the eight inputs and match the ID and status
        /// out parameters.
        /// </summary>
        public struct Output
        {
            [OutputMapping(8, SqlDbType.Int)]
            public int ID;
            [OutputMapping(9, SqlDbType.SmallInt)]
            public short Status;
        }

        /// <summary>
        /// Each member's name matches the @ parameter added for it below, so the text Build
        /// produces and the SqlParameters line up by name.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            CategoryID,
            [Variable(Direction.Input)]
            EventID,
            [Variable(Direction.Input)]
            Level,
            [Variable(Direction.Input)]
            ParameterCount,
            [Variable(Direction.Input)]
            EventName,
            [Variable(Direction.Input)]
            Result,
            [Variable(Direction.Input)]
            Type,
            [Variable(Direction.Input)]
            HasRole,
            [Variable(Direction.Output)]
            ID,
            [Variable(Direction.Output)]
            Status
        }

        [SqlProcedure(Name = "BaseAuditTrailEventInsertUpdateV2"), StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(
            string clientVersion,
            int categoryID,
            int eventID,
            int level,
            int parameterCount,
            string eventName,
            int result,
            int type,
            bool hasRole,
            out int ID,
            out int status)
        {
            // Both outputs are set before any work: the update path returns early with status
            // still 0, and ID must be definitely assigned before it can be passed by ref to
            // GetValue.
            status = status_Success;
            ID = 0;

            // The version check runs before the try, so a failure here does not set the SQL error
            // status.
            SP.BaseAuditTrailEventInsertUpdateV2.CheckVersion(clientVersion);
            try
            {
                // Reads the Id of the row whose CategoryID and EventID match the inputs into the
                // @ID variable, so the pair acts as the lookup key.
                var selectCommand = Build("SELECT", Variables.ID, "=", T.BaseAuditTrailEvent.Id,
                                        "FROM ", typeof(T.BaseAuditTrailEvent), "WHERE",
                                        T.BaseAuditTrailEvent.CategoryID, "=", Variables.CategoryID,
                                        "AND", T.BaseAuditTrailEvent.EventID, "=", Variables.EventID);
                using (SqlCommand command = CreateCommand(selectCommand))
                {
                    command.Parameters.Add(new SqlParameter("@CategoryID", categoryID));
                    command.Parameters.Add(new SqlParameter("@EventID", eventID));
                    // @ID is an output parameter so the value assigned by the SELECT can be read
                    // back after execution.
                    command.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int){ Direction = ParameterDirection.Output });
                    SqlContext.Pipe.ExecuteAndSend(command);

                    // A nonzero ID after this read means a matching row exists, and the branch
                    // below treats 0 as no match.
                    command.GetValue(Variables.ID, ref ID);

                    string updateSql;
                    // On a match, only the descriptive columns are rewritten; CategoryID and
                    // EventID are left alone because they were the lookup key.
                    if (ID != 0)
                    {
                        // For example, ID 42 produces an UPDATE of Level, ParameterCount,
                        // EventName, Result, Type and HasRole on the row with Id 42.
                        updateSql = Build(
                            "UPDATE", typeof (T.BaseAuditTrailEvent), 
                            "SET",
                                T.BaseAuditTrailEvent.Level, "=", Variables.Level, ",",
                                T.BaseAuditTrailEvent.ParameterCount, "=", Variables.ParameterCount, ",",
                                T.BaseAuditTrailEvent.EventName, "=", Variables.EventName, ",",
                                T.BaseAuditTrailEvent.Result, "=", Variables.Result, ",",
                                T.BaseAuditTrailEvent.Type, "=", Variables.Type, ",",
                                T.BaseAuditTrailEvent.HasRole, "=", Variables.HasRole,
                            "WHERE",
                                T.BaseAuditTrailEvent.Id, "=", Variables.ID);
                        using (var updateCommand = CreateCommand(updateSql))
                        {
                            updateCommand.Parameters.Add(new SqlParameter("@Level", level));
                            updateCommand.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
                            updateCommand.Parameters.Add(new SqlParameter("@EventName", eventName));
                            updateCommand.Parameters.Add(new SqlParameter("@Result", result));
                            updateCommand.Parameters.Add(new SqlParameter("@Type", type));
                            updateCommand.Parameters.Add(new SqlParameter("@HasRole", hasRole));
                            // Here @ID is an input that selects the row found by the lookup, not
                            // an output.
                            updateCommand.Parameters.Add(new SqlParameter("@ID", ID));
                            SqlContext.Pipe.ExecuteAndSend(updateCommand);

                            // Returns with status 0 and the existing row's ID, so the insert below
                            // is skipped.
                            return;
                        }
                    }
                    
                    // With no match, one batch inserts the eight values and then copies
                    // @@IDENTITY, the last identity value generated in the session, into @ID.
                    var insertSql = Build(
                            "INSERT INTO", typeof(T.BaseAuditTrailEvent), "(",
                            List(
                                T.BaseAuditTrailEvent.CategoryID,
                                T.BaseAuditTrailEvent.EventID,
                                T.BaseAuditTrailEvent.Level,
                                T.BaseAuditTrailEvent.ParameterCount,
                                T.BaseAuditTrailEvent.EventName,
                                T.BaseAuditTrailEvent.Result,
                                T.BaseAuditTrailEvent.Type,
                                T.BaseAuditTrailEvent.HasRole),
                            ") VALUES (",
                            List(
                                Variables.CategoryID,
                                Variables.EventID,
                                Variables.Level,
                                Variables.ParameterCount,
                                Variables.EventName,
                                Variables.Result,
                                Variables.Type,
                                Variables.HasRole),
                            ");",
                            "SET", Variables.ID, "=@@IDENTITY");
                    using (var insertCommand = CreateCommand(insertSql))
                    {
                        insertCommand.Parameters.Add(new SqlParameter("@CategoryID", categoryID));
                        insertCommand.Parameters.Add(new SqlParameter("@EventID", eventID));
                        insertCommand.Parameters.Add(new SqlParameter("@Level", level));
                        insertCommand.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
                        insertCommand.Parameters.Add(new SqlParameter("@EventName", eventName));
                        insertCommand.Parameters.Add(new SqlParameter("@Result", result));
                        insertCommand.Parameters.Add(new SqlParameter("@Type", type));
                        insertCommand.Parameters.Add(new SqlParameter("@HasRole", hasRole));
                        // As in the lookup, @ID must be an output parameter for the new identity
                        // to come back.
                        insertCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        SqlContext.Pipe.ExecuteAndSend(insertCommand);

                        insertCommand.GetValue(Variables.ID, ref ID);
                    }

                    // If no ID was read back from the insert, the caller receives ID 0 with the
                    // NoProductID status.
                    if (ID == 0)
                    {
                        status = status_NoProductID;
                        return;
                    }
                }
            }
            catch (SqlException )
            {
                // The status is recorded before the rethrow, and the error itself still propagates
                // to the caller.
                status = status_SqlExceptionStatus;
                throw;
            }
        }
    }
}
