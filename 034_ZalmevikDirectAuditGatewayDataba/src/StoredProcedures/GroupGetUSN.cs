/*
 * Reads the stored USN of one group, identified by both its name and SID, and returns it through
 * an output parameter. The procedure builds a single SELECT that assigns the Groups USN column
 * into the output variable, binds the name and SID as inputs, runs the statement through the SQL
 * pipe, and then reads the output variable back into usn. GroupSetUSN writes the same column.
 */
using Microsoft.SqlServer.Server;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Implements the "GroupGetUSN" stored procedure.
    /// </summary>
    public class GroupGetUSN : GatewayStoredProcedure<GroupGetUSN, GroupGetUSN.Input, GroupGetUSN.Output, GroupGetUSN.Variables>
    {
        #region Stored Procedure

        [SqlProcedure(Name = "GroupGetUSN")]
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string groupName, byte[] groupSid, out long usn)
        {
            CheckVersion(clientVersion);

            // usn is set before any SQL runs, so the out parameter holds 0 unless GetValue, which
            // takes it by ref, stores something else. When no group matches both name and SID, the
            // SELECT assigns nothing to the variable.
            usn = 0;
            string s = Build(new object[]
            {
                "SELECT", Variables.USN, "=", Tables.Groups.USNChanged,
                "FROM", typeof(Tables.Groups),
                "WHERE", Tables.Groups.GroupName, "=", Variables.GroupName, "AND", Tables.Groups.GroupSid, "=", Variables.GroupSid,
            });

            using (var cmd = Common.SqlClr.StoredProcedure.CreateCommand(s))
            {
                SqlTrace.Trace(cmd.Connection, "GroupGetUSN:sql = {0}", s);

                cmd.Parameters.AddRange(
                    Parameters(new Input(groupName, groupSid))
                        .DefineReferenceTableColumn(Variables.GroupName, Tables.Groups.GroupName)
                        .DefineReferenceTableColumn(Variables.GroupSid, Tables.Groups.GroupSid));

                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Reading the output variable has to come after execution, because the SELECT
                // fills it only when the command runs.
                cmd.GetValue<long>(Variables.USN, ref usn);
            }
        }

        #endregion
        #region Structures

        /// <summary>
        /// This structure defines the procedure input parameters.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string GroupName;
            [InputMapping(1)]
            public byte[] GroupSid;

            public Input(string groupName, byte[] groupSid)
            {
                this.GroupName = groupName;
                this.GroupSid = groupSid;
            }
        }

        /// <summary>
        /// This structure defines the procedure output parameters.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Index 2 follows the two input mappings 0 and 1, and the BigInt type matches the long
            /// USN.
            /// </summary>
            [OutputMapping(2, SqlDbType.BigInt)]
            public long USN;
        }

        /// <summary>
        /// This structure defines the local variables used for the stored procedure.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            GroupName,
            [Variable(Direction.Input)]
            GroupSid,
            [Variable(Direction.Output)]
            USN,
        }

        #endregion
    }
}
