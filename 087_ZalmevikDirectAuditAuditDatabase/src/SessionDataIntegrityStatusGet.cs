/*
 * Verifies the stored thumbprints of a finished session and returns a status code plus the table
 * and row where checking stopped. The procedure first requires integrity checking to be enabled
 * and an encrypted Signature on the Session row, which it decrypts as the expected final value. It
 * then passes the session's detail tables, chosen by SessionType, and last the Session row itself
 * through VerifyTableThumbprint. That method checks each row against its own stored thumbprint and
 * folds the row thumbprints into one running value with MergeHash. The first table that fails sets
 * Source and ends the call; otherwise the running value is compared with the decrypted signature.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    using Tables = Zalmevik.DirectAudit.AuditDatabase.Tables;

    public class SessionDataIntegrityStatusGet : AuditDatabaseStoredProcedure<
                                                        SessionDataIntegrityStatusGet,
                                                        SessionDataIntegrityStatusGet.Input,
                                                        SessionDataIntegrityStatusGet.Output,
                                                        SessionDataIntegrityStatusGet.Variables>
    {
        /// <summary>
        /// These are the codes returned through the status output. -1 is only the starting value,
        /// and every return path below overwrites it. 0 means all checks passed, and 1 to 7 name
        /// the check that stopped the procedure.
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

        /// <summary>
        /// Check integrity for newly finished session
        /// </summary>
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out int status, out string source)
        {
            CheckVersion(clientVersion);

            // Source stays "Session" for the early exits (checking disabled, missing row, missing
            // or undecryptable signature). Only a failing table check replaces it with a table
            // name and row Id.
            status = status_IntegrityCheckUnknown;
            source = "Session";
            string finalThumbprint = null;

            bool isIntegrityCheckEnabled;
            // The database-wide setting is read through another procedure's static method. When it
            // is off, nothing else is queried and the status is 1.
            DatabaseIntegrityCheckEnabledStatusGet.StoredProcedure(out isIntegrityCheckEnabled);

            if (!isIntegrityCheckEnabled)
            {
                status = status_IntegrityCheckNotEnabled;
                return;
            }

            string q_final_hashcode = "SELECT [Session].[Signature] FROM [Session] WHERE [Session].[SessionId] = @SessionId";

            using (SqlConnection conn = new SqlConnection("context connection=true"))
            {
                conn.Open();

                using (SqlCommand command = CreateCommand(conn, q_final_hashcode))
                {
                    command.Parameters.AddRange(new SqlParameter[] {
                        InputParameter("@SessionId",
                                        typeof(Guid),
                                        sessionId)
                    });

                    object result = command.ExecuteScalar();
                    // ExecuteScalar returns null when no Session row matches and DBNull when the
                    // row exists but Signature is NULL. That difference is how codes 2 and 3 are
                    // told apart.
                    if (result == null)
                    {
                        status = status_IntegrityCheckSessionNotFound;
                        return;
                    }

                    if (result is System.DBNull)
                    {
                        status = status_IntegrityCheckMissingFinalThumbprint;
                        return;
                    }

                    string str = result as string;
                    bool decryptionFail = false;

                    // A decryption exception is traced and turned into code 4 instead of
                    // propagating. An empty decrypted string gets code 4 as well, so the final
                    // comparison never runs against an empty expected value.
                    try
                    {
                        finalThumbprint = SqlHelper.DecryptData(str);
                    }
                    catch (Exception ex)
                    {
                        SqlTrace.Trace(conn, "Failed to decrypt thumbprint {0}. {1}", str != null ? str : "NULL", ex.Message);
                        decryptionFail = true;
                    }

                    if (decryptionFail || string.IsNullOrEmpty(finalThumbprint))
                    {
                        status = status_IntegrityCheckInvalidFinalThumbprint;
                        return;
                    }
                }
                
                // The running thumbprint is shared by reference with every VerifyTableThumbprint
                // call below. It starts null, so the first non-empty batch seeds it, and the order
                // in which tables are checked determines the final value.
                string computedFinalThumbprint = null;
                byte session_type = 0;
                string sql = "SELECT [Session].[SessionType] FROM [Session] WHERE [Session].[SessionId] = @SessionId";
                using (SqlCommand command = CreateCommand(conn, sql))
                {
                    command.Parameters.AddRange(new SqlParameter[] {
                                    InputParameter("@SessionId",
                                                    typeof(Guid),
                                                    sessionId)
                                });
                    // The (byte) unboxing requires SessionType to come back as a tinyint; any
                    // other type, or a NULL, makes the cast throw.
                    session_type = (byte)command.ExecuteScalar();
                }

                // VerifyTableThumbprint overwrites this with the Id of each row it reads, so after
                // a failed check it holds the Id of the offending row.
                long sourceId = -1;
                // Unix sessions chain RawData, Command, SyscallCommand and SyscallFilemon, and any
                // other SessionType chains WashData and WashEvent. In both branches the Session
                // row is checked last.
                if (session_type == (byte)Zalmevik.DirectAudit.Common.SessionType.Unix)
                {
                    // Integrity check unix raw data from table RawData
                    // 1. Calculate and verify thumbprint for each row in table RawData
                    // 2. Take 100 rows, and merge with session thumbprint
                    // Repeat step 1, 2 until we reach the end for the table
                    // Skipped data will be included while calculating thumbprint

                    // Returns non zero status code if failed
                    string q_rawdata_integrity_check = String.Format(@"SELECT [RawData].[Id]
                                                                       ,  [RawData].[SessionId]
                                                                       ,  [RawData].[Sequence]
                                                                       ,  [RawData].[CapturedTime]
                                                                       ,  [RawData].[TimeStamp]
                                                                       ,  [RawData].[Type]
                                                                       ,  [RawData].[TerminalData]
                                                                       ,  [RawData].[Tag]
                                                                       ,  [RawData].[LineNumber]
                                                                       ,  [RawData].[IsEnterCommand]
                                                                       ,  [RawData].[IsSkipped]    
                                                                       ,  [RawData].[Thumbprint]   
                                                                   FROM   [RawData] WHERE [RawData].[SessionId] = '{0}' ORDER BY [Id]", sessionId);
                    // Every query lists Id first and Thumbprint last because VerifyTableThumbprint
                    // relies on those two positions. The columns in between are hashed in the
                    // listed order, so adding, removing or reordering one changes every computed
                    // row hash. ORDER BY [Id] fixes the row sequence, which the batched merge
                    // depends on.
                    status = VerifyTableThumbprint(conn, q_rawdata_integrity_check, ref computedFinalThumbprint, ref sourceId);

                    if (status != status_IntegrityCheckPassed)
                    {
                        // Example: a failing row with Id 42 yields the source "RawData (Id: 42)".
                        source = string.Format("RawData (Id: {0})", sourceId);
                        return;
                    }

                    // Returns non zero status code if failed
                    string q_command_integrity_check = String.Format(@"SELECT [Command].[Id]
                                                                        ,  [Command].[SessionId]
                                                                        , [Command].[Command]
                                                                        ,  [Command].[Sequence]
                                                                        , [Command].[Time]
                                                                        ,  [Command].[TimeStamp]
                                                                        ,  [Command].[IsSkipped]
                                                                        ,  [Command].[Thumbprint]
                                                                   FROM    [Command] 
                                                                   WHERE   [Command].[SessionId] = '{0}' ORDER BY [Id]", sessionId);
                    // Command rows are folded into the same running value that RawData built up,
                    // so a change in either table alters the final thumbprint.
                    status = VerifyTableThumbprint(conn, q_command_integrity_check, ref computedFinalThumbprint, ref sourceId);

                    if (status != status_IntegrityCheckPassed)
                    {
                        source = string.Format("Command (Id: {0})", sourceId);
                        return;
                    }

                    // Returns non zero status code if failed
                    string q_syscallcommand_integrity_check = String.Format(@"SELECT [SyscallCommand].[Id]
                                                                                 ,  [SyscallCommand].[SessionId]
                                                                                 ,  [SyscallCommand].[CapturedTime]
                                                                                 ,  [SyscallCommand].[MachineName]
                                                                                 ,  [SyscallCommand].[UserName]
                                                                                 ,  [SyscallCommand].[RunAsUserName]
                                                                                 ,  [SyscallCommand].[GroupId]
                                                                                 ,  [SyscallCommand].[EffectiveUserId]
                                                                                 ,  [SyscallCommand].[SyscallName]
                                                                                 ,  [SyscallCommand].[Command]
                                                                                 ,  [SyscallCommand].[IsMonitored]
                                                                                 ,  [SyscallCommand].[NumberOfArguments]
                                                                                 ,  [SyscallCommand].[Arguments]
                                                                                 ,  [SyscallCommand].[WorkingDirectory]
                                                                                 ,  [SyscallCommand].[ProcessId]
                                                                                 ,  [SyscallCommand].[ParentProcessId]
                                                                                 ,  [SyscallCommand].[ExitCode]
                                                                                 ,  [SyscallCommand].[Succeeded]
                                                                                 ,  [SyscallCommand].[Thumbprint]
                                                                            FROM    [SyscallCommand] 
                                                                            WHERE   [SyscallCommand].[SessionId] = '{0}' ORDER BY [Id]", sessionId);
                    status = VerifyTableThumbprint(conn, q_syscallcommand_integrity_check, ref computedFinalThumbprint, ref sourceId);

                    if (status != status_IntegrityCheckPassed)
                    {
                        source = string.Format("SyscallCommand (Id: {0})", sourceId);
                        return;
                    }

                    // Returns non zero status code if failed
                    string q_syscallfilemon_integrity_check = String.Format(@"SELECT [SyscallFilemon].[Id]
                                                                                  ,  [SyscallFilemon].[SessionId]
                                                                                  ,  [SyscallFilemon].[CapturedTime]
                                                                                  ,  [SyscallFilemon].[MachineName]
                                                                                  ,  [SyscallFilemon].[UserName]
                                                                                  ,  [SyscallFilemon].[RunAsUserName]
                                                                                  ,  [SyscallFilemon].[GroupId]
                                                                                  ,  [SyscallFilemon].[EffectiveUserId]
                                                                                  ,  [SyscallFilemon].[SyscallName]
                                                                                  ,  [SyscallFilemon].[AccessType]
                                                                                  ,  [SyscallFilemon].[Command]
                                                                                  ,  [SyscallFilemon].[Filename]
                                                                                  ,  [SyscallFilemon].[WorkingDirectory]
                                                                                  ,  [SyscallFilemon].[ProcessId]
                                                                                  ,  [SyscallFilemon].[ParentProcessId]
                                                                                  ,  [SyscallFilemon].[ExitCode]
                                                                                  ,  [SyscallFilemon].[Succeeded]
                                                                                  ,  [SyscallFilemon].[Thumbprint]
                                                                            FROM    [SyscallFilemon] 
                                                                            WHERE   [SyscallFilemon].[SessionId] = '{0}' ORDER BY [Id]", sessionId);
                    status = VerifyTableThumbprint(conn, q_syscallfilemon_integrity_check, ref computedFinalThumbprint, ref sourceId);
                    
                    if (status != status_IntegrityCheckPassed)
                    {
                        source = string.Format("SyscallFilemon (Id: {0})", sourceId);
                        return;
                    }
                }
                else
                {
                    // Integrity check windows raw data from WashData
                    // 1. Calculate and verify thumbprint for each row in WashData 
                    // 2. Take 100 rows and merge with session thumbprint
                    // Repeat step 1, 2 until we reach the end for the table
                    // Skipped data will be included while calculating thumbprint

                    // Returns non zero status code if failed
                    string q_washdata_integrity_check = String.Format(@"SELECT [WashData].[Id]
                                                                       ,  [WashData].[SessionId]
                                                                       ,  [WashData].[SequenceNumber]
                                                                       ,  [WashData].[SystemTime]
                                                                       ,  [WashData].[TimeStamp]
                                                                       ,  [WashData].[Data]
                                                                       ,  [WashData].[DesktopGuid]
                                                                       ,  [WashData].[Thumbprint]                                                                       
                                                                   FROM   [WashData] WHERE [WashData].[SessionId] = '{0}' ORDER BY [Id]", sessionId);
                    // The Windows branch follows the same pattern as the Unix one: each failure
                    // names its table, and passing tables extend the shared running value in query
                    // order.
                    status = VerifyTableThumbprint(conn, q_washdata_integrity_check, ref computedFinalThumbprint, ref sourceId);

                    if (status != status_IntegrityCheckPassed)
                    {
                        source = string.Format("WashData (Id: {0})", sourceId);
                        return;
                    }

                    // Returns non zero status code if failed
                    string q_washevent_integrity_check = String.Format(@"SELECT  [WashEvent].[Id]
                                                                       ,  [WashEvent].[SessionId]
                                                                       ,  [WashEvent].[SequenceNumber]
                                                                       ,  [WashEvent].[SystemTime]
                                                                       ,  [WashEvent].[TimeStamp]
                                                                       ,  [WashEvent].[Event]
                                                                       ,  [WashEvent].[Pid]
                                                                       ,  [WashEvent].[WindowId]
                                                                       ,  [WashEvent].[Module]
                                                                       ,  [WashEvent].[Text]
                                                                       ,  [WashEvent].[DesktopGuid]
                                                                       ,  [WashEvent].[IsAudit]                                                                 
                                                                       ,  [WashEvent].[Thumbprint]
                                                                   FROM   [WashEvent] WHERE [WashEvent].[SessionId] = '{0}' ORDER BY [Id]", sessionId);
                    status = VerifyTableThumbprint(conn, q_washevent_integrity_check, ref computedFinalThumbprint, ref sourceId);

                    if (status != status_IntegrityCheckPassed)
                    {
                        source = string.Format("WashEvent (Id: {0})", sourceId);
                        return;
                    }
                }

                // Returns non zero status code if failed
                string q_session_integrity_check = String.Format(@"SELECT [Session].[Id]
                                                                    ,  [Session].[SessionId]
                                                                    ,  [Session].[Zone]
                                                                    ,  [Session].[MachineName]
                                                                    ,  [Session].[MachineAddress]
                                                                    ,  [Session].[MachinePrincipal]
                                                                    ,  [Session].[StartTime]
                                                                    ,  [Session].[TimeStampOffset]
                                                                    ,  [Session].[UserName]
                                                                    ,  [Session].[UnixName]
                                                                    ,  [Session].[DisplayName]
                                                                    ,  [Session].[IsAdUser]
                                                                    ,  [Session].[AdUserSid]
                                                                    ,  [Session].[Tty]
                                                                    ,  [Session].[ClientName]
                                                                    ,  [Session].[ClientAddress]
                                                                    ,  [Session].[SessionType]
                                                                    ,  [Session].[Thumbprint]
                                                                FROM   [Session] WHERE [Session].[SessionId] = '{0}'", sessionId);
                // The Session row is folded in last, after all detail tables. If that row is gone
                // by now, no rows are read, and the check passes without merging anything.
                status = VerifyTableThumbprint(conn, q_session_integrity_check, ref computedFinalThumbprint, ref sourceId);

                if (status != status_IntegrityCheckPassed)
                {
                    source = string.Format("Session (Id: {0})", sourceId);
                    return;
                }

                // The comparison is ordinal and ignores case. If every table was empty and nothing
                // was merged, computedFinalThumbprint is still null, cannot equal the non-empty
                // decrypted signature, and the result is code 7.
                status = String.Equals(finalThumbprint, computedFinalThumbprint, StringComparison.OrdinalIgnoreCase) ? status_IntegrityCheckPassed : status_IntegrityCheckFailed;
            }
        }

        /// <summary>
        /// Folds one batch of row thumbprints into the running value. The batch is hashed as a
        /// whole; if a running value already exists, the result is H(existing, batchHash). Example
        /// for 250 rows in one table: T1 = H(h1..h100), T2 = H(T1, H(h101..h200)), T3 = H(T2,
        /// H(h201..h250)). A null or empty list leaves the value untouched.
        /// </summary>
        static void MergeHash(ref string existingThumbprint, List<string> thumbprints)
        {
            if (thumbprints == null || thumbprints.Count == 0)
            {
                return;
            }

            object[] hp = thumbprints.ToArray();
            string newHash = String.Empty;
            newHash = SqlHelper.ComputeHash(hp);

            if (!string.IsNullOrEmpty(existingThumbprint))
            {
                newHash = SqlHelper.ComputeHash(new object[] { existingThumbprint, newHash });
            }

            existingThumbprint = newHash;
        }

        /// <summary>
        /// Verify all thumbprint from the table
        /// and update session thumbprint with the hash.
        /// </summary>
        private static int VerifyTableThumbprint(SqlConnection connection, string sql, ref string sessionThumbprint, ref long sourceId)
        {
            // hashList is local to each call, so batching restarts for every table. Two tables of
            // 30 rows each give two separate merges of 30, not one merge of 60.
            List<string> hashList = new List<string>();

            using (SqlCommand command = CreateCommand(connection, sql))
            {
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        List<object> computeList = new List<object>();
                        string hashThumbprint = null;
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Save the Id for failure analysis later
                            if (0 == i)
                            {
                                // The (long) unboxing requires Id to be a bigint. Column 0 is read
                                // first, so sourceId already names the current row if a later
                                // check on that row fails.
                                sourceId = (long)reader[i];
                            }
                            else if (i == reader.FieldCount - 1) // The last column should be thumbprint
                            {
                                // A NULL thumbprint ends the whole verification at once with code
                                // 5. Batches merged earlier stay in the running value, which the
                                // caller then ignores.
                                object curHash = reader[i];
                                if (curHash != null && !(curHash is System.DBNull))
                                {
                                    hashThumbprint = curHash as string;
                                    continue;
                                }
                                else
                                {
                                    return status_IntegrityCheckMissingThumbprint;
                                }
                            }
                            else
                            {
                                // All other columns, DBNull values included, go to ComputeHash as
                                // read, in select-list order.
                                computeList.Add(reader[i]);
                            }
                        }

                        // Compute the hash for the row
                        string compareHash = SqlHelper.ComputeHash(computeList.ToArray());
                        // A mismatch ends the table check with code 6, and sourceId points at this
                        // row.
                        if (!String.Equals(hashThumbprint, compareHash, StringComparison.OrdinalIgnoreCase))
                        {
                            return status_IntegrityCheckInvalidThumbprint;
                        }

                        // The stored thumbprint is kept here rather than compareHash. The two can
                        // differ only in letter case, since they compared equal ignoring it.
                        hashList.Add(hashThumbprint);

                        // Merge per 100 items
                        if (hashList.Count == 100)
                        {
                            MergeHash(ref sessionThumbprint, hashList);
                            hashList.Clear();
                        }
                    }
                }
            }

            // Merge the rest
            MergeHash(ref sessionThumbprint, hashList);

            // Reaching this point means every row in the table passed; a table with no rows passes
            // too.
            return status_IntegrityCheckPassed;
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            
            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Status and Source are the procedure's two outputs, filled from its out parameters;
            /// SessionId is its only input.
            /// </summary>
            [OutputMapping(1, System.Data.SqlDbType.Int)]
            public int Status;
            [OutputMapping(2, System.Data.SqlDbType.NVarChar, 64)]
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
    }
}
