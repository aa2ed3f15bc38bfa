/*
 * Fetches one collector's details from the audit store database chosen by databaseId through the
 * CollectorGetV2_1 procedure, returning them as out parameters rather than as rows. After the
 * version check, every out parameter is set to a default. Then the command is built, the collector
 * SID and twelve output parameters are added, and the procedure runs with ExecuteNonQuery. Count
 * is read before anything else, and only a positive Count leads to reading the remaining values.
 * The Variables enum positions match the mapping indices in Input and Output, from DatabaseId at 0
 * to Count at 13.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Types;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseCollectorGetV2_1 : GatewayStoredProcedure<AuditStoreDatabaseCollectorGetV2_1, AuditStoreDatabaseCollectorGetV2_1.Input, AuditStoreDatabaseCollectorGetV2_1.Output, AuditStoreDatabaseCollectorGetV2_1.Variables>
    {
        #region SQL CLR Stored Procedure Implementation

        [StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, int databaseId, byte[] collectorSid,
            out string name, out string ipAddress, out Int32 portNumber, out Int32 updateInterval, 
            out DateTime StartupTime, out DateTime lastUpdateTime, 
            out DateTime currentTime, out byte state, 
            out string stateDescription, out string collectorVersion, out string auditStoreDBVersion, 
            out Int32 count)
        {
            // Outside the try, so an exception here leaves before any out parameter is set and
            // before a connection is opened.
            CheckVersion(clientVersion);
            
            // Initial out parameters
            count = 0;
            // These defaults, with count at 0, are what the caller gets when Count comes back
            // zero, and they are the values held if a SqlException reaches RaiseError; C# also
            // requires each out parameter to be assigned before any return.
            name = string.Empty;
            ipAddress = string.Empty;
            portNumber = 0;
            updateInterval = 0;
            // SqlDateTime.MinValue is the earliest value SQL datetime can hold, so the default
            // stays inside the range of the DateTime output parameters, which DateTime.MinValue
            // would not.
            StartupTime = SqlDateTime.MinValue.Value;
            lastUpdateTime = SqlDateTime.MinValue.Value;
            currentTime = SqlDateTime.MinValue.Value;
            state = 0;
            stateDescription = "";
            collectorVersion = "";
            auditStoreDBVersion = "";

            try
            {
                string ConnectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection Connection = new SqlConnection(ConnectionString))
                {
                    Connection.Open();

                    using (SqlCommand Command = StoredProcedure<AuditStoreDatabaseCollectorGetV2_1, Input, Output, Variables>.CreateCommand(Connection, "CollectorGetV2_1", true))
                    {
                        Command.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));
                        // Types and sizes here repeat the OutputMapping attributes on Output
                        // (NVarChar 255 for names, descriptions and versions, 30 for the address);
                        // a change to one side must be made to the other, and each name must match
                        // a parameter of the procedure.
                        Command.Parameters.Add(new SqlParameter("@CollectorName", SqlDbType.NVarChar, 255) { Direction = ParameterDirection.Output });
                        Command.Parameters.Add(new SqlParameter("@IPAddress", SqlDbType.NVarChar, 30) { Direction = ParameterDirection.Output });
                        Command.Parameters.Add(new SqlParameter("@PortNumber", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        Command.Parameters.Add(new SqlParameter("@UpdateInterval", SqlDbType.Int) { Direction = ParameterDirection.Output });
                        Command.Parameters.Add(new SqlParameter("@StartupTime", SqlDbType.DateTime) { Direction = ParameterDirection.Output });
                        Command.Parameters.Add(new SqlParameter("@LastUpdateTime", SqlDbType.DateTime) { Direction = ParameterDirection.Output });
                        Command.Parameters.Add(new SqlParameter("@CurrentTime", SqlDbType.DateTime) { Direction = ParameterDirection.Output });
                        // @State is a TinyInt read into the byte out parameter, while the Output
                        // struct types the same value as CollectorState.
                        Command.Parameters.Add(new SqlParameter("@State", SqlDbType.TinyInt) { Direction = ParameterDirection.Output });
                        Command.Parameters.Add(new SqlParameter("@StateDescription", SqlDbType.NVarChar, 255) { Direction = ParameterDirection.Output });
                        Command.Parameters.Add(new SqlParameter("@CollectorVersion", SqlDbType.NVarChar, 255) { Direction = ParameterDirection.Output });
                        Command.Parameters.Add(new SqlParameter("@AuditStoreDBVersion", SqlDbType.NVarChar, 255) { Direction = ParameterDirection.Output });
                        Command.Parameters.Add(new SqlParameter("@Count", SqlDbType.Int) { Direction = ParameterDirection.Output });

                        // ExecuteNonQuery is used instead of Execute because the values come back
                        // in output parameters, which are filled once the call returns, not in a
                        // result set.
                        Command.ExecuteNonQuery();

                        Command.GetValue<Int32>(Variables.Count, ref count);
                        // A Count of 0 or below leaves every other out parameter at its default,
                        // for example name stays empty and the three times stay at
                        // SqlDateTime.MinValue.
                        if (count > 0)
                        {
                            // Each GetValue picks the output by its Variables member and writes
                            // into the matching out parameter through ref.
                            Command.GetValue(Variables.CollectorName, ref name);
                            Command.GetValue(Variables.IPAddress, ref ipAddress);
                            Command.GetValue(Variables.PortNumber, ref portNumber);
                            Command.GetValue(Variables.UpdateInterval, ref updateInterval);
                            Command.GetValue(Variables.StartupTime, ref StartupTime);
                            Command.GetValue(Variables.LastUpdateTime, ref lastUpdateTime);
                            Command.GetValue(Variables.CurrentTime, ref currentTime);
                            Command.GetValue(Variables.State, ref state);
                            Command.GetValue(Variables.StateDescription, ref stateDescription);
                            Command.GetValue(Variables.CollectorVersion, ref collectorVersion);
                            Command.GetValue(Variables.AuditStoreDBVersion, ref auditStoreDBVersion);
                        }
                    }
                }
            }
            catch (SqlException exception)
            {
                // Only SqlException reaches RaiseError; other exception types propagate with the
                // out parameters already holding their defaults.
                RaiseError(exception);
            }
        }
        #endregion
        /// <summary>
        /// Members are listed in mapping order: the input indices 0 and 1 and the output indices 2
        /// through 13 on Input and Output follow their positions here, so a member inserted here
        /// shifts the positions after it out of step with those fixed indices.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            DatabaseId,
            [Variable(Direction.Input)]
            CollectorSid,
            [Variable(Direction.Output)]
            CollectorName,
            [Variable(Direction.Output)]
            IPAddress,
            [Variable(Direction.Output)]
            PortNumber,
            [Variable(Direction.Output)]
            UpdateInterval,
            [Variable(Direction.Output)]
            StartupTime,
            [Variable(Direction.Output)]
            LastUpdateTime,
            [Variable(Direction.Output)]
            CurrentTime,
            [Variable(Direction.Output)]
            State,
            [Variable(Direction.Output)]
            StateDescription, 
            [Variable(Direction.Output)]
            CollectorVersion, 
            [Variable(Direction.Output)]
            AuditStoreDBVersion,
            [Variable(Direction.Output)]
            Count,
        }

        public struct Input
        {
            [InputMapping(0)]
            public Int32 DatabaseId;

            [InputMapping(1)]
            public byte[] CollectorSid;

            public Input(Int32 databaseId, byte[] collectorSid)
            {
                DatabaseId = databaseId;
                CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.NVarChar, 255)]
            public string CollectorName;
            [OutputMapping(3, SqlDbType.NVarChar, 30)]
            public string IPAddress;
            [OutputMapping(4, SqlDbType.Int)]
            public Int32 PortNumber;
            [OutputMapping(5, SqlDbType.Int)]
            public Int32 UpdateInterval;
            [OutputMapping(6, SqlDbType.DateTime)]
            public DateTime StartupTime;
            [OutputMapping(7, SqlDbType.DateTime)]
            public DateTime LastUpdateTime;
            [OutputMapping(8, SqlDbType.DateTime)]
            public DateTime CurrentTime;
            [OutputMapping(9, SqlDbType.TinyInt)]
            public CollectorState State;
            [OutputMapping(10, SqlDbType.NVarChar, 255)]
            public string StateDescription;
            [OutputMapping(11, SqlDbType.NVarChar, 255)]
            public string CollectorVersion;
            [OutputMapping(12, SqlDbType.NVarChar, 255)]
            public string AuditStoreDBVersion;
            [OutputMapping(13, SqlDbType.Int)]
            public Int32 Count;
        }
    }
}
