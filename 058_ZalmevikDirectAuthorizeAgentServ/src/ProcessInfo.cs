using Zalmevik.DirectAuthorize.Common;
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;


namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Contains tracking information about a new process.
    /// </summary>
    public class ProcessInfo
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the thread ID of the controlled client process.
        /// </summary>
		public Int32 ThreadId { get; set; }

		/// <summary>
		/// Gets or sets the user access token of the controlled client processes.
		/// </summary>
		public AccessTokenInfo AccessTokenInfo { get; set; }

		/// <summary>
		/// Gets or sets the base ID for their session.
		/// </summary>
		public Luid BaseLogonId { get; set; }

		/// <summary>
		/// Gets or sets a value indicating if the user of this process is reauthenticating with DirectAuthorize.
		/// </summary>
		public bool Reauthentication { get; set; }
        #endregion

        #region Public methods

		/// <summary>
		/// Converts the elements of the data class into a well-formatted string.
		/// </summary>
		/// <returns>A string representation of the new process request elements.</returns>
        public override string ToString()
        {
            return SafeFormat.Format(
                "(ThreadId={0}, AccessTokenInfo={1}, BaseLogonId={2}, Reauthentication={3})", 
                ThreadId,                
				AccessTokenInfo == null ? "<none>" : AccessTokenInfo.ToString(),
				BaseLogonId,
				Reauthentication);
        }
        #endregion
    }
}
