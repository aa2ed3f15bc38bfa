/*
 * Implements SQL CLR stored procedures over audit sessions and the helpers they rely on. The
 * integrity check reads the session's encrypted signature, decrypts it, re-hashes every row of the
 * session's child tables and then the Session row, and compares the chained result with the
 * signature. It does this through VerifyTableThumbprint and MergeHash, which share one running
 * hash passed by ref, so the table order and the row order decide the final value. The helper
 * class recomputes one row's thumbprint after a RawData tag or a Session column changes. The other
 * procedures list open sessions idle for a given number of days, mark sessions terminated, and
 * upsert a session comment, and each one calls CheckVersion before doing any work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Transactions;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Determines the data integrity status for the session.
    /// </summary>
    /// <remarks>
    /// This returns a code indicating the result of checking the data thumbprint in the session as well
    /// as the individual data records (that have thumbprints).
    /// 
    /// N.B. To keep this simple, there is only a single value returned. So, if there are multiple issues,
    /// then which error code you receive is undefined.
    /// </remarks>
    public partial class SessionDataIntegrityStatusGet : AuditDatabaseStoredProcedure<SessionDataIntegrityStatusGet, SessionDataIntegrityStatusGet.Input, SessionDataIntegrityStatusGet.Output, SessionDataIntegrityStatusGet.Variables>
    {
        #region Private Constants

        /// <summary>
        /// Status codes written to the status output parameter. This one is only the starting
        /// value; every path that completes a check replaces it with one of the codes below.
        /// </summary>
        private const int status_IntegrityCheckUnknown = -1;

        private const int status_IntegrityCheckPassed = 0;

        private const int status_IntegrityCheckNotEnabled = 1;

        private const int status_IntegrityCheckSessionNotFound = 2;

        /// <summary>
        /// The session row exists but its Signature column is NULL, so there is no final thumbprint
        /// to compare against.
        /// </summary>
        private const int status_IntegrityCheckMissingFinalThumbprint = 3;

        private const int status_IntegrityCheckInvalidFinalThumbprint = 4;

        /// <summary>
        /// A child or Session row has a NULL Thumbprint column. It is reported by
        /// VerifyTableThumbprint together with the row's Id.
        /// </summary>
        private const int status_IntegrityCheckMissingThumbprint = 5;

        private const int status_IntegrityCheckInvalidThumbprint = 6;

        /// <summary>
        /// Every row matched its own thumbprint, but the chained hash of all rows differs from the
        /// decrypted session signature, for example because a row was added or deleted.
        /// </summary>
        private const int status_IntegrityCheckFailed = 7;
            
        #endregion

        #region Stored Procedure

        /// <summary>
        /// Validates the data integrity of a session. 
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out int status, out string source)
        {
            // The version check runs ahead of every query in this procedure.
            CheckVersion(clientVersion);

            // Initialize the output variables
            status = status_IntegrityCheckUnknown;
            // The default source covers the early exits about the session itself (not enabled, not
            // found, missing or invalid final thumbprint). A table failure later replaces it with
            // the table name and row Id.
            source = "Session";

            // Declared outside the first using block because the decrypted signature is still
            // needed for the final comparison, after that command has been disposed.
            string sessionThumbprintDecrypted = null;

            // Check if integrity check is enabled or not, if not, just return
            bool enabled = false;
            // The enabled flag comes from another stored procedure called directly as a static
            // method. When the check is off, status becomes 1 and source stays "Session".
            DatabaseIntegrityCheckEnabledStatusGet.StoredProcedure(out enabled);
            if (!enabled)
            {
                status = status_IntegrityCheckNotEnabled;
                return;
            }

            // Get thumbprint from session. 
            string sql = "SELECT [Session].[Signature] FROM [Session] WHERE [Session].[SessionId] = @SessionId";
            // A context connection runs in-process on the calling session's connection, so these
            // queries see the caller's transaction.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                using (SqlCommand command = CreateCommand(connection, sql))
                {
                    command.Parameters.AddRange(new[]
                    { 
                        InputParameter("@SessionId", typeof(Guid), sessionId)
                    });
                    // ExecuteScalar gives null when no row matches, meaning the session is not
                    // found. It gives DBNull when the row exists but its Signature is NULL. The
                    // two cases map to different status codes.
                    object sessionThumbprintEncrypted = command.ExecuteScalar();
                    if (sessionThumbprintEncrypted == null)
                    {
                        // Session is not found
                        status = status_IntegrityCheckSessionNotFound;
                        return;
                    }
                    if (sessionThumbprintEncrypted is DBNull)
                    {
                        // Session does not contain thumbprint
                        status = status_IntegrityCheckMissingFinalThumbprint;
                        return;
                    }

                    // If the Signature value is not a string, this yields null. The trace below
                    // then prints "NULL" in its place.
                    string sessionThumbprint = sessionThumbprintEncrypted as string;

                    // Decrypt session thumbprint.
                    bool invalidThumbprint = false;
                    // A decryption error is caught and traced rather than thrown, so the caller
                    // receives status 4 instead of a SQL error.
                    try
                    {
                        sessionThumbprintDecrypted = SqlHelper.DecryptData(sessionThumbprint);
                    }
                    catch (Exception ex)
                    {
                        SqlTrace.Trace(connection, "Failed to decrypt thumbprint {0}. {1}", sessionThumbprint ?? "NULL", ex.Message);
                        invalidThumbprint = true;
                    }

                    // A decryption exception and an empty decrypted result are reported the same
                    // way, as an invalid final thumbprint.
                    if (invalidThumbprint || string.IsNullOrEmpty(sessionThumbprintDecrypted))
                    {
                        status = status_IntegrityCheckInvalidFinalThumbprint;
                        return;
                    }
                }

                {
                    // Starts as null. MergeHash treats null as having no earlier hash, so the
                    // first batch's hash becomes the starting value of the chain.
                    string finalThumbprint = null;

                    // Get type from session.
                    byte sessionType = 0;
                    {
                        const string sql1 = "SELECT [Session].[SessionType] FROM [Session] WHERE [Session].[SessionId] = @SessionId";
                        using (SqlCommand command = CreateCommand(connection, sql1))
                        {
                            command.Parameters.AddRange(new[]
                            { 
                                InputParameter("@SessionId", typeof(Guid), sessionId)
                            });
                            // SessionType is read with a second query and unboxed directly as
                            // byte, so the column value has to arrive as a byte.
                            sessionType = (byte)command.ExecuteScalar();
                        }
                    }

                    // VerifyTableThumbprint overwrites this with the Id of each row it reads, so
                    // after a failure it holds the failing row's Id. It stays -1 until some row is
                    // read.
                    long sourceId = -1;
                    // Unix sessions are hashed from RawData, Command, SyscallCommand and
                    // SyscallFilemon, in that order; every other session type uses WashData then
                    // WashEvent. Each table's hashes are chained into finalThumbprint in turn, so
                    // changing the table order or the ORDER BY [Id] changes the final hash.
                    if (sessionType == (byte)SessionType.Unix)
                    {
                        // Hash Raw Data objects
                        const string rawDataMergeSql = "SELECT [RawData].[Id], [RawData].[SessionId] ,  [RawData].[Sequence] ,  [RawData].[CapturedTime] ,  [RawData].[TimeStamp] ,  [RawData].[Type] ,  [RawData].[TerminalData] ,  [RawData].[Tag] ,  [RawData].[LineNumber] ,  [RawData].[IsEnterCommand] ,  [RawData].[IsSkipped] , [RawData].[Thumbprint] FROM [RawData] WHERE [RawData].[SessionId] = '{0}' ORDER BY [Id]";
                        // Each query must return Id first and Thumbprint last, with the hashed
                        // columns in between, because VerifyTableThumbprint relies on that layout.
                        // The Guid is formatted into the quoted literal in the query text.
                        status = VerifyTableThumbprint(connection, string.Format(rawDataMergeSql, sessionId), ref finalThumbprint, ref sourceId);
                        if (status != status_IntegrityCheckPassed)
                        {
                            // Names the table and the failing row, for example "RawData (Id: 42)".
                            // The method returns with that row's status.
                            source = string.Format("RawData (Id: {0})", sourceId);
                            return;
                        }

                        // Hash Command objects
                        const string commandMergeSql = "SELECT [Command].[Id], [Command].[SessionId] ,  [Command].[Command] ,  [Command].[Sequence] ,  [Command].[Time] ,  [Command].[TimeStamp] ,  [Command].[IsSkipped] ,  [Command].[Thumbprint] FROM [Command] WHERE [Command].[SessionId] = '{0}' ORDER BY [Id]";
                        status = VerifyTableThumbprint(connection, string.Format(commandMergeSql, sessionId), ref finalThumbprint, ref sourceId);
                        if (status != status_IntegrityCheckPassed)
                        {
                            source = string.Format("Command (Id: {0})", sourceId);
                            return;
                        }

                        // Hash SyscallCommand objects
                        const string syscallCommandMergeSql = "SELECT [SyscallCommand].[Id], [SyscallCommand].[SessionId], [SyscallCommand].[CapturedTime], [SyscallCommand].[MachineName], [SyscallCommand].[UserName], [SyscallCommand].[RunAsUserName], [SyscallCommand].[GroupId], [SyscallCommand].[EffectiveUserId], [SyscallCommand].[SyscallName], [SyscallCommand].[Command], [SyscallCommand].[IsMonitored], [SyscallCommand].[NumberOfArguments], [SyscallCommand].[Arguments], [SyscallCommand].[WorkingDirectory], [SyscallCommand].[ProcessId], [SyscallCommand].[ParentProcessId], [SyscallCommand].[ExitCode], [SyscallCommand].[Succeeded], [SyscallCommand].[Thumbprint] FROM [SyscallCommand] WHERE [SyscallCommand].[SessionId] = '{0}' ORDER BY [Id]";
                        status = VerifyTableThumbprint(connection, string.Format(syscallCommandMergeSql, sessionId), ref finalThumbprint, ref sourceId);
                        if (status != status_IntegrityCheckPassed)
                        {
                            source = string.Format("SyscallCommand (Id: {0})", sourceId);
                            return;
                        }

                        // Hash SyscallFilemon objects
                        const string syscallFilemonMergeSql = "SELECT [SyscallFilemon].[Id], [SyscallFilemon].[SessionId], [SyscallFilemon].[CapturedTime], [SyscallFilemon].[MachineName], [SyscallFilemon].[UserName], [SyscallFilemon].[RunAsUserName], [SyscallFilemon].[GroupId], [SyscallFilemon].[EffectiveUserId], [SyscallFilemon].[SyscallName], [SyscallFilemon].[AccessType], [SyscallFilemon].[Command], [SyscallFilemon].[Filename], [SyscallFilemon].[WorkingDirectory], [SyscallFilemon].[ProcessId], [SyscallFilemon].[ParentProcessId], [SyscallFilemon].[ExitCode], [SyscallFilemon].[Succeeded], [SyscallFilemon].[Thumbprint] FROM [SyscallFilemon] WHERE [SyscallFilemon].[SessionId] = '{0}' ORDER BY [Id]";
                        status = VerifyTableThumbprint(connection, string.Format(syscallFilemonMergeSql, sessionId), ref finalThumbprint, ref sourceId);
                        if (status != status_IntegrityCheckPassed)
                        {
                            source = string.Format("SyscallFilemon (Id: {0})", sourceId);
                            return;
                        }
                    }
                    else
                    {
                        // Hash WashData objects
                        const string washDataMergeSql = "SELECT [WashData].[Id], [WashData].[SessionId] ,  [WashData].[SequenceNumber] ,  [WashData].[SystemTime] ,  [WashData].[TimeStamp] ,  [WashData].[Data] ,  [WashData].[DesktopGuid] ,  [WashData].[Thumbprint] FROM [WashData] WHERE [WashData].[SessionId] = '{0}' ORDER BY [Id]";
                        status = VerifyTableThumbprint(connection, string.Format(washDataMergeSql, sessionId), ref finalThumbprint, ref sourceId);
                        if (status != status_IntegrityCheckPassed)
                        {
                            source = string.Format("WashData (Id: {0})", sourceId);
                            return;
                        }

                        // Hash WashEvent objects
                        const string washEventMergeSql = "SELECT [WashEvent].[Id], [WashEvent].[SessionId] ,  [WashEvent].[SequenceNumber] ,  [WashEvent].[SystemTime] ,  [WashEvent].[TimeStamp] ,  [WashEvent].[Event] ,  [WashEvent].[Pid] ,  [WashEvent].[WindowId] ,  [WashEvent].[Module] ,  [WashEvent].[Text] ,  [WashEvent].[DesktopGuid] ,  [WashEvent].[IsAudit],  [WashEvent].[Thumbprint] FROM [WashEvent] WHERE [WashEvent].[SessionId] = '{0}' ORDER BY [Id]";
                        status = VerifyTableThumbprint(connection, string.Format(washEventMergeSql, sessionId), ref finalThumbprint, ref sourceId);
                        if (status != status_IntegrityCheckPassed)
                        {
                            source = string.Format("WashEvent (Id: {0})", sourceId);
                            return;
                        }
                    }

                    // Finally, hash Session object
                    const string sessionMergeSql = "SELECT [Session].[Id], [Session].[SessionId] ,  [Session].[Zone] ,  [Session].[MachineName] ,  [Session].[MachineAddress] ,  [Session].[MachinePrincipal] ,  [Session].[StartTime] ,  [Session].[TimeStampOffset] ,  [Session].[UserName] ,  [Session].[UnixName] ,  [Session].[DisplayName] ,  [Session].[IsAdUser] ,  [Session].[AdUserSid] ,  [Session].[Tty] ,  [Session].[ClientName] ,  [Session].[ClientAddress] ,  [Session].[SessionType],  [Session].[Thumbprint] FROM [Session] WHERE [Session].[SessionId] = '{0}'";
                    // The Session row is hashed last, and its Thumbprint column is checked like
                    // any child row. Its Id column must be bigint as well, because
                    // VerifyTableThumbprint casts column 0 to long.
                    status = VerifyTableThumbprint(connection, string.Format(sessionMergeSql, sessionId), ref finalThumbprint, ref sourceId);
                    if (status != status_IntegrityCheckPassed)
                    {
                        source = string.Format("Session (Id: {0})", sourceId);
                        return;
                    }

                    // Verify hash for session.
                    status = string.Equals(sessionThumbprintDecrypted, finalThumbprint, StringComparison.OrdinalIgnoreCase) ? status_IntegrityCheckPassed : status_IntegrityCheckFailed;
                }
            }
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Merges the hash into existing one to create one combined hash.
        /// </summary>
        /// <param name="existingThumbprint">The existing hash, or null if there is none yet.</param>
        /// <param name="thumbprints">Thumbprint to be merged into existingThumbprint.</param>
        private static void MergeHash(ref string existingThumbprint, List<string> thumbprints)
        {
            // A null or empty batch leaves the running hash unchanged, so a table with no rows
            // adds nothing to the chain.
            if (thumbprints != null && thumbprints.Count > 0)
            {
                object[] mergeHashObj = thumbprints.ToArray();
                // The batch is hashed as one value from its row thumbprints, kept in the order
                // they were read.
                string mergeHash = SqlHelper.ComputeHash(mergeHashObj);
                if (!string.IsNullOrEmpty(existingThumbprint))
                {
                    // Chains the new batch onto the existing hash. Example: a table with 250 rows
                    // gives batches b1, b2 and b3, so starting from null the result is H(H(H(b1),
                    // H(b2)), H(b3)).
                    mergeHash = SqlHelper.ComputeHash(existingThumbprint, mergeHash);
                }
                existingThumbprint = mergeHash;
            }
        }

        /// <summary>
        /// This method recomputes the whole hash code of DB fields (except thumbprint) of the database table,
        /// and verifies it against the hash code determined by querying thumbprint directly.
        /// </summary>
        /// <param name="connection">Sql connection to use.</param>
        /// <param name="sql">SQL statement (query) to get all columns and thumbprint of all records in database table.</param>
        /// <param name="sessionThumbprint">Session thumbprint to accumulate hash code.</param>
        /// <param name="sourceId">ID of the record being processed in current query.</param>
        private static int VerifyTableThumbprint(SqlConnection connection, string sql, ref string sessionThumbprint, ref long sourceId)
        {
            // Holds the verified thumbprints of the current batch. It is flushed into
            // sessionThumbprint every 100 rows and once more at the end, so batch boundaries start
            // over in each table.
            List<string> hashes = new List<string>();
            using (SqlCommand command = CreateCommand(connection, sql))
            {
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        List<object> mergeHashObj = new List<object>();

                        string fieldHash = null;
                        // Column layout: index 0 is the Id, which must be bigint for the long
                        // cast. The last column is the stored thumbprint. Every column in between
                        // is hashed in query order.
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            if (i == 0)
                            {
                                // sourceId is updated before the row is checked, so an early
                                // return reports this row's Id to the caller.
                                sourceId = (long)reader[i]; // this is id column
                            }
                            else if (i == reader.FieldCount - 1)
                            {
                                object thumbprintField = reader[i];
                                // A missing thumbprint stops the whole scan at once. Any batches
                                // merged so far stay in sessionThumbprint, but the caller returns
                                // without using it.
                                if (thumbprintField == null || thumbprintField is DBNull)
                                {
                                    // record does not contain thumbprint
                                    return status_IntegrityCheckMissingThumbprint;
                                }
                                // A non-string thumbprint value becomes null, which then fails the
                                // comparison below and yields status 6.
                                fieldHash = thumbprintField as string;
                            }
                            else
                            {
                                mergeHashObj.Add(reader[i]);
                            }
                        }

                        string computedHash = SqlHelper.ComputeHash(mergeHashObj.ToArray());
                        // The stored thumbprint must equal the recomputed one, ignoring case. For
                        // an empty middle column set, the hash of an empty array is what gets
                        // compared.
                        if (!string.Equals(fieldHash, computedHash, StringComparison.OrdinalIgnoreCase))
                        {
                            // The hash code stored in a record does not match the one computed.
                            // Either the record is corrupt, or hash code algorithms changed between different DirectAudit versions
                            // or due to out-of-band changes. Before deciding a modification of the database, user must prove
                            // DirectAudit still hash compatible algorithms.
                            return status_IntegrityCheckInvalidThumbprint;
                        }

                        // The stored thumbprint is what gets merged, with its own casing. This
                        // matters because the batch hash is computed from the string values.
                        hashes.Add(fieldHash);
                        // A flush at exactly 100 empties the list. If a table has exactly 100
                        // rows, the final MergeHash then gets an empty list and does nothing.
                        if (hashes.Count >= 100)
                        {
                            MergeHash(ref sessionThumbprint, hashes);
                            hashes.Clear();
                        }
                    }
                }
            }

            // Merges the last partial batch. It returns passed only after every row of the query
            // has been checked.
            MergeHash(ref sessionThumbprint, hashes);

            return status_IntegrityCheckPassed;
        }

        #endregion
    }

    /// <summary>
    /// A few helper methods for session data integrity check version 2
    /// </summary>
    class SessionDataIntegrityHelpers
    {
        /// <summary>
        /// Recomputes thumbprint row for modified RawData row.
        /// </summary>
        /// <param name="sessionId">The modified row's session.</param>
        /// <param name="tagToAppend">
        /// In case of RawData tagging, the new tag will be appended to the Tag column. These tags
        /// must also be included when recomputing the thumbprint.
        /// </param>
        /// <returns>
        /// The newly computed thumbprint, or null if failed.
        /// </returns>
        internal static string RecomputeRawDataThumbprint(Guid sessionId, string tagToAppend)
        {
            // Returns a hash only when integrity checking is enabled on the current instance.
            // Otherwise, when no row is found, or when any error occurs (which is traced), it
            // falls through to null.
            if (SqlInstance.Current.IntegrityCheckEnabled)
            {
                // The columns are those of the RawData verification query without Id and
                // Thumbprint, so the hash matches what VerifyTableThumbprint recomputes for the
                // row. The query text takes the session Guid and the Sequence by string
                // formatting.
                const string query = "SELECT [RawData].[SessionId] ,  [RawData].[Sequence] ,  [RawData].[CapturedTime] ,  [RawData].[TimeStamp] ,  [RawData].[Type] ,  [RawData].[TerminalData] ,  [RawData].[Tag] ,  [RawData].[LineNumber] ,  [RawData].[IsEnterCommand] ,  [RawData].[IsSkipped]  FROM [RawData] WHERE [RawData].[SessionId] = '{0}' AND  [RawData].[Sequence]  =  {1} ";
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    try
                    {
                        connection.Open();

                        // The sequence argument is the constant 0, so only the session's RawData
                        // row with Sequence 0 is recomputed.
                        using (SqlCommand command = new SqlCommand(string.Format(query, sessionId, 0), connection))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    List<object> mergeHashObj = new List<object>();
                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        // Index 6 is Tag in this column list: SessionId, Sequence,
                                        // CapturedTime, TimeStamp, Type, TerminalData, Tag.
                                        if (i == 6) //Tag column
                                        {
                                            object mergeData = reader[i];
                                            // The new tag is appended only when the stored tag is
                                            // not NULL and tagToAppend is non-empty. For example,
                                            // "a" with "b" is hashed as "ab". Otherwise the stored
                                            // value is hashed unchanged.
                                            if (mergeData != null && !(mergeData is DBNull) && !string.IsNullOrEmpty(tagToAppend))
                                            {
                                                string tag = mergeData as string;
                                                mergeHashObj.Add(string.Format("{0}{1}", tag, tagToAppend));
                                            }
                                            else
                                            {
                                                mergeHashObj.Add(mergeData);
                                            }
                                        }
                                        else
                                        {
                                            mergeHashObj.Add(reader[i]);
                                        }
                                    }

                                    // Returns after hashing the first row that was read; later
                                    // rows, if any, are ignored.
                                    return SqlHelper.ComputeHash(mergeHashObj.ToArray());
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        SqlTrace.Trace(connection, "Failed to recompute thumbprint in RawData (SessionId: {0}). {1}", sessionId, ex.Message);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Recomputes thumbprint row for modified Session row.
        /// </summary>
        /// <param name="sessionId">The session to recompute.</param>
        /// <param name="modifiedColumnName">UserName or ClientName column being modified in a session</param>
        /// <param name="newValue">UserName or ClientName being modified in a session</param>
        internal static string RecomputeSessionThumbprint(Guid sessionId, Session modifiedColumnName, object newValue)
        {
            // Follows the same rules as the RawData helper: it returns null when integrity
            // checking is disabled, the session is missing, or an error is traced.
            if (SqlInstance.Current.IntegrityCheckEnabled)
            {
                // The columns match the Session verification query without Id and Thumbprint. That
                // gives UserName index 7 and ClientName index 13, which the loop below depends on.
                string query = string.Format("SELECT [Session].[SessionId] ,  [Session].[Zone] ,  [Session].[MachineName] ,  [Session].[MachineAddress] ,  [Session].[MachinePrincipal] ,  [Session].[StartTime] ,  [Session].[TimeStampOffset] ,  [Session].[UserName] ,  [Session].[UnixName] ,  [Session].[DisplayName] ,  [Session].[IsAdUser] ,  [Session].[AdUserSid] ,  [Session].[Tty] ,  [Session].[ClientName] ,  [Session].[ClientAddress] ,  [Session].[SessionType] FROM [Session] WHERE [Session].[SessionId] = '{0}'",
                                             sessionId);
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    try
                    {
                        connection.Open();

                        using (SqlCommand command = new SqlCommand(query, connection))
                        {
                            using (SqlDataReader reader = command.ExecuteReader())
                            {
                                if (reader.Read())
                                {
                                    List<object> mergeHashObj = new List<object>();
                                    for (int i = 0; i < reader.FieldCount; i++)
                                    {
                                        // Substitutes newValue for the column being changed, so
                                        // the hash reflects the row as it will be after the
                                        // update. Any other value of modifiedColumnName leaves
                                        // every column as read.
                                        if ((modifiedColumnName == Session.UserName && i == 7) ||
                                            (modifiedColumnName == Session.ClientName && i == 13))
                                        {
                                            mergeHashObj.Add(newValue);
                                        }
                                        else
                                        {
                                            mergeHashObj.Add(reader[i]);
                                        }
                                    }

                                    return SqlHelper.ComputeHash(mergeHashObj.ToArray());
                                }
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        SqlTrace.Trace(connection, "Failed to recompute thumbprint in Session (SessionId: {0} Column: {1}). {2}",
                                       sessionId, modifiedColumnName, ex.Message);
                    }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Gets the open Windows sessions whose last event is at least the given number of days old.
    /// </summary>
    public partial class LongRunningWindowsSessionsGet : AuditDatabaseStoredProcedure<LongRunningWindowsSessionsGet, LongRunningWindowsSessionsGet.Input, LongRunningWindowsSessionsGet.Output, LongRunningWindowsSessionsGet.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Sends the ids of the long running Windows sessions.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int days)
        {
            CheckVersion(clientVersion);

            // The derived table W1 finds each session's highest WashEvent SequenceNumber, and the
            // join keeps only that last event. A session is returned if it has no EndTime, has
            // State 0, and its last event's SystemTime (converted by dbo.BigIntToDateTimeFunction)
            // is at least @Days day boundaries before now. Sessions with no WashEvent rows are
            // dropped by the inner join. NOLOCK lets the read see uncommitted rows.
            const string sql = "SELECT S.SessionId FROM Session(NOLOCK)S INNER JOIN WashEvent(NOLOCK)W ON S.SessionId = W.SessionId INNER JOIN (SELECT W.SessionId, max(W.SequenceNumber) AS SequenceNumber FROM WashEvent (NOLOCK) W GROUP BY W.SessionId ) W1 ON W1.SequenceNumber = W.SequenceNumber and W1.SessionId = W.SessionId WHERE S.EndTime IS NULL AND S.State = 0 and DATEDIFF(d, dbo.BigIntToDateTimeFunction(W.SystemTime), GETDATE())>= @Days";
            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(new[]
                {
                    InputParameter("@Days", typeof(int), days)
                });
                // The result set goes straight back to the caller through the SQL pipe, and
                // nothing is buffered here.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #endregion
    }

    /// <summary>
    /// Gets the open Unix sessions whose last command is at least the given number of days old.
    /// </summary>
    public partial class LongRunningUnixSessionsGet : AuditDatabaseStoredProcedure<LongRunningUnixSessionsGet, LongRunningUnixSessionsGet.Input, LongRunningUnixSessionsGet.Output, LongRunningUnixSessionsGet.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Sends the ids of the long running Unix sessions.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, int days)
        {
            CheckVersion(clientVersion);

            // Follows the same pattern as the Windows query, but uses the Command row with the
            // highest Sequence per session and compares its Time column. Sessions with no Command
            // rows are never returned.
            const string sql = "SELECT S.SessionId FROM Session (NOLOCK)S INNER JOIN Command (NOLOCK)C ON S.SessionId=C.SessionId INNER JOIN (SELECT W.SessionId,max(W.Sequence) AS Sequence FROM Command (NOLOCK) W  GROUP BY W.SessionId ) C1 ON C1.Sequence=C.Sequence and C1.SessionId=C.SessionId WHERE S.EndTime IS NULL AND S.State = 0 and DATEDIFF(d, C.Time, GETDATE())>= @Days";
            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(new[]
                {
                    InputParameter("@Days", typeof(int), days)
                });
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #endregion
    }

    /// <summary>
    /// Marks the given sessions as terminated.
    /// </summary>
    public partial class SetSessionsTerminated : AuditDatabaseStoredProcedure<SetSessionsTerminated, SetSessionsTerminated.Input, SetSessionsTerminated.Output, SetSessionsTerminated.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Sets the state and end time of the sessions in the comma separated list of session ids.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, string sessionIds, out int count)
        {
            CheckVersion(clientVersion);

            count = 0;
            // Splits on commas and drops empty entries, so "a,,b" gives two ids. A null or empty
            // input leaves count at 0 and returns without touching the database.
            string[] ids = !string.IsNullOrEmpty(sessionIds) ? sessionIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries) : null;
            if (ids == null || ids.Length == 0)
            {
                return;
            }

            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                using (SqlCommand command = CreateCommand(connection, string.Empty))
                {
                    List<string> parameterNames = new List<string>();
                    for (int i = 0; i < ids.Length; i++)
                    {
                        // Each id gets its own named parameter, @SessionId0 to @SessionIdN-1,
                        // which is joined into the IN list. Only parameter names enter the SQL
                        // text, not the values.
                        parameterNames.Add(string.Format(" @SessionId{0} ", i));
                        // Every id is parsed before the UPDATE runs, so one malformed Guid string
                        // throws a FormatException and no session is changed.
                        Guid sessionId = new Guid(ids[i]);
                        command.Parameters.Add(new SqlParameter(string.Format("@SessionId{0}", i), sessionId));
                    }

                    if (parameterNames.Count > 0)
                    {
                        command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        // The end time is the server's local time, taken once, so every listed
                        // session gets the same EndTime.
                        command.Parameters.Add(new SqlParameter("@EndTime", DateTime.Now));
                        // The {0:D} format writes the Terminated enum member as its integer value.
                        // @@ROWCOUNT counts updated rows, so ids that are unknown or repeated do
                        // not raise the count.
                        command.CommandText = string.Format(" UPDATE  [Session]  WITH (ROWLOCK) SET  [Session].[State]  = {0:D}, [Session].[EndTime]=@EndTime WHERE  [Session].[SessionId]  IN  ( {1} ) ;  SET  @Count = @@ROWCOUNT ",
                                                            SessionState.Terminated, string.Join(",", parameterNames.ToArray()));
                        SqlContext.Pipe.ExecuteAndSend(command);
                        // Copies the @Count output parameter into the count out argument after the
                        // command has run.
                        SqlHelper.GetValue<int>(command, Variables.Count, ref count);
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Saves the comment of a session.
    /// </summary>
    public partial class SessionUpdateComment : AuditDatabaseStoredProcedure<SessionUpdateComment, SessionUpdateComment.Input, SessionUpdateComment.Output, SessionUpdateComment.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Updates the comment of the session, or inserts it if the session has no details yet.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string comment, out int count)
        {
            CheckVersion(clientVersion);

            count = 0;
            // Updates the comment when a SessionDetail row exists for the session and inserts one
            // otherwise. @Count receives the row count of whichever branch ran.
            const string sql = " IF EXISTS(SELECT  [SessionDetail].[Id]  FROM  [SessionDetail]  WHERE  [SessionDetail].[SessionId]  =  @SessionId  )  BEGIN  UPDATE  [SessionDetail]  SET  [SessionDetail].[Comment]  =  @Comment  WHERE  [SessionDetail].[SessionId]  =  @SessionId  END  ELSE  BEGIN  INSERT INTO  [SessionDetail]  (   [SessionDetail].[SessionId] ,  [SessionDetail].[Comment]   ) VALUES (   @SessionId ,  @Comment   )  END;  SET  @Count  =@@rowcount ";
            using (SqlCommand command = CreateCommand(sql))
            {
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(new[]
                {
                    InputParameter("@SessionId", typeof(Guid), sessionId),
                    InputParameter("@Comment", typeof(string), comment),
                    OutputParameter("@Count", SqlDbType.Int, 0)
                }, Variables.Comment, -1));
                SqlContext.Pipe.ExecuteAndSend(command);
                // Reads @Count into the out parameter. It stays 0 if the value cannot be read
                // back.
                SqlHelper.GetValue<int>(command, Variables.Count, ref count);
            }
        }

        #endregion
    }
}
