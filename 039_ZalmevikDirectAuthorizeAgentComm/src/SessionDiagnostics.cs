using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Class used by the Agent (and potentially others) to provide diagnostic information regarding the current session
    /// </summary>
    public class SessionDiagnostics : Serializable
    {
        /// <summary>
        /// Session ID
        /// </summary>
        public int SessionId { get; set; }

        /// <summary>
        /// User object in the forest
        /// </summary>
        public SamName SamName { get; set; }

        /// <summary>
        /// Logon type of session
        /// </summary>
        public LogonType LogonType { get; set; }

        /// <summary>
        /// If auditing has been requested by the client, this flag will be set to true
        /// </summary>
        public bool AlwaysAudit { get; set; }

        /// <summary>
        /// List of process diagnostics for each desktop
        /// </summary>
        public List<DesktopDiagnostics> DesktopList { get; set; }

        #region serialization
        /// <summary>
        /// See base class.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // No version is written; the reader depends on this exact field order.
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.Write(SamName);
            // LogonType goes out as a 32-bit int here, unlike the single byte used by
            // RoleDefinition.
            simpleBinaryWriter.Write((int)LogonType);
            simpleBinaryWriter.Write(AlwaysAudit);
            simpleBinaryWriter.WriteList(DesktopList);
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadInt32();
            SamName = simpleBinaryReader.Read<SamName>();
            // Must stay ReadInt32 to match the int written by Serialize.
            LogonType = (LogonType)simpleBinaryReader.ReadInt32();
            AlwaysAudit = simpleBinaryReader.ReadBool();
            DesktopList = simpleBinaryReader.ReadList<DesktopDiagnostics>();
        }
        #endregion

        /// <summary>
        /// See base class.
        /// </summary>
        public override string ToString()
        {
            // SamName is passed directly, so a null one formats however SafeFormat renders null.
            return SafeFormat.Format("(SessionId={0}, SamName={1}, LogonType={2}, AlwaysAudit={3}, DesktopDiagnostics={4})",
                                     SessionId,
                                     SamName,
                                     LogonType,
                                     AlwaysAudit,
                                     DesktopList == null ? "<none>" : DesktopList.ListToString());
        }
    }
}
