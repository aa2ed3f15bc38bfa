/*
 * Overwrites every stored column of one alert, chosen by id, for a caller allowed to manage
 * alerts, and returns how many rows changed. The Input, Output and Variables types describe the
 * parameters to the generic base class. StoredProcedure checks the version and permission, then
 * builds an UPDATE whose SET list pairs each Alert column with its variable. It binds the caller's
 * values as parameters, runs the command through the SQL pipe and reads Count back.
 */
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Data.SqlClient;
using System.Data;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AlertUpdate : GatewayStoredProcedure<AlertUpdate, AlertUpdate.Input, AlertUpdate.Output, AlertUpdate.Variables>
    {
        /// <summary>
        /// Id at index 0 only selects the row; the eight column values follow at indices 1 to 8,
        /// matching the Variables order.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public int Id;
            [InputMapping(1)]
            public string Name;
            [InputMapping(2)]
            public string Query;
            [InputMapping(3)]
            public string Template;
            [InputMapping(4)]
            public byte Type;
            [InputMapping(5)]
            public string CreatedBy;
            [InputMapping(6)]
            public DateTime CreatedOn;
            [InputMapping(7)]
            public bool Enabled;
            [InputMapping(8)]
            public int EventID;

            public Input(int id, string name, string query, string template, byte type, string createdBy, DateTime createdOn, bool enabled, int eventID)
            {
                Id = id;
                Name = name;
                Query = query;
                Template = template;
                Type = type;
                CreatedBy = createdBy;
                CreatedOn = createdOn;
                Enabled = enabled;
                EventID = eventID;
            }
        }

        public struct Output
        {
            /// <summary>
            /// Index 9 follows the last input and matches the place of Count at the end of
            /// Variables.
            /// </summary>
            [OutputMapping(9, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            Id,
            [Variable(Direction.Input)]
            Name,
            [Variable(Direction.Input)]
            Query,
            [Variable(Direction.Input)]
            Template,
            [Variable(Direction.Input)]
            Type,
            [Variable(Direction.Input)]
            CreatedBy,
            [Variable(Direction.Input)]
            CreatedOn,
            [Variable(Direction.Input)]
            Enabled,
            [Variable(Direction.Input)]
            EventID,
            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int id, string name, string query, string template, byte type, string createdBy, DateTime createdOn, bool enabled, int eventID, out int count)
        {
            CheckVersion(clientVersion);

            if (!CanManageAlerts)
            {
                RaiseUnauthorizedException("You have no permission to execute AlertUpdate stored procedure.");
            }

            // Each ToSql piece pairs a column with its own variable, so unlike the INSERT in
            // AlertAdd there is no positional pairing between two lists. CreatedBy and CreatedOn
            // are overwritten too, so callers must send the stored values to keep them. Count is
            // taken from @@ROWCOUNT directly after the UPDATE and is 0 when no alert has that id.
            string statement = Build(
                "UPDATE", typeof(Alert),
                "SET", List(
                    ToSql(Alert.Name, "=", Variables.Name),
                    ToSql(Alert.Query, "=", Variables.Query),
                    ToSql(Alert.Template, "=", Variables.Template),
                    ToSql(Alert.Type, "=", Variables.Type),
                    ToSql(Alert.CreatedBy, "=", Variables.CreatedBy),
                    ToSql(Alert.CreatedOn, "=", Variables.CreatedOn),
                    ToSql(Alert.Enabled, "=", Variables.Enabled),
                    ToSql(Alert.EventID, "=", Variables.EventID)
                    ),
                "WHERE", Alert.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (SqlCommand cmd = CreateCommand(statement))
            {
                // The nested DefineReferenceTableColumn calls cover the eight column-bound
                // variables, each call wrapping the result of the one inside it. Id is only
                // compared with Alert.Id in the WHERE clause and gets no such call.
                cmd.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(
                        SqlHelper.DefineReferenceTableColumn(
                            SqlHelper.DefineReferenceTableColumn(
                                SqlHelper.DefineReferenceTableColumn(
                                    SqlHelper.DefineReferenceTableColumn(
                                        SqlHelper.DefineReferenceTableColumn(
                                            SqlHelper.DefineReferenceTableColumn(
                                                SqlHelper.DefineReferenceTableColumn(
                                                    Parameters(new Input(id, name, query, template, type, createdBy, createdOn, enabled, eventID))
                                                    , Variables.Name, Alert.Name)
                                                , Variables.Query, Alert.Query)
                                            , Variables.Template, Alert.Template)
                                        , Variables.Type, Alert.Type)
                                    , Variables.CreatedBy, Alert.CreatedBy)
                                , Variables.CreatedOn, Alert.CreatedOn)
                            , Variables.Enabled, Alert.Enabled)
                        , Variables.EventID, Alert.EventID)
                );

                SqlContext.Pipe.ExecuteAndSend(cmd);

                // count needs a value before the by-ref call; 0 remains if GetValue leaves it
                // unchanged.
                count = 0;

                SqlHelper.GetValue(cmd, Variables.Count, ref count);
            }
        }
    }
}
