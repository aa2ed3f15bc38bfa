/*
 * Defines or refreshes a base audit trail event identified by the pair of category ID and event
 * ID, and returns the row's Id. A SELECT on that pair fills the ID output parameter. A non-zero ID
 * leads to an UPDATE of level, parameter count and event name, while 0 leads to an INSERT of all
 * five values whose identity becomes the returned ID. An ID still 0 afterwards gives status -1,
 * and SQL errors set status -3 before being rethrown. Input, Output and Variables link the
 * parameters to numbered variables through attributes given to the generic base class.
 */
using System.Data.SqlClient;
using System.Data;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class BaseAuditTrailEventInsertUpdate : AuditDatabaseStoredProcedure
        <
            BaseAuditTrailEventInsertUpdate, 
            BaseAuditTrailEventInsertUpdate.Input, 
            BaseAuditTrailEventInsertUpdate.Output, 
            BaseAuditTrailEventInsertUpdate.Variables
        >
    {
        public struct Input
        {
            [InputMapping((int)Variables.CategoryID)]
            public int CategoryID;

            [InputMapping((int)Variables.EventID)]
            public int EventID;

            [InputMapping((int)Variables.Level)]
            public short Level;

            [InputMapping((int)Variables.ParameterCount)]
            public short ParameterCount;

            [InputMapping((int)Variables.EventName)]
            public string EventName;

            /// <summary>
            /// The parametersCount argument fills the ParameterCount field, whose name matches the
            /// Variables member it maps to.
            /// </summary>
            public Input(int categoryID, int eventID, short level, short parametersCount, string eventName)
            {
                this.CategoryID      = categoryID;
                this.EventID         = eventID;
                this.Level           = level;
		        this.ParameterCount  = parametersCount;
                this.EventName       = eventName;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.ID,SqlDbType.Int)]
            public int ID;

            [OutputMapping((int)Variables.Status,SqlDbType.SmallInt)]
            public short Status;
        }

        /// <summary>
        /// The mapping attributes use these members cast to int: CategoryID 0, EventID 1, Level 2,
        /// ParameterCount 3, EventName 4, ID 5, Status 6.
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
            [Variable(Direction.Output)]
            ID,
            [Variable(Direction.Output)]
            Status,
        }

		/// <summary>
		/// These are the status values; this procedure itself assigns only 0, -1 and -3.
		/// </summary>
		private const int status_Success			= 0;
        private const int status_NoProductID		= -1;        
        private const int status_NoCategoryID		= -2;        
        private const int status_SqlExceptionStatus = -3;        
        private const int status_NoEventDefinitionID = -4;

        [SqlProcedure(Name = "BaseAuditTrailEventInsertUpdate"), StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int categoryID, int eventID, int level, int parameterCount, string eventName, out int ID, out int status)
        {
            status = status_Success;
            // ID starts at 0, the value the code below treats as "no matching event".
            ID = 0;

            // This sits outside the try block, so a failed version check does not set status -3.
            CheckVersion(clientVersion);
            
            try
            {
                // check if this combination exists
                string select = Build
                (
                    "SELECT", Variables.ID, "=", Tables.BaseAuditTrailEvent.Id,
                    "FROM ", typeof(Tables.BaseAuditTrailEvent),
                    "WHERE", Tables.BaseAuditTrailEvent.CategoryID, "=", Variables.CategoryID, "AND", Tables.BaseAuditTrailEvent.EventID, "=", Variables.EventID
                );                
                // The lookup key is the category and event ID pair, so the same event ID under two
                // categories leads to two separate rows.
                using (SqlCommand cmd = CreateCommand(select))
                {
                    cmd.Parameters.Add(new SqlParameter("@CategoryID",  categoryID));
                    cmd.Parameters.Add(new SqlParameter("@EventID",     eventID));
                    cmd.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output }
					);
                    // After execution, @ID holds the Id of the matching row, if one exists.
                    SqlContext.Pipe.ExecuteAndSend(cmd);

					SqlHelper.GetValue(cmd, Variables.ID, ref ID);
					string update;
					// Example: category 3 with event 100, already stored as Id 12, updates row 12
					// and returns 12. A pair not yet stored is inserted and its new identity
					// returned.
					if (ID != 0)
					{
						// CategoryID and EventID are left out of the SET list because they are the
						// key the row was found by.
						update = Build
						(
							"UPDATE", typeof(Tables.BaseAuditTrailEvent),
							"SET", Tables.BaseAuditTrailEvent.Level, "=", Variables.Level, ",", Tables.BaseAuditTrailEvent.ParameterCount, "=", Variables.ParameterCount, ",", Tables.BaseAuditTrailEvent.EventName, "=", Variables.EventName,
							"WHERE", Tables.BaseAuditTrailEvent.Id, "=", Variables.ID
						);
						using (SqlCommand cmdUpdate = CreateCommand(update))
						{
							cmdUpdate.Parameters.Add(new SqlParameter("@Level", level));
							cmdUpdate.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
							cmdUpdate.Parameters.Add(new SqlParameter("@EventName", eventName));
							cmdUpdate.Parameters.Add(new SqlParameter("@ID", ID));
							SqlContext.Pipe.ExecuteAndSend(cmdUpdate);
						}
					}
					else
					{
						
						// The INSERT and the SET of @ID run as one batch, so @@IDENTITY is read
						// right after the new row is added.
						string insert = Build
						(
							"INSERT INTO", typeof(Tables.BaseAuditTrailEvent),
							"(", List(Tables.BaseAuditTrailEvent.CategoryID, Tables.BaseAuditTrailEvent.EventID, Tables.BaseAuditTrailEvent.Level, Tables.BaseAuditTrailEvent.ParameterCount, Tables.BaseAuditTrailEvent.EventName), ") VALUES (",
							List(Variables.CategoryID, Variables.EventID, Variables.Level, Variables.ParameterCount, Variables.EventName), ");",
							"SET", Variables.ID, "=@@IDENTITY"
						);
						using (SqlCommand cmdInsert = CreateCommand(insert))
						{
							cmdInsert.Parameters.Add(new SqlParameter("@CategoryID", categoryID));
							cmdInsert.Parameters.Add(new SqlParameter("@EventID", eventID));
							cmdInsert.Parameters.Add(new SqlParameter("@Level", level));
							cmdInsert.Parameters.Add(new SqlParameter("@ParameterCount", parameterCount));
							cmdInsert.Parameters.Add(new SqlParameter("@EventName", eventName));
							cmdInsert.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int) { Direction = System.Data.ParameterDirection.Output });
							SqlContext.Pipe.ExecuteAndSend(cmdInsert);

							// This replaces the 0 left by the lookup with the new row's identity.
							SqlHelper.GetValue(cmdInsert, Variables.ID, ref ID);
						}
					}

					// An ID still 0 means neither path produced a row Id, and the -1 code is
					// reported.
					if (ID == 0)
					{
						status = status_NoProductID;
					}
                }
            }
            catch (SqlException)
            {
                // The status is set before rethrowing, so the SqlException still reaches the
                // caller.
                status = status_SqlExceptionStatus;
                throw;
            }            
        }
    }
}
