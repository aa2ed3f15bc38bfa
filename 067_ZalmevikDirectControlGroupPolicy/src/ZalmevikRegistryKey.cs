/*
 * An in-memory implementation of the RegistryKey base holds a tree of subkeys and typed values,
 * and all name lookups ignore case. Values set or deleted through the public methods go on a dirty
 * list. A deletion leaves a null tombstone instead of removing the entry, so UpdateRegistryKey can
 * later replay both kinds of change. InitializeSubKey and InitializeValue fill the tree from file
 * data without marking anything dirty, and Reset empties everything. Each key stores its full
 * backslash path from the root as its Name.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    class ZalmevikRegistryKey : RegistryKey
    {
        /// <summary>
        /// Keyed by one path segment and compared with OrdinalIgnoreCase, so 'Foo' and 'FOO' name
        /// the same child.
        /// </summary>
        private readonly Dictionary<string, ZalmevikRegistryKey> m_subKeys =
            new Dictionary<string, ZalmevikRegistryKey>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// A null entry marks a deleted value. It stays until Reset and is hidden by GetValueNames
        /// and ValueCount.
        /// </summary>
        private readonly Dictionary<string, RegistryValue> m_values =
            new Dictionary<string, RegistryValue>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Names changed through SetValue or DeleteValue since the last Reset, each listed once in
        /// the order it was first changed.
        /// </summary>
        private readonly List<string> m_dirtyValueNames = new List<string>();

        /// <summary>
        /// Full path from the section root, for example 'A\B'; empty for the root.
        /// </summary>
        private readonly string m_name;
        private readonly RegistryType m_regType;

        internal ZalmevikRegistryKey(RegistryType regType) :
            this(string.Empty, regType)
        {
            // empty body
        }

        private ZalmevikRegistryKey(string name, RegistryType regType)
        {
            m_name = name;
            m_regType = regType;
        }

        /// <summary>
        /// Same lookup as CreateSubKey, creating every missing level of the path.
        /// </summary>
        internal ZalmevikRegistryKey InitializeSubKey(string name)
        {
            return GetSubKey(name, true);
        }

        /// <summary>
        /// Stores the value exactly as given, with no ConvertValue check and no dirty mark, unlike
        /// SetValue.
        /// </summary>
        internal void InitializeValue(string name, object val, RegistryValueKind valueKind)
        {
            m_values[name] = new RegistryValue() { Type = valueKind, Value = val };
        }

        public override string Name
        {
            get { return m_name; }
        }

        public override RegistryType RegType
        {
            get { return m_regType; }
        }

        public override int SubKeyCount
        {
            get
            {
                var subKeyCount = m_subKeys.Count;
                Zalmevik.DirectControl.Util.Trace.Verbose(
                    "{0} subkeys in registry key '{1}'", subKeyCount, Name);
                return subKeyCount;
            }
        }

        public override int ValueCount
        {
            get
            {
                var valueCount = GetValueNames().Length;
                Zalmevik.DirectControl.Util.Trace.Verbose(
                    "{0} registry values in registry key '{1}'", valueCount, Name);
                return valueCount;
            }
        }

        /// <summary>
        /// Drops tombstones and dirty names too, so any pending deletions are forgotten.
        /// </summary>
        internal void Reset()
        {
            m_subKeys.Clear();
            m_values.Clear();
            m_dirtyValueNames.Clear();
        }

        internal string[] GetDirtyValueNames()
        {
            var dirtyValueNames = m_dirtyValueNames.ToArray();
            Zalmevik.DirectControl.Util.Trace.Verbose(
                "Dirty valuenames '{0}' in registry key '{1}'",
                string.Join(" ", dirtyValueNames), Name);
            return dirtyValueNames;
        }

        /// <summary>
        /// Splits at the first backslash only: 'A\B\C' gives 'A' and 'B\C', and 'A' gives 'A' and
        /// an empty string.
        /// </summary>
        static private void ExtractKeyName(string name, out string keyName, out string subKeyName)
        {
            var splitted = name.Split(new[] { '\\' }, 2);
            keyName = splitted.Length > 0 ? splitted[0] : string.Empty;
            subKeyName = splitted.Length > 1 ? splitted[1] : string.Empty;
        }

        /// <summary>
        /// Resolves one segment per call and recurses on the rest. Example with creation on the
        /// root: 'A\B' creates 'A' named 'A', then inside it 'B' named 'A\B'. Without creation, a
        /// missing segment yields null. A null or empty name yields this key.
        /// </summary>
        private ZalmevikRegistryKey GetSubKey(string name, bool createIfNotExists)
        {
            ZalmevikRegistryKey subKey = null;
            if (string.IsNullOrEmpty(name))
            {
                subKey = this;
            }
            else
            {
                string keyName, subKeyName;
                ExtractKeyName(name, out keyName, out subKeyName);

                if (m_subKeys.ContainsKey(keyName))
                {
                    subKey = m_subKeys[keyName];
                }
                else if (createIfNotExists)
                {
                    // key path parameter for the new subkey
                    var keyPath = string.IsNullOrEmpty(Name) ? keyName : Name + "\\" + keyName;
                    // Children inherit this key's RegType.
                    subKey = new ZalmevikRegistryKey(keyPath, RegType);
                    m_subKeys.Add(keyName, subKey);
                    Zalmevik.DirectControl.Util.Trace.Verbose(
                        "Add subkey '{0}' in registry key '{1}'", keyName, Name);
                }

                if (subKey != null && !string.IsNullOrEmpty(subKeyName))
                {
                    subKey = subKey.GetSubKey(subKeyName, createIfNotExists);
                }
            }
            return subKey;
        }

        private void ClearValues()
        {
            // Do not directly enumerate m_values keys.
            // Create a list to hold the valuenames to delete.
            // Keys.CopyTo to copy the keys in the list for everything at the time
            var valueNames = new string[m_values.Keys.Count];
            m_values.Keys.CopyTo(valueNames, 0);

            // delete the values in the list
            foreach (var name in valueNames)
            {
                // DeleteValue assigns into m_values, which is why names are copied first. Each one
                // becomes a dirty null tombstone, not a removed entry.
                DeleteValue(name);
            }
        }

        private void ClearSubKeys()
        {
            var subKeynames = new string[m_subKeys.Keys.Count];
            m_subKeys.Keys.CopyTo(subKeynames, 0);

            // delete the subkeys in the list
            foreach (var name in subKeynames)
            {
                // Recurses with child deletion switched on, so the whole subtree is left holding
                // only tombstones.
                DeleteSubKey(name, false, true);
            }
        }

        /// <summary>
        /// The subkey itself stays in m_subKeys. Only its values, and with includeChildSubKey those
        /// of its descendants, become dirty tombstones, so GetSubKeyNames still lists it and
        /// UpdateRegistryKey still visits it to delete those values in the targets. The name is
        /// looked up as a single segment, not split as a path.
        /// </summary>
        private void DeleteSubKey(string name, bool throwOnMissingSubKey, bool includeChildSubKey)
        {
            // Delete subkey name in registry key
            // including all child subkeys if includeChildSubKey is set to true.
            // Throw InvalidOperationException if includeChildSubKey is set to false,
            // and subKey contains child subkeys.
            // Throw ArgumentException if throwOnMissingSubKey is set to true

            // check whether the key exists
            if (m_subKeys.ContainsKey(name))
            {
                var subKey = m_subKeys[name];
                if (!includeChildSubKey && subKey.SubKeyCount > 0)
                {
                    throw new InvalidOperationException(string.Format(
                        "The subkey '{0}' has child subkeys.", name));
                }

                if (includeChildSubKey)
                {
                    subKey.ClearSubKeys();
                }

                // delete the key value pairs
                subKey.ClearValues();
            }
            else
            {
                if (throwOnMissingSubKey)
                {
                    throw new ArgumentException(string.Format(
                        "The subkey '{0}' does not exists in registry key '{1}'",
                        name, Name));
                }
            }
        }

        public override RegistryKey OpenSubKey(string name)
        {
            return GetSubKey(name, false);
        }

        /// <summary>
        /// writable has no effect; lookups never create keys and every returned key can be
        /// modified.
        /// </summary>
        public override RegistryKey OpenSubKey(string name, bool writable)
        {
            return GetSubKey(name, false);
        }

        public override RegistryKey CreateSubKey(string name)
        {
            return GetSubKey(name, true);
        }

        public override void DeleteSubKey(string name, bool throwOnMissingSubKey)
        {
            DeleteSubKey(name, throwOnMissingSubKey, false);
        }

        public override void DeleteSubKeyTree(string name)
        {
            DeleteSubKey(name, false, true);
        }

        /// <summary>
        /// Copy of the child segment names, including subkeys that DeleteSubKey emptied.
        /// </summary>
        public override string[] GetSubKeyNames()
        {
            var subKeynames = new string[m_subKeys.Count];
            m_subKeys.Keys.CopyTo(subKeynames, 0);
            Zalmevik.DirectControl.Util.Trace.Verbose(
                "Get subkey names in registry key '{0}': {1}", Name, string.Join(" ", subKeynames));
            return subKeynames;
        }

        /// <returns>The value names</returns>
        public override string[] GetValueNames()
        {
            var valueNames = new List<string>();
            foreach (var value in m_values)
            {
                if (value.Value != null)
                    valueNames.Add(value.Key);
            }
            var result = valueNames.ToArray();
            Zalmevik.DirectControl.Util.Trace.Verbose(
                "Get valuenames in registry key '{0}': {1}", Name, string.Join(" ", result));
            return result;
        }

        /// <summary>
        /// Only an int maps to DWord. Any other object, for example a long 5, is stored by
        /// ConvertValue as the string "5".
        /// </summary>
        public override void SetValue(string name, object val)
        {
            if (val is int)
            {
                SetValue(name, val, RegistryValueKind.DWord);
            }
            else
            {
                SetValue(name, val, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// String, DWord and QWord convert where they can. For DWord, 12L becomes 12, "x" fails
        /// with FormatException, and 3000000000L overflows Int32. Binary and MultiString need
        /// exactly the matching array type. ExpandString, Unknown and any other kind are always
        /// rejected.
        /// </summary>
        static private object ConvertValue(object val, RegistryValueKind valueKind)
        {
            var typeMatched = false;
            var convertedValue = val;
            try
            {
                switch (valueKind)
                {
                    case RegistryValueKind.String:
                        if (!(val is string))
                        {
                            convertedValue = val.ToString();
                        }
                        typeMatched = true;
                        break;
                    case RegistryValueKind.DWord:
                        if (!(val is int))
                        {
                            convertedValue = Convert.ToInt32(val);
                        }
                        typeMatched = true;
                        break;
                    case RegistryValueKind.QWord:
                        if (!(val is Int64))
                        {
                            convertedValue = Convert.ToInt64(val);
                        }
                        typeMatched = true;
                        break;
                    case RegistryValueKind.Binary:
                        typeMatched = (val is byte[]);
                        break;
                    case RegistryValueKind.MultiString:
                        typeMatched = (val is string[]);
                        break;
                    case RegistryValueKind.Unknown:
                    case RegistryValueKind.ExpandString:
                    default:
                        break;
                }
            }
            catch (InvalidCastException e)
            {
                // Drop the error and throw type mismatch exception
                Zalmevik.DirectControl.Util.Trace.Error(
                    "Failed to convert the registry data {0} to the specified RegistryValueKind {1}, error={2}",
                    val, valueKind, e.Message);
            }
            catch (OverflowException e)
            {
                // Drop the error and throw type mismatch exception
                Zalmevik.DirectControl.Util.Trace.Error(
                    "Failed to convert the registry data {0} to the specified RegistryValueKind {1}, error={2}",
                    val, valueKind, e.Message);
            }
            catch (FormatException e)
            {
                // Drop the error and throw type mismatch exception
                Zalmevik.DirectControl.Util.Trace.Error(
                    "Failed to convert the registry data {0} to the specified RegistryValueKind {1}, error={2}",
                    val, valueKind, e.Message);
            }

            // A cast, format or overflow failure is logged above and surfaced here as ArgumentException,
            // so callers only handle that one type.
            if (!typeMatched)
            {
                // Type mismatch, but value is either not convertible or the specified RegistryValueKind is unknown
                throw new ArgumentException(
                    "The type of the value object did not match the specified RegistryValueKind or the object could not be properly converted.");
            }

            return convertedValue;
        }

        /// <summary>
        /// Conversion runs before anything is stored, so a rejected value leaves both the value and
        /// the dirty list unchanged. A set after a delete replaces the tombstone.
        /// </summary>
        public override void SetValue(string name, object val, RegistryValueKind valueKind)
        {
            Zalmevik.DirectControl.Util.Trace.Verbose(
                "Set registry value {0},{1},{2} in registry key '{3}", 
                name, val, valueKind, Name);
            var value = ConvertValue(val, valueKind);
            m_values[name] = new RegistryValue() { Type = valueKind, Value = value };
            if (!m_dirtyValueNames.Contains(name))
            {
                m_dirtyValueNames.Add(name);
            }
        }

        public override object GetValue(string name)
        {
            return GetValue(name, null);
        }

        public override object GetValue(string name, object defaultValue)
        {
            return GetValue(name, defaultValue, RegistryValueOptions.None);
        }

        /// <summary>
        /// options is ignored. A tombstone and a missing name both return defaultValue.
        /// </summary>
        public override object GetValue(string name, object defaultValue, RegistryValueOptions options)
        {
            object value = defaultValue;

            RegistryValue registryValue;
            if (m_values.TryGetValue(name, out registryValue))
            {
                if (registryValue != null)
                {
                    value = registryValue.Value;
                }
            }

            return value;
        }

        /// <summary>
        /// A deleted or missing name reports Unknown.
        /// </summary>
        public override RegistryValueKind GetValueKind(string name)
        {
            RegistryValueKind valueKind = RegistryValueKind.Unknown;

            RegistryValue registryValue;
            if (m_values.TryGetValue(name, out registryValue))
            {
                if (registryValue != null)
                {
                    valueKind = registryValue.Type;
                }
            }

            return valueKind;
        }

        public override void DeleteValue(string name)
        {
            DeleteValue(name, false);
        }

        /// <summary>
        /// Deleting a name that is present, even one already deleted, leaves a null tombstone
        /// marked dirty. A name that was never present is not added to the dirty list, so nothing
        /// is propagated for it.
        /// </summary>
        public override void DeleteValue(string name, bool throwOnMissingValue)
        {
            Zalmevik.DirectControl.Util.Trace.Verbose(
                "Delete registry value '{0}' in registry key '{1}", name, Name);
            if (m_values.ContainsKey(name))
            {
                m_values[name] = null;
                if (!m_dirtyValueNames.Contains(name))
                {
                    m_dirtyValueNames.Add(name);
                }
            }
            else
            {
                if (throwOnMissingValue)
                {
                    throw new Exception("registry value is missing");
                }
            }
        }

        /// <summary>
        /// The key holds no resources, so disposal has nothing to release.
        /// </summary>
        protected override void DisposeManaged()
        {
        }

        /// <summary>
        /// Pairs the declared kind with the stored object. SetValue makes the object match the kind
        /// through ConvertValue, while InitializeValue stores file data unchecked.
        /// </summary>
        internal class RegistryValue
        {
            public RegistryValueKind Type;
            public object Value;
        }
    }
}
