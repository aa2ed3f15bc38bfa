// Stand-in for Oracle ODP.NET's Oracle.ManagedDataAccess.Client (connection, command, reader,
// exception, connection string builder): each call is handed on to System.Data.OracleClient.
using System;
using System.Data;
using System.Data.Common;
using Ms = System.Data.OracleClient;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleException : DbException
    {
        public OracleException(Ms.OracleException inner) : base(inner.Message, inner)
        {
            Number = inner.Code;
        }

        /// <summary>
        /// The ORA- error number.
        /// </summary>
        public int Number { get; }

        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Ms.OracleException ex)
            {
                throw new OracleException(ex);
            }
        }
    }

    public sealed class OracleConnectionStringBuilder
    {
        private readonly Ms.OracleConnectionStringBuilder m_builder = new Ms.OracleConnectionStringBuilder();

        public string UserID { get => m_builder.UserID; set => m_builder.UserID = value; }
        public string Password { get => m_builder.Password; set => m_builder.Password = value; }
        public bool Pooling { get => m_builder.Pooling; set => m_builder.Pooling = value; }
        public string DataSource { get => m_builder.DataSource; set => m_builder.DataSource = value; }

        /// <summary>
        /// SYSDBA or SYSOPER; the framework provider has no such keyword, so it stays in this builder
        /// and is written into the connection string as ODP.NET writes it.
        /// </summary>
        public string DBAPrivilege { get; set; }

        public string ConnectionString => string.IsNullOrEmpty(DBAPrivilege) ? m_builder.ConnectionString : m_builder.ConnectionString + ";DBA Privilege=" + DBAPrivilege;
    }

    public sealed class OracleConnection : IDisposable
    {
        private readonly Ms.OracleConnection m_connection = new Ms.OracleConnection();

        /// <summary>
        /// The DBA Privilege keyword is ODP.NET's; the framework provider does not take it.
        /// </summary>
        public string ConnectionString
        {
            get => m_connection.ConnectionString;
            set => m_connection.ConnectionString = System.Text.RegularExpressions.Regex.Replace(value ?? "", @";?DBA Privilege=[^;]*", "");
        }

        public string ServerVersion => m_connection.ServerVersion;

        public void Open()
        {
            OracleException.Run(() => { m_connection.Open(); return 0; });
        }

        public OracleCommand CreateCommand()
        {
            return new OracleCommand(m_connection.CreateCommand());
        }

        public void Dispose()
        {
            m_connection.Dispose();
        }
    }

    public sealed class OracleCommand : IDisposable
    {
        private readonly Ms.OracleCommand m_command;

        internal OracleCommand(Ms.OracleCommand command)
        {
            m_command = command;
        }

        public string CommandText { get => m_command.CommandText; set => m_command.CommandText = value; }
        public CommandType CommandType { get => m_command.CommandType; set => m_command.CommandType = value; }

        public int ExecuteNonQuery()
        {
            return OracleException.Run(() => m_command.ExecuteNonQuery());
        }

        public OracleDataReader ExecuteReader()
        {
            return new OracleDataReader(OracleException.Run(() => m_command.ExecuteReader()));
        }

        public void Dispose()
        {
            m_command.Dispose();
        }
    }

    public sealed class OracleDataReader : IDisposable
    {
        private readonly Ms.OracleDataReader m_reader;

        internal OracleDataReader(Ms.OracleDataReader reader)
        {
            m_reader = reader;
        }

        public bool Read() => OracleException.Run(() => m_reader.Read());
        public bool IsDBNull(int i) => m_reader.IsDBNull(i);
        public string GetString(int i) => m_reader.GetString(i);
        public int GetInt32(int i) => Convert.ToInt32(m_reader.GetValue(i));

        public void Dispose()
        {
            m_reader.Dispose();
        }
    }
}
