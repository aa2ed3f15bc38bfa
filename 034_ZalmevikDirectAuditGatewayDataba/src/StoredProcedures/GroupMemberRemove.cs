/*
 * Removes group memberships by group id, either one user's row or every row of the group. The
 * procedure first builds a statement that deletes all memberships of the group. It replaces that
 * statement with a narrower one when a user name is given, then binds both inputs and runs the
 * chosen statement through the SQL pipe. Nothing is returned to the caller.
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
    /// Implements the "GroupMemberRemove" stored procedure.
    /// </summary>
    public class GroupMemberRemove : GatewayStoredProcedure<GroupMemberRemove, GroupMemberRemove.Input, GroupMemberRemove.Output, GroupMemberRemove.Variables>
    {
        #region Stored Procedure

        [SqlProcedure(Name = "GroupMemberRemove")]
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, long groupId, string username)
        {
            CheckVersion(clientVersion);

 
            // This whole-group delete is the default, and it is what runs when username is null or
            // empty.
            string s = Build(new object[] {
                // Delete all memberships of the group.
                "DELETE FROM", typeof(GroupMembers), "WHERE", Variables.GroupId, "=", GroupMembers.GroupId
            });

            // For example, groupId 7 with an empty username deletes every row with group id 7,
            // while the same id with a name deletes only that one pair. A name with no matching
            // row deletes nothing.
            if (!string.IsNullOrEmpty(username))
            {
                s = Build(new object[] {
                    // Delete the user membership for the group.
                    "DELETE FROM", typeof(GroupMembers), "WHERE", Variables.GroupId, "=", GroupMembers.GroupId, "AND", GroupMembers.UserName, "=", Variables.UserName
                });
            }

            // Both parameters are bound whichever statement was chosen, so the UserName parameter
            // is present even when the whole-group delete does not use it.
            using (var cmd = SqlHelper.CreateCommand(s))
            {
                SqlTrace.Trace(cmd.Connection, "GroupMemberRemove:sql = {0}", s);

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
            [Variable(Direction.Input)]
            GroupId,
            [Variable(Direction.Input)]
            UserName,
        }

        #endregion
        public struct Output { }
    }
}
