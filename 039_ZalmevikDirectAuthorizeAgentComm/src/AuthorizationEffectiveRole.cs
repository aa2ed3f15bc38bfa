/*
 * Carries one effective role membership as a four-field record, written to and read from a binary
 * stream by position and shown as a diagnostic string. Serialize and Deserialize must keep the
 * same order and widths.
 */
using System;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// The AuthorizationEffectiveRole passes information about an effective membership for
    /// the authorized user.
    /// </summary>
    /// <seealso cref="Zalmevik.Garratia.Serializable" />
    public class AuthorizationEffectiveRole : Serializable
    {
        public RoleReference RoleReference { get; set; }

        public bool IsActive { get; set; }

        public string CanonicalName { get; set; }

        public string RoleHandle { get; set; }

        /// <summary>
        /// Wire order is RoleReference, IsActive, CanonicalName, RoleHandle. Deserialize reads in
        /// this same sequence.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(RoleReference);
            simpleBinaryWriter.Write(IsActive);
            simpleBinaryWriter.Write(CanonicalName);
            simpleBinaryWriter.Write(RoleHandle);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            RoleReference = simpleBinaryReader.Read<RoleReference>();
            IsActive = simpleBinaryReader.ReadBool();
            CanonicalName = simpleBinaryReader.ReadString();
            RoleHandle = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(RoleReference='{0}', IsActive={1}, CanonicalName='{2}', RoleHandle='{3}')",
                RoleReference == null ? "<none>" : RoleReference.ToString(),
                IsActive,
                CanonicalName.NoneIfNullOrEmpty(),
                RoleHandle.NoneIfNullOrEmpty());
        }
    }
}
