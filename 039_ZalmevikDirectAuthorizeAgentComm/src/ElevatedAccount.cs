/*
 * Base of the elevation account types. Its Serialize and Deserialize handle only a leading Int16
 * version and reject versions newer than 1, and subclasses call them before writing their own
 * version and fields. Matches compares two accounts after rewriting any ElevatedSelfAccount that
 * has no additional groups into an ElevatedServiceAccount carrying the caller's sid.
 */
using System;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    // The common base for elevation options.
    public class ElevatedAccount : Serializable
    {
        private const short Version = 1;

        // we're a base class, always encapsulated.
        public override bool IsInClassHierarchy => true;

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Version);
        }
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            var versionFromBinary = simpleBinaryReader.ReadInt16();
            if (versionFromBinary > Version) throw new IncompatibleVersionException(this, Version, versionFromBinary);
        }

        // functionally equivalent.
        public bool Matches(ElevatedAccount elevatedAccount, SecurityIdentifier self)
        {
            if (elevatedAccount == null) throw new ArgumentNullException(nameof(elevatedAccount));
            if (self == null) throw new ArgumentNullException(nameof(self));

            ElevatedAccount left = TransformSelfAccount(this, self);
            ElevatedAccount right = TransformSelfAccount(elevatedAccount, self);

            // The result comes from the left side's Equals override. For example, a self account
            // with an empty group list matches an ElevatedServiceAccount whose Sid equals self.
            return left.Equals(right);
        }

        // If the account is the elevating user without additional groups,
        // transform it to an account with that user's sid.
        private ElevatedAccount TransformSelfAccount(ElevatedAccount elevatedAccount, SecurityIdentifier self)
        {
            if (elevatedAccount is ElevatedSelfAccount elevatedSelfAccount && 
                (elevatedSelfAccount.AdditionalGroups == null || elevatedSelfAccount.AdditionalGroups.Count() == 0))
            {
                return new ElevatedServiceAccount() { Sid = (SerializableSid)self };
            }

            return elevatedAccount;
        }
    }
}
