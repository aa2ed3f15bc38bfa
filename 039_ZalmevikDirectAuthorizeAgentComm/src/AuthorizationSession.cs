using System;
using System.Collections.Generic;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// The AuthorizationSession class represents the result of an enumeration of available authorizations |
    /// for a given session ID.
    /// </summary>
    public class AuthorizationSession : Serializable
    {
        /// <summary>
        /// The session ID for this session.  On legacy network-based authorization calls,
        /// this value will always be Utilities.InvalidSessionId.
        /// </summary>
        public Int32 SessionId { get; set; }

        /// <summary>
        /// The list of desktops within the current session which the authenticated user account
        /// has access to.
        /// </summary>
        public List<AuthorizationDesktop> Desktops { get; set; }

        /// <summary>
        /// Serializes the specified object
        /// </summary>
        /// <param name="simpleBinaryWriter"></param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // SessionId is written first as Int32, then the desktop list. Readers depend on this
            // order.
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.WriteList<AuthorizationDesktop>(Desktops);
        }

        /// <summary>
        /// Deserializes the specified object
        /// </summary>
        /// <param name="simpleBinaryReader"></param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadInt32();
            Desktops = simpleBinaryReader.ReadList<AuthorizationDesktop>();
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return SafeFormat.Format("(SessionId={0}, Desktops={1})",
                SessionId,
                Desktops == null ? "<none>" : Desktops.ListToString());
        }
    }
}
