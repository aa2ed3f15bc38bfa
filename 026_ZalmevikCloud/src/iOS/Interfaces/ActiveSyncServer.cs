using System;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    /// <summary>
    /// Configuration of one mail-sync server, including login credentials.
    /// </summary>
    [Serializable]
    public class ActiveSyncServer
    {
        /// <summary>
        /// The host name of the Exchange Server.
		/// This is optional if CloudId is not 'none'.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// The security mechanism used by the Exchange Server, either Basic or Default
        /// </summary>
        public ActiveSyncServerAuthType AuthType { get; set; }

        /// <summary>
        /// The username for Authentication
        /// </summary>
        public string LoginName { get; set; }

        /// <summary>
        /// The password of the account for Authentication
        /// </summary>
        public string LoginPassword { get; set; }

        /// <summary>
        /// Original setting for the server's ActiveSync Policy
        /// </summary>
        public int OriginalSetting { get; set; }

        /// <summary>
        /// Initialization state of the server; Success is 0, so a default instance reads as
        /// initialized.
        /// </summary>
        public ActiveSynServerInitializeState State { get; set; }

        /// <summary>
        /// ActiveSync server's uuid
        /// </summary>
        public string ActiveSyncServerUuid { get; set; }
    }
}
