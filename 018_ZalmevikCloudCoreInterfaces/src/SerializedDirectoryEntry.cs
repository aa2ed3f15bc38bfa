/*
 * Turns a directory object read through System.DirectoryServices (DirectoryEntry, SearchResult) or
 * System.DirectoryServices.Protocols (SearchResultEntry), or another instance, into a
 * [Serializable] object whose attributes are strings in a case-insensitive map from name to value
 * list. Every constructor but the parameterless one creates empty collections and then calls the
 * matching Wrap overload. Wrap sets Name, Guid and Path, converts the chosen attributes through
 * WrapProperty and ends with UpdateSchemaClasses, which fills SchemaClasses from objectClass.
 * WrapProperty renders GUIDs and SIDs as text, byte arrays as "[]=" plus Base64, ADSI large
 * integers as 64-bit decimals and the rest through ToString.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Text.RegularExpressions;
using log4net;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Serialization friendly representation of a DirectoryEntry.
    /// </summary>
    /// <remarks>
    /// Represent a DirectoryEntry as a serialize-able .NET object that can be passed between appdomains.
    /// It is not marked as sealed for mock testing in the future.
    /// </remarks>
    [Serializable]
    public class SerializedDirectoryEntry
    {
        /// <summary>
        /// Only the SearchResultEntry Wrap overload writes to this logger, to warn about exceptions
        /// it swallows; the other overloads drop theirs silently.
        /// </summary>
        private static readonly ILog s_logger =
                LogManager.GetLogger("SerializedDirectoryEntry");

        // Properties which are organized as <key, value> List pairs where the key is the attribute name and the value is a list of attribute values.
        // For attributes with single value only, the list contains one element and use wrapEntry[key][0] to get the value.
        public string Name { get; set; }
        /// <summary>
        /// Stays Guid.Empty when nothing sets it. When objectGuid is among the wrapped attributes,
        /// the string/object WrapProperty overload sets it again after Wrap has already set it from
        /// the source, so the parsed attribute value wins.
        /// </summary>
        public Guid Guid { get; set; }
        /// <summary>
        /// For DirectoryEntry and SearchResult this is the source's Path; for SearchResultEntry it
        /// is the entry's distinguished name.
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// Case-insensitive set built from the objectClass values; for a DirectoryEntry it also
        /// gets the entry's SchemaClassName.
        /// </summary>
        public HashSet<string> SchemaClasses { get; private set; }
        public string NetBiosDomainName { get; set; }
        public string ForestName { get; set; }

        /// <summary>
        /// The keys ignore case, so a lookup of "objectGuid" finds values stored under "objectGUID"
        /// or "objectguid". The SearchResultEntry path relies on this when it reads back "name" and
        /// "objectGuid".
        /// </summary>
        public Dictionary<string, List<string>> Properties { get; private set; }

        /// <summary>
        /// Filled only by the DirectoryEntry constructor when recurse is true; every other path
        /// leaves it empty.
        /// </summary>
        public List<SerializedDirectoryEntry> Children { get; private set; }

        /// <summary>
        /// Leaves Name, Path and both domain strings null and Guid as Guid.Empty, with the same
        /// case-insensitive collections as the other constructors.
        /// </summary>
        public SerializedDirectoryEntry()
        {
            SchemaClasses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Properties = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            Children = new List<SerializedDirectoryEntry>();
        }

        /// <summary>
        /// Builds a tree: with recurse set, each child DirectoryEntry becomes a nested instance
        /// that receives the same domain names and attribute filter. A null attributes array wraps
        /// every property the entry exposes.
        /// </summary>
        public SerializedDirectoryEntry(DirectoryEntry entry, string netBiosDomainName, string forestName, bool recurse, string[] attributes)
        {
            SchemaClasses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Properties = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            Children = new List<SerializedDirectoryEntry>();

            this.Wrap(entry, attributes);

            this.NetBiosDomainName = netBiosDomainName;
            this.ForestName = forestName;

            // A null entry makes Wrap return at once, and this guard then skips recursion, leaving
            // an empty object that still carries the two domain names.
            if (recurse && (entry != null))
            {
                try
                {
                    if (entry.Children == null)
                    {
                        return;
                    }

                    // Each child is built with recurse true, so the whole subtree is walked. If
                    // enumeration throws, the catch below returns and keeps the children added so
                    // far.
                    foreach (DirectoryEntry child in entry.Children)
                    {
                        this.Children.Add(new SerializedDirectoryEntry(child, netBiosDomainName, forestName, true, attributes));
                    }
                }
                catch (Exception)
                {
                    // We are swallowing the exception because one call failure should not cause the whole task to fail.
                    return;
                }
            }
        }

        /// <summary>
        /// A SearchResult has no children to walk; a null attributes array wraps every property
        /// returned by the search.
        /// </summary>
        public SerializedDirectoryEntry(SearchResult entry, string netBiosDomainName, string forestName, string[] attributes = null)
        {
            SchemaClasses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Properties = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            Children = new List<SerializedDirectoryEntry>();

            this.Wrap(entry, attributes);

            this.NetBiosDomainName = netBiosDomainName;
            this.ForestName = forestName;
        }

        /// <summary>
        /// LDAP protocol-level result; Name and Guid are derived after the attributes are
        /// converted, so they come out empty unless "name" and "objectGuid" are among the wrapped
        /// attributes.
        /// </summary>
        public SerializedDirectoryEntry(SearchResultEntry entry, string netBiosDomainName, string forestName, string[] attributes = null)
        {
            SchemaClasses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Properties = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            Children = new List<SerializedDirectoryEntry>();

            this.Wrap(entry, attributes);

            this.NetBiosDomainName = netBiosDomainName;
            this.ForestName = forestName;
        }

        /// <summary>
        /// Copies the chosen attributes from another instance. The value lists themselves are
        /// shared, not duplicated, because the Wrap overload stores the same List objects.
        /// </summary>
        public SerializedDirectoryEntry(SerializedDirectoryEntry entry, string[] attributes = null)
        {
            SchemaClasses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Properties = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            Children = new List<SerializedDirectoryEntry>();

            this.Wrap(entry, attributes);
        }

        /// <summary>
        /// The formatter calls this once the object has been deserialized. Because SchemaClasses is
        /// a set, re-adding the objectClass values causes no duplicates.
        /// </summary>
        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            this.UpdateSchemaClasses();
        }

        /// <summary>
        /// Returns the first value of the named attribute, with the name matched without regard to
        /// case, or "" when the attribute is absent or has no values. For example, values ["A",
        /// "B"] give "A".
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                if (Properties.ContainsKey(propertyName) && Properties[propertyName].Count > 0)
                {
                    return Properties[propertyName][0];
                }

                return "";
            }
        }

        /// <summary>
        /// The value must not be null, because GetType would throw. The type-name test limits the
        /// check to COM runtime wrappers, and the `is` test then asks the COM object for
        /// IAdsLargeInteger.
        /// </summary>
        private static bool IsComObjectLargeInteger(object value)
        {
            return value.GetType().Name.Equals("__ComObject") &&
                   value is IAdsLargeInteger;
        }

        /// <summary>
        /// Update SchemaClasses based on Properties["objectClass"].
        /// </summary>
        private void UpdateSchemaClasses()
        {
            // Without objectClass the set is left as it is; the DirectoryEntry path still adds
            // SchemaClassName afterwards.
            if (!Properties.ContainsKey("objectClass"))
            {
                return;
            }

            // Only adds to the set and never removes, so repeated calls accumulate classes.
            foreach (string objectClass in Properties["objectClass"])
            {
                SchemaClasses.Add(objectClass);
            }
        }

        private void WrapProperty(string property, IEnumerable<object> values)
        {
            // The key is created even when values is empty, so a requested attribute that has no
            // values is still present and the indexer returns "" for it.
            if (!Properties.ContainsKey(property))
            {
                Properties.Add(property, new List<string>());
            }

            foreach (object value in values)
            {
                // Case-insensitive match. The 16 raw bytes go straight into Guid(byte[]), and with
                // several values the last one becomes this.Guid. A value that is not a byte[]
                // reaches the Guid constructor as null and throws; the calling Wrap catches this,
                // and the values added before it stay in the list.
                if (0 == String.Compare(property, "objectguid", true))
                {
                    byte[] byteGuid = value as byte[];
                    Guid guid = new Guid(byteGuid);
                    Properties[property].Add(guid.ToString());

                    this.Guid = guid;
                }
                else if (0 == String.Compare(property, "objectsid", true))
                {
                    // Parses the binary SID from offset 0 into its "S-1-..." string form.
                    Properties[property].Add(new SecurityIdentifier(value as byte[], 0).ToString());
                }
                else if (value is string || value is char)
                {
                    Properties[property].Add((string)value);
                }
                else if (value is byte[])
                {
                    // The "[]=" prefix marks binary data in the string list; for example, the
                    // bytes 01 02 03 become "[]=AQID".
                    Properties[property].Add(string.Format("[]={0}", Convert.ToBase64String(value as byte[])));
                }
                else if (IsComObjectLargeInteger(value))
                {
                    // The cast below will never fail because of the above test
                    var lint = value as IAdsLargeInteger;
                    if (lint != null)
                    {
                        // LowPart is cast to uint so that a negative low half is not sign-extended
                        // into the high half. For example, HighPart 1 and LowPart -1 give
                        // 4294967296 + 4294967295 = 8589934591.
                        long res = (uint)lint.LowPart + ((long)lint.HighPart << 32);
                        Properties[property].Add(res.ToString());
                    }
                }
                else
                {
                    Properties[property].Add(value.ToString());
                }
            }
        }

        /// <summary>
        /// Same conversions for protocol-level attributes, except that this overload never sets
        /// this.Guid; the SearchResultEntry Wrap parses Guid back from the stored string. A SID
        /// value that cannot be read as bytes is stored as "&lt;null&gt;".
        /// </summary>
        private void WrapProperty(DirectoryAttribute directoryAttribute)
        {
            if (!Properties.ContainsKey(directoryAttribute.Name))
            {
                Properties.Add(directoryAttribute.Name, new List<string>());
            }

            for (int i = 0; i < directoryAttribute.Count; ++i)
            {
                if (IsGuidAttribute(directoryAttribute.Name))
                {
                    byte[] byteGuid = directoryAttribute.GetValues(typeof(byte[]))[i] as byte[];
                    Guid guid = new Guid(byteGuid);
                    Properties[directoryAttribute.Name].Add(guid.ToString());
                }
                else if (IsSidAttribute(directoryAttribute.Name))
                {
                    var sidBytes = directoryAttribute.GetValues(typeof(byte[]))[i] as byte[];
                    var securityIdentifier = sidBytes != null
                        ? new SecurityIdentifier(sidBytes, 0)
                        : null;
                    Properties[directoryAttribute.Name].Add(securityIdentifier == null ? "<null>" : securityIdentifier.ToString());
                }
                else if (directoryAttribute[i] is byte[])
                {
                    byte[] val = directoryAttribute[i] as byte[];
                    Properties[directoryAttribute.Name].Add(string.Format("[]={0}", Convert.ToBase64String(val)));
                }
                else if (IsComObjectLargeInteger(directoryAttribute[i]))
                {
                    var lint = directoryAttribute[i] as IAdsLargeInteger;
                    if (lint != null)
                    {
                        long res = (uint)lint.LowPart + ((long)lint.HighPart << 32);
                        Properties[directoryAttribute.Name].Add(res.ToString());
                    }
                }
                else
                {
                    Properties[directoryAttribute.Name].Add(directoryAttribute[i].ToString());
                }
            }
        }

        private static bool IsGuidAttribute(string attributName)
        {
            return 0 == String.Compare(attributName, "objectguid", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsSidAttribute(string attributName)
        {
            return 0 == String.Compare(attributName, "objectsid", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// COM interop declaration; the Guid attribute gives the interface ID used when an object
        /// is queried for it. Calls on a ComImport interface go by slot, so the member order must
        /// stay as declared.
        /// </summary>
        [ComImport]
        [Guid("9068270b-0939-11d1-8be1-00c04fd8d503")]
        private interface IAdsLargeInteger
        {
            int HighPart { get; set; }
            int LowPart { get; set; }
        }

        /// <summary>
        /// Each field is read inside its own try, so a failure while reading Name does not stop
        /// Guid or Path from being read. Attributes that throw are skipped, and the others are
        /// still wrapped.
        /// </summary>
        private void Wrap(DirectoryEntry entry, IEnumerable<string> attributes)
        {
            if (entry == null)
            {
                return;
            }

            try
            {
                this.Name = entry.Name;
            }
            catch (Exception)
            {
            }

            try
            {
                this.Guid = entry.Guid;
            }
            catch (Exception)
            {
            }

            try
            {
                this.Path = entry.Path;
            }
            catch (Exception)
            {
            }

            // A null filter means every property name the entry exposes.
            attributes = attributes ?? entry.Properties.PropertyNames.Cast<string>();

            foreach (var attrName in attributes)
            {
                try
                {
                    this.WrapProperty(attrName, entry.Properties[attrName].Cast<object>());
                }
                catch (Exception)
                {
                }
            }

            // Runs after the attribute loop so that a wrapped objectClass is already in
            // Properties.
            UpdateSchemaClasses();

            try
            {
                this.SchemaClasses.Add(entry.SchemaClassName);
            }
            catch (Exception)
            {
            }
        }

        private void Wrap(SearchResult entry, IEnumerable<string> attributes)
        {
            if (entry == null)
            {
                return;
            }

            try
            {
                this.Name = entry.Properties["name"].OfType<string>().FirstOrDefault();
            }
            catch (Exception)
            {
            }

            try
            {
                // FirstOrDefault yields Guid.Empty when no objectGuid bytes are returned.
                this.Guid = entry.Properties["objectGuid"].OfType<byte[]>().Select(b => new Guid(b)).FirstOrDefault();
            }
            catch (Exception)
            {
            }

            try
            {
                this.Path = entry.Path;
            }
            catch (Exception)
            {
            }

            // A null filter means every property name in the search result.
            attributes = attributes ?? entry.Properties.PropertyNames.Cast<string>();

            foreach (var attrName in attributes)
            {
                try
                {
                    this.WrapProperty(attrName, entry.Properties[attrName].Cast<object>());
                }
                catch (Exception)
                {
                }
            }

            UpdateSchemaClasses();
        }

        private void Wrap(SearchResultEntry entry, IEnumerable<string> attributeNames)
        {
            if (entry == null)
            {
                return;
            }

            if (null == attributeNames)
            {
                // A null AttributeNames collection becomes an empty list, so nothing is wrapped
                // and the Name and Guid lookups below fail and are logged.
                attributeNames = entry.Attributes.AttributeNames == null ? new List<string>() :
                    entry.Attributes.AttributeNames.Cast<string>();
            }

            foreach (var attrName in attributeNames)
            {
                try
                {
                    // Any exception while wrapping one attribute is logged as a warning, and the
                    // loop moves on to the next name.
                    this.WrapProperty(entry.Attributes[attrName]);
                }
                catch (Exception e)
                {
                    s_logger.WarnFormat("Wrap SearchResultEntry: Exception caught and swallowed when wrapping {0} attribute: {1}", attrName, e);
                }
            }

            try
            {
                // Reads the already-converted value, so the result depends on "name" having been
                // wrapped above.
                this.Name = this.Properties["name"][0];
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Wrap SearchResultEntry: Exception caught and swallowed when wrapping Name attribute: {0}", e);
            }

            try
            {
                // Parses the text that WrapProperty stored back into a Guid. For example,
                // "d3b07384-d9a0-4c6b-9f1e-0a2b3c4d5e6f" round-trips to the same value.
                this.Guid = new Guid(this.Properties["objectGuid"][0]);
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Wrap SearchResultEntry: Exception caught and swallowed when wrapping Guid attribute: {0}", e);
            }

            try
            {
                // The distinguished name, such as "CN=x,DC=example,DC=com", is stored as Path.
                this.Path = entry.DistinguishedName;
            }
            catch (Exception e)
            {
                s_logger.WarnFormat("Wrap SearchResultEntry: Exception caught and swallowed when wrapping Path attribute: {0}", e);
            }

            UpdateSchemaClasses();
        }

        private void Wrap(SerializedDirectoryEntry entry, IEnumerable<string> attributes)
        {
            if (entry == null)
            {
                return;
            }

            this.Name = entry.Name;
            this.Guid = entry.Guid;
            this.Path = entry.Path;
            this.NetBiosDomainName = entry.NetBiosDomainName;
            // Starts from an empty set; SchemaClasses is rebuilt from the copied objectClass
            // below.
            this.SchemaClasses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // A null filter copies every key; names the source lacks are skipped without error.
            attributes = attributes ?? entry.Properties.Keys;

            foreach (var attrName in attributes)
            {
                if (entry.Properties.ContainsKey(attrName))
                {
                    // Assigns the source's List instance, so a value added to it later is visible
                    // through both objects.
                    this.Properties[attrName] = entry.Properties[attrName];
                }
            }

            // Only objectClass values are carried over, so a class the source held only through
            // SchemaClassName is not included.
            UpdateSchemaClasses();
        }

        private string GetDnsDomainName(string dn)
        {
            string[] nameArray = Regex.Split(dn, "DC=", RegexOptions.IgnoreCase);

            string domain = "";

            for (int index = 1; index < nameArray.Length; index++)
            {
                domain += nameArray[index].Replace(",", ".");
            }

            return domain;
        }
    }
}
