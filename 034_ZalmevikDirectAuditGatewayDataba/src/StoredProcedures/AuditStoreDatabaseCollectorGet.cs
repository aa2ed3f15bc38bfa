#pragma warning disable 1591

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Security.Principal;

    using Zalmevik.DirectAudit.Common.SqlClr;

    /// <summary>
    /// The class is marked obsolete, so code that still references it builds with a warning. The
    /// V2_1 class in this document runs a separate procedure that also returns collector and
    /// database version strings.
    /// </summary>
    [Obsolete("19.42.0.0")]
    public class AuditStoreDatabaseCollectorGet:GatewayStoredProcedure<AuditStoreDatabaseCollectorGet, AuditStoreDatabaseCollectorGet.Input, AuditStoreDatabaseCollectorGet.Output, AuditStoreDatabaseCollectorGet.Variables>
    {
        /// <summary>
        /// Holds the inbound values in InputMapping order: 0 for DatabaseId and 1 for CollectorSid.
        /// These are the same ordinals the two members have in Variables.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Int32 DatabaseId;

            [InputMapping(1)]
            public Byte[] CollectorSid;

            public Input(Int32 databaseId, Byte[] collectorSid)
            {
                this.DatabaseId = databaseId;
                this.CollectorSid = collectorSid;
            }
        }

        /// <summary>
        /// Each field's mapping number is the ordinal of a Variables member, so CollectorName maps
        /// to 2 and Count maps to 11. The SQL type and width given here match the parameters that
        /// StoredProcedure builds.
        /// </summary>
        public struct Output
        {
            [OutputMapping((int)Variables.CollectorName, System.Data.SqlDbType.NVarChar,255)]
            public String CollectorName;

            [OutputMapping((int)Variables.IPAddress, System.Data.SqlDbType.NVarChar,30)]
            public String IPAddress;

            [OutputMapping((int)Variables.PortNumber, System.Data.SqlDbType.Int)]
            public Int32 PortNumber;

            [OutputMapping((int)Variables.UpdateInterval, System.Data.SqlDbType.Int)]
            public int UpdateInterval;

            [OutputMapping((int)Variables.StartupTime, System.Data.SqlDbType.DateTime)]
            public DateTime StartupTime;

            [OutputMapping((int)Variables.LastUpdateTime, System.Data.SqlDbType.DateTime)]
            public DateTime LastUpdateTime;

            [OutputMapping((int)Variables.CurrentTime, System.Data.SqlDbType.DateTime)]
            public DateTime CurrentTime;

            /// <summary>
            /// The field is typed CollectorState, while StoredProcedure returns a plain byte for
            /// the same TinyInt slot.
            /// </summary>
            [OutputMapping((int)Variables.State, System.Data.SqlDbType.TinyInt)]
            public CollectorState State;

            [OutputMapping((int)Variables.StateDescription, System.Data.SqlDbType.NVarChar,255)]
            public String StateDescription;

            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// Member order sets the numbers that the Output mappings and the SqlHelper.GetValue calls
        /// pass. Inserting or moving a member shifts every later ordinal, and with it every mapping
        /// that casts from it.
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
            Count,
        }

        /// <summary>
        /// clientVersion is the first argument but has no Variables slot. It goes straight to
        /// CheckVersion before any default is set or any connection is opened.
        /// </summary>
        [StoredProcedure(ExecuteBy = "user", ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion,
            Int32 databaseId,
            Byte[] collectorSid,
            out string name,
            out string ipAddress,
            out Int32 portNumber,
            out Int32 updateInterval,
            out DateTime StartupTime,
            out DateTime lastUpdateTime,
            out DateTime currentTime,
            out byte state,
            out string stateDescription,
            out Int32 count)
        {
            AuditStoreDatabaseCollectorGet.CheckVersion(clientVersion);
            // Every out parameter is assigned up front because C# requires all of them to be
            // assigned before a normal return. That includes the path where the catch block's
            // RaiseError call returns and the path where count comes back zero. Callers receive
            // these defaults in either case.
            count = 0;
            name = String.Empty;
            ipAddress = String.Empty;
            portNumber = 0;
            updateInterval = 0;
            // SqlDateTime.MinValue is the earliest value a SQL datetime can hold, while
            // DateTime.MinValue lies outside that range. This default can therefore travel back
            // through a DateTime column without overflowing.
            StartupTime = SqlDateTime.MinValue.Value;
            lastUpdateTime = SqlDateTime.MinValue.Value;
            currentTime = SqlDateTime.MinValue.Value;
            state = 0;
            stateDescription = "";
            string connectionString;
            
            try
            {
                // databaseId only selects which database to connect to and is never added to the
                // command. The procedure therefore receives the collector SID as its only input.
                connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                // The nested using blocks dispose the command and the connection even when an
                // exception leaves the method early.
                using (SqlConnection gmcon = new SqlConnection(connectionString))
                {
                    gmcon.Open();
                    using (SqlCommand lccmd = CreateCommand(gmcon, "CollectorGet", true))
                    {
                        // The SID parameter is created without an explicit SqlDbType, so SqlClient
                        // infers the type from the byte array.
                        lccmd.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));

                        SqlParameter collectorNameParameter = new SqlParameter("@CollectorName", System.Data.SqlDbType.NVarChar, 255);
                        collectorNameParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(collectorNameParameter);

                        // This output parameter is 30 characters wide, matching the Output mapping.
                        SqlParameter ipAddressParameter = new SqlParameter("@IPAddress", System.Data.SqlDbType.NVarChar, 30);
                        ipAddressParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(ipAddressParameter);

                        SqlParameter portNumberParameter = new SqlParameter("@PortNumber", System.Data.SqlDbType.Int);
                        portNumberParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(portNumberParameter);

                        SqlParameter updateIntervalParameter = new SqlParameter("@UpdateInterval", System.Data.SqlDbType.Int);
                        updateIntervalParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(updateIntervalParameter);

                        SqlParameter startupTimeParameter = new SqlParameter("@StartupTime", System.Data.SqlDbType.DateTime);
                        startupTimeParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(startupTimeParameter);

                        SqlParameter lastUpdateTimeParameter = new SqlParameter("@LastUpdateTime", System.Data.SqlDbType.DateTime);
                        lastUpdateTimeParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(lastUpdateTimeParameter);

                        SqlParameter currentTimeParameter = new SqlParameter("@CurrentTime", System.Data.SqlDbType.DateTime);
                        currentTimeParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(currentTimeParameter);

                        SqlParameter collectorStateParameter = new SqlParameter("@State", System.Data.SqlDbType.TinyInt);
                        collectorStateParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(collectorStateParameter);

                        SqlParameter stateDescriptionParameter = new SqlParameter("@StateDescription", System.Data.SqlDbType.NVarChar, 255);
                        stateDescriptionParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(stateDescriptionParameter);

                        SqlParameter countParameter = new SqlParameter("@Count", System.Data.SqlDbType.Int);
                        countParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(countParameter);

                        // No result rows are read. Every value comes back through the output
                        // parameters once the call completes.
                        lccmd.ExecuteNonQuery();

                        // Count is read before anything else because its value decides whether the
                        // other outputs are copied at all.
                        SqlHelper.GetValue(lccmd, Variables.Count, ref count);

                        // With a count of 0 or less, the remaining outputs keep the defaults set
                        // above. For example, name stays "", portNumber stays 0, and all three
                        // times stay at the SQL minimum.
                        if (count > 0)
                        {
                            SqlHelper.GetValue(lccmd, Variables.CollectorName, ref name);
                            SqlHelper.GetValue(lccmd, Variables.IPAddress, ref ipAddress);
                            SqlHelper.GetValue(lccmd, Variables.PortNumber, ref portNumber);
                            SqlHelper.GetValue(lccmd, Variables.UpdateInterval, ref updateInterval);
                            SqlHelper.GetValue(lccmd, Variables.StartupTime, ref StartupTime);
                            SqlHelper.GetValue(lccmd, Variables.LastUpdateTime, ref lastUpdateTime);
                            SqlHelper.GetValue(lccmd, Variables.CurrentTime, ref currentTime);
                            SqlHelper.GetValue(lccmd, Variables.State, ref state);
                            SqlHelper.GetValue(lccmd, Variables.StateDescription, ref stateDescription);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException is caught and handed to RaiseError. Any other exception type
                // leaves the method without passing through here.
                AuditStoreDatabaseCollectorGet.RaiseError(ex);
            }
        }
    }
}

#pragma warning restore 1591
