using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Collects the databases of every audit store in the install, optionally narrowed to the store
    /// ids in LimitedAuditStoreIds.
    /// </summary>
    public class AuditStoreDatabasesHelper
    {
        public AuditStoreDatabasesHelper(Connection connection)
        {
            m_connection = connection;
        }

        /// <summary>
        /// Gets all the audit store databases, excluding Version 1 databases
        /// </summary>
        /// <returns>The array of Database objects.</returns>
        public Database[] GetAuditStoreDatabases()
        {
            // Passes false, so Version 1 databases are included here despite what the summary
            // says.
            return GetAuditStoreDatabases2(false);
        }

        /// <summary>
        /// Gets all the audit store databases.
        /// </summary>
        /// <param name="skipV1Databases">if set to <c>true</c> [skip v1 databases].</param>
        /// <returns>The array of Database objects.</returns>
        public Database[] GetAuditStoreDatabases2(bool skipV1Databases)
        {
            List<Database> list = new List<Database>();

            // The install is loaded on every call, so each call reflects the current audit store
            // list.
            Installation auditInstall = m_connection.LoadInstall();

            // Result order follows store order, with each store's regular databases ahead of its
            // V1 databases.
            foreach (AuditStore auditStore in auditInstall.AuditStores)
            {
                // Skip this audit store if there is a filter specified and this audit store Id is not in the list.
                if (LimitedAuditStoreIds != null && LimitedAuditStoreIds.Count > 0
                    && !LimitedAuditStoreIds.Contains(auditStore.Id))
                    continue;

                foreach (Database database in auditStore.AuditStoreDatabases)
                {
                    list.Add(database);
                }

                if (!skipV1Databases)
                {
                    foreach (Database database in auditStore.V1DirectAuditDatabases)
                    {
                        list.Add(database);
                    }
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Null or empty means no filter and every audit store is used; a non-empty list keeps only
        /// stores whose Id it contains.
        /// </summary>
        public List<int> LimitedAuditStoreIds;

        private Connection m_connection;
    }
}
