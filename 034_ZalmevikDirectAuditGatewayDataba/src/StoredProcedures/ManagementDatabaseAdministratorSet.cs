/*
 * Stored procedure that stores a Windows account, given by its SID, as the management database
 * administrator system property. The order matters: version check, permission check, resolving the
 * SID to an account name, passing that name to UserAccountsAdd.Process, and only then writing the
 * property, whose affected row count comes back in count. The SID is wrapped in Input twice, once
 * for name resolution and once as the command's parameter.
 */
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class ManagementDatabaseAdministratorSet :
        GatewayStoredProcedure
        <
            ManagementDatabaseAdministratorSet,
            ManagementDatabaseAdministratorSet.Input,
            ManagementDatabaseAdministratorSet.Output,
            ManagementDatabaseAdministratorSet.Variables
        >
    {
        #region Data - Input

        public struct Input
        {
            /// <summary>
            /// TrusteeSid is InputOutput, so the same field feeds both ResolveTrusteeName and the
            /// set-property command.
            /// </summary>
            [InputMapping((int)Variables.TrusteeSid)]
            public byte[] TrusteeSid;

            public Input(byte[] trusteeSid)
            {
                TrusteeSid = trusteeSid;
            }
        }

        #endregion

        #region Data - Output

        public struct Output
        {
            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public int Count;
        }

        #endregion

        #region Data - Variables

        public enum Variables
        {
            [Variable(Direction.InputOutput)]
            TrusteeSid,

            [Variable(Direction.Output)]
            Count,
        }

        #endregion

        #region Procedure

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, byte[] trusteeSid, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanChangeManageDatabaseAdministrator())
            {
                RaiseUnauthorizedException("You have no permission to execute ManagementDatabaseAdministratorSet stored procedure.");
            }

            var trusteeName = ResolveTrusteeName(new Input(trusteeSid), Variables.TrusteeSid);
            // A null or empty name stops the procedure with ArgumentException before any account
            // is added or property written.
            if (string.IsNullOrEmpty(trusteeName))
            {
                throw new System.ArgumentException("Cannot resolve trusteeSid to a Windows account");
            }

            UserAccountsAdd.Process(new string[] { trusteeName });

            var command = BuildSetSystemProperty(SystemPropertyItem.Administrator, Variables.TrusteeSid, Variables.Count);

            using (var c = CreateCommand(command))
            {
                c.Parameters.AddRange(Parameters(new Input(trusteeSid)));
                SqlContext.Pipe.ExecuteAndSend(c);

                // result
                count = 0;
                // count must be assigned before the ref call; it stays 0 if GetValue leaves it
                // unchanged.
                SqlHelper.GetValue<int>(c, Variables.Count, ref count);
            }
        }

        #endregion
    }
}
