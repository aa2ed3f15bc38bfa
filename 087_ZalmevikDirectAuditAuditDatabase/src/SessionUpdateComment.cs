/*
 * Stores a session comment in the SessionDetail table as an upsert and returns how many rows the
 * write touched. After CheckVersion, a single parameterized batch updates every SessionDetail row
 * with the given SessionId, or inserts a new row when none exists. It then copies @@rowcount into
 * the @Count output. The parameters are built explicitly rather than from the Input struct.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
	public class SessionUpdateComment : AuditDatabaseStoredProcedure<SessionUpdateComment, SessionUpdateComment.Input, SessionUpdateComment.Output, SessionUpdateComment.Variables> {
		public struct Input {
			[InputMapping((int) Variables.SessionId)]
			public Guid SessionId;
			[InputMapping((int) Variables.Comment)]
			public string Comment;

			public Input(Guid sessionId, string comment) {
				SessionId = sessionId;
				Comment = comment;
			}
		}
		public struct Output {
			/// <summary>
			/// Index 2 is Count's position in Variables, after SessionId 0 and Comment 1; the input
			/// mappings take their indexes from the same enum.
			/// </summary>
			[OutputMapping(2, SqlDbType.Int)]
			public int Count;
		}
        
		public enum Variables {
			[Variable(Direction.Input)]
			SessionId,

			[Variable(Direction.Input)]
			Comment,

			[Variable(Direction.Output)]
			Count
		}

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy="managementdb")]
		public static void StoredProcedure(string clientVersion, Guid sessionId, string comment, out int count) {
			CheckVersion(clientVersion);
			
			count = 0;
			// Each fragment carries its own spaces so the joined text stays valid T-SQL.
			// @@rowcount is read right after END, so it reflects whichever of UPDATE or INSERT
			// ran. That is 1 after an insert, or the number of matching rows after an update, for
			// example 2 if two detail rows share the SessionId.
			const string UpsertQuery = " IF EXISTS(SELECT " +
			                           " [SessionDetail].[Id] " +
			                           " FROM " +
			                           " [SessionDetail] " +
			                           " WHERE " +
			                           " [SessionDetail].[SessionId] " +
			                           " = " +
			                           " @SessionId " +
			                           " ) " +
			                           " BEGIN " +
			                           " UPDATE " +
			                           " [SessionDetail] " +
			                           " SET " +
			                           " [SessionDetail].[Comment] " +
			                           " = " +
			                           " @Comment " +
			                           " WHERE " +
			                           " [SessionDetail].[SessionId] " +
			                           " = " +
			                           " @SessionId " +
			                           " END " +
			                           " ELSE " +
			                           " BEGIN " +
			                           " INSERT INTO " +
			                           " [SessionDetail] " +
			                           " ( " +
			                           " [SessionDetail].[SessionId] " +
			                           ", " +
			                           " [SessionDetail].[Comment] " +
			                           "  )" +
			                           " VALUES (" +
			                           "  @SessionId " +
			                           ", " +
			                           " @Comment " +
			                           "  )" +
			                           " END;" +
			                           " SET " +
			                           " @Count " +
			                           " =@@rowcount ";

			using (var sqlCmd = CreateCommand(UpsertQuery)) {
				// The names @SessionId, @Comment and @Count must match those in UpsertQuery. The
				// whole array, together with Variables.Comment, is passed through
				// DefineReferenceTableColumn before being added.
				sqlCmd.Parameters.AddRange(
				    SqlHelper.DefineReferenceTableColumn(
				        new[] {
					        InputParameter("@SessionId", typeof(Guid), sessionId),
					        InputParameter("@Comment", typeof(string), comment),
					        OutputParameter("@Count", SqlDbType.Int, 0)
				        }, Variables.Comment
				    )
				);

                SqlContext.Pipe.ExecuteAndSend(sqlCmd);
				// This must follow ExecuteAndSend, because output parameters are filled only once
				// the batch has run.
				SqlHelper.GetValue(sqlCmd, Variables.Count, ref count);
			}
		}
	}
}
