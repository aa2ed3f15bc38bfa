namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System.Data;
    using System.Data.SqlClient;
    using System.Security.Principal;
    using Common.SqlClr;
    using Microsoft.SqlServer.Server;

    /// <summary>
    /// Represents a stored procedure to add new Audit Store site.
    /// </summary>
    public class AuditStoreSiteAdd : GatewayStoredProcedure<AuditStoreSiteAdd, AuditStoreSiteAdd.Input, AuditStoreSiteAdd.Output, AuditStoreSiteAdd.Variables>
    {
        /// <summary>
        /// Adds new Audit Store site and returns affected row count.
        /// </summary>
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int auditStoreId, string name, int type, out int count)
        {
            CheckVersion(clientVersion);

            // Adding a site needs the site-management right on this store, which is a separate
            // check from the permission-change right.
            if (!CanManageAuditStoreSite(auditStoreId))
            {
                RaiseUnauthorizedException("You have no permission to execute AuditStoreSiteAdd stored procedure.");
            }
            
            // Count starts at 0, so it stays 0 when nothing is inserted and the update step below
            // is skipped.
            count = 0;

            var sql = Build(new object[]
                             {
                                 "INSERT INTO", typeof(Tables.AuditStoreSite),
                                 "(", List(Tables.AuditStoreSite.AuditStoreId, Tables.AuditStoreSite.Name, Tables.AuditStoreSite.Type), ")",
                                 "VALUES", "(", List(Variables.AuditStoreId, Variables.Name, Variables.Type), ")",
                                 "SET", Variables.Count, "=@@ROWCOUNT"
                             });

            using (var command = CreateCommand(sql))
            {
                // The Name parameter takes its definition from the AuditStoreSite Name column, so
                // its type and size match the column it is written to.
                command.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(
                        Parameters(new Input(auditStoreId, name, type)),
                        Variables.Name,
                        Tables.AuditStoreSite.Name));

                SqlContext.Pipe.ExecuteAndSend(command);
                command.GetValue<int>(Variables.Count, ref count);
            }

            // The installation's last-update mark is set only when a row was actually inserted and
            // the store has an active database.
            if (count > 0 && HasActiveAuditStoreDatabase(auditStoreId))
            {
                SetInstallationLastUpdate();
            }
        }

        /// <summary>
        /// Represents input parameters for this stored procedure.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Represents Audit Store ID.
            /// </summary>
            [InputMapping(0)]
            public int AuditStoreId;

            /// <summary>
            /// Represents Audit Store site name.
            /// </summary>
            [InputMapping(1)]
            public string Name;

            /// <summary>
            /// Represents Audit Store site type.
            /// </summary>
            [InputMapping(2)]
            public int Type;

            /// <summary>
            /// Inits the Input struct with the given values.
            /// </summary>
            public Input(int auditStoreId, string name, int type)
            {
                AuditStoreId = auditStoreId;
                Name = name;
                Type = type;
            }
        }
        
        /// <summary>
        /// Represents output parameters for this stored procedure.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Represents inserted rows count.
            /// </summary>
            [OutputMapping(3, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Represents variables used in this stored procedure.
        /// </summary>
        public enum Variables
        {
            [Common.SqlClr.Variable(Direction.Input)]
            AuditStoreId,

            [Common.SqlClr.Variable(Direction.Input)]
            Name,

            [Common.SqlClr.Variable(Direction.Input)]
            Type,

            /// <summary>
            /// Count maps to OutputMapping index 3, after the three inputs.
            /// </summary>
            [Common.SqlClr.Variable(Direction.Output)]
            Count
        }
    }
}
