using System;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Alert = Zalmevik.DirectAudit.GatewayDatabase.Tables.Alert;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Reads one alert by id into output parameters. Count tells the caller whether the alert
    /// was found.
    /// </summary>
    public class AlertGet :
        GatewayStoredProcedure<AlertGet, AlertGet.Input, AlertGet.Output, AlertGet.Variables>
    {
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, int id, out string name, out string query, out string template, out byte type, out string createdBy, out DateTime createdOn, out bool enabled, out int eventID, out int count)
        {
            CheckVersion(clientVersion);
            count = 0;
            name = string.Empty;
            query = string.Empty;
            template = string.Empty;
            type = 0;
            createdBy = string.Empty;
            createdOn = DateTime.MinValue;
            enabled = false;
            eventID = 0;

            var procSetupSql = Build(
                "SELECT",
                List(
                    ToSql(Variables.Name, "=", Alert.Name),
                    ToSql(Variables.Query, "=", Alert.Query),
                    ToSql(Variables.Template, "=", Alert.Template),
                    ToSql(Variables.Type, "=", Alert.Type),
                    ToSql(Variables.CreatedBy, "=", Alert.CreatedBy),
                    ToSql(Variables.CreatedOn, "=", Alert.CreatedOn),
                    ToSql(Variables.Enabled, "=", Alert.Enabled),
                    ToSql(Variables.EventID, "=", Alert.EventID)
                    ),
                "FROM", typeof(Alert),
                "WHERE", Alert.Id, "=", Variables.Id,
                "SET", Variables.Count, "=@@ROWCOUNT");

            using (var procedure = CreateCommand(procSetupSql))
            {
                procedure.Parameters.AddRange(Parameters(new Input(id)));
                SqlContext.Pipe.ExecuteAndSend(procedure);
                procedure.GetValue(Variables.Count, ref count);

                if (count == 1)
                {
                    procedure.GetValue(Variables.Name, ref name);
                    procedure.GetValue(Variables.Query, ref query);
                    procedure.GetValue(Variables.Template, ref template);
                    procedure.GetValue(Variables.Type, ref type);
                    procedure.GetValue(Variables.CreatedBy, ref createdBy);
                    procedure.GetValue(Variables.CreatedOn, ref createdOn);
                    procedure.GetValue(Variables.Enabled, ref enabled);
                    procedure.GetValue(Variables.EventID, ref eventID);
                }
            }
        }

        public struct Input
        {
            [InputMapping(0)] public int Id;

            public Input(int id)
            {
                Id = id;
            }
        }

        public struct Output
        {
            [OutputMapping(1, SqlDbType.NVarChar, 128)] public string Name;
            [OutputMapping(2, SqlDbType.NVarChar, -1)] public string Query;
            [OutputMapping(3, SqlDbType.NVarChar, -1)] public string Template;
            [OutputMapping(4, SqlDbType.TinyInt)] public byte Type;
            [OutputMapping(5, SqlDbType.NVarChar, 255)] public string CreatedBy;
            [OutputMapping(6, SqlDbType.DateTime)] public DateTime CreatedOn;
            [OutputMapping(7, SqlDbType.Bit)] public bool Enabled;
            [OutputMapping(8, SqlDbType.Int)] public int EventID;
            [OutputMapping(9, SqlDbType.Int)] public int Count;
        }

        public enum Variables
        {
            [Variable(Direction.Input)] Id,
            [Variable(Direction.Output)] Name,
            [Variable(Direction.Output)] Query,
            [Variable(Direction.Output)] Template,
            [Variable(Direction.Output)] Type,
            [Variable(Direction.Output)] CreatedBy,
            [Variable(Direction.Output)] CreatedOn,
            [Variable(Direction.Output)] Enabled,
            [Variable(Direction.Output)] EventID,
            [Variable(Direction.Output)] Count
        }
    }
}
