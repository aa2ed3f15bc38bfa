using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    /// <summary>
    /// Makes a Windows account the Reporting Engine of this database: a login and a database user
    /// for it (when missing) and membership of the [reportingengine] role.
    /// </summary>
    public class ReportingEngineAdd : ReportingStoredProcedure<ReportingEngineAdd, ReportingEngineAdd.Input, ReportingEngineAdd.Output, ReportingEngineAdd.Variables>
    {
        public struct Output { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid)]
        public static void StoredProcedure(string clientVersion, string reportingEngine)
        {
            CheckVersion(clientVersion);
            // The account name is a parameter; QUOTENAME makes it an identifier for the DDL.
            var sql = Build(
                "DECLARE @sql NVARCHAR(MAX)",
                "IF NOT EXISTS(SELECT 1 FROM sys.server_principals WHERE name = @reportingEngine)",
                "BEGIN",
                    "SET @sql = N'CREATE LOGIN ' + QUOTENAME(@reportingEngine) + N' FROM WINDOWS'",
                    "EXEC(@sql)",
                "END",
                "IF NOT EXISTS(SELECT 1 FROM sys.database_principals WHERE name = @reportingEngine)",
                "BEGIN",
                    "SET @sql = N'CREATE USER ' + QUOTENAME(@reportingEngine) + N' FOR LOGIN ' + QUOTENAME(@reportingEngine)",
                    "EXEC(@sql)",
                "END",
                "EXEC sp_addrolemember", QuoteCharUnicode("reportingengine"), ", @reportingEngine");
            using (var command = CreateCommand(sql))
            {
                command.Parameters.Add(new SqlParameter("@reportingEngine", SqlDbType.NVarChar, 128) { Value = reportingEngine });
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public string ReportingEngine;

            public Input(string reportingEngine)
            {
                ReportingEngine = reportingEngine;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            ReportingEngine,
        }
    }

    /// <summary>
    /// Lists the members of the [reportingengine] role.
    /// </summary>
    public class ReportingEngineList : ReportingStoredProcedure<ReportingEngineList, ReportingEngineList.Input, ReportingEngineList.Output, ReportingEngineList.Variables>
    {
        public struct Input { }
        public enum Variables { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure(string clientVersion)
        {
            CheckVersion(clientVersion);
            var sql = Build(
                "SELECT [Member].[name] AS [UserName]",
                "FROM sys.database_role_members AS [RoleMember]",
                "INNER JOIN sys.database_principals AS [Role] ON [Role].[principal_id] = [RoleMember].[role_principal_id]",
                "INNER JOIN sys.database_principals AS [Member] ON [Member].[principal_id] = [RoleMember].[member_principal_id]",
                "WHERE [Role].[name] =", QuoteCharUnicode("reportingengine"));
            using (var command = CreateCommand(sql))
            {
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Output
        {
            [ColumnMapping]
            public string UserName;
        }
    }
}
