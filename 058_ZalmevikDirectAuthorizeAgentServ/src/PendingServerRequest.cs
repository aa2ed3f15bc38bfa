using System.Collections.Generic;
using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
	/// <summary>
	/// Stores a pending request made from the agent to the server. 
	/// </summary>
    public class PendingServerRequest
    {
        #region Public properties

		/// <summary>
		/// Gets or sets the process thread ID that triggered the request.
		/// </summary>
        public Int32 ThreadId { get; set; }

		/// <summary>
		/// Gets or sets the list of role names requested by the user.
		/// </summary>
		public List<string> RequestedRoleNames { get; set; }	
		
		/// <summary>
		/// Gets or sets the client logon GUID of the requesting user.
		/// </summary>
		public Guid ClientLogonGuid { get; set; }

		/// <summary>
		/// Gets or sets the network session ID of the requesting user.
		/// </summary>
		public Guid NetworkSessionId { get; set; } 
        #endregion

        #region Public methods

		/// <summary>
		/// Converts the elements of the data class into a well-formatted string.
		/// </summary>
		/// <returns>A string representation of the request elements.</returns>
        public override string ToString()
        {
            return SafeFormat.Format(
                "(ThreadId={0}, RequestedRoleNames={1}, ClientLogonGuid={2}, NetworkSessionId={3})",
                ThreadId,
                RequestedRoleNames == null ? "<none>" : RequestedRoleNames.ListToString(),
                ClientLogonGuid,
                NetworkSessionId);
        }
        #endregion
    }
}
