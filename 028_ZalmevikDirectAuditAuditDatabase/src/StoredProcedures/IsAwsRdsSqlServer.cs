/*
 * Declares a procedure with no inputs and a single bit output, Result. Its body sets that output
 * to false and runs no query. The attribute marks it DoNotRegister and lists three callers, and
 * TraceEnable reads its Result to decide whether to record a trace file.
 */
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class IsAwsRdsSqlServer : AuditDatabaseStoredProcedure<IsAwsRdsSqlServer, IsAwsRdsSqlServer.Input, IsAwsRdsSqlServer.Output, IsAwsRdsSqlServer.Variables>
    {
        public struct Input { }
        [StoredProcedureAttribute(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user,collector", DoNotRegister = true)]
        public static void StoredProcedure(out bool result)
        {
            result = false;

        }
        

        public struct Output
        {
            [OutputMapping((int)Variables.Result, SqlDbType.Bit)]
            public bool Result;
        }
        
        public enum Variables
        {
            [Variable(Direction.Output)]
            Result,


        }
    }
}
