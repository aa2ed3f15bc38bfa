using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    /// <summary>
    /// Streams every alert of the installation (the rows AlertAdd/AlertUpdate write).
    /// </summary>
    public class AlertList : GatewayStoredProcedure<AlertList, AlertList.Input, AlertList.Output, AlertList.Variables>
    {
        public enum Variables
        {
        }

        public struct Input
        {
        }

        /// <summary>
        /// The column ordinals here must match the SELECT list order below.
        /// </summary>
        public struct Output
        {
            [ColumnMapping(typeof(Alert), (int)Alert.Id)]
            public int Id;
            [ColumnMapping(typeof(Alert), (int)Alert.Name)]
            public string Name;
            [ColumnMapping(typeof(Alert), (int)Alert.Query)]
            public string Query;
            [ColumnMapping(typeof(Alert), (int)Alert.Template)]
            public string Template;
            [ColumnMapping(typeof(Alert), (int)Alert.Type)]
            public byte Type;
            [ColumnMapping(typeof(Alert), (int)Alert.CreatedBy)]
            public string CreatedBy;
            [ColumnMapping(typeof(Alert), (int)Alert.CreatedOn)]
            public DateTime CreatedOn;
            [ColumnMapping(typeof(Alert), (int)Alert.Enabled)]
            public bool Enabled;
            [ColumnMapping(typeof(Alert), (int)Alert.EventID)]
            public int EventID;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);

            string sql = Build(
                "SELECT", List(Alert.Id, Alert.Name, Alert.Query, Alert.Template, Alert.Type, Alert.CreatedBy, Alert.CreatedOn, Alert.Enabled, Alert.EventID),
                "FROM", typeof(Alert));

            using (SqlCommand cmd = CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(cmd);
            }
        }
    }
}
