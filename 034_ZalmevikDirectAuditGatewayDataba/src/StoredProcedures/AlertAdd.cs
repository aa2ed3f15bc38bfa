/*
 * Inserts one alert row for a caller allowed to manage alerts, then reports the new row's identity
 * and how many rows were inserted. The nested Input, Output and Variables types describe the
 * parameters to the generic base class. StoredProcedure checks the client version and the caller's
 * permission, builds an INSERT from Alert columns and Variables members, runs it through the SQL
 * pipe, and reads the two output variables back.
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
    public class AlertAdd : GatewayStoredProcedure<AlertAdd, AlertAdd.Input, AlertAdd.Output, AlertAdd.Variables>
    {
        /// <summary>
        /// Carries the eight caller values into Parameters; the InputMapping indices 0 to 7 follow
        /// the order of the matching Variables members.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public string Name;
            [InputMapping(1)]
            public string Query;
            [InputMapping(2)]
            public string Template;
            [InputMapping(3)]
            public byte Type;
            [InputMapping(4)]
            public string CreatedBy;
            [InputMapping(5)]
            public DateTime CreatedOn;
            [InputMapping(6)]
            public bool Enabled;
            [InputMapping(7)]
            public int EventID;

            public Input(string name, string query, string template, byte type, string createdBy, DateTime createdOn, bool enabled, int eventID)
            {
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
            /// The output indices continue from Input's, so 8 and 9 match the places of Id and
            /// Count at the end of Variables.
            /// </summary>
            [OutputMapping(8, SqlDbType.Int)]
            public int Id;
            [OutputMapping(9, SqlDbType.Int)]
            public int Count;
        }

        public enum Variables
        {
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
            Id,
            [Variable(Direction.Output)]
            Count
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, string name, string query, string template, byte type, string createdBy, DateTime createdOn, bool enabled, int eventID, out int id, out int count)
        {
            CheckVersion(clientVersion);

            // Permission is checked before any statement is built or run.
            if (!CanManageAlerts)
            {
                RaiseUnauthorizedException("You have no permission to execute AlertAdd stored procedure.");
            }

            // The statement text holds only column and variable names and never the caller's
            // values, which reach the server as parameters. The two List calls pair columns with
            // variables by position, so reordering one list without the other would store values
            // in the wrong columns. Count is captured first because a SET that assigns a variable
            // itself changes @@ROWCOUNT. SCOPE_IDENTITY is not affected by that SET and gives the
            // identity created by this INSERT in the current scope.
            string statement = Build(
                "INSERT INTO", typeof(Alert),
                "(",
                List(
                    Alert.Name,
                    Alert.Query,
                    Alert.Template,
                    Alert.Type,
                    Alert.CreatedBy,
                    Alert.CreatedOn,
                    Alert.Enabled,
                    Alert.EventID
                    ),
                ") VALUES (",
                List(
                    Variables.Name,
                    Variables.Query,
                    Variables.Template,
                    Variables.Type,
                    Variables.CreatedBy,
                    Variables.CreatedOn,
                    Variables.Enabled,
                    Variables.EventID
                    ),
                ")",
                "SET", Variables.Count, "=@@ROWCOUNT",
                "SET", Variables.Id, "=SCOPE_IDENTITY()"
                );

            using (SqlCommand cmd = CreateCommand(statement))
            {
                // Each DefineReferenceTableColumn call receives the result of the call inside it,
                // starting from the parameters made from Input. Each call pairs one Variables
                // member with its Alert column, from Name innermost to EventID outermost.
                cmd.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(
                        SqlHelper.DefineReferenceTableColumn(
                            SqlHelper.DefineReferenceTableColumn(
                                SqlHelper.DefineReferenceTableColumn(
                                    SqlHelper.DefineReferenceTableColumn(
                                        SqlHelper.DefineReferenceTableColumn(
                                            SqlHelper.DefineReferenceTableColumn(
                                                SqlHelper.DefineReferenceTableColumn(
                                                    Parameters(new Input(name, query, template, type, createdBy, createdOn, enabled, eventID))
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

                // The out parameters need a value before they are passed by ref; 0 is what the
                // caller gets if GetValue leaves a value unchanged.
                count = 0;
                id = 0;

                // After a single-row insert, Count reads 1 and Id holds the new row's identity.
                SqlHelper.GetValue(cmd, Variables.Count, ref count);
                SqlHelper.GetValue(cmd, Variables.Id, ref id);
            }
        }
    }
}
