using System;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Common.Wizards.EnableReporting
{
    public struct ReportingDataSource
    {
        /// <summary>
        /// Audit store id
        /// </summary>
        public int AuditStoreId;

        /// <summary>
        /// Audit store name
        /// </summary>
        public string AuditStoreName;

        /// <summary>
        /// Indicates whether we enable report from this audit store
        /// </summary>
        public bool EnableReporting;

        /// <summary>
        /// Reporting starts disabled for every store; skipLoad is not used here.
        /// </summary>
        public ReportingDataSource(AuditStore auditStore, bool skipLoad)
        {
            if (auditStore == null)
            {
                // A null store is rejected up front because its id and name are read immediately.
                throw new ArgumentNullException("auditStore");
            }

            EnableReporting = false;

            AuditStoreId = auditStore.Id;
            AuditStoreName = auditStore.Name;
        }
    }
}
