/*
 * Signs a batch of sessions that have no signature yet. It reads up to the requested number of
 * session ids and splits them into Unix and other sessions. It then reads the Thumbprint column of
 * each type's detail tables, and last of the Session rows, folding every table's values into one
 * running hash per session in a shared dictionary. Each hash is passed to SqlHelper.EncryptData,
 * and all results are written back with a single UPDATE over the same context connection. The
 * order of the ComputeTableThumbprint calls is part of the result, because each new hash is
 * chained onto the prior one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;
using System.Text;
using Zalmevik.DirectAudit.Common.SqlClr;
using JetBrains.Annotations;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	/// <summary>
	/// Calculates the signatures for the session.
	/// </summary>
	public class SessionSignatureCalculate : AuditDatabaseStoredProcedure<SessionSignatureCalculate, SessionSignatureCalculate.Input, SessionSignatureCalculate.Output, SessionSignatureCalculate.Variables>
	{
		// ReSharper disable PartialTypeWithSinglePart
		/// <summary>
		/// Variables for use in the command.
		/// </summary>
		public enum Variables
		{
			/// <summary>
			/// Input maximum number of signatures.
			/// </summary>
			[Variable(Direction.Input)]
			MaximumSessionsToProcess,

			/// <summary>
			/// Input skip running sessions (skip unfinished sessions).
			/// </summary>
			[Variable(Direction.Input)]
			SkipRunningSessions,

			/// <summary>
			/// Output count.
			/// </summary>
			[Variable(Direction.Output)]
			Count
		}
		// ReSharper restore PartialTypeWithSinglePart

		/// <summary>
		/// Inputs provided to stored procedure.
		/// </summary>
		public struct Input
		{
			/// <summary>
			/// Gets or sets the input maximum number of signatures.
			/// </summary>
			[InputMapping(0)]
			public short MaximumSessionsToProcess;

			/// <summary>
			/// Gets or sets the input skip running sessions (skip unfinished sessions).
			/// </summary>
			[InputMapping(1)]
			public bool SkipRunningSessions;

			/// <summary>
			/// Initializes a new instance of the <see cref="Input"/> struct.
			/// </summary>
			/// <param name="maximumSessionsToProcess">The input maximum number of signatures.</param>
			/// <param name="skipRunningSessions">The input skip running sessions (skip unfinished sessions).</param>
			public Input(short maximumSessionsToProcess, bool skipRunningSessions)
			{
				MaximumSessionsToProcess = maximumSessionsToProcess;
				SkipRunningSessions = skipRunningSessions;
			}
		}

		/// <summary>
		/// Generates a thumbprint for the session
		/// </summary>
		/// <param name="clientVersion">The client's version, which will be checked against the strong-named assembly version.</param>
		/// <param name="maximumSessionsToProcess">The maximum sessions to process.</param>
		/// <param name="skipRunningSessions">The skip running sessions.</param>
		/// <param name="count">The count.</param>
		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
		public new static void StoredProcedure
		(
			[NotNull] string clientVersion,
			short maximumSessionsToProcess,
			bool skipRunningSessions,
			out int count
		)
		{
			CheckVersion(clientVersion);

			count = 0;

			const string readSessions = @"SELECT TOP(@BatchSize) SessionType, SessionId FROM Session WHERE Signature IS NULL";
			const string readRunning = @"SELECT TOP(@BatchSize) SessionType, SessionId FROM Session WHERE Signature IS NULL AND ( State IN (1, 2, 3))";

			// With skipRunningSessions true, only unsigned rows whose State is 1, 2 or 3 are read;
			// with false, every unsigned row is read. Either way TOP(@BatchSize) caps the batch,
			// and a size of 0 reads nothing.
			var sql = skipRunningSessions ? readRunning : readSessions;
			var windowsSessions = new List<Guid>();
			var unixSessions = new List<Guid>();

			var allSessions = new List<string>();
			var windowsInClause = new List<string>();
			var unixInClause = new List<string>();
			using (var connection = new SqlConnection("context connection=true"))
			{
				connection.Open();
				using (var command = CreateCommand(connection, sql))
				{
					command.Parameters.Add(new SqlParameter("@BatchSize", maximumSessionsToProcess));
					using (var reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							// Any type other than Unix, not just Windows, goes into the Windows
							// lists; the quoted ids are built for the IN clauses below.
							var sessionType = (SessionType)reader[0];
							var sessionId = (Guid)reader[1];
							if (sessionType == SessionType.Unix)
							{
								unixSessions.Add(sessionId);
								unixInClause.Add(String.Format("'{0}'", sessionId));
							}
							else
							{
								windowsSessions.Add(sessionId);
								windowsInClause.Add(String.Format("'{0}'", sessionId));
							}
							allSessions.Add(String.Format("'{0}'", sessionId));
						}
					}

					// Count is the number of sessions read, whether or not any thumbprint is later
					// found for them.
					count = windowsSessions.Count + unixSessions.Count;
				}

				var thumbprints = new Dictionary<Guid, string>();
				string sessionList = null;
				// Unix tables are hashed first, then Windows tables, then the Session row. A
				// session is in only one type list, so its signature chains its own type's tables
				// and then its Session thumbprint, in this order.
				if (unixSessions.Count > 0)
				{
					sessionList = String.Join(",", unixInClause.ToArray());
					ComputeTableThumbprint(connection, thumbprints, String.Format("SELECT SessionId, Thumbprint FROM RawData WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionList));
					ComputeTableThumbprint(connection, thumbprints, String.Format("SELECT SessionId, Thumbprint FROM Command WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionList));
					ComputeTableThumbprint(connection, thumbprints, String.Format("SELECT SessionId, Thumbprint FROM SyscallCommand WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionList));
					ComputeTableThumbprint(connection, thumbprints, String.Format("SELECT SessionId, Thumbprint FROM SyscallFilemon WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionList));
				}

				if (windowsSessions.Count > 0)
				{
					sessionList = String.Join(",", windowsInClause.ToArray());
					ComputeTableThumbprint(connection, thumbprints, String.Format("SELECT SessionId, Thumbprint FROM WashData WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionList));
					ComputeTableThumbprint(connection, thumbprints, String.Format("SELECT SessionId, Thumbprint FROM WashEvent WHERE SessionId IN ({0}) ORDER BY SessionId, Id", sessionList));
				}

				// sessionList now holds every session read, and the UPDATE below reuses it.
				if (allSessions.Count > 0)
				{
					sessionList = String.Join(",", allSessions.ToArray());
					ComputeTableThumbprint(connection, thumbprints, String.Format("SELECT SessionId, Thumbprint FROM Session WHERE SessionId IN ({0}) ORDER BY SessionId", sessionList));
				}

				// Sessions with no thumbprint in any table have no WHEN branch, so the CASE yields
				// NULL and their Signature stays NULL.
				if (thumbprints.Count > 0)
				{
					StringBuilder sb = new StringBuilder();
					foreach (var thumbprint in thumbprints)
					{
						if (thumbprint.Value != null)
						{
							var signature = SqlHelper.EncryptData(thumbprint.Value);
							// Single quotes in the encrypted text are doubled so it stays inside
							// the SQL string literal.
							sb.AppendFormat(" WHEN SessionId='{0}' THEN '{1}' ", thumbprint.Key, signature == null ? null : signature.Replace("'", "''"));
						}
					}
					sql = String.Format("UPDATE Session SET Signature = CASE {0} END WHERE SessionID IN ({1})", sb, sessionList);

					using (var command = CreateCommand(connection, sql))
					{
						command.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Groups one table's thumbprints by session and merges them in chunks. Rows must come
		/// ordered by SessionId so that each session's rows are contiguous; NULL thumbprints are
		/// skipped. Example: 250 thumbprints for one session merge as a chunk of 100 at row 100,
		/// another at row 200, and the last 50 after the reader ends, each chained onto the
		/// session's prior hash.
		/// </summary>
		private static void ComputeTableThumbprint(SqlConnection connection, IDictionary<Guid, string> sessions, [NotNull, Localizable(false)] string sql)
		{
			var processed = new Dictionary<Guid, List<string>>();
			using (var command = CreateCommand(connection, sql))
			{
				using (var reader = command.ExecuteReader())
				{
					Guid previousId = Guid.Empty;
					while (reader.Read())
					{
						var currentId = (Guid)reader[0];
						var currentThumbprint = reader[1] is DBNull ? null : (string)reader[1];
						if (currentThumbprint != null)
						{
							if (!processed.ContainsKey(currentId))
							{
								processed[currentId] = new List<string>();
							}
							processed[currentId].Add(currentThumbprint);
						}

						List<string> thumbprinte = null;
						Guid priorId = Guid.Empty;
						// A new SessionId flushes the previous session's list; otherwise a list
						// that has just reached 100 is flushed. Removing the entry makes the next
						// row of that session start a fresh list.
						if (previousId != Guid.Empty && previousId != currentId && processed.TryGetValue(previousId, out thumbprinte) && thumbprinte != null)
						{
							priorId = previousId;
						}
						else if (processed.TryGetValue(currentId, out thumbprinte) && thumbprinte != null && thumbprinte.Count == 100)
						{
							priorId = currentId;
						}

						if (priorId != Guid.Empty)
						{
							MergeHash(priorId, sessions, thumbprinte);
							processed.Remove(priorId);
						}
						previousId = currentId;
					}
				}
			}

			// Lists still open when the reader ends, including the last session's, are merged
			// here.
			foreach (var remaining in processed)
			{
				MergeHash(remaining.Key, sessions, remaining.Value);
			}
		}

		/// <summary>
		/// Hashes one chunk. When the session already has a hash from an earlier chunk or table, it
		/// then hashes the prior value together with the new one, so the result depends on the
		/// order in which chunks arrive. Empty or null lists leave the entry unchanged.
		/// </summary>
		private static void MergeHash(Guid sessionId, IDictionary<Guid, string> sessions, List<string> thumbprints)
		{
			if (thumbprints == null || thumbprints.Count == 0)
			{
				return;
			}

			var thumbprint = SqlHelper.ComputeHash(thumbprints.ToArray());

			string priorThumbprint = null;
			if (sessions.TryGetValue(sessionId, out priorThumbprint))
			{
				thumbprint = SqlHelper.ComputeHash(priorThumbprint, thumbprint);
			}
			sessions[sessionId] = thumbprint;
		}

		// ReSharper disable PartialTypeWithSinglePart
		/// <summary>
		/// Output parameters returned from stored procedure.
		/// </summary>
		public struct Output
		{
			/// <summary>
			/// Gets or sets the output count.
			/// </summary>
			[OutputMapping(2, SqlDbType.Int)]
			public int Count;
		}
		// ReSharper restore PartialTypeWithSinglePart
	}
}
