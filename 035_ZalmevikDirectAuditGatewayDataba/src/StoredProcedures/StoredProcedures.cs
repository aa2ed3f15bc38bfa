/*
 * Three SQL CLR stored procedures report fixed facts about the gateway database: a version string,
 * a database type code and the embedded database version. The first two return their value through
 * an out parameter mapped by Variables. The third declares no variables; instead it sends a
 * one-row, one-column result set to the caller.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class VersionGet : GatewayStoredProcedure<VersionGet, VersionGet.Input, VersionGet.Output, VersionGet.Variables>
    {
        public struct Output
        {
            [OutputMapping((int)Variables.Version, System.Data.SqlDbType.NVarChar, size: 10)]
            public string Version;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Version,
        }

        [SqlProcedure(Name = "VersionGet")]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(string clientVersion, out string version)
        {
            CheckVersion(clientVersion);
            // The returned string has to fit within the NVarChar size of 10 declared on the Output
            // mapping.
            version = "1.1";
        }
        public struct Input { }
    }

    public class DatabaseTypeGet : GatewayStoredProcedure<DatabaseTypeGet, DatabaseTypeGet.Input, DatabaseTypeGet.Output, DatabaseTypeGet.Variables>
    {
        public struct Output
        {
            [OutputMapping((int)Variables.Type, System.Data.SqlDbType.Int)]
            public int Type;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Type,
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(out int type)
        {
            // There is no CheckVersion call here, so the type code is returned whatever client
            // version the caller uses.
            type = (int)DatabaseType.GatewayDb;
        }
        public struct Input { }
    }

    public class DatabaseVersionGet : GatewayStoredProcedure<DatabaseVersionGet, DatabaseVersionGet.Input, DatabaseVersionGet.Output, DatabaseVersionGet.Variables>
    {
        public struct Output
        {
            [ColumnMapping(typeof(DatabaseVersion.DatabaseVersionGetResultset), (int)DatabaseVersion.DatabaseVersionGetResultset.Version)]
            public string Version;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure()
        {
            // The embedded version is wrapped in quotes, so it comes back as a string column named
            // Version, which is the column the Output mapping reads.
            String cmd = String.Format("SELECT '{0}' AS Version", SqlHelper.EMBEDDED_DB_VERSION );
            using (var command = CreateCommand(cmd))
            {
                // ExecuteAndSend runs the SELECT on the calling context and sends its result set
                // through the SQL pipe straight to the client.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }
        public struct Input { }
        /// <summary>
        /// Left empty because the version is returned as a result-set column rather than as a
        /// mapped output variable.
        /// </summary>
        public enum Variables { }
    }
}
