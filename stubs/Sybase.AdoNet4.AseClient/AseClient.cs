// Stand-in for SAP ASE's ADO.NET provider (Sybase.Data.AseClient: AseConnection, AseCommand,
// AseDataReader, AseException). The calls are handed on to the SAP ASE ODBC driver through
// System.Data.Odbc; where no such driver is installed, Open fails with an AseException.
using System;
using System.Data.Common;
using System.Data.Odbc;

namespace Sybase.Data.AseClient
{
    public sealed class AseException : DbException
    {
        public AseException(string message, Exception inner) : base(message, inner) { }

        internal static T Run<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (OdbcException ex)
            {
                throw new AseException(ex.Message, ex);
            }
        }
    }

    public sealed class AseConnection : IDisposable
    {
        /// <summary>
        /// The ODBC driver name SAP's ASE ODBC driver registers.
        /// </summary>
        public const string OdbcDriver = "Adaptive Server Enterprise";

        internal readonly OdbcConnection Connection;

        /// <summary>
        /// Takes an AseClient connection string (Data Source, Port, UID, PWD...); the ASE ODBC
        /// driver names the host Server.
        /// </summary>
        public AseConnection(string connectionString)
        {
            var ase = new DbConnectionStringBuilder { ConnectionString = connectionString };
            var odbc = new OdbcConnectionStringBuilder { Driver = OdbcDriver };
            foreach (string key in ase.Keys)
            {
                if (string.Equals(key, "Data Source", StringComparison.OrdinalIgnoreCase))
                    odbc["Server"] = ase[key];
                else if (!string.Equals(key, "Pooling", StringComparison.OrdinalIgnoreCase))
                    odbc[key] = ase[key];
            }
            Connection = new OdbcConnection(odbc.ConnectionString);
        }

        public string ServerVersion => Connection.ServerVersion;

        public void Open()
        {
            AseException.Run(() => { Connection.Open(); return 0; });
        }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }

    public sealed class AseCommand : IDisposable
    {
        private readonly OdbcCommand m_command;

        public AseCommand(string commandText) : this(commandText, null) { }

        public AseCommand(string commandText, AseConnection connection)
        {
            m_command = new OdbcCommand(commandText, connection?.Connection);
        }

        public string CommandText { get => m_command.CommandText; set => m_command.CommandText = value; }

        public OdbcParameterCollection Parameters => m_command.Parameters;

        public DbParameter CreateParameter() => m_command.CreateParameter();

        public int ExecuteNonQuery() => AseException.Run(() => m_command.ExecuteNonQuery());

        public AseDataReader ExecuteReader() => new AseDataReader(AseException.Run(() => m_command.ExecuteReader()));

        public void Dispose()
        {
            m_command.Dispose();
        }
    }

    public sealed class AseDataReader : IDisposable
    {
        private readonly OdbcDataReader m_reader;

        internal AseDataReader(OdbcDataReader reader)
        {
            m_reader = reader;
        }

        public bool Read() => AseException.Run(() => m_reader.Read());
        public bool IsDBNull(int i) => m_reader.IsDBNull(i);
        public int GetInt32(int i) => Convert.ToInt32(m_reader.GetValue(i));

        public void Dispose()
        {
            m_reader.Dispose();
        }
    }
}
