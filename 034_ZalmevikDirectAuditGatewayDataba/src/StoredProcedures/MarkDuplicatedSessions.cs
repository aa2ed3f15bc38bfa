/*
 * Tells each audit database of a store which duplicated sessions the other databases hold. It
 * lists the store's databases in activation order and reads each one's DuplicatedSession rows into
 * a per-database map from agent session to CPS session. It then merges those maps into one. For
 * each database in the same order, it passes the pairs that database lacks, plus the excluded ids
 * gathered so far, to that database's MarkDuplicatedSessions procedure, and appends whatever the
 * procedure returns as newly excluded ids. The accumulated excluded list is the only state carried
 * from one database call to the next, so the activation order matters.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class MarkDuplicatedSessions : GatewayStoredProcedure<MarkDuplicatedSessions, MarkDuplicatedSessions.Input, MarkDuplicatedSessions.Output, MarkDuplicatedSessions.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 AuditStoreId;

            public Input(Int32 auditStoreId)
            {
                AuditStoreId = auditStoreId;
            }
        }

        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, Int32 auditStoreId)
        {
            CheckVersion(clientVersion);
            try
            {
                // Get all available audit database ids ordered by active time
                List<Int32> auditDatabaseIds = new List<int>();
                string commandText = @"SELECT db.[Id] FROM [AuditStoreActiveDatabaseHistory] ah 
INNER JOIN [AuditStoreDatabase] db ON ah.Guid = db.Guid
WHERE ah.[AuditStoreId] = @AuditStoreId ORDER BY ah.[ActiveTime] ";
                using (SqlConnection connMain = new SqlConnection("context connection=true"))
                {
                    connMain.Open();
                    using (SqlCommand cmdMain = CreateCommand(connMain, commandText))
                    {
                        cmdMain.Parameters.Add(new SqlParameter("@AuditStoreId", auditStoreId));
                        using (SqlDataReader reader = cmdMain.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                auditDatabaseIds.Add(reader.GetInt32(0));
                            }
                        }
                    }
                }

                // Get all sessions in each audit database
                Dictionary<int, Dictionary<string, string>> cpsSessionIndexMap = new Dictionary<int, Dictionary<string, string>>();
                commandText = @"SELECT [DuplicatedSession].[AgentSessionId], [DuplicatedSession].[CpsSessionId] FROM [DuplicatedSession] ";
                foreach (int auditDatabaseId in auditDatabaseIds)
                {
                    Dictionary<string, string> cpsSessionIndex = new Dictionary<string, string>();
                    // The empty map is registered before the connection is tried. A database that
                    // cannot be opened therefore still has an entry, and the lookup by id in the
                    // last loop finds it.
                    cpsSessionIndexMap.Add(auditDatabaseId, cpsSessionIndex);
                    string dbConnString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
                    using (SqlConnection connDB = new SqlConnection(dbConnString))
                    {
                        try
                        {
                            connDB.Open();
                        }
                        catch (SqlException)
                        {
                            continue;
                        }

                        using (SqlCommand cmdDB = CreateCommand(connDB, commandText))
                        {
                            using (SqlDataReader reader = cmdDB.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Both GUIDs become strings in the default hyphenated form,
                                    // which is also the form written into the SessionIds list
                                    // below.
                                    string agentSessionId = reader.GetGuid(0).ToString();
                                    string cpsSessionId = reader.GetGuid(1).ToString();

                                    // Indexer assignment is used rather than Add, so when an agent
                                    // session appears in several rows the last row read wins
                                    // instead of throwing.
                                    cpsSessionIndex[agentSessionId] = cpsSessionId;
                                }
                            }
                        }
                    }
                }

                Dictionary<string, string> cpsSessionIndexOfAllDatabase = new Dictionary<string, string>();
                // Maps are merged in activation order. When two databases hold the same agent
                // session with different CPS sessions, the value from the later-activated database
                // is kept.
                foreach (Dictionary<string, string> cpsSessionIndex in cpsSessionIndexMap.Values)
                {
                    foreach (KeyValuePair<string, string> kvp in cpsSessionIndex)
                    {
                        cpsSessionIndexOfAllDatabase[kvp.Key] = kvp.Value;
                    }
                }

                commandText = "MarkDuplicatedSessions";
                string executedExcludedSessionIds = String.Empty;
                foreach (int id in auditDatabaseIds)
                {
                    Dictionary<string, string> cpsSessionIndex = cpsSessionIndexMap[id];

                    List<string> sessionIds = new List<string>();
                    foreach (KeyValuePair<string, string> kvp in cpsSessionIndexOfAllDatabase)
                    {
                        // Only pairs whose agent session is absent from this database are sent.
                        // For example, if A holds a1:c1 and B holds b1:c2, A receives b1:c2 and B
                        // receives a1:c1, each written as agentId:cpsId.
                        if (!cpsSessionIndex.ContainsKey(kvp.Key))
                        {
                            sessionIds.Add(string.Format("{0}:{1}", kvp.Key, kvp.Value));
                        }
                    }

                    // The database is opened a second time here. If it failed during the read
                    // phase but opens now, its own map is empty, so it receives every merged pair.
                    string dbConnString = GetAuditStoreDatabaseConnectionString(id);
                    using (SqlConnection connDB = new SqlConnection(dbConnString))
                    {
                        try
                        {
                            connDB.Open();
                        }
                        catch (SqlException)
                        {
                            continue;
                        }

                        using (SqlCommand cmdDB = CreateCommand(connDB, commandText, true))
                        {
                            // An empty list becomes an empty string, and the procedure is still
                            // called with it.
                            string allSessionIds = String.Join(",", sessionIds.ToArray());
                            cmdDB.Parameters.Add(new SqlParameter("@SessionIds", allSessionIds));
                            cmdDB.Parameters.Add(new SqlParameter("@ExcludedSessionIds", executedExcludedSessionIds));
                            // Size -1 declares the output as nvarchar(max), so the returned id
                            // list is not cut to a fixed length.
                            SqlParameter outputParameter = new SqlParameter("@NewExcludedSessionIds", System.Data.SqlDbType.NVarChar, -1);
                            outputParameter.Direction = System.Data.ParameterDirection.Output;
                            cmdDB.Parameters.Add(outputParameter);
                            cmdDB.ExecuteNonQuery();

                            string newExcludedSessionId = cmdDB.Parameters["@NewExcludedSessionIds"].Value as string;
                            // A null or DBNull output leaves the list unchanged, since the as-cast
                            // yields null. The comma is added only when both sides are non-empty.
                            // For example, accumulated "x" plus returned "y" gives "x,y", and an
                            // empty start plus "y" gives "y" with no leading comma.
                            if (!String.IsNullOrEmpty(newExcludedSessionId))
                            {
                                if (!String.IsNullOrEmpty(executedExcludedSessionIds))
                                {
                                    executedExcludedSessionIds += ",";
                                }
                                executedExcludedSessionIds += newExcludedSessionId;
                            }
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                RaiseError(e);
            }
        }
    }
}
