/*
 * Returns the member rows of one group, found by the group's name and SID rather than its id. The
 * query joins GroupMembers to Groups on the group id and filters on name and SID. It sends the
 * resulting rows straight to the caller through the SQL pipe instead of through output parameters.
 * The Output struct describes those result columns, and the group id it returns is the one that
 * GroupMemberAdd and GroupMemberRemove take.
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
    /// Implements the "GroupMemberList" stored procedure.
    /// </summary>
    public class GroupMemberList : GatewayStoredProcedure<GroupMemberList, GroupMemberList.Input, GroupMemberList.Output, GroupMemberList.Variables>
    {
        #region Stored Procedure

        [SqlProcedure(Name = "GroupMemberList")]
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string groupName, byte[] groupSid)
        {
            CheckVersion(clientVersion);

            // Return the group membership.
            string s = Build(new object[] {
                "SELECT", List(new object[] { GroupMembers.GroupId, GroupMembers.UserName }),
                "FROM", typeof(GroupMembers), 
                "INNER JOIN", typeof(Groups),
                "ON", Groups.Id, "=", GroupMembers.GroupId,
                "WHERE", Groups.GroupName, "=", Variables.GroupName, "AND", Groups.GroupSid, "=", Variables.GroupSid });
            
            // If no group matches both name and SID, or the group has no members, the join yields
            // an empty result set rather than an error. Each member produces one row carrying the
            // same group id.
            using (var command = SqlHelper.CreateCommand(s))
            {
                SqlTrace.Trace(command.Connection, "GroupMemberList:sql = {0}", s);

                // Input parameters.
                command.Parameters.AddRange(
                    Parameters(new Input(groupName, groupSid))
                        .DefineReferenceTableColumn(Variables.GroupName, Groups.GroupName)
                        .DefineReferenceTableColumn(Variables.GroupSid, Groups.GroupSid));
                        
                // Execute command.
                SqlContext.Pipe.ExecuteAndSend(command);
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
            /// These mappings describe the two result columns in the order the SELECT lists them:
            /// group id first, then user name.
            /// </summary>
            [ColumnMapping(typeof(GroupMembers), 1)]
            public long GroupId;
            [ColumnMapping(typeof(GroupMembers), 2)]
            public string UserName;
        }

        /// <summary>
        /// This structure defines the local variables used for the stored procedure.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Only inputs are declared, because the rows go out through the pipe and no output
            /// variable is needed.
            /// </summary>
            [Variable(Direction.Input)]
            GroupName,
            [Variable(Direction.Input)]
            GroupSid,
        }

        #endregion
    }
}
