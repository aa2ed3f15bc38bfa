using System;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// A management database of an installation, as the installation's management database
    /// list holds it.
    /// </summary>
    public class ManagementDatabase : Database
    {
        private readonly Guid m_guid;
        private readonly string m_server;
        private readonly string m_database;

        internal ManagementDatabase(Installation install, int id)
            : this(install, id, Guid.Empty, install.Connection.ServerName, install.Connection.DatabaseName)
        {
        }

        internal ManagementDatabase(Installation install, int id, Guid guid, string server, string database)
            : base(install, id)
        {
            m_guid = guid;
            m_server = server;
            m_database = database;
        }

        public Guid Guid
        {
            get { return m_guid; }
        }

        public override string ServerName
        {
            get { return m_server; }
        }

        public override string DatabaseName
        {
            get { return m_database; }
        }
    }
}
