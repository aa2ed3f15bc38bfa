/*
 * Holds a snapshot of a Windows access token's fields (primary SID, SAM name, session, group SIDs,
 * owner, primary group and default DACL bytes) that travels through the binary stream. Values
 * arrive through InitializeFromToken, from either a caller's AccessToken or one opened on a
 * WindowsIdentity, or through Deserialize. Clone builds a new instance through the private copy
 * constructor, which calls Clone on each field. Serialize and Deserialize must keep the same field
 * order, led by a version number. ToString gives a one-line summary and ToFormattedString a
 * multi-line one.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    public class AccessTokenInfo : Serializable
    {
        /// <summary>
        /// Passed only to ListToString when ToString renders GroupSids; ToFormattedString formats
        /// the groups through AccessToken.FormatGroupSids without it.
        /// </summary>
        const int MAX_ITEMS = 100;
        /// <summary>
        /// Layout version written first by Serialize; Deserialize rejects streams stamped with a
        /// larger number.
        /// </summary>
        const short Version = 1;
        /// <summary>
        /// Leaves every reference property null and SessionId 0 until Deserialize or the setters
        /// fill them.
        /// </summary>
        public AccessTokenInfo()
        { }

        public AccessTokenInfo(WindowsIdentity windowsIdentity)
        {
            // The token opened from the identity lives only inside this using block, so
            // InitializeFromToken must take everything it needs before the block ends and disposes
            // it.
            using (AccessToken accessToken = new AccessToken(windowsIdentity))
            {
                InitializeFromToken(accessToken);
            }
        }

        /// <summary>
        /// The caller keeps ownership of accessToken; this constructor does not dispose it.
        /// </summary>
        public AccessTokenInfo(AccessToken accessToken)
        {
            InitializeFromToken(accessToken);
        }

        public SerializableSid PrimarySid { get; set; }

        public SamName SamName { get; set; }

        public int SessionId { get; set; }

        public List<SidAndAttributes> GroupSids { get; set; }

        public SerializableSid Owner { get; set; }

        public SerializableSid PrimaryGroup { get; set; }

        public byte[] DefaultDacl { get; set; }

        /// <summary>
        /// Writes the version, then each property in a fixed order; Deserialize reads them back in
        /// exactly this order, so adding or moving a field means changing both methods together.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(PrimarySid);
            simpleBinaryWriter.Write(SamName);
            simpleBinaryWriter.Write(SessionId);
            simpleBinaryWriter.WriteList(GroupSids);
            simpleBinaryWriter.Write(Owner);
            simpleBinaryWriter.Write(PrimaryGroup);
            simpleBinaryWriter.Write(DefaultDacl);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            short version = simpleBinaryReader.ReadInt16();
            // Only a newer layout is refused: a stream stamped 2 throws, while 1 or any lower
            // number is read with the current field layout.
            if (version > Version)
            {
                throw new IncompatibleVersionException(this, Version, version);
            }
            PrimarySid = simpleBinaryReader.Read<SerializableSid>();
            SamName = simpleBinaryReader.Read<SamName>();
            SessionId = simpleBinaryReader.ReadInt32();
            GroupSids = simpleBinaryReader.ReadList<SidAndAttributes>();
            Owner = simpleBinaryReader.Read<SerializableSid>();
            PrimaryGroup = simpleBinaryReader.Read<SerializableSid>();
            DefaultDacl = simpleBinaryReader.ReadByteArray();
        }


        public AccessTokenInfo Clone()
        {
            return new AccessTokenInfo(this);
        }

        /// <summary>
        /// Backs Clone. A null reference property stays null, and otherwise the result of its Clone
        /// is stored. SessionId is an int and is assigned directly.
        /// </summary>
        AccessTokenInfo(AccessTokenInfo accessTokenInfo)
        {
            PrimarySid = accessTokenInfo.PrimarySid == null ? null : (SerializableSid)accessTokenInfo.PrimarySid.Clone();
            GroupSids = accessTokenInfo.GroupSids == null ? null : accessTokenInfo.GroupSids.Clone();
            SamName = accessTokenInfo.SamName == null ? null : (SamName)accessTokenInfo.SamName.Clone();
            SessionId = accessTokenInfo.SessionId;
            Owner = accessTokenInfo.Owner == null ? null : (SerializableSid)accessTokenInfo.Owner.Clone();
            PrimaryGroup = accessTokenInfo.PrimaryGroup == null ? null : (SerializableSid)accessTokenInfo.PrimaryGroup.Clone();
            DefaultDacl = Zalmevik.Garratia.Utilities.CloneByteArray(accessTokenInfo.DefaultDacl);
        }

        /// <summary>
        /// Applies the same per-field rules as the copy constructor, reading from the token
        /// instead.
        /// </summary>
        void InitializeFromToken(AccessToken accessToken)
        {
            PrimarySid = accessToken.PrimarySid == null ? null : (SerializableSid)accessToken.PrimarySid.Clone();
            GroupSids = accessToken.GroupSids == null ? null : accessToken.GroupSids.Clone();
            SamName = accessToken.SamName == null ? null : (SamName)accessToken.SamName.Clone();
            SessionId = accessToken.SessionId;
            Owner = accessToken.Owner == null ? null : (SerializableSid)accessToken.Owner.Clone();
            PrimaryGroup = accessToken.PrimaryGroup == null ? null : (SerializableSid)accessToken.PrimaryGroup.Clone();
            DefaultDacl = Zalmevik.Garratia.Utilities.CloneByteArray(accessToken.DefaultDacl);
        }
        public override string ToString()
        {
            return SafeFormat.Format("(PrimarySid='{0}', SamName={1}, SessionId={2}, GroupSids={3}, Owner={4}, PrimaryGroup={5}, DefaultDacl={6})",
                PrimarySid == null ? "<none>" : PrimarySid.ToString(),
                SamName == null ? "<none>" : SamName.ToString(),
                SessionId,
                GroupSids == null ? "<none>" : GroupSids.ListToString(MAX_ITEMS),
                Owner == null ? "<none>" : Owner.ToString(),
                PrimaryGroup == null ? "<none>" : PrimaryGroup.ToString(),
                DefaultDacl == null ? "<none>" : SafeFormat.Format("{0} bytes", DefaultDacl.Length));
        }

        /// <summary>
        /// Shows the same values as ToString, one per line.
        /// </summary>
        public string ToFormattedString()
        {
            return SafeFormat.Format("PrimarySid='{0}'\nSamName={1}\nSessionId={2}\nGroupSids={3}\nOwner={4}\nPrimaryGroup={5}\nDefaultDacl={6}",
               PrimarySid == null ? "<none>" : PrimarySid.ToString(),
               SamName == null ? "<none>" : SamName.ToString(),
               SessionId,
               AccessToken.FormatGroupSids(GroupSids),
               Owner == null ? "<none>" : Owner.ToString(),
               PrimaryGroup == null ? "<none>" : PrimaryGroup.ToString(),
               DefaultDacl == null ? "<none>" : SafeFormat.Format("{0} bytes", DefaultDacl.Length));
        }
    }
}
