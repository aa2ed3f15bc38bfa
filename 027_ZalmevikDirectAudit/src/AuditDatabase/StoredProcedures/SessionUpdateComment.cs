/*
 * Two stored procedures set a session's comment and report how many rows were touched.
 * SessionUpdateComment writes to SessionDetail, updating the existing row for the session or
 * inserting one when none exists. Version1SessionUpdateComment only updates the Comment column of
 * the USession row whose Id equals the given session id. Both run CheckVersion first, send the
 * command through the SQL pipe, and then read @Count back into the out parameter.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Security.Principal;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	public class SessionUpdateComment : AuditDatabaseStoredProcedure<SessionUpdateComment, SessionUpdateComment.Input, SessionUpdateComment.Output, SessionUpdateComment.Variables>
	{
		public struct Input
		{
			[InputMapping((int)Variables.SessionId)]
			public Guid SessionId;
			[InputMapping((int)Variables.Comment)]
			public string Comment;
			public Input(Guid sessionId, string comment)
			{
				SessionId = sessionId;
				Comment = comment;
			}
		}


		public struct Output
		{
			[OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public int Count;
		}


		public enum Variables
		{
			[Variable(Direction.Input)]
			SessionId,
			[Variable(Direction.Input)]
			Comment,
			[Variable(Direction.Output)]
			Count,
		}


		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
		public static void StoredProcedure(string clientVersion, Guid sessionId, string comment, out int count)
		{
			CheckVersion(clientVersion);

			// The out parameter gets a value before any work starts; 0 is what the caller sees
			// unless the read at the end replaces it.
			count = 0;
			// @@rowcount is read right after the IF block, so it counts the rows hit by whichever
			// UPDATE or INSERT ran. An insert gives 1; an update gives the number of SessionDetail
			// rows for that session.
			string sql = @" IF EXISTS(SELECT  [SessionDetail].[Id] " +
						 @" FROM  [SessionDetail] " +
						 @" WHERE  [SessionDetail].[SessionId]  =  @SessionId  ) " +
						 @" BEGIN " +
						 @" UPDATE  [SessionDetail] " +
						 @" SET  [SessionDetail].[Comment]  =  @Comment " +
						 @" WHERE  [SessionDetail].[SessionId]  =  @SessionId " +
						 @" END " +
						 @" ELSE " +
						 @" BEGIN " +
						 @" INSERT INTO  [SessionDetail]  ( " +
						 @"  [SessionDetail].[SessionId] , " +
						 @" [SessionDetail].[Comment]  " +
						 @" ) VALUES ( " +
						 @"  @SessionId , " +
						 @" @Comment  " +
						 @" ) " +
						 @" END;" +
						 @"  SET  @Count  =@@rowcount ";
			using (SqlCommand command = CreateCommand(sql))
			{
				SqlParameterCollection parameters = command.Parameters;

				SqlParameter[] inputs = new SqlParameter[] 
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@Comment", typeof(string), comment),
                    OutputParameter("@Count", SqlDbType.Int, 0),
                };

				// Defines the reference table.
				var referenceTable = SqlHelper.DefineReferenceTableColumn(inputs, Variables.Comment, -1);
				// Only what DefineReferenceTableColumn returns is added to the command, so
				// @SessionId, @Comment and @Count all have to come back from it for the batch to
				// bind.
				parameters.AddRange(referenceTable);

				// Executes the query and sends the data through the SqlPipe to the client.
				SqlContext.Pipe.ExecuteAndSend(command);

				// The output parameter holds its value only after the batch has executed, which is
				// why this read follows ExecuteAndSend.
				SqlHelper.GetValue<int>(command, Variables.Count, ref count);
			}
		}
	}


	public class Version1SessionUpdateComment : AuditDatabaseStoredProcedure<Version1SessionUpdateComment, Version1SessionUpdateComment.Input, Version1SessionUpdateComment.Output, Version1SessionUpdateComment.Variables>
	{
		public struct Input
		{
			/// <summary>
			/// The literal indexes 0 and 1 line up with the ordinals of Variables.SessionId and
			/// Variables.Comment. Reordering the enum would silently remap these fields.
			/// </summary>
			[InputMapping(0)]
			public Guid SessionId;
			[InputMapping(1)]
			public string Comment;
			public Input(Guid sessionId, string comment)
			{
				SessionId = sessionId;
				Comment = comment;
			}
		}


		public struct Output
		{
			[OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public int Count;
		}


		public enum Variables
		{
			[Variable(Direction.Input)]
			SessionId,
			[Variable(Direction.Input)]
			Comment,
			[Variable(Direction.Output)]
			Count,
		}


		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
		public static void StoredProcedure(string clientVersion, Guid sessionId, string comment, out int count)
		{
			CheckVersion(clientVersion);

			count = 0;
			// With no insert branch, count is 0 when no USession row has this Id.
			string sql = Build
				(
                    "UPDATE", typeof(USession),
                    "SET", USession.Comment, "=", Variables.Comment,
					"WHERE", USession.Id, "=", Variables.SessionId,
                    ";",
					"SET", Variables.Count, "=@@rowcount"
				);
			using (SqlCommand command = CreateCommand(sql))
			{
				SqlParameterCollection parameters = command.Parameters;

				// Defines the reference table.
				var referenceTable = SqlHelper.DefineReferenceTableColumn(Parameters(new Input(sessionId, comment)), Variables.Comment, USession.Comment);
				parameters.AddRange(referenceTable);

				// Executes the query and sends the data through the SqlPipe to the client.
				SqlContext.Pipe.ExecuteAndSend(command);

				SqlHelper.GetValue<int>(command, Variables.Count, ref count);
			}
		}
	}
}
