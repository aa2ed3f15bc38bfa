/*
 * Adds a user name to a group's membership by group id, without creating a second row for the same
 * pair. The procedure builds one statement that checks GroupMembers for a row with that group id
 * and user name and inserts a row only when none exists. It then binds the id and name as inputs
 * and runs the statement through the SQL pipe. Calling it twice with the same values leaves a
 * single membership row, and no value is returned.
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
    /// Implements the "GroupMemberAdd" stored procedure.
    /// </summary>
    public class GroupMemberAdd : GatewayStoredProcedure<GroupMemberAdd, GroupMemberAdd.Input, GroupMemberAdd.Output, GroupMemberAdd.Variables>
    {
        #region Stored Procedure

        [SqlProcedure(Name = "GroupMemberAdd")]
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, long groupId, string username)
        {
            // The version check runs before any SQL is built or executed.
            CheckVersion(clientVersion);

            // Insert the membership only it doesn't already exist.
            string s = Build(new object[] {
                "IF NOT EXISTS ( SELECT", GroupMembers.UserName, "FROM", typeof(GroupMembers), "WHERE", GroupMembers.GroupId, "=", Variables.GroupId, "AND", GroupMembers.UserName, "=", Variables.UserName, ")",
                "BEGIN",
                    "INSERT INTO", typeof(GroupMembers), "(", List(new object[] { GroupMembers.GroupId, GroupMembers.UserName }), ") VALUES (", List(new object[] { Variables.GroupId, Variables.UserName }), ")",
                "END"});

            // Each variable appears twice in the statement, once in the existence check and once
            // in the INSERT values, so one pair of parameters serves both places.
            using (var cmd = SqlHelper.CreateCommand(s))
            {
                SqlTrace.Trace(cmd.Connection, "GroupMemberAdd:sql = {0}", s);

                // Input parameters.
                cmd.Parameters.AddRange(
                    Parameters(new Input(groupId, username))
                        .DefineReferenceTableColumn(Variables.GroupId, GroupMembers.GroupId)
                        .DefineReferenceTableColumn(Variables.UserName, GroupMembers.UserName));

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
            public long GroupId;
            [InputMapping(1)]
            public string UserName;

            public Input(long groupId, string username)
            {
                this.GroupId = groupId;
                this.UserName = username;
            }
        }

        /// <summary>
        /// This structure defines the local variables used for the stored procedure.
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Both variables are inputs, and with no output variable there is nothing to read back
            /// after execution.
            /// </summary>
            [Variable(Direction.Input)]
            GroupId,
            [Variable(Direction.Input)]
            UserName,
        }

        #endregion
        /// <summary>
        /// Empty because the procedure returns nothing, but it still fills the Output type argument
        /// of the generic base class.
        /// </summary>
        public struct Output { }
    }
}
