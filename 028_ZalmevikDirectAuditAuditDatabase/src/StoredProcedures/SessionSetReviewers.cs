/*
 * Replaces the whole reviewer list of one session in a single transaction. Every existing
 * [SessionReviewer] row for the session is deleted, then one multi-row INSERT adds a row per entry
 * of a comma-separated list. Each entry is a SID in string form, optionally followed by a colon
 * and a trustee type number. Parameter names are generated up front so that the INSERT text and
 * its bound values line up by index. Any failure rolls back both statements and rethrows, leaving
 * the previous reviewers in place.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class SessionSetReviewers : AuditDatabaseStoredProcedure<
        SessionSetReviewers, SessionSetReviewers.Input, SessionSetReviewers.Output, SessionSetReviewers.Variables>
    {
        /// <summary>
        /// Empty because the procedure returns no values.
        /// </summary>
        public struct Output { }
        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            /// <summary>
            /// Comma-separated entries of the form sid or sid:type.
            /// </summary>
            [Variable(Direction.Input)]
            ReviewerSids,
        }

        public struct Input
        {
            [InputMapping((int)Variables.SessionId)]
            public Guid SessionId;
            [InputMapping((int)Variables.ReviewerSids)]
            public string ReviewerSids;

            public Input(Guid sessionId, string reviewerSids)
            {
                SessionId = sessionId;
                ReviewerSids = reviewerSids;
            }
        }

        [Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string reviewerSids)
        {
            // This test comes before the version check, so a default(Guid) id ends the call with
            // nothing changed, whatever the client version.
            if (sessionId == default(Guid))
                return;

            CheckVersion(clientVersion);

            // Empty pieces are dropped, so "a,,b," gives two entries. A null or empty list leaves
            // sidsArray null, and then the procedure only deletes.
            string[] sidsArray = string.IsNullOrEmpty(reviewerSids) ? null : reviewerSids.Split(new[] { "," }, System.StringSplitOptions.RemoveEmptyEntries);
            string[] reviewerParameterNames = null;
            string[] sessionIdParameterNames = null;
            string[] trusteeTypeParameterNames = null;
            if ((sidsArray != null) && (sidsArray.Length > 0))
            {
                sessionIdParameterNames = new string[sidsArray.Length];
                reviewerParameterNames = new string[sidsArray.Length];
                trusteeTypeParameterNames = new string[sidsArray.Length];
                // The index gives each entry its own numbered names. For example, three entries
                // give @SessionId0 to 2, @ReviewerSid0 to 2 and @TrusteeType0 to 2.
                int i = 0;
                foreach (var sid in sidsArray)
                {
                    reviewerParameterNames[i] = string.Format("@ReviewerSid{0}", i);
                    sessionIdParameterNames[i] = string.Format("@SessionId{0}", i);
                    trusteeTypeParameterNames[i] = string.Format("@TrusteeType{0}", i);
                    ++i;
                }
            }

            // create SqlConnection to set transaction
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                // The context connection is the caller's own connection, so the transaction below
                // spans both the DELETE and the INSERT.
                connection.Open();
                using (SqlTransaction tx = connection.BeginTransaction())
                {
                    try
                    {
                        // remove existing Reviewers for this session id
                        string sql = @"DELETE FROM [SessionReviewer] WHERE [SessionReviewer].[SessionId] = @SessionId";
                        using (SqlCommand command = CreateCommand(connection, sql))
                        {
                            command.Transaction = tx;
                            command.Parameters.Add(InputParameter("@SessionId", typeof(Guid), sessionId));
                            // The DELETE runs inside tx, so it is undone if a later entry fails to
                            // parse or the INSERT fails.
                            SqlContext.Pipe.ExecuteAndSend(command);
                        }

                        // insert new Reviewers
                        if ((sidsArray != null) && (sidsArray.Length > 0))
                        {
                            List<string> valueList = new List<string>();
                            for (int i = 0; i < sessionIdParameterNames.Length; i++)
                            {
                                // The tuples carry no column names, so their order (session id,
                                // reviewer SID, trustee type) must match the column order of
                                // [SessionReviewer].
                                valueList.Add(string.Format("({0},{1},{2})", sessionIdParameterNames[i], reviewerParameterNames[i], trusteeTypeParameterNames[i]));
                            }
                            // Two entries give INSERT INTO [SessionReviewer] VALUES
                            // (@SessionId0,@ReviewerSid0,@TrusteeType0),(@SessionId1,@ReviewerSid1,@TrusteeType1).
                            sql = string.Format("INSERT INTO [SessionReviewer] VALUES {0}", string.Join(",", valueList.ToArray()));

                            using (SqlCommand command = CreateCommand(connection, sql))
                            {
                                command.Transaction = tx;
                                // This counter starts again at 0 and walks sidsArray in the same
                                // order as the name arrays, so each value binds to the name built
                                // for its entry.
                                int i = 0;
                                foreach (string sidAndType in sidsArray)
                                {
                                    command.Parameters.Add(InputParameter(string.Format("@SessionId{0}", i), typeof(Guid), sessionId));
                                    
                                    string[] strAry = sidAndType.Split(new[] { ":" }, System.StringSplitOptions.RemoveEmptyEntries);
                                    // Only the part before the first colon is the SID. A malformed
                                    // SID makes the SecurityIdentifier constructor throw, which
                                    // also rolls back the DELETE.
                                    SecurityIdentifier sid = new SecurityIdentifier(strAry[0]);
                                    byte[] sidBytes = new byte[sid.BinaryLength];
                                    // The binary form is what SessionGetReviewers reads back.
                                    sid.GetBinaryForm(sidBytes, 0); 
                                    command.Parameters.Add(InputParameter(string.Format("@ReviewerSid{0}", i), typeof(byte[]), sidBytes));
                                    
                                    int trusteeType = 0;
                                    // The type stays 0 when an entry has no type part or more than
                                    // one colon-separated part. For "sid:abc", TryParse fails and
                                    // sets trusteeType to 0.
                                    if (strAry.Length == 2)
                                    {
                                        int.TryParse(strAry[1], out trusteeType);
                                    }
                                    command.Parameters.Add(InputParameter(string.Format("@TrusteeType{0}", i), typeof(int), trusteeType ));
                                    ++i;
                                }
                                // A single statement inserts all rows, so either every entry is
                                // stored or none is.
                                SqlContext.Pipe.ExecuteAndSend(command);
                            }
                        }

                        // Commit is reached only after both the DELETE and the INSERT succeed.
                        tx.Commit();
                    }
                    catch
                    {
                        try
                        {
                            tx.Rollback();
                        }
                        catch (Exception ex)
                        {
                            // A failed rollback is only traced, so the exception rethrown below is
                            // the original one, not the rollback error.
                            SqlTrace.Trace(connection, "SessionSetReviewers - Failed to rollback transaction. {0}", ex.Message);
                        }
                        throw;
                    }
                }
            }

        }
    }
}
