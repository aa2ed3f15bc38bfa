/*
 * Finds the first standard-output terminal frame of a Unix session, after a given timestamp, that
 * matches any of the supplied keywords, and returns it as a single row. Replay permission is
 * checked first. The keywords then arrive as a binary-serialized string array, which is
 * deserialized with BinaryFormatter using a custom binder. From each non-empty keyword the code
 * builds a full-text CONTAINS clause, and keywords that hold separator characters also get a LIKE
 * clause. A common table expression ranks the matching frames within each line number, keeps those
 * ranked 1, and returns the lowest Sequence among them.
 */
using System;
using System.Data.SqlClient;
using System.IO;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

using System.Data;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Runtime.Serialization.Formatters.Binary;
using Zalmevik.DirectAudit.GatewayDatabase.ResultClasses;

using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
	public class UnixSessionSearchFramesByKeywords :
		GatewayStoredProcedure<UnixSessionSearchFramesByKeywords,
		UnixSessionSearchFramesByKeywords.Input,
		UnixSessionSearchFramesByKeywords.Output,
		UnixSessionSearchFramesByKeywords.Variables>
	{	
		public struct Input
		{
			[InputMapping(0)]
			public Guid SessionId;

			[InputMapping(1)]
			public long StartTimeStamp;
			
			[InputMapping(2)]
			public byte[] Keywords;

			[InputMapping(3)]
			public int AuditDatabaseId;

			public Input(Guid sessionId, long startTimeStamp, byte[] keywords, int auditDatabaseId) 
			{
	              SessionId = sessionId;
	              StartTimeStamp = startTimeStamp;
	              Keywords = keywords;
	              AuditDatabaseId = auditDatabaseId;
	       }
		}
		
		/// <summary>
		/// In hsql this name is used as the common table expression, holding the RawData Id and the
		/// computed rank.
		/// </summary>
		[Table("MatchSet", true)] // The table is used to store IDs of frame records that contains search keywords
		enum MatchSet
		{
			[Column(SqlDbType.BigInt)]
			Id,
			[Column(SqlDbType.BigInt)]
			RankResult
		}

		/// <summary>
		/// The field order follows the column order of the final SELECT: Sequence, CapturedTime,
		/// Type, width, height, TerminalData and then TimeStamp.
		/// </summary>
		public struct Output
		{
			[ColumnMapping(typeof(RawData), (int)RawData.Sequence)]
			public int Sequence;
			
			[ColumnMapping(typeof(RawData), (int)RawData.CapturedTime)]
			public DateTime CapturedTime;

			[ColumnMapping(typeof(RawData), (int)RawData.Type)]
			public PacketType Type;

			[ColumnMapping(typeof(RawData), (int)RawData.ScreenWidth)]
			public int ScreenWidth;
		
			[ColumnMapping(typeof(RawData), (int)RawData.ScreenHeight)]
			public int ScreenHeight;
			
			[ColumnMapping(typeof(RawData), (int)RawData.TerminalData)]
			public byte[] Data;

			[ColumnMapping(typeof(RawData), (int)RawData.TimeStamp)]
			public long TimeStamp;
		}
		
		// must match stored procedure parameter names
		public enum Variables
		{
			/// <summary>
			/// These four entries follow Input's mapping indexes 0 to 3, and Session_Id is the name
			/// hsql uses for the session parameter.
			/// </summary>
			[Variable(Direction.Input)] Session_Id,
			[Variable(Direction.Input)] StartTimeStamp,
			[Variable(Direction.Input)] Keywords,
			[Variable(Direction.Input)] AuditDatabaseId,
		};

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
		[Microsoft.SqlServer.Server.SqlProcedure(Name = "UnixSessionSearchFramesByKeywords")]
		public static void StoredProcedure(
			String clientVersion,
			Guid sessionId, 
			long startTimeStamp,
			byte[] keywords,
			int auditDatabaseId
			)
		{
			CheckVersion(clientVersion);
				
			// Permission is checked before the keyword payload is touched.
			if (!CanReplayAuditTrail(sessionId, auditDatabaseId))
			{
				RaiseUnauthorizedException("You have no permission to replay this Unix session");
			}
			
			MemoryStream serializableKeywords = new MemoryStream(keywords);
			BinaryFormatter f = new BinaryFormatter();
			
			// The binder is set before Deserialize so that it governs how types are resolved in
			// the payload. A payload that is not a string array fails at the cast with
			// InvalidCastException.
			f.Binder = new SafeDeserializationBinder();

			string[] keywordArray = (string[])f.Deserialize(serializableKeywords);
			    
            #region Construct predicates
			// Construct string predicate for keyword
			string PredicatesString = String.Empty;
			string LikePredicates = "";
			// Empty keywords are skipped and the rest are joined with OR. For example, {"ls", "",
			// "rm -rf"} becomes CONTAINS(tag,'"ls"') OR CONTAINS(tag,'"rm -rf"') AND tag LIKE '%rm
			// -rf%', with each value escaped.
			for (int i = 0; i < keywordArray.Length; i++)
			{
				String keyword = keywordArray[i];

				if (keyword.Length > 0)
				{
					if (PredicatesString.Length > 0)
						PredicatesString += " OR ";

					PredicatesString += string.Format(
						"CONTAINS({0}, '\"{1}\"')",
						ToSql(URawData.Tag),
						StringPredicate.EscapeContainsString(keyword));
					
					// A keyword that contains whitespace, punctuation or a symbol also gets a
					// literal LIKE substring test, since full-text matching splits on such
					// characters. The break means the test is added at most once per keyword.
					foreach (char ch in keyword)
					{
						if (char.IsWhiteSpace(ch) || char.IsPunctuation(ch) || char.IsSymbol(ch))
						{
							PredicatesString += string.Format(" AND {0} LIKE '%{1}%'", ToSql(URawData.Tag), StringPredicate.EscapeLikeString(keyword));
							
							break;
						}
					}
				}
			}

			// An empty array, or one with only empty strings, is rejected here, outside the try,
			// so the error bypasses RaiseError.
			if (string.IsNullOrEmpty(PredicatesString))
			{
				throw new ArgumentException("No search keyword is provided.");
			}
			#endregion

			try
			{
			    #region Common
				string connectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
				Enum session_Id = RawData.SessionId;
				// The test uses a strict >, so a frame stamped exactly at StartTimeStamp is
				// excluded.
				string commonFilter = Build(
					RawData.TimeStamp, ">", Variables.StartTimeStamp);
				#endregion

				// The TimeStamp column is selected last and fills Output.TimeStamp.
				string musql = Build(
						RawData.TimeStamp);
				
				#region SingleKeyword
				#region First operation. Do common match and store indices of the matched records to a temp table
				// RANK partitions matching frames by LineNumber and orders them enter-commands
				// first, then by ascending Sequence. For example, on one line with frames at
				// Sequence 12 (not enter) and 15 (enter), frame 15 ranks 1. TOP(1) ORDER BY
				// Sequence then picks the earliest rank-1 frame, and a missing width or height
				// comes back as -1.
				string hsql = Build(
					"WITH",
					typeof(MatchSet),
					"AS",
					"(",
					"SELECT",
					List(
						RawData.Id,
						ToSql(
							"RANK() OVER (PARTITION BY",
							RawData.LineNumber,
							"ORDER BY",
							RawData.IsEnterCommand,
							"DESC,",
							RawData.Sequence,
							"ASC) AS",
							MatchSet.RankResult.ToString()
							) 
					),
					"FROM",
					typeof(RawData),
					"WITH (NOLOCK)",
					"WHERE",
					session_Id,
					"=",
					Variables.Session_Id,
					"AND",
					commonFilter,
					"AND",
					RawData.TerminalData,
					"IS NOT NULL",
					"AND",
					RawData.Type,
					"=",
					PacketType.StandardOut,
					"AND (", PredicatesString, ")",
					String.IsNullOrEmpty(LikePredicates) ? String.Empty : ToSql("AND (", LikePredicates, ")"),
					")",
					"SELECT TOP(1)",
					List(
							RawData.Sequence,
							RawData.CapturedTime,
							RawData.Type),
					",",  
					"ISNULL(", RawData.ScreenWidth, ",-1),",
					"ISNULL(", RawData.ScreenHeight, ",-1),",
					RawData.TerminalData, ",",
					musql, 
					"FROM",
					typeof(RawData),
					"WITH (NOLOCK)",
					"INNER JOIN",
					typeof(MatchSet),
					"WITH (NOLOCK)",
					"ON",
					RawData.Id,
					"=",
					MatchSet.Id,
					"WHERE",
					MatchSet.RankResult,
					"= 1",
					"ORDER BY", RawData.Sequence
					);
				#endregion		
				
				using (SqlConnection connection = new SqlConnection(connectionString))
				{
					connection.Open();
					using (SqlCommand command = CreateCommand(connection, hsql))
					{
						// Parameters is built from an Input value, so the values are bound through
						// the Input mapping indexes. Because of TOP(1) the batch returns at most
						// one row.
						command.Parameters.AddRange(Parameters(new Input(sessionId, startTimeStamp, keywords, auditDatabaseId)));
						Execute(command);
					}
				}
				#endregion
			}
			catch (SqlException exception)
			{
				// Only SqlException from the lookup or the query is routed to RaiseError.
				RaiseError(exception);
			}
		}
	}
}
