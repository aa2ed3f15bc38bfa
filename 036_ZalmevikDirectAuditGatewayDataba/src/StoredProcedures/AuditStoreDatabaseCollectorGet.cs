/*
 * Fetches the details of one collector, found by its SID, from an audit store database chosen by
 * id. It calls that database's CollectorGet procedure with one input and ten output parameters.
 * The Variables enum lists the inputs first and then the outputs. The Input and Output structs
 * point at those members through their mapping attributes, with SQL types and sizes matching the
 * parameters declared in StoredProcedure. After execution Count is read first and decides whether
 * the other nine outputs are read; when it is zero or less, the caller gets the defaults set at
 * the start.
 */
using System;
using System.Data;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class AuditStoreDatabaseCollectorGet : GatewayStoredProcedure<AuditStoreDatabaseCollectorGet, AuditStoreDatabaseCollectorGet.Input, AuditStoreDatabaseCollectorGet.Output, AuditStoreDatabaseCollectorGet.Variables>
    {
        public struct Input
        {
            [InputMapping((int)Variables.DatabaseId)]
            public int DatabaseId;
            [InputMapping((int)Variables.CollectorSid)]
            public byte[] CollectorSid;

            public Input(int databaseId, byte[] collectorSid)
            {
                this.DatabaseId = databaseId;
                this.CollectorSid = collectorSid;
            }
        }

        public struct Output
        {
            [OutputMapping((int)Variables.CollectorName, SqlDbType.NVarChar, 255)]
            public string CollectorName;
            /// <summary>
            /// The output allows 30 characters, and the parameter sent to CollectorGet is
            /// declared with the same size, so the value that comes back is not cut shorter.
            /// </summary>
            [OutputMapping((int)Variables.IPAddress, SqlDbType.NVarChar, 30)]
            public string IPAddress;
            [OutputMapping((int)Variables.PortNumber, SqlDbType.Int)]
            public int PortNumber;
            [OutputMapping((int)Variables.UpdateInterval, SqlDbType.Int)]
            public int UpdateInterval;
            [OutputMapping((int)Variables.StartupTime, SqlDbType.DateTime)]
            public DateTime StartupTime;
            [OutputMapping((int)Variables.LastUpdateTime, SqlDbType.DateTime)]
            public DateTime LastUpdateTime;
            [OutputMapping((int)Variables.CurrentTime, SqlDbType.DateTime)]
            public DateTime CurrentTime;
            /// <summary>
            /// The mapping is TinyInt; StoredProcedure hands this value out as a raw byte, while
            /// this struct exposes it as CollectorState.
            /// </summary>
            [OutputMapping((int)Variables.State, SqlDbType.TinyInt)]
            public CollectorState State;
            [OutputMapping((int)Variables.StateDescription, SqlDbType.NVarChar, 255)]
            public string StateDescription;
            /// <summary>
            /// StoredProcedure reads Count before any other output, and it gates whether any other
            /// field here is filled.
            /// </summary>
            [OutputMapping((int)Variables.Count, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Member order fixes the int that each mapping attribute uses: DatabaseId is 0,
        /// CollectorSid 1, CollectorName 2 and so on through Count at 11. Inserting or reordering
        /// members shifts every mapping after the change.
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
            Count
        }

        [Common.SqlClr.StoredProcedure(
           ExecuteAs = WellKnownSidType.LocalSystemSid,
           ExecuteBy = "user"
            )]
        public static void StoredProcedure(
            string clientVersion,
            int databaseId,
            byte[] collectorSid,
            out string name,
            out string ipAddress,
            out int portNumber,
            out int updateInterval,
            out DateTime StartupTime,
            out DateTime lastUpdateTime,
            out DateTime currentTime,
            out byte state,
            out string stateDescription,
            out int count
            )
        {
            CheckVersion(clientVersion);

            // Every out parameter gets a value here because C# needs them assigned on every normal
            // return, including after the catch. These are also the values returned when no
            // collector matches.
            count = 0;
            name = string.Empty;
            ipAddress = string.Empty;
            portNumber = 0;
            updateInterval = 0;
            // SqlDateTime.MinValue is the earliest value a SQL datetime can hold, so the default
            // stays inside the range of the DateTime output parameters, which DateTime.MinValue
            // would not.
            StartupTime = SqlDateTime.MinValue.Value;
            lastUpdateTime = SqlDateTime.MinValue.Value;
            currentTime = SqlDateTime.MinValue.Value;
            state = 0;
            stateDescription = "";

	        try
	        {
                string connectionString = GetAuditStoreDatabaseConnectionString(databaseId);
		        using ( SqlConnection connection = new SqlConnection( connectionString ) )
		        {
			        connection.Open();

                    using (SqlCommand cmd = CreateCommand(connection, "CollectorGet", true))
			        {
                        // The SID is the only value passed to CollectorGet, and the parameter type
                        // is inferred from the byte array. databaseId only picks the connection.
                        cmd.Parameters.Add( new SqlParameter( "@CollectorSid", collectorSid ) );

				        // Variable-length output parameters need an explicit size to hold what
				        // comes back; 255 matches the CollectorName output mapping.
				        SqlParameter collectorNameOutParameter = ( new SqlParameter( "@CollectorName", SqlDbType.NVarChar, 255 ) );
				        collectorNameOutParameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add( collectorNameOutParameter );

                        // This size limits the returned address to 30 characters, matching the
                        // IPAddress output mapping.
                        SqlParameter ipAddressOutParameter = (new SqlParameter("@IPAddress", SqlDbType.NVarChar, 30));
                        ipAddressOutParameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(ipAddressOutParameter);

                        SqlParameter portNumberOutParameter = (new SqlParameter("@PortNumber", SqlDbType.Int));
                        portNumberOutParameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(portNumberOutParameter);

                        SqlParameter updateIntervalOutParameter = (new SqlParameter("@UpdateInterval", SqlDbType.Int));
                        updateIntervalOutParameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(updateIntervalOutParameter);

                        // The three time outputs use SqlDbType.DateTime, which matches the
                        // DateTime mappings and the SqlDateTime.MinValue defaults above.
                        SqlParameter startupTimeOutParameter = (new SqlParameter("@StartupTime", SqlDbType.DateTime));
                        startupTimeOutParameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(startupTimeOutParameter);

                        SqlParameter lastUpdateTimeOutParameter = (new SqlParameter("@LastUpdateTime", SqlDbType.DateTime));
                        lastUpdateTimeOutParameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(lastUpdateTimeOutParameter);

                        SqlParameter currentTimeOutParameter = (new SqlParameter("@CurrentTime", SqlDbType.DateTime));
                        currentTimeOutParameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(currentTimeOutParameter);

                        // TinyInt holds 0 to 255, which is why the state comes back into a byte
                        // out parameter.
                        SqlParameter stateOutParameter = (new SqlParameter("@State", SqlDbType.TinyInt));
                        stateOutParameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(stateOutParameter);

                        // Declared with 255 characters, the same size as the StateDescription
                        // output mapping.
                        SqlParameter stateDescriptionOutParameter = (new SqlParameter("@StateDescription", SqlDbType.NVarChar, 255));
                        stateDescriptionOutParameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(stateDescriptionOutParameter);

                        SqlParameter countOutParameter = (new SqlParameter("@Count", SqlDbType.Int));
                        countOutParameter.Direction = ParameterDirection.Output;
                        cmd.Parameters.Add(countOutParameter);
                        
                        // Output parameter values are only available once ExecuteNonQuery has
                        // finished, so all reads come after it.
                        cmd.ExecuteNonQuery();
                        
                        SqlHelper.GetValue<int>(cmd, Variables.Count, ref count);
			
				        // With count 0, name and ipAddress stay empty, portNumber stays 0 and all
				        // three times stay at SqlDateTime.MinValue. With count 1, all nine values
				        // are read from the parameters.
				        if (count > 0)
				        {
                            SqlHelper.GetValue<string>(cmd, Variables.CollectorName, ref name);
                            SqlHelper.GetValue<string>(cmd, Variables.IPAddress, ref ipAddress);
                            SqlHelper.GetValue<int>(cmd, Variables.PortNumber, ref portNumber);
                            SqlHelper.GetValue<int>(cmd, Variables.UpdateInterval, ref updateInterval);
                            SqlHelper.GetValue<DateTime>(cmd, Variables.StartupTime, ref StartupTime);
                            SqlHelper.GetValue<DateTime>(cmd, Variables.LastUpdateTime, ref lastUpdateTime);
                            SqlHelper.GetValue<DateTime>(cmd, Variables.CurrentTime, ref currentTime);
                            SqlHelper.GetValue<byte>(cmd, Variables.State, ref state);
                            SqlHelper.GetValue<string>(cmd, Variables.StateDescription, ref stateDescription  );
				        }
			        }
		        }
	        }
	        catch(SqlException ex)
	        {
		        // The using block has already disposed the connection. Only SqlException goes to
		        // RaiseError, and the defaults set above remain in the out parameters if it
		        // returns.
		        RaiseError( ex );
	        }
        }
    }
}
