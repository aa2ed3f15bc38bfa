/*
 * Registers a SQL CLR stored procedure that inserts or updates one row of the BaseAuditTrailEvent
 * table, keyed by the pair of category ID and event ID, and returns the row's ID and a status
 * code. The Input and Output structs and the Variables enum link each field to a procedure
 * variable through mapping attributes, and all three are passed to the generic base class as type
 * arguments. The procedure first checks the client version. It then runs a SELECT that writes any
 * matching ID into an output parameter. A nonzero ID leads to an UPDATE of the remaining columns,
 * and zero leads to an INSERT that reads back the new identity. Each command runs through the
 * SqlContext pipe, so any results go to the calling session.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// The class passes itself and its nested Input, Output and Variables types to the base class,
    /// so these types must stay consistent with each other. Each Input or Output field names its
    /// Variables entry by that entry's integer value.
    /// </summary>
    public class BaseAuditTrailEventInsertUpdateV2 : AuditDatabaseStoredProcedure<BaseAuditTrailEventInsertUpdateV2, BaseAuditTrailEventInsertUpdateV2.Input, BaseAuditTrailEventInsertUpdateV2.Output, BaseAuditTrailEventInsertUpdateV2.Variables>
    {
        /// <summary>
        /// These are the status codes written to the status output. Below, -1 is set when the
        /// insert comes back with ID 0, and -3 is set when a SqlException is caught.
        /// </summary>
        const int status_Success = 0;
        const int status_NoProductID = -1;
        const int status_NoCategoryID = -2;
        const int status_SqlExceptionStatus = -3;
        const int status_NoEventDefinitionID = -4;

        /// <summary>
        /// Field order follows the procedure's arguments after clientVersion, and each InputMapping
        /// names the Variables entry that the field feeds.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.CategoryID)]
            public Int32 CategoryID;
            [InputMapping((int)Variables.EventID)]
            public Int32 EventID;
            [InputMapping((int)Variables.Level)]
            public Int16 Level;
            [InputMapping((int)Variables.ParameterCount)]
            public Int16 ParameterCount;
            [InputMapping((int)Variables.EventName)]
            public string EventName;
            [InputMapping((int)Variables.Result)]
            public Int32 Result;
            [InputMapping((int)Variables.Type)]
            public Int32 Type;
            [InputMapping((int)Variables.HasRole)]
            public Boolean HasRole;

            /// <summary>
            /// The constructor takes its arguments in the same order as the procedure's inputs, so
            /// callers can pass them positionally.
            /// </summary>
            public Input(Int32 categoryID, Int32 eventID, Int16 level, Int16 parametersCount, string eventName, Int32 result, Int32 type, Boolean hasRole)
            {
                this.CategoryID = categoryID;
                this.EventID = eventID;
                this.Level = level;
                this.ParameterCount = parametersCount;
                this.EventName = eventName;
                this.Result = result;
                this.Type = type;
                this.HasRole = hasRole;
            }   //  Input()
        }   //  struct Input

        /// <summary>
        /// The SqlDbType in each OutputMapping gives the SQL type of the matching output variable.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.ID, SqlDbType.Int)]
            public Int32 ID;
            [OutputMapping((int)Variables.Status, SqlDbType.SmallInt)]
            public Int16 Status;
        }   //  struct Output

        /// <summary>
        /// The eight Input entries match the eight Input fields, and the two Output entries match
        /// the Output struct's ID and Status.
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
            Status,
        }   //  enum Variables

        /// <summary>
        /// The procedure is exposed to SQL under this name. The StoredProcedure attribute records
        /// the local system SID as the execution identity and names a single caller in ExecuteBy.
        /// </summary>
        [SqlProcedure(Name = "BaseAuditTrailEventInsertUpdateV2")]
        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "managementdb")]
        public static void StoredProcedure(
            string clientVersion,
            Int32 categoryID,
            Int32 eventID,
            Int32 level,
            Int32 parameterCount,
            string eventName,
            Int32 result,
            Int32 type,
            Boolean hasRole,
            out Int32 ID,
            out Int32 status)
        {
            //
            // BAUDIT-6383: Stored procedure BaseAuditTrailEventInsertUpdate is not thread-safe
            //
            status = status_Success;
            // ID starts at 0, which is the value the test below reads as meaning no existing row.
            // The output parameter that the select fills is declared without any value.
            ID = 0;

            // This check sits before the try block, so an exception it raises is not handled by
            // the SqlException catch below.
            CheckVersion(clientVersion);

            try
            {
                //
                // If the ID already exists, then update it with the latest values.
                // Otherwise, insert a new row and log its ID for caller to use.
                //
                string selectSql = Build("SELECT", Variables.ID, "=", BaseAuditTrailEvent.Id,
                    "FROM ", typeof(BaseAuditTrailEvent),
                    "WHERE", BaseAuditTrailEvent.CategoryID, "=", Variables.CategoryID, 
                             "AND", BaseAuditTrailEvent.EventID, "=", Variables.EventID);

                // The @CategoryID and @EventID values pick the row. @ID is an output parameter
                // that the SELECT assigns, and GetValue then copies its value into ID.
                using (SqlCommand selectCommand = CreateCommand(selectSql))
                {
                    selectCommand.Parameters.Add(new SqlParameter("@CategoryID", categoryID));
                    selectCommand.Parameters.Add(new SqlParameter("@EventID", eventID));
                    selectCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int) { Direction = ParameterDirection.Output });
                    // The SELECT only assigns a variable, so it returns no result set to the pipe.
                    // The matched ID comes back only through the @ID output parameter.
                    SqlContext.Pipe.ExecuteAndSend(selectCommand);
                    SqlHelper.GetValue(selectCommand, Variables.ID, ref ID);

                    // A nonzero ID means a row with this category and event pair already exists.
                    // For example, category 5 and event 12 found at Id 40 give ID 40, which leads
                    // to the update of that row.
                    if (ID != 0)
                    {
                        // Every column except the key pair is overwritten. The row is matched by
                        // Id rather than by category and event, so the row changed is exactly the
                        // one the select found.
                        var updateSql = Build("UPDATE", typeof(BaseAuditTrailEvent),
                                                   "SET", BaseAuditTrailEvent.Level, "=", Variables.Level, ",",
                                                   BaseAuditTrailEvent.ParameterCount, "=", Variables.ParameterCount, ",",
                                                   BaseAuditTrailEvent.EventName, "=", Variables.EventName, ",",
                                                   BaseAuditTrailEvent.Result, "=", Variables.Result, ",",
                                                   BaseAuditTrailEvent.Type, "=", Variables.Type, ",",
                                                   BaseAuditTrailEvent.HasRole, "=", Variables.HasRole,
                                                   "WHERE", BaseAuditTrailEvent.Id, "=", Variables.ID);
                        using (SqlCommand updateCommand = CreateCommand(updateSql))
                        {
                            updateCommand.Parameters.Add(new SqlParameter("@Level", level));
                            updateCommand.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
                            updateCommand.Parameters.Add(new SqlParameter("@EventName", eventName));
                            updateCommand.Parameters.Add(new SqlParameter("@Result", result));
                            updateCommand.Parameters.Add(new SqlParameter("@Type", type));
                            updateCommand.Parameters.Add(new SqlParameter("@HasRole", hasRole));
                            // Here @ID is an input carrying the found ID. In the select and insert
                            // commands, @ID is an output instead.
                            updateCommand.Parameters.Add(new SqlParameter("@ID", ID));
                            SqlContext.Pipe.ExecuteAndSend(updateCommand);
                        }
                    }
                    else
                    { 
                        // The two List calls must keep the same order, because columns and values
                        // pair up by position. The same batch then sets @ID from @@IDENTITY, which
                        // is the last identity value generated in the session.
                        var insertSql = Build(
                            // INSERT INTO Table name
                            "INSERT INTO", typeof(BaseAuditTrailEvent), "(",
                            // (C1, C2, C3)
                            List(
                                BaseAuditTrailEvent.CategoryID,
                                BaseAuditTrailEvent.EventID,
                                BaseAuditTrailEvent.Level,
                                BaseAuditTrailEvent.ParameterCount,
                                BaseAuditTrailEvent.EventName,
                                BaseAuditTrailEvent.Result,
                                BaseAuditTrailEvent.Type,
                                BaseAuditTrailEvent.HasRole),
                            // Column list
                            ") VALUES (",
                            // V1, V2, ...
                            List(
                                Variables.CategoryID,
                                Variables.EventID,
                                Variables.Level,
                                Variables.ParameterCount,
                                Variables.EventName,
                                Variables.Result,
                                Variables.Type,
                                Variables.HasRole),
                              // ) 
                            ");", "SET", Variables.ID, "=@@IDENTITY");

                        using (SqlCommand insertCommand = CreateCommand(insertSql))
                        {
                            insertCommand.Parameters.Add(new SqlParameter("@CategoryID", categoryID));
                            insertCommand.Parameters.Add(new SqlParameter("@EventID", eventID));
                            insertCommand.Parameters.Add(new SqlParameter("@Level", level));
                            insertCommand.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
                            insertCommand.Parameters.Add(new SqlParameter("@EventName", eventName));
                            insertCommand.Parameters.Add(new SqlParameter("@Result", result));
                            insertCommand.Parameters.Add(new SqlParameter("@Type", type));
                            insertCommand.Parameters.Add(new SqlParameter("@HasRole", hasRole));
                            // @ID is an output, declared with no value, that the SET statement at
                            // the end of the insert batch fills.
                            insertCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int) { Direction = ParameterDirection.Output });
                            SqlContext.Pipe.ExecuteAndSend(insertCommand);
                            SqlHelper.GetValue(insertCommand, Variables.ID, ref ID);
                        }

                        // Check the last id just in case (kind of odd, seems like SQL would
                        //  just report an exception in this case rather than return 0 as the ID)
                        if (ID == 0)
                        {
                            // Only the insert branch can set this status. A found and updated row
                            // keeps status 0 unless an exception occurs.
                            status = status_NoProductID;
                        }

                    }
                }
            }
            catch (SqlException)
            {
                //	Exception during the update of the BaseAuditTrailEvent table
                status = status_SqlExceptionStatus;
                // The status is assigned before rethrowing. The bare throw passes the original
                // exception to the caller with its stack trace intact.
                throw;
            }
        }   //  BaseAuditTrailEventInsertUpdateV2()
    }   //  class BaseAuditTrailEventInsertUpdateV2

}   //  namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
