/*
 * Adds a group to the Groups table unless a row with the same name and SID already exists, and
 * returns the group's Id in both cases. One batch does the existence test, the conditional insert
 * and a final SELECT that assigns the Id to an output variable. The four input values are bound as
 * parameters, each paired with the Groups column it is compared with or written to.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Stored procedure GroupAdd
    /// 
    /// Description: Add a row in table Groups
    /// </summary>
    public class GroupAdd : GatewayStoredProcedure<GroupAdd, GroupAdd.Input, GroupAdd.Output, GroupAdd.Variables>
    {
        public struct Input
        {
            [InputMapping(0)]
            public string GroupName;
            [InputMapping(1)]
            public Byte[] GroupSid;
            /// <summary>
            /// The mapping numbers follow the order of the Variables enum rather than the field
            /// order, so DomainController is 3 and USN is 2, matching their enum positions.
            /// </summary>
            [InputMapping(3)]
            public string DomainController;
            [InputMapping(2)]
            public Int64 USN;

            public Input(string groupName, Byte[] groupSid, string domainController, long usn)
            {
                GroupName = groupName;
                GroupSid = groupSid;
                DomainController = domainController;
                USN = usn;
            }
        }

        public struct Output
        {
            [OutputMapping(4, SqlDbType.BigInt)]
            public Int64 GroupId;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            GroupName,
            [Variable(Direction.Input)]
            GroupSid,
            [Variable(Direction.Input)]
            USN,
            [Variable(Direction.Input)]
            DomainController,
            [Variable(Direction.Output)]
            GroupId
        }

        [SqlProcedure(Name = "GroupAdd")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
                                                      string groupName,
                                                      Byte[] groupSid,
                                                      string domainController,
                                                      Int64 usn,
                                                      out Int64 groupId)
        {
            CheckVersion(clientVersion);

            // A match needs both the name and the SID, so a group with the same name but a
            // different SID gets its own row. USN is written into the USNChanged column. When the
            // row already exists, DomainController and USNChanged are left as they were, and the
            // SELECT returns the existing Id.
            string sql = Build(
                "IF NOT EXISTS(SELECT", Groups.GroupName,
                "FROM", typeof(Groups),
                "WHERE", Groups.GroupName, "=", Variables.GroupName,
                "AND", Groups.GroupSid, "=", Variables.GroupSid,
                ")",
                "BEGIN",
                "INSERT INTO", typeof(Groups), "(",List(Groups.GroupName,
                                                 Groups.GroupSid,
                                                 Groups.DomainController,
                                                 Groups.USNChanged),
                                          ") VALUES (", List(Variables.GroupName,
                                                                Variables.GroupSid,
                                                                Variables.DomainController,
                                                                Variables.USN),
                                          ")",
                "END",
                "SELECT", Variables.GroupId, "=", Groups.Id, "FROM", typeof(Groups), "WHERE", Groups.GroupName, "=", Variables.GroupName, "AND",
                Groups.GroupSid, "=", Variables.GroupSid);

            using (SqlCommand command = CreateCommand(sql))
            {
                SqlTrace.Trace(command.Connection, "GroupAdd:sql = {0}", sql);

                // The nested DefineReferenceTableColumn calls, innermost first, pair GroupName,
                // GroupSid and DomainController with their own columns, then USN with USNChanged.
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(SqlHelper.DefineReferenceTableColumn(Parameters(new Input(groupName, groupSid, domainController, usn)),
                    Variables.GroupName, Groups.GroupName),
                    Variables.GroupSid, Groups.GroupSid),
                    Variables.DomainController, Groups.DomainController),
                    Variables.USN, Groups.USNChanged));

                SqlContext.Pipe.ExecuteAndSend(command);

                groupId = 0;

                // This reads the Id chosen by the final SELECT, whether the row was just inserted
                // or already existed.
                SqlHelper.GetValue(command, Variables.GroupId, ref groupId);
            }
        }
    }
}
