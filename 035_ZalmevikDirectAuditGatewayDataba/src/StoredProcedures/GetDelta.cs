/*
 * Declares a SQL CLR stored procedure that takes a server, database and table name, a last row
 * version and a record count, and hands back one varbinary result. The Input, Output and Variables
 * types are passed to the GatewayStoredProcedure base as type arguments. Each Input and Output
 * field is tied to a Variables member through the integer cast of that member. The procedure body
 * assigns only its out parameter, and clientVersion has no Input field.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Security issue is addressed.")]
    public class GetDelta : GatewayStoredProcedure<GetDelta, GetDelta.Input, GetDelta.Output, GetDelta.Variables>		
    {
		/// <summary>
		/// GetDelta V1 Stored Procedure
		/// </summary>
		[Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, string server, string database, string table, byte[] lastRowVersion, int recordsToReturn, out byte[] result)
        {
			// An out parameter must be assigned before the method returns, and here it is set to a
			// zero-length array rather than null, so the caller always receives a non-null value.
			result = new byte[0];
        }
		
		/// <summary>
		/// GetDelta V1 Stored Procedure Input parameters
		/// </summary>
		public struct Input
		{
            /// <summary>
            /// Ctor
            /// </summary>
            public Input(string server, string database, string table, byte[] lastRowVersion, int recordsToReturn)
            {
                Server = server;
                Database = database;
                Table = table;
                LastRowVersion = lastRowVersion;
                RecordsToReturn = recordsToReturn;
            }

			/// <summary>
			/// Variables members take ordinals from their declaration order: Server is 0, Database
			/// 1, Table 2, LastRowVersion 3 and RecordsToReturn 4. Inserting or reordering enum
			/// members shifts every mapping built from these casts.
			/// </summary>
			[Zalmevik.DirectAudit.Common.SqlClr.InputMapping((int)Variables.Server)]
			public string Server;
			
			[Zalmevik.DirectAudit.Common.SqlClr.InputMapping((int)Variables.Database)]
			public string Database;
			
			[Zalmevik.DirectAudit.Common.SqlClr.InputMapping((int)Variables.Table)]
			public string Table;
			
			[Zalmevik.DirectAudit.Common.SqlClr.InputMapping((int)Variables.LastRowVersion)]
			public byte[] LastRowVersion;
			
			[Zalmevik.DirectAudit.Common.SqlClr.InputMapping((int)Variables.RecordsToReturn)]
			public int RecordsToReturn;
		}
		
		/// <summary>
		/// GetDelta V1 Stored Procedure Output parameters
		/// </summary>
		public struct Output
		{
			/// <summary>
			/// A size of -1 on a VarBinary parameter is the SqlClient convention for
			/// varbinary(max), so the result has no fixed length cap.
			/// </summary>
			[Zalmevik.DirectAudit.Common.SqlClr.OutputMapping((int)Variables.Result, SqlDbType.VarBinary,-1)]
			public byte[] Result;
		}
		
		/// <summary>
		/// GetDelta V1 Stored Procedure Variables
		/// </summary>
		public enum Variables : int
		{
			[Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
			Server,
			
			[Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
			Database,
			
			[Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
			Table,
			
			[Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
			LastRowVersion,
			
			[Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
			RecordsToReturn,

            /// <summary>
            /// Result is the only Output-direction member and comes last, so it gets ordinal 5,
            /// after the five inputs.
            /// </summary>
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
			Result
		}
	}	
}
