/*
 * A SQL CLR stored procedure that the "managementdb" caller can invoke to test its connection. Its
 * whole body is the client version check, and it touches no tables.
 */
using System.Data.SqlTypes;
using System.DirectoryServices;
using System.Security.Cryptography;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using VariableAttribute = Zalmevik.DirectAudit.Common.SqlClr.VariableAttribute;
using StoredProcedureAttribute = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute;
using InputMappingAttribute = Zalmevik.DirectAudit.Common.SqlClr.InputMappingAttribute;
using OutputMappingAttribute = Zalmevik.DirectAudit.Common.SqlClr.OutputMappingAttribute;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class ConnectionValidate : AuditDatabaseStoredProcedure<ConnectionValidate, ConnectionValidate.Input, ConnectionValidate.Output, ConnectionValidate.Variables>
    {
        /// <summary>
        /// Unlike the agent updates, this procedure is bound to the "managementdb" caller, not to
        /// "collector", and it also runs as LocalSystem.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy="managementdb")]
        public static void StoredProcedure(string clientVersion)
        {
            // Whatever CheckVersion does with a mismatched version is the only outcome this
            // procedure can have.
            CheckVersion(clientVersion);
        }
    }
}
