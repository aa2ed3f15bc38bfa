/*
 * Records the domain controller and USN value for the group matching a given name and SID;
 * GroupGetUSN later reads the USN back from the same USNChanged column. The procedure builds one
 * UPDATE that sets both columns together. It binds all four inputs, ties each to its Groups
 * column, and runs the statement through the SQL pipe. If no group matches both name and SID, no
 * row changes and nothing is returned.
 */
using Microsoft.SqlServer.Server;
using System.Collections.Generic;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Implements the "GroupSetUSN" stored procedure.
    /// </summary>
    public class GroupSetUSN : GatewayStoredProcedure<GroupSetUSN, GroupSetUSN.Input, GroupSetUSN.Output, GroupSetUSN.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Set the domain controller and USN of a group.
        /// </summary>
        [SqlProcedure(Name = "GroupSetUSN")]
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string groupName, byte[] groupSid, string domainController, long usn)
        {
            CheckVersion(clientVersion);

            // The two assignments sit in one SET list, so a row's domain controller and USN are
            // written by the same statement rather than separately.
            string s = Build(new object[] {
                "UPDATE", typeof(Groups),
                "SET", List(new object[] {
                    ToSql(Groups.DomainController, "=", Variables.DomainController),
                    ToSql(Groups.USNChanged, "=", Variables.USN)
                }),
                "WHERE", Groups.GroupName, "=", Variables.GroupName, "AND", Groups.GroupSid, "=", Variables.GroupSid
                });

            // The DefineReferenceTableColumn calls name, for each of the four variables, the
            // Groups column it is compared with or assigned to.
            using (var cmd = SqlHelper.CreateCommand(s))
            {
                SqlTrace.Trace(cmd.Connection, "GroupSetUSN:sql = {0}", s);

                // Input parameters.
                cmd.Parameters.AddRange(
                    Parameters(new Input(groupName, groupSid, domainController, usn))
                        .DefineReferenceTableColumn(Variables.GroupName, Tables.Groups.GroupName)
                        .DefineReferenceTableColumn(Variables.GroupSid, Tables.Groups.GroupSid)
                        .DefineReferenceTableColumn(Variables.DomainController, Tables.Groups.DomainController)
                        .DefineReferenceTableColumn(Variables.USN, Tables.Groups.USNChanged));

                // Execute command.
                SqlContext.Pipe.ExecuteAndSend(cmd);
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
            [InputMapping(2)]
            public string DomainController;
            [InputMapping(3)]
            public long USN;

            /// <summary>
            /// The dc argument fills DomainController, and the four fields follow the order of
            /// input mappings 0 to 3.
            /// </summary>
            public Input(string groupName, byte[] groupSid, string dc, long usn)
            {
                this.GroupName = groupName;
                this.GroupSid = groupSid;
                DomainController = dc;
                USN = usn;
            }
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
            /// <summary>
            /// All four variables are inputs, and the procedure reads nothing back after execution.
            /// </summary>
            [Variable(Direction.Input)]
            DomainController,
            [Variable(Direction.Input)]
            USN,
        }

        #endregion
        /// <summary>
        /// Empty because the procedure returns nothing, but it still fills the Output type argument
        /// of the generic base class.
        /// </summary>
        public struct Output { }
    }
}
