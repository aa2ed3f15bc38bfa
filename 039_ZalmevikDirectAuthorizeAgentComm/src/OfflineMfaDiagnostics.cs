using System;
using System.Collections.Generic;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Offline MFA provisioning of the users of this computer, as dzdiag /o shows it: the user names
    /// and one entry per provisioned profile.
    /// </summary>
    public class OfflineMfaDiagnostics : Serializable
    {
        public class EntryData : Serializable
        {
            /// <summary>
            /// SID string of the profile's user
            /// </summary>
            public string Key { get; set; }
            public string Username { get; set; }
            public string ConfigurationType { get; set; }
            public string DeviceType { get; set; }
            public DateTime? LastUpdate { get; set; }
            public string SerializedData { get; set; }
            public DateTime ExpirationTime { get; set; }

            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                simpleBinaryWriter.Write(Key);
                simpleBinaryWriter.Write(Username);
                simpleBinaryWriter.Write(ConfigurationType);
                simpleBinaryWriter.Write(DeviceType);
                simpleBinaryWriter.Write(LastUpdate);
                simpleBinaryWriter.Write(SerializedData);
                simpleBinaryWriter.Write(ExpirationTime);
            }

            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                Key = simpleBinaryReader.ReadString();
                Username = simpleBinaryReader.ReadString();
                ConfigurationType = simpleBinaryReader.ReadString();
                DeviceType = simpleBinaryReader.ReadString();
                LastUpdate = simpleBinaryReader.ReadDateTime();
                SerializedData = simpleBinaryReader.ReadString();
                ExpirationTime = simpleBinaryReader.ReadDateTime() ?? DateTime.MinValue;
            }

            public override string ToString()
            {
                return SafeFormat.Format("(Key='{0}', Username='{1}', ConfigurationType='{2}', DeviceType='{3}', LastUpdate={4}, ExpirationTime={5})",
                    Key, Username, ConfigurationType, DeviceType, LastUpdate, ExpirationTime);
            }
        }

        public List<string> Users { get; set; }
        public List<EntryData> Entries { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.WriteStringList(Users);
            simpleBinaryWriter.WriteList(Entries);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Users = simpleBinaryReader.ReadStringList();
            Entries = simpleBinaryReader.ReadList<EntryData>();
        }
    }
}
