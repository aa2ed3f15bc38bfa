/*
 * Four stored procedures work on the Groups table: one lists every group, one adds a group if it
 * is missing, one removes a group, and one reads a group's USN. GroupAdd, GroupRemove and
 * GroupGetUSN find a group by its name and SID pair. Each procedure first calls CheckVersion with
 * the client version. It then builds its SQL text with Build, mixing literal keywords with table
 * column and Variables enum tokens. It creates a command, traces the SQL, runs it through
 * SqlContext.Pipe.ExecuteAndSend, and, where there is an out parameter, reads the output variable
 * back with GetValue after execution.
 */
using System.Data.SqlClient;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public partial class GroupList : GatewayStoredProcedure<GroupList, GroupList.Input, GroupList.Output, GroupList.Variables>
    {
        /// <summary>
        /// Sends every row of the Groups table to the caller; the query has no WHERE or ORDER BY,
        /// so the row order is whatever the server returns.
        /// </summary>
        [SqlProcedure(Name = "GroupList")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            // Runs before any SQL is built or executed, so the version is checked before the table
            // is touched.
            CheckVersion(clientVersion);

            string sql = Build("SELECT", AllColumns, "FROM", typeof(Tables.Groups));
            using (SqlCommand command = CreateCommand(sql))
            {
                SqlTrace.Trace(command.Connection, "GroupList:sql = {0}", sql);
                // ExecuteAndSend runs the command and streams its result set straight to the
                // client, so no rows are held in this method.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// Describes one result row; each field is tied by index to a Groups column through
        /// ColumnMapping.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Groups), 0)]
            public long Id;
            [ColumnMapping(typeof(Groups), 1)]
            public string GroupName;
            [ColumnMapping(typeof(Groups), 2)]
            public byte[] GroupSid;
            [ColumnMapping(typeof(Groups), 3)]
            public string DomainController;
            [ColumnMapping(typeof(Groups), 4)]
            public long USN;
        }
        public struct Input { }
        public enum Variables { }
    }

    /// <summary>
    /// Adds a group keyed on its name and SID pair and returns its Id. If a row with the same name
    /// and SID already exists, nothing is inserted and its DomainController and USN are left
    /// unchanged. For example, two calls with the same name and SID but with usn 5 and then usn 9
    /// keep 5 and return the same Id both times.
    /// </summary>
    public class GroupAdd : GatewayStoredProcedure<GroupAdd, GroupAdd.Input, GroupAdd.Output, GroupAdd.Variables>
    {
        [SqlProcedure(Name = "GroupAdd")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
                                           string groupName,
                                           byte[] groupSid,
                                           string domainController,
                                           long usn,
                                           out long groupId)
        {
            CheckVersion(clientVersion);

            // The IF NOT EXISTS guard and the INSERT sit in one batch with the final SELECT. That
            // SELECT runs whether or not the insert happened, so the Id of the new or existing row
            // lands in the GroupId variable.
            string sql = Build("IF NOT EXISTS(SELECT",
                                Tables.Groups.GroupName,
                                "FROM",
                                typeof(Tables.Groups),
                                "WHERE",
                                Tables.Groups.GroupName,
                                "=",
                                Variables.GroupName,
                                "AND",
                                Tables.Groups.GroupSid,
                                "=",
                                Variables.GroupSid,
                                ")",
                                "BEGIN",
                                "INSERT INTO",
                                typeof(Tables.Groups),
                                "(",
                                    List(Tables.Groups.GroupName,
                                         Tables.Groups.GroupSid,
                                         Tables.Groups.DomainController,
                                         Tables.Groups.USNChanged),
                                ") VALUES (",
                                    List(Variables.GroupName,
                                            Variables.GroupSid,
                                            Variables.DomainController,
                                            Variables.USN),
                                    ")",
                                "END",
                                "SELECT",
                                Variables.GroupId,
                                "=",
                                Tables.Groups.Id,
                                "FROM",
                                typeof(Tables.Groups),
                                "WHERE",
                                Tables.Groups.GroupName,
                                "=",
                                Variables.GroupName,
                                "AND",
                                Tables.Groups.GroupSid,
                                "=",
                                Variables.GroupSid);
            using (SqlCommand command = CreateCommand(sql))
            {
                SqlTrace.Trace(command.Connection, "GroupAdd:sql = {0}", sql);

                // Parameters turns the Input struct into SQL parameters by its InputMapping
                // attributes. Each DefineReferenceTableColumn call links an input variable to the
                // Groups column it is compared with or stored in.
                command.Parameters.AddRange(Parameters(new Input(groupName, groupSid, domainController, usn)).DefineReferenceTableColumn(Variables.GroupName, Tables.Groups.GroupName).DefineReferenceTableColumn(Variables.GroupSid, Tables.Groups.GroupSid).DefineReferenceTableColumn(Variables.DomainController, Tables.Groups.DomainController).DefineReferenceTableColumn(Variables.USN, Tables.Groups.USNChanged));

                // Execute the sql query and send the results back through the pipe.
                SqlContext.Pipe.ExecuteAndSend(command);

                // An out parameter must be definitely assigned before it can be passed by ref, so
                // it starts at zero. GetValue then reads the GroupId output variable, which is
                // only filled once ExecuteAndSend has run the batch.
                groupId = default (long);
                command.GetValue(Variables.GroupId, ref groupId);
            }
        }

        public struct Input
        {
            [InputMapping((int) Variables.GroupName)]
            public string GroupName;
            [InputMapping((int) Variables.GroupSid)]
            public byte[] GroupSid;
            [InputMapping((int) Variables.DomainController)]
            public string DomainController;
            [InputMapping((int) Variables.USN)]
            public long USN;

            public Input(string groupName,
                         byte[] groupSid,
                         string domainController,
                         long usn)
            {
                GroupName = groupName;
                GroupSid = groupSid;
                DomainController = domainController;
                USN = usn;
            }
        }

        public struct Output
        {
            [OutputMapping((int) Variables.GroupId, System.Data.SqlDbType.BigInt)]
            public long GroupId;
        }

        /// <summary>
        /// The InputMapping and OutputMapping attributes refer to these numeric values, not to
        /// field order. USN is 2 and DomainController is 3 even though Input declares them in the
        /// other order.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            GroupName = 0,
            [Variable(Direction.Input)]
            GroupSid = 1,
            [Variable(Direction.Input)]
            USN = 2,
            [Variable(Direction.Input)]
            DomainController = 3,
            [Variable(Direction.Output)]
            GroupId = 4,
        }
    }

    /// <summary>
    /// Looks up the Id for the name and SID pair, deletes the rows with that Id, and returns the
    /// Id. If several rows share the name and SID, the assignment SELECT keeps only one of their
    /// Ids, so only rows with that Id are removed.
    /// </summary>
    public class GroupRemove : GatewayStoredProcedure<GroupRemove, GroupRemove.Input, GroupRemove.Output, GroupRemove.Variables>
    {
        [SqlProcedure(Name = "GroupRemove")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
                                           string groupName,
                                           byte[] groupSid,
                                           out long groupId)
        {
            CheckVersion(clientVersion);

            // The comparisons are written with the variable on the left, unlike the other
            // procedures; equality is symmetric, so the match is the same. A SELECT that assigns
            // to a variable returns no result set, so ExecuteAndSend sends no rows for this part.
            string sql = Build("SELECT",
                              Variables.GroupId,
                              "=",
                              Tables.Groups.Id,
                              "FROM",
                              typeof(Tables.Groups),
                              "WHERE",
                              Variables.GroupName,
                              "=",
                              Tables.Groups.GroupName,
                              "AND",
                              Variables.GroupSid,
                              "=",
                              Tables.Groups.GroupSid,
                              "DELETE FROM",
                              typeof(Tables.Groups),
                              "WHERE",
                              Tables.Groups.Id,
                              "=",
                              Variables.GroupId);
            using (SqlCommand command = CreateCommand(sql))
            {
                SqlTrace.Trace(command.Connection, "GroupRemove:sql = {0}", sql);

                command.Parameters.AddRange(Parameters(new Input(groupName, groupSid)).DefineReferenceTableColumn(Variables.GroupName, Tables.Groups.GroupName).DefineReferenceTableColumn(Variables.GroupSid, Tables.Groups.GroupSid));

                // Execute the sql query and send the results back through the pipe.
                SqlContext.Pipe.ExecuteAndSend(command);

                // Same reason as in GroupAdd: the out parameter needs a value before GetValue
                // takes it by ref.
                groupId = default (long);
                command.GetValue(Variables.GroupId, ref groupId);
            }
        }

        public struct Input
        {
            [InputMapping((int) Variables.GroupName)]
            public string GroupName;
            [InputMapping((int) Variables.GroupSid)]
            public byte[] GroupSid;

            public Input(string groupName,
                         byte[] groupSid)
            {
                GroupName = groupName;
                GroupSid = groupSid;
            }
        }

        public struct Output
        {
            [OutputMapping((int) Variables.GroupId, System.Data.SqlDbType.BigInt)]
            public long GroupId;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            GroupName = 0,
            [Variable(Direction.Input)]
            GroupSid = 1,
            [Variable(Direction.Output)]
            GroupId = 2,
        }
    }

    /// <summary>
    /// Reads the USNChanged value of the group with the given name and SID into the usn out
    /// parameter.
    /// </summary>
    public class GroupGetUSN : GatewayStoredProcedure<GroupGetUSN, GroupGetUSN.Input, GroupGetUSN.Output, GroupGetUSN.Variables>
    {
        [SqlProcedure(Name = "GroupGetUSN")]
        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion,
                                           string groupName,
                                           byte[] groupSid,
                                           out long usn)
        {
            CheckVersion(clientVersion);

            // Assigned up front so the out parameter has a value before it is passed by ref to
            // GetValue after execution.
            usn = 0;

            // The SELECT only assigns the USN variable and produces no result set, so the caller
            // gets the value through the out parameter rather than through the pipe.
            string sql = Build("SELECT",
                               Variables.USN,
                               "=",
                               Tables.Groups.USNChanged,
                               "FROM",
                               typeof(Tables.Groups),
                               "WHERE",
                               Tables.Groups.GroupName,
                               "=",
                               Variables.GroupName,
                               "AND",
                               Tables.Groups.GroupSid,
                               "=",
                               Variables.GroupSid);
            using (SqlCommand command = CreateCommand(sql))
            {
                SqlTrace.Trace(command.Connection, "GroupGetUSN:sql = {0}", sql);

                command.Parameters.AddRange(Parameters(new Input(groupName, groupSid)).DefineReferenceTableColumn(Variables.GroupName, Tables.Groups.GroupName).DefineReferenceTableColumn(Variables.GroupSid, Tables.Groups.GroupSid));

                // Execute the sql query and send the results back through the pipe.
                SqlContext.Pipe.ExecuteAndSend(command);

                command.GetValue(Variables.USN, ref usn);
            }
        }

        public struct Input
        {
            [InputMapping((int) Variables.GroupName)]
            public string GroupName;
            [InputMapping((int) Variables.GroupSid)]
            public byte[] GroupSid;

            public Input(string groupName,
                         byte[] groupSid)
            {
                GroupName = groupName;
                GroupSid = groupSid;
            }
        }

        /// <summary>
        /// The USN output is declared as BigInt, which matches the long field and the BIGINT-sized
        /// USNChanged value it receives.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int) Variables.USN, System.Data.SqlDbType.BigInt)]
            public long USN;
        }

        /// <summary>
        /// Only USN is an output variable; GetValue reads it by this enum value after the command
        /// has run.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            GroupName = 0,
            [Variable(Direction.Input)]
            GroupSid = 1,
            [Variable(Direction.Output)]
            USN = 2,
        }
    }
}
