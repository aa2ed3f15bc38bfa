/*
 * Describes the directory server type together with the paging setting and unique-identifier
 * attribute that go with it. Every constructor except the parameterless one ends in
 * PopulateProperties, which sets fixed values for known server types, requires a caller-supplied
 * identifier for Other and throws ApplicationException for any other value. The string path parses
 * the type name case-insensitively before the same switch runs. Equality requires the same runtime
 * type and matching fields, and the hash code combines the same three fields.
 */
using Zalmevik.Dravonex.Data;
using Newtonsoft.Json;
using System;


namespace Zalmevik.Cloud.Core.Interfaces
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ServerAttributesV1
    {
        public ServerAttributesV1() { }

        /// <summary>
        /// Passes no identifier, so KnownServerType.Other throws here.
        /// </summary>
        public ServerAttributesV1(KnownServerType serverType) : this(serverType, null) { }

        public ServerAttributesV1(KnownServerType serverType, string uniqueIdentifier)
        {
            PopulateProperties(serverType, uniqueIdentifier);
        }

        public ServerAttributesV1(string serverType, string uniqueIdentifier)
        {
            PopulateProperties(serverType, uniqueIdentifier);
        }

        public ServerAttributesV1(DataEntity de)
        {
            // A missing server-type key gives Unknown; a present one is read as a string and
            // parsed, and the identifier key is optional.
            if (de.Has(LDAPConfigV2Fields.ServerType))
            {
                PopulateProperties(de.Get<string>(LDAPConfigV2Fields.ServerType),
                    de.Get<string>(LDAPConfigV2Fields.UniqueIdentifier, null));
            }
            else
            {
                PopulateProperties(KnownServerType.Unknown, null);
            }
        }

        [JsonIgnore]
        public virtual int Version
        {
            get { return 1; }
        }

        #region -- JSON Properties --

        /// <summary>
        /// Newtonsoft.Json requires ServerType and UsePagedSearch to be present and non-null when
        /// deserializing, while UniqueIdentifier must be present but may be null.
        /// </summary>
        [JsonProperty(Required = Required.Always)]
        public KnownServerType ServerType { get; set; }

        [JsonProperty(Required = Required.Always)]
        public virtual bool UsePagedSearch { get; set; }

        [JsonProperty(Required = Required.AllowNull)]
        public virtual string UniqueIdentifier { get; set; }

        #endregion

        /// <summary>
        /// Parses the server type name and populates the properties for that server type.
        /// </summary>
        private void PopulateProperties(string serverType, string uniqueIdentifier)
        {
            KnownServerType ServerType;
            // Parsing ignores case, so "openldap" yields OpenLDAP; empty, whitespace or
            // unrecognised names throw.
            if (string.IsNullOrWhiteSpace(serverType) || !Enum.TryParse(serverType, true, out ServerType))
            {
                throw new ApplicationException("Unsupported server type.");
            }
            PopulateProperties(ServerType, uniqueIdentifier);
        }

        private void PopulateProperties(KnownServerType serverType, string uniqueIdentifier)
        {
            ServerType = serverType;
            switch (ServerType)
            {
                case KnownServerType.Domino654Plus:
                    {
                        UsePagedSearch = false;
                        UniqueIdentifier = "dominoUnid";
                        break;
                    }
                // These types turn paging on regardless of input.
                case KnownServerType.OpenLDAP:
                case KnownServerType.GenericRFC4520:
                    {
                        UsePagedSearch = true;
                        UniqueIdentifier = "entryUuid";
                        break;
                    }
                case KnownServerType.Unknown:
                    {
                        // Unknown leaves the identifier null, whereas LDAPConfigV2 reports
                        // "entryUuid" for Unknown.
                        UsePagedSearch = false;
                        UniqueIdentifier = null;
                        break;
                    }
                case KnownServerType.Other:
                    {
                        UsePagedSearch = false;
                        // Other needs a non-blank identifier; Other with null or whitespace
                        // throws.
                        if (string.IsNullOrWhiteSpace(uniqueIdentifier))
                        {
                            throw new ApplicationException("Other server types must have a unique identifier specified.");
                        }
                        UsePagedSearch = false;
                        UniqueIdentifier = uniqueIdentifier;
                        break;
                    }
                default:
                    {
                        // Reached by enum values with no case above, such as a numeric string that
                        // Enum.TryParse accepts without a named member.
                        throw new ApplicationException("Unsupported LDAP Server Type.");
                    }
            }
        }

        public override string ToString()
        {
            // A null or blank identifier prints as "unspecified".
            return string.Format("ServerType = {0}, UsePagedSearch = {1}, UniqueIdentifier = {2}",
                ServerType.ToString(), UsePagedSearch, string.IsNullOrWhiteSpace(UniqueIdentifier) ? "unspecified" : UniqueIdentifier);
        }

        public static bool operator ==(ServerAttributesV1 x, ServerAttributesV1 y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }
            if ((object)x == null && (object)y != null || (object)x != null && (object)y == null)
            {
                return false;
            }
            // The GetType check makes a derived-class instance unequal to a base instance with the
            // same values.
            return x.GetType() == y.GetType() && x.ServerType == y.ServerType &&
                x.UsePagedSearch == y.UsePagedSearch && x.UniqueIdentifier == y.UniqueIdentifier;
        }

        public static bool operator !=(ServerAttributesV1 x, ServerAttributesV1 y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            return this == (obj as ServerAttributesV1);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiplies by 31 between fields, and unchecked lets overflow wrap; with paging
                // off and a null identifier the result is the enum's integer value times 961,
                // since false hashes to 0.
                int hash = (int)ServerType;
                hash = hash * 31 + UsePagedSearch.GetHashCode();
                hash = hash * 31 + (UniqueIdentifier == null ? 0 : UniqueIdentifier.GetHashCode());
                return hash;
            }
        }
    }
}
