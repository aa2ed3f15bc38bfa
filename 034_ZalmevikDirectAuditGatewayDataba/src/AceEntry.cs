using System;

namespace Zalmevik.DirectAudit.GatewayDatabase
{
    /// <summary>
    /// One access control entry as the client sends it (a BinaryFormatter buffer of AceEntry[]):
    /// the trustee and the access rights granted to it.
    /// </summary>
    [Serializable]
    public class AceEntry
    {
        public byte[] TrusteeSid;
        public int TrusteeType;
        public string TrusteeUsername;
        public int AccessRight;

        public AceEntry(byte[] trusteeSid, int trusteeType, string trusteeUsername, int accessRight)
        {
            TrusteeSid = trusteeSid;
            TrusteeType = trusteeType;
            TrusteeUsername = trusteeUsername;
            AccessRight = accessRight;
        }
    }

    /// <summary>
    /// A trusted agent or collector, by id, as the client sends it (TrustedComputerEntry[]).
    /// </summary>
    [Serializable]
    public class TrustedComputerEntry
    {
        public string Id;

        public TrustedComputerEntry(string id)
        {
            Id = id;
        }
    }

    /// <summary>
    /// A site and its type, as the client sends it (SiteEntry[]).
    /// </summary>
    [Serializable]
    public class SiteEntry
    {
        public string Name;
        public int Type;

        public SiteEntry(string name, int type)
        {
            Name = name;
            Type = type;
        }
    }
}
