using System;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

namespace Zalmevik.DirectAudit.Common.Logic.Api
{
    /// <summary>
    /// Publishes an installation's settings from its management database to the installation
    /// SCPs in Active Directory (the publication locations the management database lists), which
    /// agents, collectors and consoles read (Api.AD.Installation), and records each publication's
    /// time in the management database.
    /// </summary>
    public class ADPublication
    {
        private readonly DB.Installation m_installation;

        public ADPublication(DB.Installation installation)
        {
            m_installation = installation;
        }

        /// <summary>
        /// Publishes to every publication location of the installation.
        /// </summary>
        public void PublishAll()
        {
            foreach (DB.Publication publication in m_installation.Publications)
            {
                Publish(publication.Location);
            }
        }

        /// <summary>
        /// Writes the installation's name, id, version and reporting settings as the keyword
        /// entries of the SCP at a location (its canonical name), then records the publication.
        /// </summary>
        private void Publish(string location)
        {
            Log.Verbose("Publishing installation {0} to {1}", m_installation.Name, location);
            CanonicalName canonicalName = CanonicalName.Get(location);
            using (ADForest forest = ADForest.CreateInstance(canonicalName.Domain))
            {
                forest.Connect();
                using (DirectoryObject scp = forest.GetDirectoryObject(canonicalName))
                {
                    AttributeType keywords = InstallationSchema.NameAttribute;
                    scp.SetCrammedData(InstallationSchema.CRAM_KEY_VERSION, InstallationSchema.VERSION, keywords);
                    scp.SetCrammedData(InstallationSchema.CRAM_KEY_INSTALL_ID, m_installation.Id.ToString(), keywords);
                    scp.SetCrammedData(InstallationSchema.CRAM_KEY_NAME, CrammedAttribute.Encode(m_installation.Name), keywords);
                    scp.SetCrammedData(InstallationSchema.CRAM_KEY_REPORTING_DATABASE_SERVER, m_installation.ReportingDatabaseServer ?? string.Empty, keywords);
                    scp.SetCrammedData(InstallationSchema.CRAM_KEY_REPORTING_DATABASE_NAME, m_installation.ReportingDatabaseName ?? string.Empty, keywords);
                    scp.SetCrammedData(InstallationSchema.CRAM_KEY_REPORTING_ENGINE, m_installation.ReportingEngine ?? string.Empty, keywords);
                }
            }
            m_installation.UpdatePublication(location, DateTime.UtcNow);
        }
    }
}
