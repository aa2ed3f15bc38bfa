namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// What ImpersonateConnection needs to reach an SQL server: the server, the database (none
    /// for a server connection), and the account to act as (none: the caller's own identity).
    /// </summary>
    public class ImpersonateConnectionInfo
    {
        public ImpersonateConnectionInfo(string server)
            : this(server, null, null, null, null)
        {
        }

        public ImpersonateConnectionInfo(string server, string database)
            : this(server, database, null, null, null)
        {
        }

        /// <summary>
        /// A server connection as the given account.
        /// </summary>
        public ImpersonateConnectionInfo(string server, string username, string password)
            : this(server, null, username, password, null)
        {
        }

        public ImpersonateConnectionInfo(string server, string username, string password, string additionalConnectionParameters)
            : this(server, null, username, password, additionalConnectionParameters)
        {
        }

        public ImpersonateConnectionInfo(string server, string database, string username, string password, string additionalConnectionParameters)
        {
            Server = server;
            Database = database;
            Username = username;
            Password = password;
            AdditionalConnectionParameters = additionalConnectionParameters;
        }

        public string Server { get; private set; }

        public string Database { get; private set; }

        public string Username { get; private set; }

        public string Password { get; private set; }

        public string AdditionalConnectionParameters { get; private set; }
    }
}
