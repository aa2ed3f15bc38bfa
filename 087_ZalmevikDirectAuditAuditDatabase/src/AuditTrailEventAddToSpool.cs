/*
 * Inserts one audit trail event into the AuditTrailEventSpool table. The SQL CLR context
 * connection is used, so the insert runs on the caller's own session. The product, category,
 * machine name and user name strings are passed through AuditTrailUtils.TruncateParameterValue
 * before they are bound. UserName and Parameters go in as SQL NULL when they are null. The Input
 * struct and Variables enum describe the ten values to the shared base class, in the same order as
 * the insert's columns.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

using Microsoft.SqlServer.Server;

using static Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.AuditTrailEventAddToSpool.Variables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class AuditTrailEventAddToSpool : AuditDatabaseStoredProcedure<AuditTrailEventAddToSpool, AuditTrailEventAddToSpool.Input, AuditTrailEventAddToSpool.Output, AuditTrailEventAddToSpool.Variables>
    {
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "AuditTrailEventAddToSpool")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        public static void StoredProcedure(
            string clientVersion,
            string product,
            string category,
            int eventID,
            DateTime eventTime,
            string machineName,
            [SqlFacetAttribute(IsNullable = true)] string userName,
            [SqlFacetAttribute(IsFixedLength = true, MaxSize = 85, IsNullable = true)] byte[] userSid,
            [SqlFacetAttribute(IsNullable = true)] Guid sessionID,
            [SqlFacetAttribute(IsNullable = true)] string parameters,
            [SqlFacetAttribute(IsNullable = true)] long processSessionID)
        {
            // The version check comes before any string handling or database work.
            CheckVersion(clientVersion);

            // These four calls must come before the parameters are built, so that the INSERT
            // receives the returned values. The third argument differs by field: 511 for product
            // and category, 255 for machine name and user name. Parameters, userSid, sessionID and
            // the numeric values are not passed through this helper.
            product = AuditTrailUtils.TruncateParameterValue(product, null, 511);
            category = AuditTrailUtils.TruncateParameterValue(category, null, 511);
            machineName = AuditTrailUtils.TruncateParameterValue(machineName, null, 255);
            userName = AuditTrailUtils.TruncateParameterValue(userName, null, 255);

            const string COMMAND_TEXT =
@"INSERT INTO
	[AuditTrailEventSpool]
	(
		[AuditTrailEventSpool].[Product],
		[AuditTrailEventSpool].[Category],
		[AuditTrailEventSpool].[EventID],
		[AuditTrailEventSpool].[EventTime],
		[AuditTrailEventSpool].[MachineName],
		[AuditTrailEventSpool].[UserName],
		[AuditTrailEventSpool].[UserSid],
		[AuditTrailEventSpool].[SessionID],
		[AuditTrailEventSpool].[Parameters],
		[AuditTrailEventSpool].[ProcessSessionID]
	)
VALUES
	(
		@Product,
		@Category,
		@EventID,
		@EventTime,
		@MachineName,
		@UserName,
		@UserSid,
		@SessionID,
		@Parameters,
		@ProcessSessionID
	)";

            // "context connection=true" connects to the session that called the procedure. The
            // connection must be opened before the command that uses it is created and run.
            using (var connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using (var command = CreateCommand(connection, COMMAND_TEXT, false))
                {
                    // UserName and Parameters are changed from null to DBNull.Value, so a missing
                    // value is stored as SQL NULL. The other values are handed to InputParameter
                    // as they are. The order of parameters here matches both the column list and
                    // the VALUES list.
                    command.Parameters.AddRange(new[] {
                        InputParameter("@Product", typeof(string), product),
                        InputParameter("@Category", typeof(string), category),
                        InputParameter("@EventID", typeof(int), eventID),
                        InputParameter("@EventTime", typeof(DateTime), eventTime),
                        InputParameter("@MachineName", typeof(string), machineName),
                        InputParameter("@UserName", typeof(string), (null == userName) ? DBNull.Value : (object)userName),
                        InputParameter("@UserSid", typeof(byte[]), userSid),
                        InputParameter("@SessionID", typeof(Guid), sessionID),
                        InputParameter("@Parameters", typeof(string), (null == parameters) ? DBNull.Value : (object)parameters),
                        InputParameter("@ProcessSessionID", typeof(long), processSessionID) });

                    // This is an INSERT, so nothing is read back here; whatever the server
                    // produces goes to the caller through the pipe.
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
        }

        /// <summary>
        /// The fields are in the same order as the procedure's arguments after clientVersion. Each
        /// one maps to the Variables entry of the same name.
        /// </summary>
        public struct Input
        {
            [InputMapping((int)Variables.Product)]
            public string Product;
            [InputMapping((int)Variables.Category)]
            public string Category;
            [InputMapping((int)Variables.EventID)]
            public int EventID;
            [InputMapping((int)Variables.EventTime)]
            public DateTime EventTime;
            [InputMapping((int)Variables.MachineName)]
            public string MachineName;
            [InputMapping((int)Variables.UserName)]
            public string UserName;
            [InputMapping((int)Variables.UserSid)]
            public byte[] UserSid;
            [InputMapping((int)Variables.SessionID)]
            public Guid SessionID;
            [InputMapping((int)Variables.Parameters)]
            public string Parameters;
            [InputMapping((int)Variables.ProcessSessionID)]
            public long ProcessSessionID;

            public Input(string product, string category, int eventID, DateTime eventTime, string machineName, string userName, byte[] userSid, Guid sessionID, string parameters, long processSessionID)
            {
                this.Product = product;
                this.Category = category;
                this.EventID = eventID;
                this.EventTime = eventTime;
                this.MachineName = machineName;
                this.UserName = userName;
                this.UserSid = userSid;
                this.SessionID = sessionID;
                this.Parameters = parameters;
                this.ProcessSessionID = processSessionID;
            }
        }

        /// <summary>
        /// Every entry is an input, and the order follows the procedure's parameters from Product
        /// to ProcessSessionID.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            Product,
            [Variable(Direction.Input)]
            Category,
            [Variable(Direction.Input)]
            EventID,
            [Variable(Direction.Input)]
            EventTime,
            [Variable(Direction.Input)]
            MachineName,
            [Variable(Direction.Input)]
            UserName,
            [Variable(Direction.Input)]
            UserSid,
            [Variable(Direction.Input)]
            SessionID,
            [Variable(Direction.Input)]
            Parameters,
            [Variable(Direction.Input)]
            ProcessSessionID,
        }
    }
}
