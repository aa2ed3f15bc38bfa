using System;
using System.DirectoryServices;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
	/// Encapsulates a Global Catalog (GC) server.
	/// </summary>
	public class Gc
	{
		#region Constructors and destructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="server">The specified GC server. Can be empty.</param>
		/// <param name="username">The user name for authentication</param>
		/// <param name="password">The password for authentication</param>
		public Gc(string server, string username, string password)
		{
			m_connection = new Connection(server, username, password);
		}
		#endregion

        #region Properties
        /// <summary>
        /// Returns a flag indicating if any attempt to bind to a GC server under this domain controller has failed.
        /// </summary>
        public bool BindFailed
        {
            get { return m_failed; }
            internal set { m_failed = value; }
        }
        #endregion

		#region Public methods

		/// <summary>
		/// Returns the specified GC server.
		/// </summary>
		/// <returns>A DirectoryEntry object encapsulating the server.</returns>
		public DirectoryEntry GetEntry()
		{
            // Stays false when an earlier call already failed, so only the first failing call
            // reports IsFirstException as true.
            bool firstTime = false;
            string server = null;
            if ( !m_failed )
            {
                // The lookup is skipped once a failure is recorded, so a failed Gc never retries
                // and every later call throws at once.
                server = DirectoryServices.GetGCServer(m_connection.Server, m_connection.UserName, m_connection.Password,
                        System.DirectoryServices.AuthenticationTypes.Secure | System.DirectoryServices.AuthenticationTypes.ServerBind);
                if ( server == null )
                {
                    // The failure is sticky for the life of this object; only the internal setter
                    // of BindFailed can clear it.
                    m_failed = true;
                    firstTime = true;
                }
            }
            if ( m_failed )
            {
                throw new NoGcException( m_connection.Server, firstTime );
            }
            return new DirectoryEntryEx("GC://" + server, m_connection.UserName, m_connection.Password,
                AuthenticationTypes.Secure | AuthenticationTypes.ServerBind);
            
        }
		#endregion

		#region Private fields
		private Connection m_connection;
        private bool m_failed;
		#endregion
	}
}
