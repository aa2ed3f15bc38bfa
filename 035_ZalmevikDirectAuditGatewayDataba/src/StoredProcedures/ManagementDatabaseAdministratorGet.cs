/*
 * Reads the stored management database administrator SID and a row count as two output parameters.
 * After the version check, the method builds one statement from the Administrator system property.
 * It runs that statement with only output parameters and reads Count. TrusteeSid is read only when
 * Count shows that a row was found.
 */
using System;
using System.Collections.Generic;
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
    public partial class ManagementDatabaseAdministratorGet : GatewayStoredProcedure<ManagementDatabaseAdministratorGet, ManagementDatabaseAdministratorGet.Input, ManagementDatabaseAdministratorGet.Output, ManagementDatabaseAdministratorGet.Variables>		
    {
		/// <summary>
		/// ManagementDatabaseAdministratorGet V1 Stored Procedure
		/// </summary>
		[Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, out int count, out byte[] trusteeSid)
        {
            CheckVersion(clientVersion);

            // Both out parameters get defaults up front. When no property row is found, the caller
            // receives count 0 and a null trusteeSid.
            count = 0;
            trusteeSid = null;

            // The built statement reads the Administrator system property into the TrusteeSid
            // variable and reports a row count in the Count variable.
            string command = BuildGetSystemProperty(Zalmevik.DirectAudit.GatewayDatabase.Tables.SystemPropertyItem.Administrator, Variables.TrusteeSid, Variables.Count);            
            using (SqlCommand cmd = StoredProcedure<ManagementDatabaseAdministratorGet, Input, Output, Variables>.CreateCommand(command))
            {
                // An empty Input is passed because every variable of this procedure has Output
                // direction.
                cmd.Parameters.AddRange(StoredProcedure<ManagementDatabaseAdministratorGet, Input, Output, Variables>.Parameters(new Input()));

				// issue the SQL statement and stream records back to the client
				SqlContext.Pipe.ExecuteAndSend(cmd);
                
                // This read must come after ExecuteAndSend, because output parameters are filled
                // only by execution.
                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);

                // The SID is read only when the count is above zero. With a count of 0, trusteeSid
                // stays null.
                if (count > 0)
                {
                    SqlHelper.GetValue<byte[]>(cmd, Variables.TrusteeSid, ref trusteeSid);
                }
            }
        }

		/// <summary>
		/// ManagementDatabaseAdministratorGet V1 Stored Procedure Output parameters
		/// </summary>
		public struct Output
		{
			[Zalmevik.DirectAudit.Common.SqlClr.OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public int Count;
            
			/// <summary>
			/// TrusteeSid is returned as a VarBinary output limited to 85 bytes.
			/// </summary>
			[Zalmevik.DirectAudit.Common.SqlClr.OutputMapping((int)Variables.TrusteeSid, SqlDbType.VarBinary, 85)]
			public byte[] TrusteeSid;
		}
		
		/// <summary>
		/// ManagementDatabaseAdministratorGet V1 Stored Procedure Variables
		/// </summary>
		public enum Variables : int
		{
            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
			Count,
            
			[Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
			TrusteeSid
		}
	    public struct Input { }
	}	
}
