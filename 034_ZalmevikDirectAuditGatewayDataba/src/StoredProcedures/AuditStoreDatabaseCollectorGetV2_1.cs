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
    /// This is the non-obsolete counterpart of AuditStoreDatabaseCollectorGet. It adds two version
    /// outputs and calls a differently named procedure.
    /// </summary>
    public class AuditStoreDatabaseCollectorGetV2_1:GatewayStoredProcedure<AuditStoreDatabaseCollectorGetV2_1, AuditStoreDatabaseCollectorGetV2_1.Input, AuditStoreDatabaseCollectorGetV2_1.Output, AuditStoreDatabaseCollectorGetV2_1.Variables>
    {
        /// <summary>
        /// InputMapping 0 and 1 line up with the DatabaseId and CollectorSid ordinals in Variables.
        /// Only the SID is later sent to SQL.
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
        /// Mapping numbers are Variables ordinals. CollectorName is 2, State is 9, CollectorVersion
        /// is 11, AuditStoreDBVersion is 12 and Count is 13, with Count kept as the last slot.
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
            /// The field is typed CollectorState, while the StoredProcedure out value for the same
            /// TinyInt slot is a byte.
            /// </summary>
            [OutputMapping((int)Variables.State, System.Data.SqlDbType.TinyInt)]
            public CollectorState State;

            [OutputMapping((int)Variables.StateDescription, System.Data.SqlDbType.NVarChar,255)]
            public String StateDescription;

            /// <summary>
            /// The two version strings are each 255 characters wide, both here and on the
            /// SqlParameter objects built below.
            /// </summary>
            [OutputMapping((int)Variables.CollectorVersion, System.Data.SqlDbType.NVarChar, 255)]
            public String CollectorVersion;

            [OutputMapping((int)Variables.AuditStoreDBVersion, System.Data.SqlDbType.NVarChar, 255)]
            public String AuditStoreDBVersion;

            [OutputMapping((int)Variables.Count, System.Data.SqlDbType.Int)]
            public Int32 Count;
        }

        /// <summary>
        /// The two version members sit between StateDescription and Count, so Count's ordinal is 13
        /// here rather than the 11 it has in the older get. Moving any member renumbers every
        /// mapping after it.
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

        /// <summary>
        /// clientVersion has no Variables slot. It is checked by CheckVersion before anything else
        /// runs.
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
            out string collectorVersion,
            out string auditStoreDBVersion,
            out Int32 count)
        {
            AuditStoreDatabaseCollectorGetV2_1.CheckVersion(clientVersion);
            // Assigning every out value first is required for compilation because the catch path
            // and the zero-count path both return normally. These values are what callers see on
            // those paths.
            count = 0;
            name = String.Empty;
            ipAddress = String.Empty;
            portNumber = 0;
            updateInterval = 0;
            // SqlDateTime.MinValue is used instead of DateTime.MinValue because the latter falls
            // outside the range of a SQL datetime.
            StartupTime = SqlDateTime.MinValue.Value;
            lastUpdateTime = SqlDateTime.MinValue.Value;
            currentTime = SqlDateTime.MinValue.Value;
            state = 0;
            stateDescription = "";
            // The version outputs start as empty strings, so a caller cannot tell "not found"
            // apart from "found with no version" without checking count.
            collectorVersion = "";
            auditStoreDBVersion = "";
            string connectionString;
            
            try
            {
                // databaseId chooses the target database only. The procedure itself is keyed
                // solely by the collector SID.
                connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
                using (SqlConnection gmcon = new SqlConnection(connectionString))
                {
                    gmcon.Open();
                    using (SqlCommand lccmd = CreateCommand(gmcon, "CollectorGetV2_1", true))
                    {
                        // The SID parameter has no explicit SqlDbType, so its type is inferred
                        // from the byte array value.
                        lccmd.Parameters.Add(new SqlParameter("@CollectorSid", collectorSid));

                        SqlParameter collectorNameParameter = new SqlParameter("@CollectorName", System.Data.SqlDbType.NVarChar, 255);
                        collectorNameParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(collectorNameParameter);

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

                        // Each output parameter must have a width at least as large as the value
                        // the procedure writes. Changing a width here without changing the
                        // matching OutputMapping would make the two descriptions disagree.
                        SqlParameter colloectorVersionParameter = new SqlParameter("@CollectorVersion", System.Data.SqlDbType.NVarChar, 255);
                        colloectorVersionParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(colloectorVersionParameter);

                        SqlParameter auditStoreDBVersionParameter = new SqlParameter("@AuditStoreDBVersion", System.Data.SqlDbType.NVarChar, 255);
                        auditStoreDBVersionParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(auditStoreDBVersionParameter);

                        SqlParameter countParameter = new SqlParameter("@Count", System.Data.SqlDbType.Int);
                        countParameter.Direction = System.Data.ParameterDirection.Output;
                        lccmd.Parameters.Add(countParameter);

                        // ExecuteNonQuery is used because results return only in output
                        // parameters, not as rows.
                        lccmd.ExecuteNonQuery();

                        // Count is read first. It gates the copying of every other output.
                        SqlHelper.GetValue(lccmd, Variables.Count, ref count);

                        // When count is 0 or negative, nothing else is read. For example,
                        // collectorVersion and auditStoreDBVersion stay "" and state stays 0.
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
                            // The two version values are read last, after the fields that the
                            // older get also returns.
                            SqlHelper.GetValue(lccmd, Variables.CollectorVersion, ref collectorVersion);
                            SqlHelper.GetValue(lccmd, Variables.AuditStoreDBVersion, ref auditStoreDBVersion);
                        }
                    }
                }
            }
            catch (SqlException ex)
            {
                // Only SqlException reaches RaiseError. Other exception types propagate out of the
                // method, and the using blocks still dispose the connection and command.
                AuditStoreDatabaseCollectorGetV2_1.RaiseError(ex);
            }
        }
    }
}

#pragma warning restore 1591
