using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// A desktop of a logon session as the agent knows it: its identity, the audit flags the
    /// DirectAuthorize agent reports for it, and whether the wash module audits it.
    /// </summary>
    public class DesktopInfo
    {
        public DesktopInfo(Guid guid, string name)
        {
            Guid = guid;
            Name = name;
        }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public int SessionId { get; set; }

        public string SamName { get; set; }

        public bool SessionAlwaysAuditStatus { get; set; }

        public bool DeskTopAlwaysAuditStatus { get; set; }

        public bool DeskTopAuditNowStatus { get; set; }

        /// <summary>
        /// Whether the desktop is audited (set by the wash module from the flags above).
        /// </summary>
        public bool Audit { get; set; }

        public static DesktopInfo Clone(DesktopInfo info)
        {
            return (DesktopInfo)info.MemberwiseClone();
        }

        /// <summary>
        /// The part of the desktop the recorder in the session is told about.
        /// </summary>
        public DesktopData GetDesktopData()
        {
            return new DesktopData { Guid = Guid, Name = Name, Audit = Audit };
        }
    }

    /// <summary>
    /// A desktop as sent to the recorder (wash) over its session pipe.
    /// </summary>
    public class DesktopData : Serializable
    {
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public bool Audit { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Guid);
            simpleBinaryWriter.Write(Name);
            simpleBinaryWriter.Write(Audit);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Guid = simpleBinaryReader.ReadGuid();
            Name = simpleBinaryReader.ReadString();
            Audit = simpleBinaryReader.ReadBool();
        }
    }
}
