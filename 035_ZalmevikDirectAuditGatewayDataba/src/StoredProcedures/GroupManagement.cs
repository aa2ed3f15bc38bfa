/*
 * Four SQL CLR stored procedures keep group records and their members in the Groups and
 * GroupMembers tables. One stamps a group with a domain controller and update sequence number, one
 * lists a group's members, and two add or remove a member. Each follows the same path: check the
 * client version, build the SQL text from table types, column members and Variables placeholders,
 * create a command, trace the SQL, bind parameters from an Input struct, then run it through
 * SqlContext.Pipe so any result set goes straight back to the caller. Groups are matched on name
 * and SID together, while member rows are keyed by group id and user name.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class GroupSetUSN : GatewayStoredProcedure<GroupSetUSN, GroupSetUSN.Input, GroupSetUSN.Output, GroupSetUSN.Variables>
    {
        /// <summary>
        /// The Name given to SqlProcedure is the procedure name SQL Server callers use, so renaming
        /// the C# method does not change how callers reach it.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupSetUSN")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string groupName, byte[] groupSid, string domainController, long usn)
        {
            // Verify this version of the stored procedure is supported by the server
            CheckVersion(clientVersion);

            // Both columns are set in one UPDATE, and the row must match name and SID together. If
            // no row matches, this SQL changes nothing and raises no error of its own, so an
            // unknown group passes silently.
            string sql = Build(
				@"UPDATE", typeof(Tables.Groups),
				@"SET",
					List
					(
						ToSql(Tables.Groups.DomainController, @"=", Variables.DomainController),
						ToSql(Tables.Groups.USNChanged, @"=", Variables.USN)
					),
				@"WHERE",
					Tables.Groups.GroupName, @"=", Variables.GroupName,
					@"AND",
					Tables.Groups.GroupSid, @"=", Variables.GroupSid);

            // The using block disposes the command even when execution throws partway.
            using (SqlCommand command = CreateCommand(sql))
            {
                SqlTrace.Trace(command.Connection, "GroupSetUSN:sql = {0}", sql);

                    // Each DefineReferenceTableColumn call takes the result of the call inside it,
                    // pairing one Variables member with a Groups column. The innermost call
                    // receives the parameters built from Input, so the four pairs are applied in
                    // the order GroupName, GroupSid, DomainController, USN.
                    command.Parameters.AddRange
                    (
                        SqlHelper.DefineReferenceTableColumn
                        (
                            SqlHelper.DefineReferenceTableColumn
                            (
                                SqlHelper.DefineReferenceTableColumn
                                (
                                    SqlHelper.DefineReferenceTableColumn
                                    (
                                        Parameters(new Input(groupName, groupSid, domainController, usn)),
                                        Variables.GroupName, Groups.GroupName
                                    ),
                                    Variables.GroupSid, Groups.GroupSid
                                ),
                                Variables.DomainController, Groups.DomainController
                            ),
                            Variables.USN, Groups.USNChanged
                        )
                    );

                    // ExecuteAndSend runs the command on the context connection and sends any
                    // results and messages directly to the calling client.
                    SqlContext.Pipe.ExecuteAndSend(command);
            }

        }

        /// <summary>
        /// The InputMapping indices 0 to 3 follow the order in which StoredProcedure receives these
        /// values after clientVersion. Changing one index without the others would pair a value
        /// with the wrong position.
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

            public Input(string groupName, byte[] groupSid, string dc, long usn)
            {
                GroupName = groupName;
                GroupSid = groupSid;
                DomainController = dc;
                USN = usn;
            }
        }

        /// <summary>
        /// Each member is a placeholder that appears both in the SQL text and in the parameter
        /// binding. Adding a member means handling it in both places.
        /// </summary>
        public enum Variables
        {
		    [Variable(Direction.Input)]
			GroupName,
		    [Variable(Direction.Input)]
			GroupSid,
		    [Variable(Direction.Input)]
			DomainController,
		    [Variable(Direction.Input)]
			USN,
        }
    }

    /// <summary>
    /// Returns the member rows of one group as a result set. The group is identified only by the
    /// pair of its name and SID.
    /// </summary>
    public class GroupMemberList : GatewayStoredProcedure<GroupMemberList, GroupMemberList.Input, GroupMemberList.Output, GroupMemberList.Variables>
    {
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupMemberList")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string groupName, byte[] groupSid)
        {
            // Verify this version of the stored procedure is supported by the server
            CheckVersion(clientVersion);

            // The INNER JOIN links each member row to its group through GroupId. Members of a
            // group whose name or SID does not match are dropped, and an unknown group gives an
            // empty result set rather than an error.
            string sql = Build(
                "SELECT",
                    List
                    (
                        GroupMembers.GroupId,
                        GroupMembers.UserName
                    ),
                "FROM", typeof(Tables.GroupMembers),
                "INNER JOIN", typeof(Tables.Groups),
                    "ON", Groups.Id, "=", GroupMembers.GroupId,
                    "WHERE", Groups.GroupName, "=", Variables.GroupName,
                    "AND", Groups.GroupSid, "=", Variables.GroupSid);

            using (SqlCommand command = CreateCommand(sql))
            {
                SqlTrace.Trace(command.Connection, "GroupMemberList:sql = {0}", sql);

                    // Only the two filter variables are bound, because the SELECT reads GroupId
                    // and UserName straight from the table.
                    command.Parameters.AddRange
                    (
                        SqlHelper.DefineReferenceTableColumn
                        (
                            SqlHelper.DefineReferenceTableColumn
                            (
                                Parameters(new Input(groupName, groupSid)),
                                Variables.GroupName, Groups.GroupName
                            ),
                            Variables.GroupSid, Groups.GroupSid
                        )
                    );

                    // The SELECT rows are streamed back to the caller as the procedure's result
                    // set; nothing is buffered in this method.
                    SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
		    [InputMapping(0)]
            public string GroupName;
		    [InputMapping(1)]
            public byte[] GroupSid;
            public Input(string groupName, byte[] groupSid)
            {
                GroupName = groupName;
                GroupSid = groupSid;
            }
        }

        /// <summary>
        /// Describes one result row. The ColumnMapping positions 1 and 2 tie GroupId and UserName
        /// to GroupMembers columns, in the same order as the SELECT list.
        /// </summary>
        public struct Output
        {
		    [ColumnMapping(typeof(Tables.GroupMembers), 1)]
            public long GroupId;
		    [ColumnMapping(typeof(Tables.GroupMembers), 2)]
            public string UserName;
        }
        public enum Variables
        {
		    [Variable(Direction.Input)]
			GroupName,
		    [Variable(Direction.Input)]
			GroupSid,
        }
    }

    public partial class GroupMemberAdd : GatewayStoredProcedure<GroupMemberAdd, GroupMemberAdd.Input, GroupMemberAdd.Output, GroupMemberAdd.Variables>
    {
        /// <summary>
        /// GroupMemberAdd is keyed by group id, not by name and SID, so callers must first resolve
        /// the id, for example from GroupMemberList output.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupMemberAdd")]
        public static void StoredProcedure(string clientVersion, long groupId, string username)
        {
            // Verify this version of the stored procedure is supported by the server
            CheckVersion(clientVersion);

            // The IF NOT EXISTS check and the INSERT go out as one batch. Calling this twice with
            // the same group id and user name leaves one row, because the second call finds the
            // row and skips the INSERT.
            string sql = Build(
                "IF NOT EXISTS ( SELECT",
                    GroupMembers.UserName,
                    "FROM", typeof(Tables.GroupMembers),
                    "WHERE",
                    GroupMembers.GroupId, "=", Variables.GroupId,
                    "AND",
                    GroupMembers.UserName, "=", Variables.UserName,
                ")",
                "BEGIN",
                    "INSERT INTO", typeof(Tables.GroupMembers), "(", List(GroupMembers.GroupId, GroupMembers.UserName),
                    ") VALUES (", List(Variables.GroupId, Variables.UserName), ")",
                "END"
            );

            using (SqlCommand command = CreateCommand( sql ) )
            {
                SqlTrace.Trace(command.Connection, "GroupMemberAdd:sql = {0}", sql);

                    // GroupId and UserName are bound to the matching GroupMembers columns. Both
                    // placeholders appear twice in the SQL, in the existence check and in the
                    // VALUES list.
                    command.Parameters.AddRange
                    (
                        SqlHelper.DefineReferenceTableColumn
                        (
                            SqlHelper.DefineReferenceTableColumn
                            (
                                Parameters(new Input(groupId, username)),
                                Variables.GroupId, GroupMembers.GroupId
                            ),
                            Variables.UserName, GroupMembers.UserName
                        )
                    );

                    // No result set is produced. The caller cannot tell from the output whether a
                    // row was inserted or already present.
                    SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
		    [InputMapping(0)]
            public long GroupId;
		    [InputMapping(1)]
            public string UserName;

            public Input(long groupId, string username)
            {
                GroupId = groupId;
                UserName = username;
            }
        }

        public enum Variables
        {
		    [Variable(Direction.Input)]
			GroupId,
		    [Variable(Direction.Input)]
			UserName,
        }
    }

    public partial class GroupMemberRemove : GatewayStoredProcedure<GroupMemberRemove, GroupMemberRemove.Input, GroupMemberRemove.Output, GroupMemberRemove.Variables>
    {
        /// <summary>
        /// Deletes either one member or every member of a group, depending on whether a user name
        /// is supplied.
        /// </summary>
        [Microsoft.SqlServer.Server.SqlProcedure(Name = "GroupMemberRemove")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, long groupId, string username)
        {
            // Verify this version of the stored procedure is supported by the server
            CheckVersion(clientVersion);

            // Without a user name, the statement matches every row of the group, so all members of
            // groupId are removed.
            string sql = Build(
                "DELETE FROM", typeof(Tables.GroupMembers),
                "WHERE", Variables.GroupId, "=", GroupMembers.GroupId
            );

            // A null or empty username keeps the group-wide DELETE. Any other value swaps in a
            // statement that also filters on UserName. For example, groupId 7 with "alice" removes
            // only alice's row from group 7.
            if (!String.IsNullOrEmpty(username))
            {
                sql = Build(
                    "DELETE FROM", typeof(Tables.GroupMembers),
                    "WHERE", Variables.GroupId, "=", GroupMembers.GroupId,
                    "AND", GroupMembers.UserName, "=", Variables.UserName
                );
            }

            using (SqlCommand command = CreateCommand(sql))
            {
                SqlTrace.Trace(command.Connection, "GroupMemberRemove:sql = {0}", sql);

                    // UserName is bound in both cases, even when the chosen SQL has no UserName
                    // placeholder.
                    command.Parameters.AddRange
                    (
                        SqlHelper.DefineReferenceTableColumn
                        (
                            SqlHelper.DefineReferenceTableColumn
                            (
                                Parameters(new Input(groupId, username)),
                                Variables.GroupId, GroupMembers.GroupId
                            ),
                            Variables.UserName, GroupMembers.UserName
                        )
                    );

                    SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Same layout as GroupMemberAdd.Input, but UserName may be null or empty here, which
        /// selects the delete of the whole group.
        /// </summary>
        public struct Input
        {
		    [InputMapping(0)]
            public long GroupId;
		    [InputMapping(1)]
            public string UserName;

            public Input(long groupId, string username)
            {
                GroupId = groupId;
                UserName = username;
            }
        }

        public enum Variables
        {
		    [Variable(Direction.Input)]
			GroupId,
		    [Variable(Direction.Input)]
			UserName,
        }
    }
}
