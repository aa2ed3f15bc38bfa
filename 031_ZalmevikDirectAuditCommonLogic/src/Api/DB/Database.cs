extern alias audit;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.SqlClr;

using ExecuteAsServiceAccountGet = audit::Zalmevik.DirectAudit.AuditDatabase.StoredProcedures.ExecuteAsServiceAccountGet;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// A database of an installation (audit store database, reporting database...), and the
    /// connection strings and script runs all of them share.
    /// </summary>
    public abstract class Database
    {
        private static readonly Regex GoSeparator = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        private readonly Installation m_install;
        private readonly int m_id;

        protected Database(Installation install, int id)
        {
            m_install = install;
            m_id = id;
        }

        /// <summary>
        /// The installation the database belongs to.
        /// </summary>
        public Installation Install
        {
            get { return m_install; }
        }

        /// <summary>
        /// The id of the database in the management database (-1: not added yet).
        /// </summary>
        public int Id
        {
            get { return m_id; }
        }

        /// <summary>
        /// The connection to the management database.
        /// </summary>
        public Connection Connection
        {
            get { return m_install.Connection; }
        }

        public abstract string ServerName { get; }

        public abstract string DatabaseName { get; }

        /// <summary>
        /// The machine the database's SQL Server runs on.
        /// </summary>
        public string MachineName
        {
            get { return ServerInstance.GetMachine(ServerName); }
        }

        /// <summary>
        /// The connection string parameters the database is reached with besides server and
        /// database (null: none). The gateway procedures of this build store none, so only a
        /// database added with them holds them.
        /// </summary>
        public string AdditionalConnectionParameters { get; protected internal set; }

        /// <summary>
        /// A connection string to the database itself, with the caller's Windows identity.
        /// </summary>
        public string ConnectionString
        {
            get { return GetConnectionString(ServerName, DatabaseName, true); }
        }

        /// <summary>
        /// A connection string with the caller's Windows identity; a null or empty database
        /// connects to the server alone.
        /// </summary>
        public static string GetConnectionString(string server, string database, bool pooling)
        {
            return GetConnectionString(server, database, pooling, false, null, null);
        }

        /// <summary>
        /// A connection string with an SQL login when sqlAuthentication is set, else with the
        /// caller's (or the impersonated) Windows identity.
        /// </summary>
        public static string GetConnectionString(string server, string database, bool pooling, bool sqlAuthentication, string user, string password)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = server;
            if (!string.IsNullOrEmpty(database))
            {
                builder.InitialCatalog = database;
            }
            builder.Pooling = pooling;
            if (sqlAuthentication)
            {
                builder.UserID = user;
                builder.Password = password;
            }
            else
            {
                builder.IntegratedSecurity = true;
            }
            return builder.ConnectionString;
        }

        /// <summary>
        /// The parameters of a connection string other than its server, database and security
        /// ones; null when there are none.
        /// </summary>
        public static string ExtractAdditionalConnectionParameters(string connectionString)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            builder.Remove("Data Source");
            builder.Remove("Initial Catalog");
            builder.Remove("Integrated Security");
            builder.Remove("User ID");
            builder.Remove("Password");
            string rest = builder.ConnectionString;
            return string.IsNullOrEmpty(rest) ? null : rest;
        }

        /// <summary>
        /// Runs a script, batch by batch (batches are split at GO lines).
        /// </summary>
        public static void Execute(string connectionString, string script)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                foreach (string batch in SplitBatches(script))
                {
                    using (SqlCommand command = new SqlCommand(batch, connection))
                    {
                        command.CommandTimeout = 0;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        /// <summary>
        /// Runs a script, batch by batch, in one transaction: a failing batch undoes them all.
        /// </summary>
        public static void ExecuteInTransaction(string connectionString, string script)
        {
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                using (SqlTransaction transaction = connection.BeginTransaction())
                {
                    foreach (string batch in SplitBatches(script))
                    {
                        using (SqlCommand command = new SqlCommand(batch, connection, transaction))
                        {
                            command.CommandTimeout = 0;
                            command.ExecuteNonQuery();
                        }
                    }
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// The account the audit database's procedures execute as.
        /// </summary>
        public static string GetExecuteAsAccountName(string connectionString)
        {
            Log.Verbose("AuditDatabase.ExecuteAsServiceAccountGet: {0}", connectionString);
            return StoredProcedure<ExecuteAsServiceAccountGet, ExecuteAsServiceAccountGet.Input>
                .ExecuteNonQuery(connectionString, new ExecuteAsServiceAccountGet.Input())
                .ExecuteAs;
        }

        /// <summary>
        /// Drops a database from its server.
        /// </summary>
        public static void CleanupDatabase(string server, string database)
        {
            Log.Verbose("Drop database {0} on {1}", database, server);
            string quoted = "[" + database.Replace("]", "]]") + "]";
            StringBuilder script = new StringBuilder();
            script.AppendFormat("IF DB_ID(@database) IS NOT NULL BEGIN ALTER DATABASE {0} SET SINGLE_USER WITH ROLLBACK IMMEDIATE; DROP DATABASE {0}; END", quoted);
            using (SqlConnection connection = new SqlConnection(GetConnectionString(server, null, false)))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(script.ToString(), connection))
                {
                    command.Parameters.AddWithValue("@database", database);
                    command.ExecuteNonQuery();
                }
            }
        }

        private static IEnumerable<string> SplitBatches(string script)
        {
            foreach (string batch in GoSeparator.Split(script))
            {
                if (batch.Trim().Length > 0)
                {
                    yield return batch;
                }
            }
        }
    }
}
