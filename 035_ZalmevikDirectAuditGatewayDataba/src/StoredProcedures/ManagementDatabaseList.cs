/*
 * Returns every row of the ManagementDatabase table as a result set sent straight to the caller,
 * in an obsolete variant and a V1 variant. Both check the client version and then run the same
 * unfiltered SELECT of AllColumns with no parameters. They differ only in their Output structure,
 * where V1 adds AdditionalConnectionParameters. Input and Variables are empty because the
 * statement takes no arguments and sets no variables, but the base type still requires all three
 * type arguments.
 */
using System;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /*
     * Procedure: [ManagementDatabaseList]
     */
    [Obsolete] // Please use ManagementDatabaseListV1
    public partial class ManagementDatabaseList : GatewayStoredProcedure<ManagementDatabaseList, ManagementDatabaseList.Input, ManagementDatabaseList.Output, ManagementDatabaseList.Variables>
    {
        /* [ManagementDatabaseList] */
        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user"
            )
        ]
        public static void StoredProcedure(
            String clientVersion
            )
        {
            CheckVersion(clientVersion);
            // With no WHERE clause the result holds every row. An empty table yields an empty
            // result set.
            var sql = Build(
                "SELECT", AllColumns,
                "FROM", typeof(ManagementDatabase)
                );
            using (var command = CreateCommand(sql))
            {
                // Rows go to the caller through the pipe and nothing is read back into C#, which
                // is why this procedure has no out parameters.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// ColumnMapping ties each field to a ManagementDatabase column rather than to a parameter
        /// index, because the data leaves as result-set columns.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(ManagementDatabase), ManagementDatabase.Id)]
            public Int32 Id;
            [ColumnMapping(typeof(ManagementDatabase), ManagementDatabase.Guid)]
            public Guid Guid;
            [ColumnMapping(typeof(ManagementDatabase), ManagementDatabase.Server)]
            public String Server;
            [ColumnMapping(typeof(ManagementDatabase), ManagementDatabase.Database)]
            public String Database;
        }
        /// <summary>
        /// These empty types only fill the base class's type parameters, since the procedure binds
        /// no parameters.
        /// </summary>
        public struct Input { }
        public enum Variables { }
    }

    /*
    * Procedure: [ManagementDatabaseListV1]
    */
    public partial class ManagementDatabaseListV1 : GatewayStoredProcedure<ManagementDatabaseListV1, ManagementDatabaseListV1.Input, ManagementDatabaseListV1.Output, ManagementDatabaseListV1.Variables>
    {
        /* [ManagementDatabaseListV1] */
        [StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user"
            )
        ]
        public static void StoredProcedure(
            String clientVersion
            )
        {
            CheckVersion(clientVersion);
            var sql = Build(
                "SELECT", AllColumns,
                "FROM", typeof(ManagementDatabase)
                );
            using (var command = CreateCommand(sql))
            {
                // As in the obsolete variant, the result set is sent without any values being read
                // back.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Output
        {
            [ColumnMapping(typeof(ManagementDatabase), ManagementDatabase.Id)]
            public Int32 Id;
            [ColumnMapping(typeof(ManagementDatabase), ManagementDatabase.Guid)]
            public Guid Guid;
            [ColumnMapping(typeof(ManagementDatabase), ManagementDatabase.Server)]
            public String Server;
            [ColumnMapping(typeof(ManagementDatabase), ManagementDatabase.Database)]
            public String Database;
            /// <summary>
            /// This is the one field V1 adds to the obsolete Output.
            /// </summary>
            [ColumnMapping(typeof(ManagementDatabase), ManagementDatabase.AdditionalConnectionParameters)]
            public String AdditionalConnectionParameters;
        }
        public struct Input { }
        public enum Variables { }
    }
}
