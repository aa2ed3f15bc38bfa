using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

namespace Zalmevik.DirectAudit.Common
{
    /// <summary>
    /// What a DirectAudit console works in: the domain controller it asks, its Active Directory
    /// provider (where installations are looked for) and the management database it is connected
    /// to. The connect and new-installation dialogs connect it.
    /// </summary>
    public class Session
    {
        public Session(Provider provider, string domainController)
        {
            Provider = provider;
            DomainController = domainController;
        }

        /// <summary>
        /// The domain controller the console asks (null: any of the machine's domain).
        /// </summary>
        public string DomainController { get; private set; }

        /// <summary>
        /// Where installations are looked for; the connect dialog replaces it when another domain
        /// or forest is browsed.
        /// </summary>
        public Provider Provider { get; set; }

        /// <summary>
        /// The management database connected to; null before Connect.
        /// </summary>
        public Connection Connection { get; private set; }

        /// <summary>
        /// Connects to a management database: it must answer as a management database of this
        /// version (DirectAuditException otherwise), and then becomes the session's connection.
        /// </summary>
        public Connection Connect(string server, string database, string additionalConnectionParameters)
        {
            Log.Verbose("Connect to {0} {1} ({2}) through {3}", server, database, additionalConnectionParameters, DomainController);
            Connection connection = new Connection(server, database, DomainController);
            if (Provider != null && Provider.Forest != null)
            {
                connection.ADForest = Provider.Forest;
            }
            connection.Validate();
            Connection = connection;
            return connection;
        }
    }
}
