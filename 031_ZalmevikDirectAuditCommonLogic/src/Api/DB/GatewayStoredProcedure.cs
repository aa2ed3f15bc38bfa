extern alias gateway;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using gateway::Zalmevik.DirectAudit.GatewayDatabase;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Client shorthand for a management database procedure whose rows are not mapped to its
    /// Output but handed, as they are read, to an exporter.
    /// </summary>
    public static class GatewayStoredProcedure<P, TInput>
    {
        public static void Execute(string connectionString, TInput input, CommandBehavior behavior, IDataReaderExporter exporter)
        {
            // The procedure's command (name, parameters, client version) is built by its own
            // StoredProcedure base, as for every other call.
            MethodInfo createCommand = typeof(P).GetMethod("CreateCommand", BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy,
                null, new Type[] { typeof(SqlConnection), typeof(TInput) }, null);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                SqlCommand command;
                try
                {
                    command = (SqlCommand)createCommand.Invoke(null, new object[] { connection, input });
                }
                catch (TargetInvocationException e)
                {
                    throw e.InnerException;
                }
                using (command)
                using (SqlDataReader reader = command.ExecuteReader(behavior))
                {
                    exporter.PrepareExport(reader);
                    exporter.WriteHeader(reader);
                    while (reader.Read())
                    {
                        exporter.Write(reader);
                    }
                }
            }
        }
    }
}
