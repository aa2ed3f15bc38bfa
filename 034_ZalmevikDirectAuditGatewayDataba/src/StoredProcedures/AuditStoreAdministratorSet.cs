namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;
    using Tables;

    /// <summary>
    /// Set trustee sid for audit store.
    /// </summary>
    public class AuditStoreAdministratorSet : GatewayStoredProcedure<AuditStoreAdministratorSet, AuditStoreAdministratorSet.Input, AuditStoreAdministratorSet.Output, AuditStoreAdministratorSet.Variables>
    {
        /// <summary>
        /// The order is: version, then whether an administrator row exists, then permission, then
        /// name resolution, then the account is added, then the upsert.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion, int auditStoreId, byte[] trusteeSid, out int count)
        {
            // check version
            CheckVersion(clientVersion);

            // check permission first
            bool exist = false;
            // see if the vault administrator exist, if it exists and the caller can manager permission of current
            // instance, then allow this.
            string queryString = Build(
                @"SELECT 1 FROM", typeof(AuditStoreAdministrator),
                @"WHERE", AuditStoreAdministrator.AuditStoreId, @"=", Variables.AuditStoreId);
            // The context connection reads within the caller's own session and transaction.
            using (SqlConnection connection = new SqlConnection("context connection=true"))
            {
                connection.Open();
                using (SqlCommand command = CreateCommand(connection, queryString))
                {
                    // add parameters
                    command.Parameters.AddRange(Parameters(new Input(auditStoreId, trusteeSid)));
                    // Only the existence of a row matters, so SingleRow with one Read is enough.
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        exist = reader.Read();
                    }
                }

                // The existence flag is logged before the permission decision uses it.
                SqlTrace.Trace(connection, "Audit Store administrator already exist: {0}", exist);
            }

            // A caller without the per-store right may still set the first administrator of a
            // store that has none, but only if it can manage the audit store list. Once an
            // administrator exists, this right is required to replace it.
            if (!CanChangeAuditStoreAdministrator(auditStoreId))
            {
                // if it is configuring existing instance and user has no control access 
                // to the vault, deny the access
                if (exist || !CanManageAuditStoreList)
                {
                    RaiseUnauthorizedException("You have no permission to execute AuditStoreAdministratorSet stored procedure.");
                }

            }
            
            // resolve trusteeSid to trustee name.
            string trusteeName = ResolveTrusteeName(new Input(auditStoreId, trusteeSid), Variables.TrusteeSid);
            // A SID that does not resolve to a Windows account is refused before any row or user
            // account is written.
            if (string.IsNullOrEmpty(trusteeName))
            {
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }

            // add user to dsmasters table first
            UserAccountsAdd.Process(new[] {trusteeName});

            // initialize output parameters
            count = 0;

            // Update existing audit store administrator account or add a new one.
            // build query string
            queryString = Build(
                @"IF NOT EXISTS (SELECT 1 FROM", typeof(AuditStoreAdministrator),
                      @"WHERE", AuditStoreAdministrator.AuditStoreId, @"=", Variables.AuditStoreId, @")",
                    @"BEGIN",
                        @"INSERT INTO", typeof(AuditStoreAdministrator), @"(", 
                    List(AuditStoreAdministrator.AuditStoreId, AuditStoreAdministrator.TrusteeSid),
                        @") VALUES (",
                        List(Variables.AuditStoreId, Variables.TrusteeSid), @")",
                    @"END ELSE BEGIN UPDATE", typeof(AuditStoreAdministrator),
                     @"SET", AuditStoreAdministrator.TrusteeSid, @"=", Variables.TrusteeSid,
                    @"WHERE", AuditStoreAdministrator.AuditStoreId, @"=", Variables.AuditStoreId, 
                    @"END",
                ";SET", Variables.Count, @"=@@ROWCOUNT");

            // execute command
            using (SqlCommand command = CreateCommand(queryString))
            {
                // add parameters
                command.Parameters.AddRange(Parameters(new Input(auditStoreId, trusteeSid)));

                // execute
                SqlContext.Pipe.ExecuteAndSend(command);

                // reterive output parameters
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
        }

        /// <summary>
        /// The same Input serves both the existence query and the upsert. TrusteeSid is unused by
        /// the first query but is still bound.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// AuditStoreId
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreId;

            /// <summary>
            /// Trust sid
            /// </summary>
            [InputMapping(1)]
            public byte[] TrusteeSid;

            /// <summary>
            /// Maps AuditStoreId and TrusteeSid to ordinals 0 and 1.
            /// </summary>
            public Input(int auditStoreId, byte[] trusteeSid)
            {
                AuditStoreId = auditStoreId;
                TrusteeSid = trusteeSid;
            }
        }

        /// <summary>
        /// Count of rows updated.
        /// </summary>
        public struct Output
        {
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// The variable order must match the Input and Output mapping ordinals.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            AuditStoreId,
            [Variable(Direction.Input)]
            TrusteeSid,
            [Variable(Direction.Output)]
            Count
        }
    }
}
