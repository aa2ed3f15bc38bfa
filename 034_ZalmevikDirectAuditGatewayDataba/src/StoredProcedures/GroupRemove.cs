using Microsoft.SqlServer.Server;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.GatewayDatabase.Views;
using System.Security.Cryptography.X509Certificates;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Implements the "GroupRemove" stored procedure.
    /// </summary>
    public class GroupRemove : GatewayStoredProcedure<GroupRemove, GroupRemove.Input, GroupRemove.Output, GroupRemove.Variables>
    {
        #region Stored Procedure

        /// <summary>
        /// Remove a group and return its id.
        /// </summary>
        [SqlProcedure(Name = "GroupRemove")]
        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string groupName, byte[] groupSid, out long groupId)
        {
            // The client version is checked before any SQL is built or run, so a caller it rejects
            // never reaches the tables.
            CheckVersion(clientVersion);

            // Both statements run as one batch: the SELECT fills the GroupId variable that the
            // DELETE then uses, so they must stay in this order.
            string s = Build(new object[] {
                // Lookup the id of the group.
                "SELECT", Variables.GroupId, "=", Groups.Id, "FROM", typeof(Groups), "WHERE", Variables.GroupName, "=", Groups.GroupName, "AND", Variables.GroupSid, "=", Groups.GroupSid,

                // Delete the group itself. 
                "DELETE FROM", typeof(Groups), "WHERE", Groups.Id, "=", Variables.GroupId });

            // The command is disposed at the end of the block, after the output value has been
            // read back.
            using (var cmd = Common.SqlClr.StoredProcedure.CreateCommand(s))
            {
                // Only the SQL text is traced; the name and SID go in as parameters and never
                // appear in the trace.
                SqlTrace.Trace(cmd.Connection, "GroupRemove:sql = {0}", s);

                // Input parameters.
                cmd.Parameters.AddRange(
                    Parameters(new Input(groupName, groupSid))
                        .DefineReferenceTableColumn(Variables.GroupName, Groups.GroupName)
                        .DefineReferenceTableColumn(Variables.GroupSid, Groups.GroupSid));

                // Execute command.
                SqlContext.Pipe.ExecuteAndSend(cmd);

                // Output parameters.
                groupId = 0;
                // If no group matches both name and SID, the SELECT assigns nothing and the DELETE
                // removes no rows, so groupId keeps its preset value of zero.
                cmd.GetValue<long>(Variables.GroupId, ref groupId);
            }
        }

        #endregion
        #region Structures

        /// <summary>
        /// This structure defines the procedure input parameters.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// The InputMapping index gives each field's position among the procedure parameters,
            /// after clientVersion: name first, then SID.
            /// </summary>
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
            /// The output sits at index 2, after the two inputs, to match the out parameter of the
            /// procedure.
            /// </summary>
            [OutputMapping(2, SqlDbType.BigInt)]
            public long GroupId;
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
            GroupId,
        }

        #endregion
    }
}
