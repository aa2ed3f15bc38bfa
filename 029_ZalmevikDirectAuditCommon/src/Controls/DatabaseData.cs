using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// Structure holds audit archive journal or activity data for set database argument. 
    /// </summary>
    public struct DatabaseData
    {
        /// <summary>
        /// Fields are set only by the constructors, so a value never changes after creation.
        /// </summary>
        private string m_name;
        private string m_server;
        private string m_database;
        private string[] m_adSites;
        private string[] m_subnets;
        private string m_additionalConnectionParameters;

        /// <summary>
        /// Get database display name.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Get database server.
        /// </summary>
        public string Server
        {
            get { return m_server; }
        }

        /// <summary>
        /// Get database name.
        /// </summary>
        public string Database
        {
            get { return m_database; }
        }

        /// <summary>
        /// Extra connection parameters, copied as-is from the source database object.
        /// </summary>
        public string AdditionalConnectionParameters
        {
            get { return m_additionalConnectionParameters; }
        }

        /// <summary>
        /// Get database ad sites.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] ADSites
        {
            get { return m_adSites; }
        }

        /// <summary>
        /// Get database subnets.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public string[] Subnets
        {
            get { return m_subnets; }
        }

        /// <summary>
        /// Initialize from Management Database object.
        /// </summary>
        /// <param name="database">Management Database object</param>
        public DatabaseData(ManagementDatabase database)
        {
            m_name = database.Name;
            m_server = database.ServerName;
            m_database = database.DatabaseName;
            m_additionalConnectionParameters = database.AdditionalConnectionParameters;

            // Only site names are kept, so the struct holds plain strings rather than directory
            // objects.
            List<string> names = new List<string>();
            foreach(Site site in database.ADSites)
            {
                names.Add(site.Name);
            }

            m_adSites = names.ToArray();

            List<string> netnames = new List<string>();
            // Subnets are enumerated as Site objects too; only their names are kept.
            foreach(Site subnet in database.Subnets)
            {
                netnames.Add(subnet.Name);
            }

            m_subnets = netnames.ToArray();
        }

        /// <summary>
        /// Initialize from Auditact Database object.
        /// </summary>
        /// <param name="database">Auditstore database object</param>
        public DatabaseData(AuditDatabase database)
        {
            m_name = database.Name;
            m_server = database.ServerName;
            m_database = database.DatabaseName;
            m_additionalConnectionParameters = database.AdditionalConnectionParameters;

            List<string> names = new List<string>();
            foreach (Site site in database.ADSites)
            {
                names.Add(site.Name);
            }

            m_adSites = names.ToArray();

            List<string> netnames = new List<string>();
            foreach (Site subnet in database.Subnets)
            {
                netnames.Add(subnet.Name);
            }

            m_subnets = netnames.ToArray();
        }

        /// <summary>
        /// Compare database data object.
        /// </summary>
        /// <param name="obj">Dataabase data to compare with</param>
        /// <returns>True if equals else false</returns>
        public override bool Equals(object obj)
        {
            // Two entries are equal when server and database names match ignoring case, so
            // "SRV1"/"Audit" equals "srv1"/"AUDIT". The display name and the site and subnet lists
            // play no part.
            DatabaseData data = (DatabaseData)obj;
            return data.Server.Equals(this.Server, StringComparison.OrdinalIgnoreCase) &&
                   data.Database.Equals(this.Database, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Operator Equal (==) to compare database data object
        /// </summary>
        /// <param name="item1">Database data item to compare</param>
        /// <param name="item2">Database data item to compare</param>
        /// <returns>True if equals else false</returns>
        public static bool operator == (DatabaseData item1, DatabaseData item2)
        {
            return item1.Equals(item2);
        }

        /// <summary>
        /// Operator Not Equal (!=) to compare database data object
        /// </summary>
        /// <param name="item1">Database data item to compare</param>
        /// <param name="item2">Database data item to compare</param>
        /// <returns>True if equals else false</returns>
        public static bool operator !=(DatabaseData item1, DatabaseData item2)
        {
            return !item1.Equals(item2);
        }

        /// <summary>
        /// Hash code method. return hash code of server and database names.
        /// </summary>
        /// <returns>Hash code of server and database names</returns>
        public override int GetHashCode()
        {
            // The hash is taken from server and database names ignoring case, matching Equals.
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this.Server) ^
                   StringComparer.OrdinalIgnoreCase.GetHashCode(this.Database);
        }
    }
}
