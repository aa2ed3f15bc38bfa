/*
 * Runs as a SQL CLR stored procedure that builds one SELECT over the audit trail tables, limited
 * to a fixed product and category, a list of event ids and optional user, machine, parameter and
 * time conditions. It streams each row back through SqlContext.Pipe, newest EventTime first.
 * GetColumns fixes the column order once: the SELECT list, the SqlDataRecord metadata from
 * CreateDataRecord and the positional copy in PublishDataRecord all rely on that same order.
 * Execute is the client-side counterpart. It resolves the audit store behind a database id, calls
 * the procedure by name and turns each row into a QueryRun.Output through an ordinal map built
 * from the same list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// The direct authorize logic1 stored procedure.
    /// </summary>
	[Obsolete("19.73.0.0")]
	[ContainsStoredProcedureAttribute]
    public class DirectAuthorizeEventsGet
    {
        /// <summary>
        /// Both constants are wrapped in single quotes and inlined as literals in the WHERE clause
        /// without escaping, so neither may contain a quote character.
        /// </summary>
        private const string ZALMEVIK_SUITE_PRODUCTNAME = "Zalmevik Suite";
        private const string DZWIN_CATEGORY = "DirectAuthorize - Windows";

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <param name="clientVersion">The client version.</param>
        /// <param name="eventids">The Windows event id.</param>
        /// <param name="username">The username.</param>
        /// <param name="machine">The machine name.</param>
        /// <param name="datetime">The date time.</param>
        /// <param name="auditTrailParameterValue">The audit trail parameter value.</param>
        /// <param name="auditTrailParameterName">The audit trail parameter name.</param>
        /// <param name="auditStoreId">The audit store id.</param>
        /// <param name="auditDatabaseId">The audit database id.</param>
        /// <param name="exactSearch">if set to <c>true</c> [exact search].</param>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "DirectAuthorizeEventsGet")]
		[StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		public static void StoredProcedure(
            string clientVersion,
            string eventids,
            string username,
            string machine,
            string datetime,
            string auditTrailParameterValue,
            string auditTrailParameterName,
            int auditStoreId,
            int auditDatabaseId,
            bool exactSearch)
        {
            // Built on the context connection and used only later, to look up the connection
            // string of the audit store database chosen by auditDatabaseId.
            AccessRight ar = new AccessRight("context connection=true");
            var columns = GetColumns();
            bool firstColumn = true; 
            StringBuilder sb = new StringBuilder(); 

            // Builds the comma-separated select list in GetColumns order. AuditStoreId is replaced
            // by the auditStoreId argument aliased to that column name. SessionType is replaced by
            // a constant TinyInt of SessionType.Windows under its own alias. Every other column is
            // rendered by SqlHelper.Build.
            foreach (var col in columns)
            { 
                string column; 
                // Matching is done by enum member name, so any column enum member named
                // AuditStoreId or SessionType takes these branches whatever its enum type.
                if (col.ToString() == Session.AuditStoreId.ToString())
                {
                    column = SqlHelper.Build(auditStoreId, @"AS", string.Format(@"[{0}]", Session.AuditStoreId.ToString())); 
                }
                else if(col.ToString() == Session.SessionType.ToString())
                {
                    column = SqlHelper.Build(SqlHelper.Convert(SqlDbType.TinyInt, SessionType.Windows), @"AS", string.Format(@"[{0}]", Session.SessionType.ToString())); 
                }
                else
                {
                    column = SqlHelper.Build(col);
                }

                // The flag keeps a comma off the front of the list, so it comes out as "a,b,c".
                if (firstColumn)
                { 
                    sb.Append(column); 
                    firstColumn = false; 
                }
                else { sb.AppendFormat(@",{0}", column); } 
            }
			
            // eventids must not be null, because Split is called on it directly.
            var eventArray = eventids.Split(',');
            // These checks use the untrimmed pieces. For "2, 10" only "2" matches here, while both
            // values still reach safeEventIds below.
            var hasLogonEvention = eventArray.Contains("2") || eventArray.Contains("10");
            var hasLogoffEvention = eventArray.Contains("4") || eventArray.Contains("11");

            // Each piece is trimmed, parsed as an int and written back in canonical form, so "
            // 007" becomes "7" and "abc" is dropped. Only these numbers reach the IN list.
            var safeEventIds = new List<string>();
            foreach (var eventId in eventArray)
            {
                int value;
                if (int.TryParse(eventId.Trim(), out value))
                    safeEventIds.Add(value.ToString());
            }

            // Joins event, base event, parameter values, parameter definitions, event strings,
            // category and product. Username and machine use "=" with EscapeNormalString when
            // exactSearch is set, otherwise a prefix LIKE, so "ann" becomes LIKE N'ann%'. With no
            // parameter value, rows need a parameter named Role, except the listed logon and
            // logoff ids, which pass through the OR terms. Otherwise, name and value must match
            // exactly. A non-empty datetime is appended via GetFirstSQLString.
            string cmdText = SqlHelper.Build(
                @"SELECT",
                sb.ToString(),

                @"FROM",
                typeof(AuditTrailEvent),

                @"INNER JOIN",
                typeof(BaseAuditTrailEvent),

                @"ON",
                AuditTrailEvent.Id,
                @"=",
                BaseAuditTrailEvent.Id,

                @"INNER JOIN",
                typeof(AuditTrailEventParameterValues),

                @"ON",
                AuditTrailEventParameterValues.EventInstanceId,
                @"=",
                AuditTrailEvent.UniqueId,

                @"INNER JOIN",
                typeof(AuditParameter),

                @"ON",
                AuditParameter.AuditEventID,
                @"=",
                AuditTrailEvent.Id,

                @"INNER JOIN",
                typeof(AuditEventStrings),

                @"ON",
                AuditEventStrings.Id,
                @"=",
                BaseAuditTrailEvent.Id,

                @"INNER JOIN",
                typeof(AuditTrailCategory),

                @"ON",
                AuditTrailCategory.UniqueID,
                @"=",
                BaseAuditTrailEvent.CategoryID,

                @"INNER JOIN",
                typeof(AuditTrailProduct),

                @"ON",
                AuditTrailProduct.ProductID,
                @"=",
                AuditTrailCategory.ProductID,

                @"WHERE",
                AuditTrailProduct.Name,
                @"=",
                string.Format(@"'{0}'", ZALMEVIK_SUITE_PRODUCTNAME),
                @"AND",
                AuditTrailCategory.Category,
                @"=",
                string.Format(@"'{0}'", DZWIN_CATEGORY),
                @"AND",
                BaseAuditTrailEvent.EventID,
                @"in(", string.Join(",", safeEventIds), ")", //EventId
                string.IsNullOrEmpty(username) ? string.Empty :
                    exactSearch ? SqlHelper.Build(@"AND", AuditTrailEvent.Username, @"=", @"N'" + StringPredicate.EscapeNormalString(username) + @"'") :
                    SqlHelper.Build(@"AND", AuditTrailEvent.Username, @"LIKE", @"N'" + StringPredicate.EscapeLikeString(username) + @"%'"),
                string.IsNullOrEmpty(machine) ? string.Empty :
                    exactSearch ? SqlHelper.Build(@"AND", AuditTrailEvent.Machine, @"=", @"N'" + StringPredicate.EscapeNormalString(machine) + @"'") :
                    SqlHelper.Build(@"AND", AuditTrailEvent.Machine, @"LIKE", @"N'" + StringPredicate.EscapeLikeString(machine) + @"%'"),

                string.IsNullOrEmpty(auditTrailParameterValue) ?
                    SqlHelper.Build(@"AND", AuditTrailEventParameterValues.ParameterPosition, @"=", AuditParameter.Parameter, @"AND", @"(", AuditParameter.Name, @"=", @"N'Role'",
                        hasLogonEvention ? SqlHelper.Build(@"OR", BaseAuditTrailEvent.EventID, @"=", @"2", @"OR", BaseAuditTrailEvent.EventID, @"=", @"10") : string.Empty,
                        hasLogoffEvention ? SqlHelper.Build(@"OR", BaseAuditTrailEvent.EventID, @"=", @"4", @"OR", BaseAuditTrailEvent.EventID, @"=", @"11") : string.Empty, @")") :
                    SqlHelper.Build(@"AND", AuditTrailEventParameterValues.TextValue, @"=", @"N'" + StringPredicate.EscapeNormalString(auditTrailParameterValue) + @"'",
                        @"AND", AuditTrailEventParameterValues.ParameterPosition, @"=", AuditParameter.Parameter, @"AND", AuditParameter.Name, @"=", @"N'" + StringPredicate.EscapeNormalString(auditTrailParameterName) + @"'"),

                string.IsNullOrEmpty(datetime) ? string.Empty : SqlHelper.Build(@"AND", StringPredicate.GetFirstSQLString(datetime)),
                @"ORDER BY",
                AuditTrailEvent.EventTime,
                @"DESC"
                );

            // Starts as null so the finally block can tell whether a connection was ever created.
            SqlConnection sqlConnection = null;
            // Set whenever an exception is rethrown, which stops the finally block from calling
            // SendResultsEnd.
            bool fSqlError = false;

            // Created before the connection so that SendResultsStart has metadata. The same
            // instance is refilled for every row.
            SqlDataRecord record = CreateDataRecord();

            try
            {
                // Queries run on the audit store database resolved from auditDatabaseId, not on
                // the context connection.
                sqlConnection = new SqlConnection(ar.GetAuditStoreDatabaseConnectionStringById(auditDatabaseId));
                sqlConnection.Open();

                SqlTrace.Trace(sqlConnection, "sql {0} ", cmdText);

                // Once this runs, Pipe.IsSendingResults is true. The catch and finally blocks
                // branch on that flag.
                SqlContext.Pipe.SendResultsStart(record);

                using (SqlCommand cmd = SqlHelper.CreateCommand(sqlConnection, cmdText))
                {
                    SqlDataReader reader = cmd.ExecuteReader();
                    try
                    {
                        while (reader.Read())
                        {
                            PublishDataRecord(reader, record);
                            SqlContext.Pipe.SendResultsRow(record);
                        }
                    }
                    catch (Exception)
                    {
                        // Cancels the command so the server stops producing rows before the reader
                        // is closed, then rethrows to the outer handlers.
                        cmd.Cancel();
                        throw;
                    }
                    finally
                    {
                        // Closes the reader before the using block disposes the command, whether
                        // reading finished or failed.
                        reader.Close();
                    }
                }
            }
            catch (SqlException ex)
            {
                // A failure after the result set started cannot be turned into a RAISERROR
                // message, so it is rethrown. A failure before that, such as opening the
                // connection, is reported as an error message and the procedure returns normally.
                if (SqlContext.Pipe.IsSendingResults)
                {
                    //If error happen in SqlPipe intentionally, should not cancel/close command again and should not send reulst end//
                    fSqlError = true;
                    throw;
                }
                else
                {
                    // The message has the form "number - text", for example "4060 - Cannot open
                    // database ...".
                    RaiseError(ErrorState.EmbeddedError, string.Format("{0} - {1}", ex.Number, ex.Message));
                }
            }
            catch (Exception)
            {
                // Any other exception also skips SendResultsEnd, because the result set is left
                // open for the rethrown error.
                fSqlError = true;
                throw;
            }
            finally
            {
                if (sqlConnection != null)
                    sqlConnection.Close();

                // The result set is closed only when it was started and no exception is being
                // rethrown.
                if (SqlContext.Pipe.IsSendingResults && !fSqlError)
                {
                    SqlContext.Pipe.SendResultsEnd();
                }
            }
        }

        /// <summary>
        /// Doubles every single quote and wraps the text in quotes, so "it's" becomes 'it''s'. It
        /// then sends RAISERROR with severity 16 and the numeric ErrorState value as state to the
        /// caller through the pipe.
        /// </summary>
        private static void RaiseError(ErrorState error, string msg)
        {
            string sqlError = ((int)error).ToString();
            string message = string.Format(@"'{0}'", msg.Replace("'", "''"));

            string cmd = SqlHelper.Build(@"RAISERROR (", message, ",16,", sqlError, ")");

            using (SqlCommand command = SqlHelper.CreateCommand(cmd))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        // The method here is to set SqlMetaData for SqlDataRecord. Please make sure there are the same columns as what GetColumn returns. 
        private static SqlDataRecord CreateDataRecord()
        {
           
            // Each column's enum field is read by reflection for its ColumnAttribute, and the
            // column name comes from SqlHelper.Build. A column without the attribute gets no
            // entry, which makes FieldCount smaller than the select list.
            List<SqlMetaData> metadata = new List<SqlMetaData>();

            foreach (var col in GetColumns())
            {
                var field = col.GetType().GetField(col.ToString());
                var att = System.Attribute.GetCustomAttribute(field, typeof(ColumnAttribute)) as ColumnAttribute;

                if (att != null)
                {
                    // For Decimal, MaxLength is used as the precision, with scale 0, so MaxLength
                    // must be set and fit in a byte.
                    if (att.Type == SqlDbType.Decimal)
                    {
                        metadata.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), att.Type, (byte)((int)att.MaxLength), (byte)0));
                    }
                    else
                    {
                        if (att.MaxLength != null)
                            metadata.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), att.Type, att.MaxLength.Value));
                        else
                            metadata.Add(new SqlMetaData(SqlHelper.Build(col).Trim(), att.Type));
                    }
                }
            }

            SqlDataRecord record = new SqlDataRecord(metadata.ToArray());

            return record;
        }

        /// <summary>
        /// Copies the first FieldCount reader values by position. Names are not checked, so this
        /// only works while the SELECT order equals the GetColumns order.
        /// </summary>
        private static void PublishDataRecord(SqlDataReader reader, SqlDataRecord record)
        {
            int count = record.FieldCount;
            object[] values = new object[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = reader[i];
            }

            record.SetValues(values);
        }

        /// <summary>
        /// The order here is the contract for the SELECT list, the record metadata and the ordinal
        /// map. There are 13 columns, with EventID at position 0 and TextValue at position 12.
        /// </summary>
        private static Enum[] GetColumns()
        {
            Enum[] columns = new Enum[] 
            {
				BaseAuditTrailEvent.EventID,
                AuditTrailEvent.SessionID,
                Session.SessionType,
                AuditTrailEvent.EventTime,
                AuditTrailEvent.Machine,
                AuditTrailEvent.Username,
                AuditTrailEvent.UserSid,
                AuditTrailEvent.Parameters,
                AuditEventStrings.FormatString,
                AuditTrailEvent.ProcessSessionId,
                AuditTrailEvent.UniqueId,
                Session.AuditStoreId,
				AuditTrailEventParameterValues.TextValue
            };


            return columns;
        }

        /// <summary>
        /// Maps each position to its column, for example 0 to EventID and 2 to SessionType, so that
        /// QueryRun.Output can read the reader by ordinal.
        /// </summary>
        private static Dictionary<int,Enum> GetOrdinalToColumnMap()
        {
            Dictionary<int, Enum> map = new Dictionary<int, Enum>();

            Enum[] columns = GetColumns();
			int ColumnCount = columns.Length;

			for (int i = 0; i < ColumnCount; i++) 
			{
                map[i] = columns[i];
            }

            return map;
        }

        /// <summary>
        /// Caller-side arguments for Execute. The constructor's first argument, named sessionId, is
        /// stored in EventID and is sent as the procedure's eventids list.
        /// </summary>
        public struct Input
        {
            public String EventID;
            public String UserName;
            public String MachineName;
            public String Datetime;
            public String AuditTrailParameterValue;
            public String AuditTrailParameterName;
			public Int32 AuditDatabaseId;
            public Boolean ExactSearch;

            public Input(String sessionId, String username, String machinename, String datetime, String auditTrailParameterName, String auditTrailParameterValue, Int32 auditDatabaseId, Boolean exactSearch)
            {
                this.EventID = sessionId;
                this.UserName = username;
                this.MachineName = machinename;
                this.AuditTrailParameterValue = auditTrailParameterValue;
                this.AuditTrailParameterName = auditTrailParameterName;
                this.Datetime = datetime;
                this.AuditDatabaseId = auditDatabaseId;
                this.ExactSearch = exactSearch;
            }
        }

        /// <summary>
        /// This is an iterator, so nothing runs until the result is enumerated. The two lookups
        /// then run first and throw on a missing database or store, before the procedure call.
        /// </summary>
        public static IEnumerable<QueryRun.Output> Execute(String connectionString, Input input)
        {
			int auditStoreId = -1;

			// Get the AuditStoreId from input id.
			Int32 AuditDatabaseId = input.AuditDatabaseId;
            Dictionary<int,Enum> ordinal2Column = GetOrdinalToColumnMap();

			// Resolves which audit store owns the requested audit store database.
			AuditStoreDatabaseGetById.Output auditStoreDb = StoredProcedure<AuditStoreDatabaseGetById, AuditStoreDatabaseGetById.Input, AuditStoreDatabaseGetById.Output, AuditStoreDatabaseGetById.Variables>
				.ExecuteNonQuery(connectionString, new AuditStoreDatabaseGetById.Input(AuditDatabaseId));

			// An empty lookup result means the database id is unknown, and the exception message
			// carries that id.
			if (auditStoreDb.Count <= 0)
			{
				string message = string.Format("Failed to get Audit Store Database information from Audit Server. The Audit Store Database id is: {0}", AuditDatabaseId);
				throw new Exception(message);
			}

			// Confirms that the owning audit store itself exists. Only its row count is used.
			AuditStoreGetByIdV3.Output auditStore = StoredProcedure<AuditStoreGetByIdV3, AuditStoreGetByIdV3.Input, AuditStoreGetByIdV3.Output, AuditStoreGetByIdV3.Variables>
						.ExecuteNonQuery(connectionString, new AuditStoreGetByIdV3.Input(auditStoreDb.AuditStoreId));

			if (auditStore.Count <= 0)
			{
				string message = string.Format("Failed to get Audit Store information from Audit Server. The Audit Store id is: {0}", auditStoreDb.AuditStoreId);
				throw new Exception(message);
			}

			auditStoreId = auditStoreDb.AuditStoreId;

            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();

                using (SqlCommand command = SqlHelper.CreateCommand(connection, "DirectAuthorizeEventsGet", true))
                {
                    command.CommandType = System.Data.CommandType.StoredProcedure;

                    // Null inputs become empty strings, so the procedure's IsNullOrEmpty checks
                    // skip those filters.
                    command.Parameters.AddWithValue("eventids", input.EventID == null ? string.Empty : input.EventID);
                    command.Parameters.AddWithValue("@username", input.UserName == null ? string.Empty : input.UserName);
                    command.Parameters.AddWithValue("@machine", input.MachineName == null ? string.Empty : input.MachineName);
                    command.Parameters.AddWithValue("@datetime", input.Datetime == null ? string.Empty : input.Datetime);
                    command.Parameters.AddWithValue("@auditTrailParameterValue", input.AuditTrailParameterValue == null ? string.Empty : input.AuditTrailParameterValue);
                    command.Parameters.AddWithValue("@auditTrailParameterName", input.AuditTrailParameterName == null ? string.Empty : input.AuditTrailParameterName);
                    command.Parameters.AddWithValue("@AuditStoreId", auditStoreId);
					command.Parameters.AddWithValue("@auditDatabaseId", input.AuditDatabaseId);
                    command.Parameters.AddWithValue("@exactSearch", input.ExactSearch);
                    SqlDataReader reader = command.ExecuteReader();

                    try
                    {
                        while (reader.Read())
                        {
                            // Each row is mapped by position through ordinal2Column, and rows for
                            // which no output is created are skipped.
                            var output = QueryRun.Output.CreateFromQueryRunResult(ordinal2Column, reader);

                            if (output != null)
                                yield return output;
                        }
                    }
                    finally
                    {
                        // Runs even when the caller stops enumerating early, because disposing the
                        // iterator runs this finally block.
                        reader.Close();
                    }
                }
            }
        }
    }
}
