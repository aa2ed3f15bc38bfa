/*
 * Recomputes the stored thumbprint of a session row after one of its values is about to change:
 * the RawData row with Sequence 0, or the Session row. Each method runs only when
 * SqlInstance.Current.IntegrityCheckEnabled is set. It reads the row over the context connection,
 * substitutes the new value for one column and hashes all values in select-list order with
 * SqlHelper.ComputeHash. Both methods return null when checking is off, when no row matches or
 * when any exception occurs; an exception is traced rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

using Tables = Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;


namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    class SessionDataIntegrityHelpers
    {
        /// <summary>
        /// Returns the hash the session's RawData row with Sequence 0 would have if tagToAppend
        /// were added to its Tag. Callers get null alike for disabled checking, a missing row and a
        /// traced failure, so they must handle null.
        /// </summary>
        internal static string RecomputeRawDataThumbprint(Guid sessionId, string tagToAppend)
        {
            if (SqlInstance.Current.IntegrityCheckEnabled)
            {
                // These ten columns, in this order, are the ones SessionDataIntegrityStatusGet
                // hashes for each RawData row between Id and Thumbprint. A change here must be
                // mirrored there, or verification will report an invalid thumbprint.
                string sql = String.Format(@"SELECT [RawData].[SessionId]
                                           ,  [RawData].[Sequence]
                                           ,  [RawData].[CapturedTime]
                                           ,  [RawData].[TimeStamp]
                                           ,  [RawData].[Type]
                                           ,  [RawData].[TerminalData]
                                           ,  [RawData].[Tag]
                                           ,  [RawData].[LineNumber]
                                           ,  [RawData].[IsEnterCommand]
                                           ,  [RawData].[IsSkipped]                                                                                         
                                       FROM   [RawData] WHERE [RawData].[SessionId] = '{0}' AND  [RawData].[Sequence]  =  {1} ", sessionId, 0);

                // Open is called inside the try, so a failure to open the connection is also
                // traced and turns into a null result.
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    try
                    {
                        connection.Open();

                        using (SqlCommand select = new SqlCommand(sql, connection))
                        {
                            using (SqlDataReader queryResults = select.ExecuteReader())
                            {
                                if (queryResults.Read())
                                {
                                    List<object> newThumpprintHp = new List<object>();
                                    for (int i = 0; i < queryResults.FieldCount; i++)
                                    {
                                        // Index 6 is Tag in the select list above. Example: Tag
                                        // "abc" with tagToAppend "xyz" is hashed as "abcxyz". A
                                        // NULL Tag or an empty tagToAppend leaves the stored value
                                        // in the hash as it is, so a NULL Tag is never replaced by
                                        // tagToAppend alone.
                                        if (6 == i)// Tag
                                        {
                                            object curTag = queryResults[i];
                                            if (curTag != null && !(curTag is System.DBNull) && !string.IsNullOrEmpty(tagToAppend))
                                            {
                                                // old tag  with the tool data which need to append
                                                string newTag = curTag as string;

                                                newThumpprintHp.Add(string.Format("{0}{1}", newTag, tagToAppend));
                                            }
                                            else
                                            {
                                                newThumpprintHp.Add(curTag);
                                            }

                                            continue;
                                        }

                                        newThumpprintHp.Add(queryResults[i]);
                                    }

                                    // Only the first row read is hashed. If no row matches, the
                                    // reader is closed and execution falls through to return null.
                                    return SqlHelper.ComputeHash(newThumpprintHp.ToArray());
                                }
                            }
                        }
                    }
                    catch (System.Exception computeExcepton)
                    {
                        // The exception is swallowed after tracing, so the caller sees the same
                        // null as when checking is disabled.
                        SqlTrace.Trace(connection, "Failed to recompute thumbprint in RawData (SessionId: {0}). {1}", sessionId, computeExcepton.Message);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// This method query all rows in the table Session with specific SessionId, then compute thumbprint
        /// We always check database connection property IntegrityCheckEnabled to determine whether or not
        /// should compute thumbprint
        /// </summary>
        internal static string RecomputeSessionThumbprint(Guid sessionId, Tables.Session modifiedColumnName, object newValue)
        {
            // Every column except the one named by modifiedColumnName is hashed with its current
            // stored value.
            if (SqlInstance.Current.IntegrityCheckEnabled)
            {
                // These sixteen columns, in this order, match the columns
                // SessionDataIntegrityStatusGet hashes for the Session row between Id and
                // Thumbprint. Both lists must change together.
                string sql = String.Format(@"SELECT [Session].[SessionId]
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
                                           FROM   [Session] WHERE [Session].[SessionId] = '{0}'", sessionId);

                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    try
                    {
                        connection.Open();

                        using (SqlCommand select = new SqlCommand(sql, connection))
                        {
                            using (SqlDataReader queryResults = select.ExecuteReader())
                            {
                                if (queryResults.Read())
                                {
                                    List<object> newThumpprintHp = new List<object>();
                                    for (int i = 0; i < queryResults.FieldCount; i++)
                                    {
                                        // Index 7 is UserName and index 13 is ClientName in the
                                        // select list. newValue is hashed exactly as passed, in
                                        // place of the stored value. For any other
                                        // modifiedColumnName nothing is substituted, and the hash
                                        // equals that of the current row.
                                        if ((modifiedColumnName == Tables.Session.UserName && i == 7) ||
                                            (modifiedColumnName == Tables.Session.ClientName && i == 13))
                                        {
                                            newThumpprintHp.Add(newValue);
                                            continue;
                                        }

                                        newThumpprintHp.Add(queryResults[i]);
                                    }

                                    return SqlHelper.ComputeHash(newThumpprintHp.ToArray());
                                }
                            }
                        }
                    }
                    catch (System.Exception computeExcepton)
                    {
                        // The trace names both the session and the column, which tells a UserName
                        // recomputation apart from a ClientName one in the log.
                        SqlTrace.Trace(connection, "Failed to recompute thumbprint in Session (SessionId: {0} Column: {1}). {2}", sessionId, modifiedColumnName, computeExcepton.Message);
                    }
                }
            }

            return null;
        }
    }
}
