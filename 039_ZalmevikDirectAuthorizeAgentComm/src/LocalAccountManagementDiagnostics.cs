using Zalmevik.Garratia;
using System.Collections.Generic;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// class to store the local account management diagnostics data
    /// </summary>
    public class LocalAccountManagementDiagnostics : Cfw.Serializable
    {
        /// <summary>
        /// flag if local account management is enabled
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// flag if local account management is enforced
        /// </summary>
        public bool Enforced { get; set; }

        /// <summary>
        /// notification command setting
        /// </summary>
        public string NotificationCommand { get; set; }

        /// <summary>
        /// setting for synchronize interval
        /// </summary>
        public int SyncInterval { get; set; }

        /// <summary>
        /// list of local users
        /// </summary>
        public List<ZoneLocalUser> LocalUsers { get; set; }

        /// <summary>
        /// list of local groups 
        /// </summary>
        public List<ZoneLocalGroup> LocalGroups { get; set; }

        
        /// <summary>
        /// override method: Encode
        /// </summary>
        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            // Both booleans come first, then the command and the interval. Deserialize reads them
            // in this order, and the user and group lists follow as nested Serializable lists.
            simpleBinaryWriter.Write(this.Enabled);
            simpleBinaryWriter.Write(this.Enforced);
            simpleBinaryWriter.Write(this.NotificationCommand);
            simpleBinaryWriter.Write(this.SyncInterval);
            simpleBinaryWriter.WriteList(this.LocalUsers);
            simpleBinaryWriter.WriteList(this.LocalGroups);
        }

        /// <summary>
        /// override method: Decode
        /// </summary>
        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            this.Enabled = simpleBinaryReader.ReadBool();
            this.Enforced = simpleBinaryReader.ReadBool();
            this.NotificationCommand = simpleBinaryReader.ReadString();
            // The interval travels as a signed 32-bit int; this type gives it no unit or range.
            this.SyncInterval = simpleBinaryReader.ReadInt32();
            this.LocalUsers = simpleBinaryReader.ReadList<ZoneLocalUser>();
            this.LocalGroups = simpleBinaryReader.ReadList<ZoneLocalGroup>();
        }

        /// <summary>
        /// override method: ToString
        /// </summary>
        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(Enabled={0}, Enforced={1}, NotificationCommand={2}, SyncInterval={3}, LocalUsers={4}, LocalGroups={5})", 
                this.Enabled, 
                this.Enforced, 
                this.NotificationCommand.NoneIfNullOrEmpty(), 
                this.SyncInterval, 
                this.LocalUsers == null ? "<none>" : this.LocalUsers.ListToString(), 
                this.LocalGroups == null ? "<none>" : this.LocalGroups.ListToString());
        }
    }
}
