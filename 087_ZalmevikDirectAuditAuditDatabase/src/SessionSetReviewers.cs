/*
 * Replaces a session's reviewer list in one transaction by deleting its existing SessionReviewer
 * rows, then inserting one row per entry of a comma-separated list. Each entry is a SID string,
 * optionally followed by ":" and a numeric trustee type, for example "S-1-5-32-544:1". Placeholder
 * names are prepared first, then a single multi-row INSERT is built from them and values are bound
 * in the same index order. Any failure rolls back, so a null or empty list just clears the
 * session's reviewers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.AuditDatabase.Tables;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    // Name:     SessionSetReviewers                       
    // Purpose:  Store the reviewers for specified session   
    // Updated:  07/2013
    public class SessionSetReviewers : AuditDatabaseStoredProcedure<SessionSetReviewers, SessionSetReviewers.Input, SessionSetReviewers.Output, SessionSetReviewers.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string reviewerSids)
        {
            //skip if no session id provided
            if (sessionId == Guid.Empty)
                return;

            // This check runs after the empty-id return, so an empty id skips it entirely.
            CheckVersion(clientVersion);

            //reviewerIds
            var reviewers = !string.IsNullOrEmpty(reviewerSids) ? reviewerSids.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries) : null;
            string[] sessionIdsQuery = null;
            string[] reviewerIdsQuery = null;
            string[] trusteeTypesQuery = null;
            // Placeholder names carry the entry's index, so two reviewers give @SessionId0,
            // @ReviewerSid0, @TrusteeType0 and the same names ending in 1.
            if (reviewers != null && reviewers.Length > 0)
            {
                trusteeTypesQuery = new string[reviewers.Length];
                reviewerIdsQuery = new string[reviewers.Length];
                sessionIdsQuery = new string[reviewers.Length];
                var index = 0;
                foreach (var reviewer in reviewers)
                {
                    reviewerIdsQuery[index] = string.Format("@ReviewerSid{0}", index);
                    sessionIdsQuery[index] = string.Format("@SessionId{0}", index);
                    trusteeTypesQuery[index] = string.Format("@TrusteeType{0}", index);
                    index++;
                }
            }

            // Obtain the adapter SqlConnection.
            using (var connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                // The delete and the insert share this transaction, so a bad entry cannot leave
                // the session with its old reviewers removed and no new ones stored.
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var query = @"DELETE FROM [SessionReviewer] WHERE [SessionReviewer].[SessionId] = @SessionId";
                        using (var command = CreateCommand(connection, query))
                        {
                            //enable transaction
                            command.Transaction = transaction;

                            //
                            //  Use the parameter array as the primary parameter collection
                            //
                            command.Parameters.Add(InputParameter("@SessionId", typeof(Guid), sessionId));

                            //
                            //  Bind back to client
                            //
                            SqlContext.Pipe.ExecuteAndSend(command);
                        }

                        //insert new reviewers to sessionreviewer table
                        if (reviewers != null && reviewers.Length > 0)
                        {
                            var values = new List<string>();
                            for (var k = 0; k < reviewerIdsQuery.Length; k++)
                            {
                                // There is no column list, so each tuple must follow the table's
                                // column order: session, SID, trustee type.
                                values.Add(string.Format("({0},{1},{2})", sessionIdsQuery[k], reviewerIdsQuery[k], trusteeTypesQuery[k]));
                            }

                            // The statement holds one VALUES tuple per entry, and SQL Server
                            // accepts at most 1000 row constructors in a single VALUES clause.
                            query = string.Format("INSERT INTO [SessionReviewer] VALUES {0}", string.Join(",", values.ToArray()));
                            using (var command = CreateCommand(connection, query))
                            {
                                //enable transaction
                                command.Transaction = transaction;
                                //
                                //  Use the parameter array as the primary parameter collection
                                //
                                var index = 0;
                                // The index here must advance exactly like the one used to build
                                // the placeholder names, or the parameters would not match the SQL
                                // text.
                                foreach (var reviewer in reviewers)
                                {
                                    // Empty parts are dropped, so "S-1-5-32-544:" yields one part
                                    // and the type stays 0.
                                    var reviewerInfo = reviewer.Split(new string[] {":"}, StringSplitOptions.RemoveEmptyEntries);

                                    //sessionId
                                    command.Parameters.Add(InputParameter(string.Format("@SessionId{0}", index), typeof(Guid), sessionId));

                                    //trustee sid
                                    var sid = new SecurityIdentifier(reviewerInfo[0]);
                                    // The SecurityIdentifier above throws on a malformed SID
                                    // string, which reaches the catch and rolls back. The buffer
                                    // is sized to the SID's binary length before the SID is copied
                                    // in.
                                    var bytes = new byte[sid.BinaryLength];
                                    sid.GetBinaryForm(bytes, 0);
                                    command.Parameters.Add(InputParameter(string.Format("@ReviewerSid{0}", index), typeof(byte[]), bytes));

                                    //trustee type
                                    var type = 0;
                                    // An entry with no type, or with more than one ":", keeps type
                                    // 0. A non-numeric type also ends as 0, because TryParse sets
                                    // its output to 0 on failure.
                                    if (reviewerInfo.Length == 2)
                                    {
                                        int.TryParse(reviewerInfo[1], out type);
                                    }
                                    command.Parameters.Add(InputParameter(string.Format("@TrusteeType{0}", index), typeof(int), type));

                                    index++;
                                }
                                //
                                //  Bind back to client
                                //
                                SqlContext.Pipe.ExecuteAndSend(command);
                            }
                        }

                        //
                        //  Commit the transaction
                        //
                        transaction.Commit();
                    }
                    catch
                    {
                        // Rollback has its own try so that a rollback error is only traced, and
                        // the throw below rethrows the original exception.
                        try
                        {
                            transaction.Rollback();
                        }
                        catch (Exception ex)
                        {
                            //
                            //  If we can't roll back, just report and rethrow the original problem
                            //
                            SqlTrace.Trace(connection, "SessionSetReviewers - Failed to rollback transaction. {0}", ex.Message);
                        }
                        throw;
                    }
                }
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public string ReviewerSids;

            /// <summary>
            /// The constructor fills the fields in the same order as the input mappings.
            /// </summary>
            public Input(Guid sessionId, string reviewerSids)
            {
                SessionId = sessionId;
                ReviewerSids = reviewerSids;
            }
        }

        public enum Variables
        {
            /// <summary>
            /// Entries follow the same order as the input mappings 0 and 1.
            /// </summary>
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            ReviewerSids
        }
    }
}
