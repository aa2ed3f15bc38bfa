#define REGISTER
#if REGISTER

using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
	public class IsAwsRdsSqlServer : AuditDatabaseStoredProcedure<IsAwsRdsSqlServer, IsAwsRdsSqlServer.Input, IsAwsRdsSqlServer.Output, IsAwsRdsSqlServer.Variables>
	{
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb,setup_user,collector", DoNotRegister = true)]
        public static void StoredProcedure
		(
			out bool result
		)
        {
			result = false;
        }

        public struct Output
        {
            [OutputMapping(0, System.Data.SqlDbType.Bit)]
			public bool Result;
        }

        public enum Variables
        {
			[Variable(Direction.Output)]
			Result
        }
    }
}
#endif //REGISTER
