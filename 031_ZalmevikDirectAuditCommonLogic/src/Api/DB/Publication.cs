using System;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// A location in Active Directory the installation is published to, and whether that
    /// publication is as new as the installation's last change.
    /// </summary>
    public class Publication
    {
        private readonly DateTime m_installUpdateTime;

        internal Publication(string location, DateTime lastPublishedTime, byte[] lastPublishedBy, DateTime installUpdateTime)
        {
            Location = location;
            LastPublishedTime = lastPublishedTime;
            LastPublishedBy = lastPublishedBy;
            m_installUpdateTime = installUpdateTime;
        }

        public string Location { get; private set; }

        public DateTime LastPublishedTime { get; private set; }

        public byte[] LastPublishedBy { get; private set; }

        public PublicationStatus Status
        {
            get { return LastPublishedTime >= m_installUpdateTime ? PublicationStatus.Synchronized : PublicationStatus.NonSynchronized; }
        }
    }
}
