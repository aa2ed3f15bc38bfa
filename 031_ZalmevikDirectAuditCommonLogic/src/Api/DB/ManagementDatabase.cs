extern alias gateway;
using System;
using System.Collections.Generic;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.SqlClr;

using NameGet = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.ManagementDatabaseNameGet;
using UserAccountList = gateway::Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures.UserAccountList;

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

        /// <summary>
        /// The display name the management database keeps of itself (empty: none set).
        /// </summary>
        public string Name
        {
            get
            {
                Log.Verbose("GatewayDatabase.ManagementDatabaseNameGet: {0}", ConnectionString);
                NameGet.Output output = StoredProcedure<NameGet, NameGet.Input, NameGet.Output, NameGet.Variables>
                    .ExecuteNonQuery(ConnectionString, new NameGet.Input());
                return output.Count > 0 ? output.Name : string.Empty;
            }
        }

        /// <summary>
        /// The accounts that may use the management database (read anew on each access).
        /// </summary>
        public IEnumerable<Account> UserAccounts
        {
            get
            {
                List<Account> accounts = new List<Account>();
                foreach (UserAccountList.Output output in StoredProcedure<UserAccountList, UserAccountList.Input, UserAccountList.Output, UserAccountList.Variables>
                    .Execute(ConnectionString, new UserAccountList.Input()))
                {
                    accounts.Add(new Account(output.UserName, output.Sid, output.Type));
                }
                return accounts;
            }
        }
    }
}
