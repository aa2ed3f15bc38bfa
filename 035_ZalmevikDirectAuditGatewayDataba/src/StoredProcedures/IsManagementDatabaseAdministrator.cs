/*
 * Reports, as a bit output, whether the caller is a management database administrator, after a
 * client version check. The answer comes from AccessRight.IsManagementDatabaseAdministrator, and a
 * SqlException thrown there is passed to RaiseError. Input is an empty struct because the
 * procedure takes nothing besides the client version.
 */
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Security issue is addressed.")]
    public partial class IsManagementDatabaseAdministrator : GatewayStoredProcedure<IsManagementDatabaseAdministrator, IsManagementDatabaseAdministrator.Input, IsManagementDatabaseAdministrator.Output, IsManagementDatabaseAdministrator.Variables>		
    {
		/// <summary>
		/// IsManagementDatabaseAdministrator V1 Stored Procedure
		/// </summary>
		[Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, out bool result)
        {
            CheckVersion(clientVersion);

            // The value is set before the try block, so the out parameter already holds false on
            // the path where the SqlException is caught.
            result = false;
            try
            {
                AccessRight rightCheck = new AccessRight();
                result = rightCheck.IsManagementDatabaseAdministrator();
            }
            catch (SqlException ex)
			{
				RaiseError(ex);
            }
        }		
		
		/// <summary>
		/// IsManagementDatabaseAdministrator V1 Stored Procedure Output parameters
		/// </summary>
		public struct Output
		{
			/// <summary>
			/// The bool maps to a SQL bit output at ordinal 0, the only Variables member.
			/// </summary>
			[Zalmevik.DirectAudit.Common.SqlClr.OutputMapping((int)Variables.Result, SqlDbType.Bit)]
			public bool Result;
            
		}
				
		/// <summary>
		/// IsManagementDatabaseAdministrator V1 Stored Procedure Variables
		/// </summary>
		public enum Variables : int
		{
			[Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
			Result
		}
	    /// <summary>
	    /// This struct has no fields but must exist to fill the Input type argument of the base
	    /// class.
	    /// </summary>
	    public struct Input { }
	}	
}
