using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// This is used by the agent to provide diagnostic information regarding the current session
    /// </summary>
    public class SessionInfo : Serializable
    {
        /// <summary>
        /// Session Id
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// The Base Sam Name of the user object that logged in
        /// </summary>
        public SamName BaseSamName { get; set; }

        /// <summary>
        /// The client machine from which the user is connecting
        /// </summary>
        public string ClientName { get; set; }

        /// <summary>
        /// Activated roles in this session
        /// </summary>
        public List<string> ActivatedRoleNames { get; set; }

        #region serialization
        /// <summary>
        /// See base class.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // No version is written; the reader depends on this exact field order.
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(BaseSamName);
            simpleBinaryWriter.Write(ClientName);
            // The role-name list carries its own count, so a null or empty list is still readable.
            simpleBinaryWriter.WriteStringList(ActivatedRoleNames);
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadInt32();
            BaseSamName = simpleBinaryReader.Read<SamName>();
            ClientName = simpleBinaryReader.ReadString();
            ActivatedRoleNames = simpleBinaryReader.ReadStringList();
        }
        #endregion

        /// <summary>
        /// See base class.
        /// </summary>
        public override string ToString()
        {
            // Null members print as a placeholder so an incomplete session still logs.
            return SafeFormat.Format("(SessionId={0}, BaseSamName={1}, ClientName='{2}', ActivatedRoleNames={3})",
                                     SessionId,
                                     BaseSamName == null ? "<none>" : BaseSamName.ToString(),
                                     ClientName.NoneIfNullOrEmpty(),
                                     ActivatedRoleNames == null ? "<none>" : ActivatedRoleNames.ListToString());
        }
    }
}
