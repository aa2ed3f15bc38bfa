/*
 * Checks whether a session's stored audit data still matches its encrypted signature. The check
 * reports the outcome through the status code and the source table text. The procedure first
 * confirms the integrity feature is on, then decrypts Session.Signature. It then walks the
 * session's tables in a fixed order: RawData or WashData, Command for screen sessions only,
 * SyscallCommand and SyscallFilemon or WashEvent, and Session last. VerifyTableThumbprint rehashes
 * every row, checks it against the row's own Thumbprint, and folds the saved thumbprints into one
 * running value through MergeHash. That running value, shared by reference across all the calls,
 * is finally compared with the decrypted signature. SessionDataIntegrityHelpers rebuild a single
 * row's hash with one column replaced.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security;
using System.Security.Principal;
using System.Collections.Generic;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	public class SessionDataIntegrityStatusGet : AuditDatabaseStoredProcedure<SessionDataIntegrityStatusGet, SessionDataIntegrityStatusGet.Input, SessionDataIntegrityStatusGet.Output, SessionDataIntegrityStatusGet.Variables>
	{
		public struct Input
		{
			[InputMapping((int)Variables.SessionId)]
			public Guid SessionId;
			public Input(Guid sessionId)
			{
				SessionId = sessionId;
			}
		}


		public struct Output
		{
			[OutputMapping((int)Variables.Status, SqlDbType.Int)]
			public int Status;
			[OutputMapping((int)Variables.Source, SqlDbType.NVarChar, 64)]
			public string Source;
		}


		public enum Variables
		{
			[Variable(Direction.Input)]
			SessionId,
			[Variable(Direction.Output)]
			Status,
			[Variable(Direction.Output)]
			Source,
		}

		/// <summary>
		/// The output status codes, from -1 to 7; only the codes that StoredProcedure and
		/// VerifyTableThumbprint return are ever reported.
		/// </summary>
		private const int status_IntegrityCheckUnknown = -1;
		private const int status_IntegrityCheckPassed = 0;
		private const int status_IntegrityCheckNotEnabled = 1;
		private const int status_IntegrityCheckSessionNotFound = 2;
		private const int status_IntegrityCheckMissingFinalThumbprint = 3;
		private const int status_IntegrityCheckInvalidFinalThumbprint = 4;
		private const int status_IntegrityCheckMissingThumbprint = 5;
		private const int status_IntegrityCheckInvalidThumbprint = 6;
		private const int status_IntegrityCheckFailed = 7;

		[StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
		public static void StoredProcedure(string clientVersion, Guid sessionId, out int status, out string source)
		{
			CheckVersion(clientVersion);

			// Defaults: source stays "Session" for every early exit before the table walk, such as
			// not enabled, not found, or a missing or undecryptable signature.
			status = status_IntegrityCheckUnknown;
			source = "Session";

			// Decrypt the stored thumbprint
			string storedThumbprint = null;

			bool enabled = false;
			// The enabled check calls another procedure's static method directly rather than
			// through a command. When the feature is off, the procedure stops before touching any
			// session data.
			DatabaseIntegrityCheckEnabledStatusGet.StoredProcedure(out enabled);
			if (!enabled)
			{
				status = status_IntegrityCheckNotEnabled;
				return;
			}

			string sql = @"SELECT [Session].[Signature]" +
						 @" FROM [Session]" +
						 @" WHERE [Session].[SessionId] = @SessionId";
			using (SqlConnection connection = new SqlConnection("context connection=true"))
			{
				connection.Open();
				using (SqlCommand command = CreateCommand(connection, sql))
				{
					command.Parameters.AddRange(new SqlParameter[] { InputParameter("@SessionId", typeof(Guid), sessionId) });

					// ExecuteScalar returns null when no Session row has this SessionId, giving
					// SessionNotFound. It returns DBNull when the row exists but Signature is
					// NULL, giving MissingFinalThumbprint.
					object sessionThumbprintObj = command.ExecuteScalar();
					if (sessionThumbprintObj == null)
					{
						status = status_IntegrityCheckSessionNotFound;
						return;
					}
					if (sessionThumbprintObj is System.DBNull)
					{
						status = status_IntegrityCheckMissingFinalThumbprint;
						return;
					}

					string sessionThumbprint = sessionThumbprintObj as string;
					// A decrypt exception is traced on the same connection and turned into
					// InvalidFinalThumbprint instead of propagating. An empty decrypted value is
					// treated the same way.
					bool fatalError = false;
					try
					{
						storedThumbprint = SqlHelper.DecryptData(sessionThumbprint);
					}
					catch (System.Exception ex)
					{
						SqlTrace.Trace(connection, "Failed to decrypt thumbprint {0}. {1}", sessionThumbprint ?? "NULL", ex.Message);
						fatalError = true;
					}
					if (fatalError || String.IsNullOrEmpty(storedThumbprint))
					{
						status = status_IntegrityCheckInvalidFinalThumbprint;
						return;
					}
				}

				string computedThumbprint = null;
				// computedThumbprint is the running hash shared by every VerifyTableThumbprint
				// call below, so the order of those calls decides its value. sourceId is
				// overwritten with each row's Id as rows are read, so after a failure it names the
				// offending row.
				long sourceId = -1;

				// Fetch the session type
				byte sessionType = 0;
				sql =   @"SELECT [Session].[SessionType]" +
						@" FROM [Session]" +
						@" WHERE [Session].[SessionId] = @SessionId";
				using (SqlCommand command = CreateCommand(connection, sql))
				{
					command.Parameters.AddRange(new SqlParameter[] { InputParameter("@SessionId", typeof(Guid), sessionId) });
					// The session type decides which set of child tables is verified. Screen
					// sessions use RawData, Command and the Syscall tables; every other type uses
					// WashData and WashEvent.
					sessionType = (byte)command.ExecuteScalar();
				}

				// RawData or WashData
				{
					if (sessionType == (byte)SessionType.Screen)
					{
						status = VerifyTableThumbprint(connection, string.Format("SELECT [RawData].[Id], [RawData].[SessionId] ,  [RawData].[Sequence] ,  [RawData].[CapturedTime] ,  [RawData].[TimeStamp] ,  [RawData].[Type] ,  [RawData].[TerminalData] ,  [RawData].[Tag] ,  [RawData].[LineNumber] ,  [RawData].[IsEnterCommand] ,  [RawData].[IsSkipped] , [RawData].[Thumbprint] FROM [RawData] WHERE [RawData].[SessionId] = '{0}' ORDER BY [Id]", sessionId), ref computedThumbprint, ref sourceId);
						if (status != status_IntegrityCheckPassed)
						{
							// Example: a bad thumbprint on RawData row 42 returns
							// InvalidThumbprint with source "RawData (Id: 42)".
							source = string.Format("RawData (Id: {0})", sourceId);
							return;
						}
					}
					else
					{
						status = VerifyTableThumbprint(connection, string.Format("SELECT [WashData].[Id], [WashData].[SessionId] ,  [WashData].[SequenceNumber] ,  [WashData].[SystemTime] ,  [WashData].[TimeStamp] ,  [WashData].[Data] ,  [WashData].[DesktopGuid] ,  [WashData].[Thumbprint] FROM [WashData] WHERE [WashData].[SessionId] = '{0}' ORDER BY [Id]", sessionId), ref computedThumbprint, ref sourceId);
						if (status != status_IntegrityCheckPassed)
						{
							source = string.Format("WashData (Id: {0})", sourceId);
							return;
						}
					}
				}

				// Command
				if (sessionType == (byte)SessionType.Screen)
				{
					status = VerifyTableThumbprint(connection, string.Format("SELECT [Command].[Id], [Command].[SessionId] ,  [Command].[Command] ,  [Command].[Sequence] ,  [Command].[Time] ,  [Command].[TimeStamp] ,  [Command].[IsSkipped] ,  [Command].[Thumbprint] FROM [Command] WHERE [Command].[SessionId] = '{0}' ORDER BY [Id]", sessionId), ref computedThumbprint, ref sourceId);
					if (status != status_IntegrityCheckPassed)
					{
						source = string.Format("Command (Id: {0})", sourceId);
						return;
					}
				}

				// SyscallCommand and SyscallFilemon, or WashEvent
				{
					if (sessionType == (byte)SessionType.Screen)
					{
						status = VerifyTableThumbprint(connection, string.Format("SELECT [SyscallCommand].[Id], [SyscallCommand].[SessionId], [SyscallCommand].[CapturedTime], [SyscallCommand].[MachineName], [SyscallCommand].[UserName], [SyscallCommand].[RunAsUserName], [SyscallCommand].[GroupId], [SyscallCommand].[EffectiveUserId], [SyscallCommand].[SyscallName], [SyscallCommand].[Command], [SyscallCommand].[IsMonitored], [SyscallCommand].[NumberOfArguments], [SyscallCommand].[Arguments], [SyscallCommand].[WorkingDirectory], [SyscallCommand].[ProcessId], [SyscallCommand].[ParentProcessId], [SyscallCommand].[ExitCode], [SyscallCommand].[Succeeded], [SyscallCommand].[Thumbprint] FROM [SyscallCommand] WHERE [SyscallCommand].[SessionId] = '{0}' ORDER BY [Id]", sessionId), ref computedThumbprint, ref sourceId);
						if (status != status_IntegrityCheckPassed)
						{
							source = string.Format("SyscallCommand (Id: {0})", sourceId);
							return;
						}
						status = VerifyTableThumbprint(connection, string.Format("SELECT [SyscallFilemon].[Id], [SyscallFilemon].[SessionId], [SyscallFilemon].[CapturedTime], [SyscallFilemon].[MachineName], [SyscallFilemon].[UserName], [SyscallFilemon].[RunAsUserName], [SyscallFilemon].[GroupId], [SyscallFilemon].[EffectiveUserId], [SyscallFilemon].[SyscallName], [SyscallFilemon].[AccessType], [SyscallFilemon].[Command], [SyscallFilemon].[Filename], [SyscallFilemon].[WorkingDirectory], [SyscallFilemon].[ProcessId], [SyscallFilemon].[ParentProcessId], [SyscallFilemon].[ExitCode], [SyscallFilemon].[Succeeded], [SyscallFilemon].[Thumbprint] FROM [SyscallFilemon] WHERE [SyscallFilemon].[SessionId] = '{0}' ORDER BY [Id]", sessionId), ref computedThumbprint, ref sourceId);
						if (status != status_IntegrityCheckPassed)
						{
							source = string.Format("SyscallFilemon (Id: {0})", sourceId);
							return;
						}
					}
					else
					{
						status = VerifyTableThumbprint(connection, string.Format("SELECT [WashEvent].[Id], [WashEvent].[SessionId] ,  [WashEvent].[SequenceNumber] ,  [WashEvent].[SystemTime] ,  [WashEvent].[TimeStamp] ,  [WashEvent].[Event] ,  [WashEvent].[Pid] ,  [WashEvent].[WindowId] ,  [WashEvent].[Module] ,  [WashEvent].[Text] ,  [WashEvent].[DesktopGuid] ,  [WashEvent].[IsAudit],  [WashEvent].[Thumbprint] FROM [WashEvent] WHERE [WashEvent].[SessionId] = '{0}' ORDER BY [Id]", sessionId), ref computedThumbprint, ref sourceId);
						if (status != status_IntegrityCheckPassed)
						{
							source = string.Format("WashEvent (Id: {0})", sourceId);
							return;
						}
					}
				}

				// Session. Compute at last
				{
					// The Session row is hashed last, so its own thumbprint is folded in after
					// every child table. Its column list must stay in step with
					// RecomputeSessionThumbprint plus Id and Thumbprint.
					status = VerifyTableThumbprint(connection, string.Format("SELECT [Session].[Id], [Session].[SessionId] ,  [Session].[Zone] ,  [Session].[MachineName] ,  [Session].[MachineAddress] ,  [Session].[MachinePrincipal] ,  [Session].[StartTime] ,  [Session].[TimeStampOffset] ,  [Session].[UserName] ,  [Session].[UnixName] ,  [Session].[DisplayName] ,  [Session].[IsAdUser] ,  [Session].[AdUserSid] ,  [Session].[Tty] ,  [Session].[ClientName] ,  [Session].[ClientAddress] ,  [Session].[SessionType],  [Session].[Thumbprint] FROM [Session] WHERE [Session].[SessionId] = '{0}'", sessionId), ref computedThumbprint, ref sourceId);
					if (status != status_IntegrityCheckPassed)
					{
						source = string.Format("Session (Id: {0})", sourceId);
						return;
					}
					// Every row check passed, so the result now depends only on whether the
					// chained hash equals the decrypted signature, compared ignoring case.
					status = (0 == String.Compare(storedThumbprint, computedThumbprint, StringComparison.OrdinalIgnoreCase)) ? status_IntegrityCheckPassed : status_IntegrityCheckFailed;
				}
			}
		}


		/// <summary>
		/// Folds a batch of row thumbprints into the running value. The batch is hashed as one
		/// array, then chained with the existing value when there is one. Example for 250 rows: H1
		/// = hash(t1..t100); H2 = hash(H1, hash(t101..t200)); final = hash(H2, hash(t201..t250)).
		/// An empty or null batch leaves the running value unchanged, and so does a table with zero
		/// rows.
		/// </summary>
		private static void MergeHash(ref string existingThumbprint, List<string> thumbprints)
		{
			if (thumbprints != null && thumbprints.Count > 0)
			{
				// Compute the hash
				string newThumbprint = SqlHelper.ComputeHash(thumbprints.ToArray());
				if (!string.IsNullOrEmpty(existingThumbprint))
				{
					newThumbprint = SqlHelper.ComputeHash(existingThumbprint, newThumbprint);
				}
				existingThumbprint = newThumbprint;
			}
		}


		/// <summary>
		/// Verifies every row returned by sql and folds them into sessionThumbprint. The query must
		/// return Id (bigint) first and Thumbprint last. The columns in between are hashed in
		/// select order, so that order must match how the stored thumbprints were produced. The
		/// method returns at the first row with a NULL thumbprint or a mismatching hash. In that
		/// case sourceId holds that row's Id, and rows already merged in full batches stay merged.
		/// </summary>
		private static int VerifyTableThumbprint(SqlConnection connection, string sql, ref string sessionThumbprint, ref long sourceId)
		{
			List<string> allThumbprints = new List<string>();
			using (SqlCommand command = CreateCommand(connection, sql))
			{
				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// The first column is ID.
						sourceId = (long)reader[0];

						List<object> columns = new List<object>();
						string savedThumbprint = null;
						// Starting at 1 keeps Id out of the hash; the last index is handled as the
						// saved thumbprint instead of a data column.
						for (int i = 1; i < reader.FieldCount; i++)
						{
							// The last column is Thumbprint (can be empty).
							if (i == reader.FieldCount - 1)
							{
								object thumbprintObj = reader[i];
								if (thumbprintObj != null && !(thumbprintObj is System.DBNull))
								{
									savedThumbprint = thumbprintObj as string;
								}
								else
								{
									return status_IntegrityCheckMissingThumbprint;
								}
							}
							else
							{
								columns.Add(reader[i]);
							}
						}

						// The hash covers only the middle columns, so the row's Thumbprint is
						// compared against a value that excludes both Id and itself.
						string computedThumbprint = SqlHelper.ComputeHash(columns.ToArray());
						if (!string.Equals(savedThumbprint, computedThumbprint, StringComparison.OrdinalIgnoreCase))
						{
							return status_IntegrityCheckInvalidThumbprint;
						}

						// The saved value is merged only after it has matched the recomputed one,
						// ignoring case.
						allThumbprints.Add(savedThumbprint);
						// Merging every 100 rows keeps the list bounded, but it also shapes the
						// chained value. Keep this batch size fixed or the final comparison will
						// differ for the same data.
						if (allThumbprints.Count == 100)
						{
							MergeHash(ref sessionThumbprint, allThumbprints);
							allThumbprints.Clear();
						}
					}
				}
			}
			// Flushes the last partial batch. When the row count is an exact multiple of 100, this
			// list is empty and nothing changes.
			MergeHash(ref sessionThumbprint, allThumbprints);

			return status_IntegrityCheckPassed;
		}
	}


	/// <summary>
	/// Recomputes a row hash as it would look after a planned change, using the same column lists
	/// as the verifier minus Id and Thumbprint. Each method returns null when the integrity feature
	/// is off, when no row matches, or when any step throws. Errors are traced, not rethrown.
	/// </summary>
	class SessionDataIntegrityHelpers
	{
		internal static string RecomputeRawDataThumbprint(Guid sessionId, string tagToAppend)
		{
			if (SqlInstance.Current.IntegrityCheckEnabled)
			{
				// Only the RawData row with Sequence 0 is rehashed. The column order here must
				// match the RawData query in StoredProcedure without Id and Thumbprint.
				string sql = string.Format("SELECT [RawData].[SessionId] ,  [RawData].[Sequence] ,  [RawData].[CapturedTime] ,  [RawData].[TimeStamp] ,  [RawData].[Type] ,  [RawData].[TerminalData] ,  [RawData].[Tag] ,  [RawData].[LineNumber] ,  [RawData].[IsEnterCommand] ,  [RawData].[IsSkipped]  FROM [RawData] WHERE [RawData].[SessionId] = '{0}' AND  [RawData].[Sequence]  =  {1} ", sessionId, 0);
				using (SqlConnection context = new SqlConnection("context connection=true"))
				{
					try
					{
						context.Open();

						using (SqlCommand command = new SqlCommand(sql, context))
						{
							using (SqlDataReader reader = command.ExecuteReader())
							{
								if (reader.Read())
								{
									List<object> columns = new List<object>();
									for (int i = 0; i < reader.FieldCount; i++)
									{
										// Tag needs update by appending a tag.
										if (i == 6)
										{
											object tagObj = reader[i];
											if (tagObj != null && !(tagObj is System.DBNull) && !String.IsNullOrEmpty(tagToAppend))
											{
												string tag = tagObj as string;
												columns.Add(String.Format("{0}{1}", tag, tagToAppend));
											}
											else
											{
												columns.Add(tagObj);
											}
										}
										else
										{
											columns.Add(reader[i]);
										}
									}
									return SqlHelper.ComputeHash(columns.ToArray());
								}
							}
						}
					}
					catch (System.Exception ex)
					{
						SqlTrace.Trace(context, "Failed to recompute thumbprint in RawData (SessionId: {0}). {1}", sessionId, ex.Message);
					}
				}
			}

			return null;
		}

		internal static string RecomputeSessionThumbprint(Guid sessionId, Session modifiedColumnName, object newValue)
		{
			if (SqlInstance.Current.IntegrityCheckEnabled)
			{
				// Column order matches the Session query in StoredProcedure without Id and
				// Thumbprint, so index 7 is UserName and index 13 is ClientName.
				string sql = string.Format("SELECT [Session].[SessionId] ,  [Session].[Zone] ,  [Session].[MachineName] ,  [Session].[MachineAddress] ,  [Session].[MachinePrincipal] ,  [Session].[StartTime] ,  [Session].[TimeStampOffset] ,  [Session].[UserName] ,  [Session].[UnixName] ,  [Session].[DisplayName] ,  [Session].[IsAdUser] ,  [Session].[AdUserSid] ,  [Session].[Tty] ,  [Session].[ClientName] ,  [Session].[ClientAddress] ,  [Session].[SessionType] FROM [Session] WHERE [Session].[SessionId] = '{0}'", sessionId);
				using (SqlConnection context = new SqlConnection("context connection=true"))
				{
					try
					{
						context.Open();

						using (SqlCommand command = new SqlCommand(sql, context))
						{
							using (SqlDataReader reader = command.ExecuteReader())
							{
								if (reader.Read())
								{
									List<object> columns = new List<object>();
									for (int i = 0; i < reader.FieldCount; i++)
									{
										// New column was modified, use new value.
										if ((modifiedColumnName == Session.UserName && i == 7) || 
											(modifiedColumnName == Session.ClientName && i == 13))
										{
											columns.Add(newValue);
										}
										else
										{
											columns.Add(reader[i]);
										}
									}
									return SqlHelper.ComputeHash(columns.ToArray());
								}
							}
						}
					}
					catch (System.Exception ex)
					{
						SqlTrace.Trace(context, "Failed to recompute thumbprint in Session (SessionId: {0} Column: {1}). {2}", sessionId, modifiedColumnName, ex.Message);
					}
				}
			}
			return null;
		}
	}
}
