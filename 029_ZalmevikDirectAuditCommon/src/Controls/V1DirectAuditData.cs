using System;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// A version-1 DirectAudit installation found in the directory, with the database it
    /// publishes; the row the version-1 list shows.
    /// </summary>
    public struct V1DirectAuditData
    {
        private string m_location;
        private string m_server;
        private string m_database;

        /// <summary>
        /// Where the installation is published (canonical name of its object).
        /// </summary>
        public string Location
        {
            get { return m_location; }
        }

        public string Server
        {
            get { return m_server; }
        }

        public string Database
        {
            get { return m_database; }
        }

        /// <summary>
        /// Throws DirectAuditException when the installation publishes no database.
        /// </summary>
        public V1DirectAuditData(Installation v1)
        {
            m_location = v1.Location;
            m_server = null;
            m_database = null;
            foreach (ManagementDatabase database in v1.ManagementDatabases)
            {
                m_server = database.ServerName;
                m_database = database.DatabaseName;
                break;
            }
            if (string.IsNullOrEmpty(m_server) || string.IsNullOrEmpty(m_database))
            {
                throw new DirectAuditException(Resources.ERROR_DATABASE_NOT_FOUND);
            }
        }
    }
}
