using System;
using System.Collections.Generic;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Class representing an elevated account
    /// </summary>
    public class SerializableElevatedAccount : Serializable
    {
        /// <summary>
        /// The elevated account type
        /// </summary>
        public ElevatedAccountType AccountType { get; set; }

        /// <summary>
        /// Additional self groups
        /// </summary>
        public List<string> AdditionalSelfGroups { get; set; }

        /// <summary>
        /// The service account sid
        /// </summary>
        public SerializableSid ServiceAccount { get; set; }


        /// <summary>
        /// Constructor
        /// </summary>
        public SerializableElevatedAccount()
        {
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="simpleBinaryWriter">The SimpleBinaryWriter to write to</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The account type is written as a 32-bit integer and read back with ReadInt32; both
            // sides must match.
            simpleBinaryWriter.Write((Int32) AccountType);
            simpleBinaryWriter.WriteStringList(AdditionalSelfGroups);
            // This type writes no version, so the order type, groups, service account is fixed.
            simpleBinaryWriter.Write(ServiceAccount);
        }

        /// <summary>
        /// See base class.
        /// </summary>
        /// <param name="simpleBinaryReader">The SimpleBinaryReader to read from</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            AccountType = (ElevatedAccountType) simpleBinaryReader.ReadInt32();
            AdditionalSelfGroups = simpleBinaryReader.ReadStringList();
            ServiceAccount = simpleBinaryReader.Read<SerializableSid>();
        }

        /// <summary>
        /// See base class.
        /// </summary>
        public override string ToString()
        {
            // Only the fields meaningful for each account type are printed; unknown types print
            // everything.
            switch (AccountType)
            {
                case ElevatedAccountType.Self:
                    return SafeFormat.Format("(ElevatedSelfAccount, AdditionalGroups={0})",
                                             AdditionalSelfGroups == null ? "<none>" : AdditionalSelfGroups.ListToString());
                case ElevatedAccountType.ServiceAccount:
                    return SafeFormat.Format("(ElevatedServiceAccount, ServiceAccount={0})",
                                             ServiceAccount == null ? "<none>" : ServiceAccount.ToString());
                default:
                    return SafeFormat.Format("(AccountType={0}, AdditionalSelfGroups={1}, ServiceAccount={2})",
                                             AccountType,
                                             AdditionalSelfGroups == null ? "<none>" : AdditionalSelfGroups.ListToString(),
                                             ServiceAccount == null ? "<none>" : ServiceAccount.ToString());
            }
        }
    }
}
