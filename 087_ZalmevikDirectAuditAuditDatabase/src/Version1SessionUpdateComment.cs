/*
 * Sets the Comment column of the USession row chosen by Id and reports how many rows changed. It
 * only updates: when no row has the Id, nothing is inserted and count comes back 0. The batch is
 * built with Build and bound from the Input struct, and the parameters pass through
 * DefineReferenceTableColumn along with USession.Comment.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
	public class Version1SessionUpdateComment : AuditDatabaseStoredProcedure<Version1SessionUpdateComment, Version1SessionUpdateComment.Input, Version1SessionUpdateComment.Output, Version1SessionUpdateComment.Variables> {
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
			/// Index 2 is Count's position in Variables.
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
		public static void StoredProcedure(string clientVersion, Guid sessionId,
            string comment, out int count) {
			CheckVersion(clientVersion);

			count = 0;

            // The SET after the semicolon captures @@rowcount from the UPDATE, which is 0 when no
            // row has that Id.
            var sqlCommand = Build("UPDATE", typeof(USession), "SET",
				USession.Comment, "=", Variables.Comment, "WHERE", USession.Id, "=", Variables.SessionId,
					";", "SET", Variables.Count, "=@@rowcount");

			using (var sqlCmd = CreateCommand(sqlCommand)) {
				sqlCmd.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(Parameters(new Input(sessionId, comment)),
                                               Variables.Comment, USession.Comment));

                SqlContext.Pipe.ExecuteAndSend(sqlCmd);
				SqlHelper.GetValue(sqlCmd, Variables.Count, ref count);
			}
		}
	}
}
