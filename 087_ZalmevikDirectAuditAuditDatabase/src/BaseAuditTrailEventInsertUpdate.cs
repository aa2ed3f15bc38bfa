/*
 * Inserts or updates a BaseAuditTrailEvent row keyed by the pair of categoryID and eventID, and
 * returns the Id of that row through the ID out parameter. A SELECT first assigns the existing Id
 * to an output variable. A nonzero result leads to an UPDATE of Level, ParameterCount and
 * EventName on that row. A zero result leads to an INSERT that reads the new identity back into
 * ID. All statements run through the SQL context pipe after the client version check. Status is -1
 * if ID is still 0 at the end, -3 on a rethrown SqlException, and 0 otherwise.
 */
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class BaseAuditTrailEventInsertUpdate : AuditDatabaseStoredProcedure<BaseAuditTrailEventInsertUpdate, BaseAuditTrailEventInsertUpdate.Input, BaseAuditTrailEventInsertUpdate.Output, BaseAuditTrailEventInsertUpdate.Variables>
    {
        #region Stored procedure return values

        /// <summary>
        /// Of these codes, this procedure assigns only 0, -1 and -3.
        /// </summary>
        private const int status_Success = 0;
        private const int status_NoProductID = -1;
        private const int status_NoCategoryID = -2;
        private const int status_SqlExceptionStatus = -3;
        private const int status_NoEventDefinitionID = -4;
        #endregion Stored procedure return values

        #region Stored procedure parameters

        public struct Input
        {
            /// <summary>
            /// Input indices 0 to 4 and Output indices 5 and 6 equal the positions of the matching
            /// members in Variables.
            /// </summary>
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

            public Input(int categoryID, int eventID, short level, short parametersCount, string eventName)
            {
                CategoryID = categoryID;
                EventID = eventID;
                Level = level;
                ParameterCount = parametersCount;
                EventName = eventName;
            }
        }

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
            [Variable(Direction.Output)]
            ID,
            [Variable(Direction.Output)]
            Status
        }

        public struct Output
        {
            /// <summary>
            /// ID is returned as an int, whereas Status maps to smallint.
            /// </summary>
            [OutputMapping(5, SqlDbType.Int)]
            public int ID;

            [OutputMapping(6, SqlDbType.SmallInt)]
            public short Status;
        }
        #endregion Stored procedure parameters

        [Microsoft.SqlServer.Server.SqlProcedure(Name = "BaseAuditTrailEventInsertUpdate")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int categoryID, int eventID, int level, int parameterCount, string eventName, out int ID, out int status)
        {
            // Give a default status.
            status = status_Success;
            // ID starts at 0, which the check after the lookup treats as meaning that no existing
            // row was found.
            ID = 0;

            // This call comes before the try block, so its failures are not mapped to status -3.
            CheckVersion(clientVersion);

            try
            {
                // Check to see if the event type already exists in the table. If it does, update its properties.
                string statement = Build
                (
                    "SELECT", Variables.ID, "=", Tables.BaseAuditTrailEvent.Id,
                    "FROM ", typeof(BaseAuditTrailEvent),
                    "WHERE", Tables.BaseAuditTrailEvent.CategoryID, "=", Variables.CategoryID,
                    "AND", Tables.BaseAuditTrailEvent.EventID, "=", Variables.EventID
                );

                using (SqlCommand command = CreateCommand(statement))
                {
                    command.Parameters.Add(new SqlParameter("@CategoryID", categoryID));
                    command.Parameters.Add(new SqlParameter("@EventID", eventID));
                    // @ID is output-only here: the lookup writes the matching Id into it, and
                    // GetValue then copies that value into ID.
                    command.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int) { Direction = ParameterDirection.Output });

                    Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(command);

                    // If the ID is still 0, the event is not there, so we should do an INSERT. If it is non-zero,
                    // just do an UPDATE.
                    SqlHelper.GetValue(command, Variables.ID, ref ID);

                    // Example: if categoryID 4 and eventID 100 are already stored as Id 17, ID
                    // becomes 17 and an UPDATE runs. If no such row exists, ID stays 0 and the
                    // INSERT branch runs.
                    if (ID != 0)
                    {
                        //
                        // UPDATE
                        //
                        statement = Build
                        (
                            "UPDATE", typeof(BaseAuditTrailEvent),
                            "SET", Tables.BaseAuditTrailEvent.Level, "=", Variables.Level,
                            ",", Tables.BaseAuditTrailEvent.ParameterCount, "=", Variables.ParameterCount,
                            ",", Tables.BaseAuditTrailEvent.EventName, "=", Variables.EventName,
                            "WHERE", Tables.BaseAuditTrailEvent.Id, "=", Variables.ID
                        );

                        using (SqlCommand update = CreateCommand(statement))
                        {
                            update.Parameters.Add(new SqlParameter("@Level", level));
                            update.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
                            update.Parameters.Add(new SqlParameter("@EventName", eventName));
                            // Here @ID carries the Id found by the lookup as an input value, so
                            // only that one row changes. Its CategoryID and EventID are left as
                            // they are.
                            update.Parameters.Add(new SqlParameter("@ID", ID));

                            Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(update);

                            // There really is no failure here, unless SQL is broken
                        }
                    }
                    else
                    {
                        //
                        // INSERT
                        //
                        statement = Build
                        (
                            "INSERT INTO", typeof(BaseAuditTrailEvent), "(",
                            List(Tables.BaseAuditTrailEvent.CategoryID, Tables.BaseAuditTrailEvent.EventID, Tables.BaseAuditTrailEvent.Level, Tables.BaseAuditTrailEvent.ParameterCount, Tables.BaseAuditTrailEvent.EventName),
                            ") VALUES (", List(Variables.CategoryID, Variables.EventID, Variables.Level, Variables.ParameterCount, Variables.EventName), ");",
                            "SET", Variables.ID, "=@@IDENTITY"
                        );

                        using (SqlCommand insert = CreateCommand(statement))
                        {
                            insert.Parameters.Add(new SqlParameter("@CategoryID", categoryID));
                            insert.Parameters.Add(new SqlParameter("@EventID", eventID));
                            insert.Parameters.Add(new SqlParameter("@Level", level));
                            insert.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
                            insert.Parameters.Add(new SqlParameter("@EventName", eventName));
                            // The output direction lets GetValue read the identity value back
                            // after execution.
                            insert.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int) { Direction = ParameterDirection.Output });

                            Microsoft.SqlServer.Server.SqlContext.Pipe.ExecuteAndSend(insert);

                            // Get result
                            SqlHelper.GetValue(insert, Variables.ID, ref ID);
                        }
                    }

                    // This check is reached after either branch. After an UPDATE, ID is already
                    // nonzero, so only an INSERT that yields no identity leads to -1.
                    if (ID == 0)
                    {
                        status = status_NoProductID;
                        return;
                    }
                }
            }
            catch (SqlException)
            {
                // The out value is set before rethrowing, and the exception itself still
                // propagates to the caller.
                status = status_SqlExceptionStatus;
                throw;
            }
        }
    }
}
