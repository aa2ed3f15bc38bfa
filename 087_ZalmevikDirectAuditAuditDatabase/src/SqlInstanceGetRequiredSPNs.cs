using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure exposed to clients, as the ManagementService, to access the AuditDatabase's tables and views.
    /// </summary>
    public class SqlInstanceGetRequiredSPNs
    : AuditDatabaseStoredProcedure<
        SqlInstanceGetRequiredSPNs,
        SqlInstanceGetRequiredSPNs.Input,
        SqlInstanceGetRequiredSPNs.Output,
        SqlInstanceGetRequiredSPNs.Variables>
    {
        /// <summary>
        /// The definition of this stored procedure.
        /// </summary>
        /// <param name="clientVersion">Eventual, the clients MDAD version.</param>
        [StoredProcedure(ExecuteBy = "managementdb,setup_user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion)
        {
            // The attribute lets both managementdb and setup_user execute this procedure, unlike
            // the other procedures here.
            CheckVersion(clientVersion);

            // The rows come from SqlInstance.Current, in the shape described by Output.
            SqlInstance.Current.GetRequiredSPNs();
        }

        /// <summary>
        /// Contains the columns mapping from the stored procedure.
        /// </summary>
        public struct Output
        {
            [ColumnMapping]
            public String RequiredSPN;

            [ColumnMapping]
            public String ServiceAccount;

            /// <summary>
            /// The service account SID is returned as raw bytes beside its name.
            /// </summary>
            [ColumnMapping]
            public Byte[] ServiceAccountSid;
        }
    }
}
