/*
 * Reads one system property, chosen by name at call time, and returns whether it is enabled and
 * how many rows matched. The caller's policy name is parsed into a Tables.SystemPropertyItem
 * member. BuildGetSystemProperty turns that member into SQL that fills the Enabled and Count
 * variables, and the command runs through the SQL CLR pipe before the outputs are read back.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class CompliancePolicyGet : GatewayStoredProcedure<
        CompliancePolicyGet, CompliancePolicyGet.Input,
        CompliancePolicyGet.Output, CompliancePolicyGet.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.PolicyName)]
            public string PolicyName;

            public Input(string policyName)
            {
                PolicyName = policyName;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.Enabled, SqlDbType.Bit)]
            public bool Enabled;

            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Each member's Direction says whether it is passed in or returned, and the Input and
        /// Output fields point to these members by their integer value through their mapping
        /// attributes.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            PolicyName,

            [Variable(Direction.Output)]
            Enabled,

            [Variable(Direction.Output)]
            Count
        }

        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(
            ExecuteAs = WellKnownSidType.LocalSystemSid,
            ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string policyName, out bool enabled, out int count)
        {
            CheckVersion(clientVersion);

            // Enum.Parse here is case-sensitive and throws ArgumentException for a name that is
            // not a SystemPropertyItem member, so an unknown policy ends the call before any SQL
            // runs.
            var item = (Tables.SystemPropertyItem) Enum.Parse(typeof(Tables.SystemPropertyItem), policyName);
            var procedureSql = BuildGetSystemProperty(item, Variables.Enabled, Variables.Count);
            using (var cmd = CreateCommand(procedureSql))
            {
                cmd.Parameters.AddRange(Parameters(new Input()));
                SqlContext.Pipe.ExecuteAndSend(cmd);
                // Both outputs are given defaults before reading, so each out value exists even
                // when GetValue leaves it untouched.
                count = 0;
                enabled = false;
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                // Enabled is read only when at least one row matched; with a count of 0 the caller
                // gets false.
                if (count > 0)
                {
                    SqlHelper.GetValue(cmd, Variables.Enabled, ref enabled);
                }
            }
        }
    }
}
