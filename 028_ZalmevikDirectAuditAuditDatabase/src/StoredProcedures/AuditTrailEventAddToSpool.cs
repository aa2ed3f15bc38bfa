/*
 * Adds one audit trail event row to the AuditTrailEventSpool table from inside SQL Server. The
 * static StoredProcedure method first checks the client version. It then cuts four of the strings
 * to the spool column limits and binds all ten values to a parameterized INSERT. The INSERT runs
 * on the caller's context connection. The Input struct and the Variables enum list the same ten
 * values in the same order, and Output carries nothing back.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Collections.Generic;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Xml.Schema;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures

{
    public partial class AuditTrailEventAddToSpool : AuditDatabaseStoredProcedure<AuditTrailEventAddToSpool,AuditTrailEventAddToSpool.Input,AuditTrailEventAddToSpool.Output,AuditTrailEventAddToSpool.Variables>
    {
        /// <summary>
        /// The procedure returns no output values, so Output has no fields; it exists only to fill
        /// the base class's type parameter.
        /// </summary>
        public struct Output { }
        /// <summary>
        /// The members are listed in the same order as the InputMapping indices 0 to 9 on Input.
        /// Adding or moving one means changing both so that each index still names the same value.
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

        /// <summary>
        /// Each InputMapping index gives the field's position, and it matches the order of the
        /// Variables members and the procedure's arguments after clientVersion.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string Product;
            [InputMapping(1)]
            public string Category;
            [InputMapping(2)]
            public int EventID;
            [InputMapping(3)]
            public DateTime EventTime;
            [InputMapping(4)]
            public string MachineName;
            [InputMapping(5)]
            public string UserName;
            [InputMapping(6)]
            public byte[] UserSid;
            [InputMapping(7)]
            public Guid SessionID;
            [InputMapping(8)]
            public string Parameters;
            [InputMapping(9)]
            public long ProcessSessionID;

            public Input(string product, string category, int eventID, DateTime eventTime, string machineName, string userName, byte[] userSid, Guid sessionID, string parameters, long processSessionID)
            {
                Product = product;
                Category = category;
                EventID = eventID;
                EventTime = eventTime;
                MachineName = machineName;
                UserName = userName;
                UserSid = userSid;
                SessionID = sessionID;
                Parameters = parameters;
                ProcessSessionID = processSessionID;
            }
        }

        /// <summary>
        /// The arguments arrive in the same order as the Input fields, after a leading
        /// clientVersion. userSid is limited to at most 85 bytes, and the facets let the string,
        /// binary and key arguments be declared nullable.
        /// </summary>
        [SqlProcedure(Name = "AuditTrailEventAddToSpool")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,collector")]
        public static void StoredProcedure(string clientVersion, string product, string category, int eventID, DateTime eventTime, string machineName, [SqlFacet(IsNullable = true)] string userName, [SqlFacet(IsFixedLength = true, MaxSize = 85, IsNullable = true)] byte[] userSid, [SqlFacet(IsNullable = true)] Guid sessionID, [SqlFacet(IsNullable = true)] string parameters, [SqlFacet(IsNullable = true)] long processSessionID)
        {
            // The version check runs before any truncation or database access, so a call it
            // rejects writes nothing.
            CheckVersion(clientVersion);

            // Truncate string parameters here because the auto-generated stored proc wrapper for the managed stored procedure could get out of date
            // and we really only want to limit the size of the database column and not the size of the input parameter.
            product = AuditTrailUtils.TruncateParameterValue(product, null, MaxLengthConstraints.AuditTrailEventSpool_Product);
            // The limits are the sizes of the spool table columns, so a longer
            // value is cut instead of failing the insert.
            category = AuditTrailUtils.TruncateParameterValue(category, null, MaxLengthConstraints.AuditTrailEventSpool_Category);
            // Like the values above, these two are cut to their spool column sizes. Parameters and
            // UserSid are passed on exactly as received.
            machineName = AuditTrailUtils.TruncateParameterValue(machineName, null, MaxLengthConstraints.AuditTrailEventSpool_MachineName);
            userName = AuditTrailUtils.TruncateParameterValue(userName, null, MaxLengthConstraints.AuditTrailEventSpool_UserName);
            // The column list and the VALUES list are kept in the same order. All values go in as
            // named parameters, never spliced into the text, so quotes in event data cannot change
            // the statement.
            string sql =
                "INSERT INTO [AuditTrailEventSpool] (" +
                    "[AuditTrailEventSpool].[Product], " +
                    "[AuditTrailEventSpool].[Category], " +
                    "[AuditTrailEventSpool].[EventID], " +
                    "[AuditTrailEventSpool].[EventTime], " +
                    "[AuditTrailEventSpool].[MachineName], " +
                    "[AuditTrailEventSpool].[UserName], " +
                    "[AuditTrailEventSpool].[UserSid], " +
                    "[AuditTrailEventSpool].[SessionID], " +
                    "[AuditTrailEventSpool].[Parameters], " +
                    "[AuditTrailEventSpool].[ProcessSessionID]" +
                ") VALUES (" +
                    "@Product, @Category, @EventID, @EventTime, @MachineName, @UserName, @UserSid, @SessionID, @Parameters, @ProcessSessionID" +
                ")";

            // The context connection is the caller's own session, so the insert joins whatever
            // transaction the calling batch has open and needs no login of its own.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();

                using(SqlCommand command = CreateCommand(connection, sql, false))
                {
                    // DBNull.Value is the ADO.NET marker for SQL NULL, so a null user name or
                    // parameter string is stored as NULL in the spool row. The cast to object lets
                    // the string and DBNull share one expression.
                    command.Parameters.AddRange(new SqlParameter[] {
                        InputParameter("@Product", typeof(string), product),
                        InputParameter("@Category", typeof(string), category),
                        InputParameter("@EventID", typeof(int), eventID),
                        InputParameter("@EventTime", typeof(DateTime), eventTime),
                        InputParameter("@MachineName", typeof(string), machineName),
                        InputParameter("@UserName", typeof(string), userName ?? (object)DBNull.Value),
                        InputParameter("@UserSid", typeof(byte[]), userSid),
                        InputParameter("@SessionID", typeof(Guid), sessionID),
                        InputParameter("@Parameters", typeof(string), parameters ?? (object)DBNull.Value),
                        InputParameter("@ProcessSessionID", typeof(long), processSessionID)
                    });

                    // ExecuteAndSend runs the INSERT and passes any row count messages or errors
                    // straight back to the calling client through the pipe.
                    SqlContext.Pipe.ExecuteAndSend(command);
                }
            }
        }
    }
}
