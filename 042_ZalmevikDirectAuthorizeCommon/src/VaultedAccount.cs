using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Represents a vaulted account
    /// </summary>
    public class VaultedAccount : Serializable
    {
        /// <summary>
        /// Serialize and Deserialize must keep ID, UserName, DomainName in the same order.
        /// </summary>
        public String ID
        {
            get;
            set;
        }

        /// <summary>
        /// When calling public API, this needs to be the account name with format user@domain. Users need to convert it to this format when passing to API.
        /// </summary>
        public String UserName
        {
            get;
            set;
        }

        public String DomainName
        {
            get;
            set;
        }

        public String Name
        {
            get
            {
                // If username contain domain + username - retain as is.
                // If not - attached domain part with @.
                if (UserName.IndexOf("@", StringComparison.OrdinalIgnoreCase) == -1 &&
                    UserName.IndexOf("/", StringComparison.OrdinalIgnoreCase) == -1)
                {
                    return SafeFormat.Format("{0}@{1}", UserName, DomainName);
                }
                return UserName;
            }
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(ID);
            simpleBinaryWriter.Write(UserName);
            simpleBinaryWriter.Write(DomainName);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ID= simpleBinaryReader.ReadString();
            UserName = simpleBinaryReader.ReadString();
            DomainName = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ID='{0}', UserName='{1}', DomainName='{2}')", ID.NoneIfNullOrEmpty(), UserName.NoneIfNullOrEmpty(), DomainName.NoneIfNullOrEmpty());
        }
    }
}
