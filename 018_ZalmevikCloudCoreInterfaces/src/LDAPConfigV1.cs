/*
 * Holds the settings for connecting to a remote LDAP directory and converts them to and from a
 * DataEntity by reflection over the DataEntityNameMapping attributes on its public properties. The
 * DataEntity constructors and PopulateFromDataEntity copy each mapped key into its property
 * through the property setters, so HostNameAsString's setter also derives HostName and Port. The
 * explicit DataEntity operator writes the same keys back. Static reflection lists built at type
 * initialisation drive loading, saving, Validate and ToString, while the equality operators
 * compare the connection fields and treat proxies as sets.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Zalmevik.Dravonex.Core.Encryption;
using Zalmevik.Dravonex.Data;


namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Only members marked JsonProperty are serialized, so Port and HostName travel in JSON while
    /// Version and the backing fields do not.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LDAPConfigV1
    {
        // Basic remote LDAP parameters.
        protected const int DEFAULT_LDAPS_PORT = 636;
        /// <summary>
        /// Starts at 636 and is replaced whenever HostNameAsString is assigned.
        /// </summary>
        protected int m_port = DEFAULT_LDAPS_PORT;

        protected string m_hostNameAsString;        // hostname as string, may include port
        /// <summary>
        /// Backing fields for the two map properties; while one is null its getter hands out a
        /// fresh empty DataEntity.
        /// </summary>
        private DataEntity m_propertyToAttributeMap;
        private DataEntity m_scriptingAttributeToUserAttributeMap;

        protected bool m_verifyServerCertificate = true;

        protected LDAPAuthenticationMechanism m_authMechanism = LDAPAuthenticationMechanism.SimpleSSL;
        protected string m_description = string.Empty;

        protected bool m_rejectDuplicateSearchResults = true;
        public LDAPConfigV1() { }
        /// <summary>
        /// Loads mapped values with password decryption on, and throws ArgumentException when a
        /// required key is absent.
        /// </summary>
        public LDAPConfigV1(DataEntity de) { PopulateFromDataEntity(de); }
        /// <summary>
        /// Passing false leaves the password as its stored string.
        /// </summary>
        public LDAPConfigV1(DataEntity de, bool decryptPassword) { PopulateFromDataEntity(de, decryptPassword); }

        [JsonIgnore]
        public virtual int Version { get { return 1; } }

        [JsonProperty]
        [RequiredProperty]
        [DataEntityNameMapping("serviceInstanceName")]
        public string ServiceInstanceName { get; set; }

        [JsonProperty]
        [RequiredProperty]
        [DataEntityNameMapping("baseDn")]
        public string BaseDN { get; set; }

        [JsonProperty]
        [RequiredProperty]
        [DataEntityNameMapping("hostName")]
        public string HostNameAsString { 
            get { return m_hostNameAsString; }
            // Splits on the first colon so HostName and Port follow the combined string: "dc1:389"
            // gives HostName "dc1" and Port 389, while "dc1" gives HostName "dc1" and Port 636. A
            // port part that is not a whole number from 1 to 65535, such as "dc1:abc" or "dc1:0",
            // throws ArgumentException before m_port, HostName or Port change, though the stored
            // string already holds the new value.
            set {
                m_hostNameAsString = value;

                if (m_hostNameAsString.Contains(':'))
                {
                    // TrimStart removes every leading colon, so "dc1::389" also parses as port
                    // 389.
                    string s_portAsString = m_hostNameAsString.Substring(m_hostNameAsString.IndexOf(':')).TrimStart(':');
                    int n_port;
                    if (!int.TryParse(s_portAsString, out n_port) || n_port <= 0 || n_port > 0xFFFF)
                        throw new ArgumentException("Port is not an integer", "port");

                    m_port = n_port;
                    HostName = m_hostNameAsString.Substring(0, m_hostNameAsString.IndexOf(':'));
                }
                else
                {
                    m_port = DEFAULT_LDAPS_PORT;
                    HostName = m_hostNameAsString;
                }

                // Port is assigned last so it matches the parsed value when the setter returns; a
                // later direct assignment to Port overrides it.
                Port = m_port;
            }
        }

        [JsonProperty]
        [RequiredProperty]
        [DataEntityNameMapping("userName")]
        public string UserName { get; set; }

        [JsonProperty]
        [DataEntityNameMapping("loginSuffix")]
        public string LoginSuffix { get; set; }

        [JsonProperty]
        [DataEntityNameMapping("password")]
        public string Password { get; set; }

        [JsonProperty]
        [RequiredProperty]
        [DataEntityNameMapping("proxies")]
        public IEnumerable<string> Proxies { get; set; }

        /// <summary>
        /// Has no DataEntityNameMapping, so DataEntity loading fills it only through
        /// HostNameAsString's setter.
        /// </summary>
        [JsonProperty]
        public int Port { get; set; }

        [JsonProperty]
        public string HostName { get; set; }

        [JsonProperty]
        [DataEntityNameMapping("description")]
        public string Description { get { return m_description; } set { m_description = value; } }

        [JsonProperty]
        [DataEntityNameMapping("verifyServerCertificate")]
        public bool VerifyServerCertificate {
            get { return m_verifyServerCertificate; }
            set { m_verifyServerCertificate = value; }
        }

        [JsonProperty]
        [DataEntityNameMapping("authMechanism")]
        public LDAPAuthenticationMechanism AuthMechanism {
            get { return m_authMechanism; }
            set { m_authMechanism = value; }
        }

        [JsonProperty]
        [DataEntityNameMapping("rejectDuplicateSearchResults")]
        public bool RejectDuplicateSearchResults {
            get { return m_rejectDuplicateSearchResults; }
            set { m_rejectDuplicateSearchResults = value; }
        }

        [JsonProperty]
        [RequiredProperty]
        [DataEntityNameMapping("directoryServiceUuid")]
        public string DirectoryServiceUuid { get; set; }

        [JsonProperty]
        [DataEntityNameMapping("PropertyToAttributeMap")]
        public DataEntity PropertyToAttributeMap { 
            get {
                // The empty DataEntity returned here is not stored, so changes made to it are
                // lost; the setter likewise turns null into an empty map.
                return m_propertyToAttributeMap ?? new DataEntity();
            }
            set {
                m_propertyToAttributeMap = value ?? new DataEntity();
            } 
        }

        [JsonProperty]
        [DataEntityNameMapping("scriptingAttributeToUserAttributeMap")]
        public DataEntity ScriptingAttributeToUserAttributeMap
        {
            get
            {
                return m_scriptingAttributeToUserAttributeMap ?? new DataEntity();
            }
            set
            {
                m_scriptingAttributeToUserAttributeMap = value ?? new DataEntity();
            }
        }

        /// <summary>
        /// Copies values from a DataEntity into our properties based on DataEntityNameMapping
        /// attributes.
        /// </summary>
        public void PopulateFromDataEntity(DataEntity de)
        {
            // Delegates with decryption on, matching the single-argument constructor.
            PopulateFromDataEntity(de, true);
        }

        /// <summary>
        /// Copies values from a DataEntity into our properties based on DataEntityNameMapping
        /// attributes. Allows the function to control whether to decrypt the password if present
        /// so that diagnostic functions can report on the encrypted password value.
        /// </summary>
        /// <param name="de">The data entity containing the configuration.</param>
        /// <param name="decryptPassword">true to decrypt the password, false otherwise.</param>
        public void PopulateFromDataEntity(DataEntity de, bool decryptPassword)
        {
            // Pull properties from new data entity.
            foreach (PropertyInfo pi in s_mappedDataEntityProperties)
            {
                // Keys are looked up by the mapped name, not the property name, so
                // HostNameAsString reads "hostName".
                if (de.Has(pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName))
                {
                    object value = null;
                    if (pi.PropertyType == typeof(string))
                    {
                        // The password is recognised by comparing mapped names with the Password
                        // property's mapping, then read as a SafeString and its Decrypted value
                        // stored.
                        if (decryptPassword &&
                            pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName ==
                            typeof(LDAPConfigV1).GetProperty("Password").
                            GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName)
                        {
                            value = de.Get<SafeString>(
                                pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName).Decrypted;
                        }
                        else
                        {
                            // Every other string, and the password when decryption is off, is read
                            // as a plain string.
                            value = de.Get<string>(pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName);
                        }
                    }
                    else if (pi.PropertyType == typeof(bool))
                    {
                        value = de.Get<bool>(pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName);
                    }
                    else if (pi.PropertyType == typeof(int))
                    {
                        value = de.Get<int>(pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName);
                    }
                    else if (pi.PropertyType == typeof(IEnumerable<string>))
                    {
                        // IEnumerable<string> properties are read as List<string> for the Get
                        // call.
                        value = de.Get<List<string>>(pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName);
                    }
                    else if (pi.PropertyType == typeof(LDAPAuthenticationMechanism))
                    {
                        value = de.Get<LDAPAuthenticationMechanism>(
                            pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName);
                    }
                    else if (pi.PropertyType == typeof(DataEntity))
                    {
                        value = de.Get<DataEntity>(
                            pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName);
                    }
                    else
                    {
                        // A mapped property of any type not handled above stops loading with
                        // ArgumentException; properties earlier in the list stay set.
                        throw new ArgumentException(
                            String.Format("Unexpected type: {0}", pi.PropertyType.Name));
                    }
                    // The value goes through the public setter, so setter logic such as
                    // HostNameAsString's parsing and the maps' null-to-empty rule applies.
                    GetType().InvokeMember(pi.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetProperty, null, this, new object[] { value });
                }
                else if (pi.GetCustomAttribute<RequiredPropertyAttribute>() != null)
                {
                    // Only a missing key fails here; a present key with an empty value is left for
                    // Validate.
                    throw new ArgumentException(String.Format("MandatoryParameter {0} is not present in the data entity.", pi.Name));
                }
            }
        }

        /// <summary>
        /// Calls Set for every mapped property under its mapped key so PopulateFromDataEntity can
        /// read the result back; Port and HostName are not written separately because the hostName
        /// key carries both.
        /// </summary>
        public static explicit operator DataEntity(LDAPConfigV1 cfg)
        {
            DataEntity de = new DataEntity();
            foreach (PropertyInfo pi in s_mappedDataEntityProperties)
            {
                // Password is wrapped in a SafeString, the form the decrypting read path reads
                // back.
                if (pi.Name == "Password")
                {
                    de.Set(pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName,
                        new SafeString(pi.GetGetMethod().Invoke(cfg, null) as string));
                }
                else
                {
                    de.Set(pi.GetCustomAttribute<DataEntityNameMappingAttribute>().MappedDataEntityName,
                        pi.GetGetMethod().Invoke(cfg, null));
                }
            }
            return de;
        }

        /// <summary>
        /// Validates the configuration and throws an exception for any invalid configuration elements.
        /// </summary>
        /// <returns>true of the configuration is valid.</returns>
        public virtual bool Validate()
        {
            // Checks the required string properties ServiceInstanceName, BaseDN, HostNameAsString,
            // UserName and DirectoryServiceUuid; null, empty and whitespace-only values all fail.
            foreach (string s_name in s_requiredStringProperties)
            {
                if (String.IsNullOrWhiteSpace(GetType().InvokeMember(s_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, this, null) as string))
                {
                    throw new ArgumentException(String.Format("Required property {0} is not set.", s_name), s_name);
                }
            }
            // Port is checked separately because no int property is marked required; the message's
            // upper bound is ushort.MaxValue, 65535.
            if (Port <= 0 || Port > 65535)
            {
                throw new ArgumentException(String.Format("Port must have a value between 1 and {0} inclusive", ushort.MaxValue), "port");
            }
            // Rejects enum values cast from integers that have no named member.
            if (!Enum.IsDefined(typeof(LDAPAuthenticationMechanism), AuthMechanism))
            {
                throw new ArgumentException(String.Format("Unknown AuthMechanism {0}", AuthMechanism.ToString()), "AuthMechanism");
            }
            // Loading only requires the proxies key to exist; an empty list is rejected here.
            if ((Proxies == null) || (Proxies.Count() == 0))
            {
                throw new ArgumentException("No proxies are specified", "Proxies");
            }
            return true;
        }

        /// <summary>
        /// Similar to Validate() except it traps the exception and simply returns true or false
        /// to indicate the result of validation. If False, it also returns the name of the parameter
        /// that failed validation.
        /// </summary>
        public virtual bool TryValidate(out string parameter)
        {
            // Starts empty so a successful validation reports no parameter.
            parameter = String.Empty;
            try
            {
                Validate();
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException is caught and its ParamName returned, e.g. "port" for a
                // port of 0 or "Proxies" for an empty list; any other exception from Validate
                // propagates.
                parameter = ex.ParamName;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Dump the configuration.
        /// </summary>
        /// <returns>Dump of the configuration, masking the password.</returns>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // AllProperties is reflected from LDAPConfigV1, so a derived class's extra properties
            // are not listed here, but each value is read through the runtime type.
            foreach (string s_name in AllProperties)
            {
                string s_value = GetType().InvokeMember(s_name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, this, null)?.ToString();

                // UserName and Password show only whether they have a value, never the value
                // itself.
                if (s_name == "Password" || s_name == "UserName")
                {
                    sb.AppendFormat("{0}: {1}\r\n", s_name, String.IsNullOrEmpty(s_value) ? "** not set **" : "** set **");
                    continue;
                }
                // Proxies are printed one per tab-indented line rather than as the collection's
                // ToString.
                if (s_name == "Proxies")
                {
                    sb.AppendLine("Services using this config:");
                    if (Proxies == null || Proxies.Count() == 0)
                    {
                        sb.AppendLine("\tnone");
                        continue;
                    }
                    foreach (string s_proxy in this.Proxies)
                    {
                        sb.AppendFormat("\t{0}\r\n", s_proxy);
                    }
                    continue;
                }
                sb.AppendFormat("{0}: {1}\r\n", s_name, s_value == null ? "null" : s_value);
            }
            return sb.ToString();
        }

        public static bool operator ==(LDAPConfigV1 x, LDAPConfigV1 y)
        {
            if (object.ReferenceEquals(x, y))
            {
                return true;
            }
            if ((object)x == null && (object)y != null || (object)x != null && (object)y == null)
            {
                return false;
            }
            // Description, HostNameAsString and the two maps take no part in the comparison;
            // HostName and Port stand in for the host string.
            if (x.AuthMechanism == y.AuthMechanism &&
                x.BaseDN == y.BaseDN &&
                x.HostName == y.HostName &&
                x.Password == y.Password &&
                x.Port == y.Port &&
                x.ServiceInstanceName == y.ServiceInstanceName &&
                x.DirectoryServiceUuid == y.DirectoryServiceUuid &&
                x.UserName == y.UserName &&
                x.VerifyServerCertificate == y.VerifyServerCertificate &&
                x.RejectDuplicateSearchResults == y.RejectDuplicateSearchResults &&
                x.LoginSuffix == y.LoginSuffix)
            {
                // Proxies compare as sets of equal size: {a, b} and {b, a} give a union of 2 items
                // matching x's count of 2, so they are equal, while one null and one non-null list
                // are unequal.
                if (x.Proxies == null && y.Proxies == null)
                {
                    return true;
                }
                if (x.Proxies != null && y.Proxies != null && x.Proxies.Count() == y.Proxies.Count() &&
                    x.Proxies.Union(y.Proxies).Count() == x.Proxies.Count())
                {
                    return true;
                }
            }
            return false;
        }

        public static bool operator !=(LDAPConfigV1 x, LDAPConfigV1 y)
        {
            return !(x == y);
        }

        public override bool Equals(object obj)
        {
            // A null or non-LDAPConfigV1 argument becomes null and compares unequal to this
            // instance.
            return this == (obj as LDAPConfigV1);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        // By defining these non-public static readonly members, we minimize the amount of reflection computation needed
        protected static readonly IEnumerable<string> s_requiredStringProperties = typeof(LDAPConfigV1).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(
            p => p.GetCustomAttribute(typeof(RequiredPropertyAttribute)) != null && p.PropertyType == typeof(string)).Select(p => p.Name);
        protected static readonly IEnumerable<string> s_requiredIntProperties = typeof(LDAPConfigV1).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(
            p => p.GetCustomAttribute(typeof(RequiredPropertyAttribute)) != null && p.PropertyType == typeof(int)).Select(p => p.Name);
        /// <summary>
        /// Static initializers run in declaration order, so this must stay after the two lists it
        /// combines; Union also drops duplicate names.
        /// </summary>
        protected static readonly IEnumerable<string> RequiredProperties = s_requiredStringProperties.Union(s_requiredIntProperties);
        /// <summary>
        /// Every public instance property without RequiredProperty, including unmapped ones such as
        /// Port, HostName and Version.
        /// </summary>
        protected static readonly IEnumerable<string> s_notRequiredProperties = typeof(LDAPConfigV1).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(
            p => p.GetCustomAttribute(typeof(RequiredPropertyAttribute)) == null).Select(p => p.Name);
        /// <summary>
        /// Required names come first, then the rest, which sets the order of ToString's lines.
        /// </summary>
        public static readonly IEnumerable<string> AllProperties = RequiredProperties.Union(s_notRequiredProperties);
        /// <summary>
        /// Reflected from LDAPConfigV1 itself, so properties added by a derived class are not
        /// loaded or written by the reflection paths even on a derived instance.
        /// </summary>
        protected static readonly IEnumerable<PropertyInfo> s_mappedDataEntityProperties = typeof(LDAPConfigV1).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(
            pi => pi.GetCustomAttribute<DataEntityNameMappingAttribute>() != null);
        public static readonly IEnumerable<string> DataEntityMappedProperties = s_mappedDataEntityProperties.Select(p => p.Name);
    }
}
