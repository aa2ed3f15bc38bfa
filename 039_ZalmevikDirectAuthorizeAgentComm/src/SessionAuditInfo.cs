using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Date for each session that will be sent from the agent to server for auditing
    /// </summary>
    public class SessionAuditInfo : Serializable
    {
        /// <summary>
        /// Session id this auditing info is from
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// User object in the forest
        /// </summary>
        public SamName SamName { get; set; }

        /// <summary>
        /// If auditing has been requested by the client, this flag will be set to true
        /// </summary>
        public bool AlwaysAudit { get; set; }

        /// <summary>
        /// List of process diagnostics for each desktop
        /// </summary>
        public List<DesktopAuditInfo> DesktopAuditInfoList { get; set; }

        #region serialization
        /// <summary>
        /// See base class.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // No version is written; the reader depends on this exact field order.
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(SamName);
            simpleBinaryWriter.Write(AlwaysAudit);
            // The desktop list carries its own count, so a null or empty list is still readable.
            simpleBinaryWriter.WriteList(DesktopAuditInfoList);
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadInt32();
            SamName = simpleBinaryReader.Read<SamName>();
            AlwaysAudit = simpleBinaryReader.ReadBool();
            DesktopAuditInfoList = simpleBinaryReader.ReadList<DesktopAuditInfo>();
        }
        #endregion

        /// <summary>
        /// See base class.
        /// </summary>
        public override string ToString()
        {
            // Null members print as a placeholder so partial audit data can be logged.
            return SafeFormat.Format("(SesssionId={0}, SamName={1}, AlwaysAudit={2}, DesktopAuditInfo={3})",
                                     SessionId,
                                     SamName == null ? "<none>" : SamName.ToString(),
                                     AlwaysAudit,
                                     DesktopAuditInfoList == null ? "<none>" : DesktopAuditInfoList.ListToString());
        }
    }
}
