/*
 * Extends the LDAP configuration with the directory server type, the paged-search setting and the
 * attribute that holds each entry's unique identifier. The base constructor loads the mapped
 * fields first, then PopulateProperties reads the server type, fills paging and the identifier
 * with per-type defaults, and re-reads the two attribute maps from their own keys. The paging and
 * identifier getters mask stored values while the server type is Unknown, and the DataEntity
 * conversion, equality and ToString all read through those getters.
 */
using Zalmevik.Dravonex.Data;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Text;


namespace Zalmevik.Cloud.Core.Interfaces
{
    [JsonObject(MemberSerialization.OptIn)]
    public class LDAPConfigV2 : LDAPConfigV1
    {
        // Type of server to which DSS is connecting.
        private KnownServerType m_knownServerType;

        // Whether to use the paged search control.
        private bool m_usePagedSearch = false;

        // Name of the uniquekey attribute for DSS.
        private string m_uniqueIdentifier;

        private bool m_useBrokenShadowExpire = false;

        /// <summary>
        /// Starts empty so ToString can dump it; neither the DataEntity constructors nor the
        /// conversion operator touch it.
        /// </summary>
        private DataEntity m_advancedConfigurations = new DataEntity();

        /// <summary>
        /// Initializes a new instance of the <see cref="LDAPConfigV2"/> class.
        /// </summary>
        public LDAPConfigV2() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="LDAPConfigV2"/> class from the provided <see cref="DataEntity"/>.
        /// </summary>
        /// <param name="de">
        /// The DataEntity from which to create the configuration.
        /// </param>
        public LDAPConfigV2(DataEntity de) : base(de) { PopulateProperties(de); }
        /// <summary>
        /// Base loading runs before PopulateProperties, so the maps read here replace those the
        /// base already loaded.
        /// </summary>
        public LDAPConfigV2(DataEntity de, bool decryptPassword) :  base(de, decryptPassword) { PopulateProperties(de); }
        /// <summary>
        /// Runs after the full DataEntity load, so the server attributes replace the paging and
        /// identifier values derived from the entity.
        /// </summary>
        public LDAPConfigV2(DataEntity de, ServerAttributesV1 serverAttributes) : this(de)
        {
            this.ServerType = serverAttributes.ServerType;
            this.UsePagedSearch = serverAttributes.UsePagedSearch;
            this.UniqueIdentifier = serverAttributes.UniqueIdentifier;
        }

        [JsonIgnore]
        public override int Version
        {
            get { return 2; }
        }

        #region -- JSON Properties --

        [JsonProperty]
        public KnownServerType ServerType 
        {
            get { return m_knownServerType; }
            set { m_knownServerType = value; } 
        }

        [JsonProperty]
        public bool UsePagedSearch 
        {
            get
            {
                // While ServerType is Unknown this reports false whatever was stored.
                return this.ServerType != KnownServerType.Unknown && m_usePagedSearch;
            }
            set
            {
                m_usePagedSearch = value;
            } 
        }

        [JsonProperty]
        public string UniqueIdentifier 
        {
            get
            {
                // Unknown reports "entryUuid"; other types return the stored value, which is null
                // if never set.
                return (this.ServerType == KnownServerType.Unknown) ? "entryUuid" : m_uniqueIdentifier;
            }
            set
            {
                m_uniqueIdentifier = value;
            }
        }

        [JsonProperty]
        public bool UseBrokenShadowExpire
        {
            get { return m_useBrokenShadowExpire; }
            set { m_useBrokenShadowExpire = value; }
        }

        [JsonIgnore]
        public virtual string UuidFormat {
            get {
                // Domino654Plus yields "N" and every other server type "D".
                if (ServerType == KnownServerType.Domino654Plus)
                {
                    return "N";
                }
                else
                {
                    return "D";
                }
            }
        }

        [JsonProperty]
        public DataEntity AdvancedConfigurations
        {
            get { return m_advancedConfigurations; }
            set { m_advancedConfigurations = value; }
        }

        #endregion

        private void PopulateProperties(DataEntity de)
        {
            // When TryGet fails, the server type falls back to Unknown.
            if (!de.TryGet<KnownServerType>(LDAPConfigV2Fields.ServerType, out KnownServerType knownServerType))
            {
                knownServerType = KnownServerType.Unknown;
            }
            ServerType = knownServerType;

            switch (ServerType)
            {
                // Domino ignores any paging or identifier values in the entity.
                case KnownServerType.Domino654Plus:
                    {
                        UsePagedSearch = false;
                        UniqueIdentifier = "dominoUnid";
                        break;
                    }
                case KnownServerType.OpenLDAP:
                case KnownServerType.GenericRFC4520:
                    {
                        // Paging defaults to true when the key is absent, so an OpenLDAP entry
                        // without it gets paging on; the identifier is fixed.
                        UsePagedSearch = de.Get<bool>(LDAPConfigV2Fields.UsePagedSearch, true);
                        UniqueIdentifier = "entryUuid";
                        break;
                    }
                case KnownServerType.Unknown:
                    {
                        UsePagedSearch = false;
                        UniqueIdentifier = "entryUuid";
                        break;
                    }
                case KnownServerType.Other:
                    {
                        // Only Other takes the identifier from the entity, falling back to
                        // "entryUuid", and its paging defaults to false.
                        UsePagedSearch = de.Get<bool>(LDAPConfigV2Fields.UsePagedSearch, false);
                        UniqueIdentifier = de.Get<string>(LDAPConfigV2Fields.UniqueIdentifier, "entryUuid");
                        break;
                    }
            }
            // Read from LDAPConfigV2Fields keys, replacing whatever the base loaded under its
            // mapped names; missing keys give empty maps.
            PropertyToAttributeMap = de.Get<DataEntity>(LDAPConfigV2Fields.PropertyToAttributeMap, new DataEntity());
            ScriptingAttributeToUserAttributeMap = de.Get<DataEntity>(LDAPConfigV2Fields.ScriptingPropertyToAttributeMap, new DataEntity());
        }

        public static implicit operator DataEntity(LDAPConfigV2 cfg)
        {
            // Starts from the base conversion so all V1 keys are present; UseBrokenShadowExpire
            // and AdvancedConfigurations are not written.
            DataEntity de = (DataEntity)(cfg as LDAPConfigV1);
            de.Set(LDAPConfigV2Fields.ServerType, cfg.ServerType);
            // Uses the getters, so an Unknown server type writes false and "entryUuid" instead of
            // the stored values.
            de.Set(LDAPConfigV2Fields.UsePagedSearch, cfg.UsePagedSearch);
            de.Set(LDAPConfigV2Fields.UniqueIdentifier, cfg.UniqueIdentifier);
            de.Set(LDAPConfigV2Fields.PropertyToAttributeMap, cfg.PropertyToAttributeMap);
            de.Set(LDAPConfigV2Fields.ScriptingPropertyToAttributeMap, cfg.ScriptingAttributeToUserAttributeMap);
            return de;
        }

        public static bool operator ==(LDAPConfigV2 x, LDAPConfigV2 y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }
            if ((object)x == null && (object)y != null || (object)x != null && (object)y == null)
            {
                return false;
            }
            var equater = new DataEntityEquater(new string[] {});
            // Requires base equality plus matching server fields; the maps, skipped by the base
            // comparison, are compared with DataEntityEquater, while UseBrokenShadowExpire and
            // AdvancedConfigurations are not compared.
            return (x as LDAPConfigV1) == (y as LDAPConfigV1) && x.ServerType == y.ServerType &&
                   x.UniqueIdentifier == y.UniqueIdentifier && x.UsePagedSearch == y.UsePagedSearch &&
                   equater.Equals(x.PropertyToAttributeMap, y.PropertyToAttributeMap) && 
                   equater.Equals(x.ScriptingAttributeToUserAttributeMap, y.ScriptingAttributeToUserAttributeMap);
        }

        public override bool Equals(object obj)
        {
            // A non-LDAPConfigV2 argument becomes null and compares unequal.
            return this == (obj as LDAPConfigV2);
        }

        public static bool operator !=(LDAPConfigV2 x, LDAPConfigV2 y)
        {
            return !(x == y);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            // The base dump, which already includes Version through the override, comes first and
            // the V2 lines follow.
            StringBuilder sb = new StringBuilder(base.ToString());

            sb.AppendFormat("{0}: {1}\r\n", "ServerType", this.ServerType);
            sb.AppendFormat("{0}: {1}\r\n", "UsePagedSearch", this.UsePagedSearch);
            sb.AppendFormat("{0}: {1}\r\n", "UniqueIdentifier", this.UniqueIdentifier);
            sb.AppendFormat("{0}: {1}\r\n", "AdvancedConfigurations", AdvancedConfigurations.DumpFormatted(null, "  "));
            return sb.ToString();
        }
    }
}
