using System;
using System.Collections.Generic;
using System.IO;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// A user's offline MFA profile, kept by the agent in its OfflineProfiles cache (keyed by the
    /// upper-case SID string): the passcode's shared token, the YubiKey secret, the mechanisms the
    /// user chose last at logon and in elevation, and when the profile was set up and expires.
    /// </summary>
    public class OfflineProfile : Serializable
    {
        /// <summary>
        /// Who set the profile up, and when
        /// </summary>
        public class ProfileData : Serializable
        {
            public string UserName { get; set; }
            public DateTime? LastUpdate { get; set; }

            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                simpleBinaryWriter.Write(UserName);
                simpleBinaryWriter.Write(LastUpdate);
            }

            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                UserName = simpleBinaryReader.ReadString();
                LastUpdate = simpleBinaryReader.ReadDateTime();
            }
        }

        /// <summary>
        /// The agent's offline profile cache file
        /// </summary>
        public static string FilePath
        {
            get { return Path.Combine(AgentSettings.CacheDirectory, FileNames.OfflineProfiles); }
        }

        public SerializableSid Sid { get; set; }
        public ProfileData Data { get; set; } = new ProfileData();
        public string SharedToken { get; set; }
        public string YubiKeySecret { get; set; }
        public List<string> PreferredChallengeInLogin { get; set; }
        public List<string> PreferredChallengeInDzDo { get; set; }
        public string SerializedData { get; set; }
        public DateTime ExpirationTime { get; set; }

        /// <summary>
        /// One diagnostics entry for each offline mechanism the profile holds (passcode, YubiKey)
        /// </summary>
        public IEnumerable<OfflineMfaDiagnostics.EntryData> EnumOfflineMfaDiagnostics(string userName)
        {
            if (!string.IsNullOrEmpty(SharedToken))
                yield return CreateEntry(userName, "Passcode");
            if (!string.IsNullOrEmpty(YubiKeySecret))
                yield return CreateEntry(userName, "YubiKey");
        }

        private OfflineMfaDiagnostics.EntryData CreateEntry(string userName, string configurationType)
        {
            return new OfflineMfaDiagnostics.EntryData
            {
                Key = Sid == null ? null : Sid.ToString(),
                Username = userName,
                ConfigurationType = configurationType,
                LastUpdate = Data == null ? null : Data.LastUpdate,
                SerializedData = SerializedData,
                ExpirationTime = ExpirationTime
            };
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Sid);
            simpleBinaryWriter.Write(Data);
            simpleBinaryWriter.Write(SharedToken);
            simpleBinaryWriter.Write(YubiKeySecret);
            simpleBinaryWriter.WriteStringList(PreferredChallengeInLogin);
            simpleBinaryWriter.WriteStringList(PreferredChallengeInDzDo);
            simpleBinaryWriter.Write(SerializedData);
            simpleBinaryWriter.Write(ExpirationTime);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Sid = simpleBinaryReader.Read<SerializableSid>();
            Data = simpleBinaryReader.Read<ProfileData>();
            SharedToken = simpleBinaryReader.ReadString();
            YubiKeySecret = simpleBinaryReader.ReadString();
            PreferredChallengeInLogin = simpleBinaryReader.ReadStringList();
            PreferredChallengeInDzDo = simpleBinaryReader.ReadStringList();
            SerializedData = simpleBinaryReader.ReadString();
            ExpirationTime = simpleBinaryReader.ReadDateTime() ?? DateTime.MinValue;
        }
    }
}
