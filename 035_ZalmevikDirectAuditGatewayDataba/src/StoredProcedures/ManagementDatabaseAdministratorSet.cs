using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    [SuppressMessage("Microsoft.Security", "CA2100:ReviewSqlQueriesForSecurityVulnerabilities", Justification = "Security issue is addressed.")]
    public class ManagementDatabaseAdministratorSet : GatewayStoredProcedure<ManagementDatabaseAdministratorSet, ManagementDatabaseAdministratorSet.Input, ManagementDatabaseAdministratorSet.Output, ManagementDatabaseAdministratorSet.Variables>		
    {
		/// <summary>
		/// ManagementDatabaseAdministratorSet V1 Stored Procedure
		/// This procedure will add the new database administrator to the Gateway and update system property.
        /// No need to remove the old database administrator from the Gateway management domain.
		/// </summary>
		[Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="user")]
        public static void StoredProcedure(string clientVersion, byte[] trusteeSid, out int count)
        {
            CheckVersion(clientVersion);

            // This is the same right check that ManagementDatabaseOwnerSet uses.
            if (!CanChangeManageDatabaseAdministrator())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseAdministratorSet stored procedure.");
            }
            
            // The SID is resolved to an account name before anything is written. A SID that cannot
            // be resolved fails here, with nothing added to the Gateway and the property left
            // unchanged.
            string trusteeName = ResolveTrusteeName(new Input(trusteeSid), Variables.TrusteeSid);
            if (string.IsNullOrEmpty(trusteeName))
            {
                // This covers both a null and an empty name from the resolver.
                throw new ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }
            
            // Add the account to Gateway and set the windows account privilege and console privilege.
            UserAccountsAdd.Process(new string[] { trusteeName });

            // Set the database administrator in persistent storage.            
            string command = BuildSetSystemProperty(SystemPropertyItem.Administrator, Variables.TrusteeSid, Variables.Count);

            // The account is added to the Gateway before this property write. If the write fails,
            // the account stays added while the stored administrator is unchanged.
            using (SqlCommand cmd = StoredProcedure<ManagementDatabaseAdministratorSet, Input, Output, Variables>.CreateCommand(command))
            {
                cmd.Parameters.AddRange(StoredProcedure<ManagementDatabaseAdministratorSet, Input, Output, Variables>.Parameters(new Input(trusteeSid)));

                // issue the SQL statement and stream records back to the client
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Capture the output parameters
                count = 0;
                // Count holds the rows affected by the property write, and it is zero if no value
                // comes back.
                SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
            }
        }

		/// <summary>
		/// ManagementDatabaseAdministratorSet V1 Stored Procedure Input parameters
		/// </summary>
		public struct Input
		{
            /// <summary>
            /// Ctor
            /// </summary>
            public Input(byte[] trusteeSid)
            {
                // The SID bytes are passed as given; the only validation is the name resolution
                // done earlier.
                TrusteeSid = trusteeSid;
            }

			/// <summary>
			/// The same Input feeds both ResolveTrusteeName and the command parameters, so this
			/// mapping serves both steps.
			/// </summary>
			[Zalmevik.DirectAudit.Common.SqlClr.InputMapping((int)Variables.TrusteeSid)]
			public byte[] TrusteeSid;
		}
		
		/// <summary>
		/// ManagementDatabaseAdministratorSet V1 Stored Procedure Output parameters
		/// </summary>
		public struct Output
		{
			[Zalmevik.DirectAudit.Common.SqlClr.OutputMapping((int)Variables.Count, SqlDbType.Int)]
			public int Count;			
		}
		
		/// <summary>
		/// ManagementDatabaseAdministratorSet V1 Stored Procedure Variables
		/// </summary>
		public enum Variables : int
		{
			[Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
			TrusteeSid,

            [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Output)]
			Count
		}
	}	
}
