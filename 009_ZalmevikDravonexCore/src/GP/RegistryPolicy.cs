/*
 * Holds registry policy settings as named values grouped by key, plus a per-key list of directive
 * strings that remove values, and merges several such policies into one. Subclass parsers fill the
 * store through AddValue and AddSpecialValue and then run ApplySpecialValues. The RSOP processor
 * calls Combine once per GPO in precedence order: existing values win unless the incoming policy
 * is enforced, and the first enforced merge locks its values against later enforced ones. Readers
 * use GetKeys, GetValues and GetData, and RegistryValue can split a string value into name:value
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using System.Linq;

namespace Zalmevik.Dravonex.Core.GP
{
    [DataContract]
    [Serializable]
    public class RegistryPolicy
    {
        public class RegistryValueNotFoundException : Exception
        {
            public RegistryValueNotFoundException() { }
        };

        public class RegistryKeyNotFoundException : Exception
        {
            public RegistryKeyNotFoundException() { }
        };

        public class DuplicateKeyValueDuringParse : Exception
        {
            public DuplicateKeyValueDuringParse() { }
        };

        /// <summary>
        /// Becomes true after the first Combine with force set and stays true from then on, so
        /// later enforced policies no longer overwrite values or clear recorded deletions.
        /// </summary>
        private bool m_hasEnforced = false;

        [Serializable]
        public enum PolicyClass
        {
            Machine = 0,
            User = 1
        }

        [DataContract]
        [Serializable]
        public class RegistryValue
        {
            [DataMember]
            public string Key { get; set; }
            [DataMember]
            public string Name { get; set; }
            [DataMember]
            public string Data { get; set; }

            /// <summary>
            /// Parse REG_SZ type Registry Encoded text Data into a Key:Value pair
            /// </summary>
            /// <returns></returns>
            public RegistryDataDict GetDataAsDictionary()
            {
                // Given Data "a:1,b:x:1y,c", this yields a as "1", b as "x,y" and c as null. Each
                // pair splits only at its first ':', and a pair without ':' gets a null value.
                string[] pairs = Data.Split(',');

                RegistryDataDict d = new RegistryDataDict();
                try
                {
                    foreach (string p in pairs)
                    {
                        string[] key_value = p.Split(new char[] { ':' }, 2);
                        string value = key_value.Length > 1 ? DecodeValue(key_value[1]) : null;
                        // A repeated name makes Add throw, and the catch then clears the
                        // dictionary, so any failure returns an empty result rather than a partial
                        // one.
                        d.Add(key_value[0], value);
                    }
                }
                catch (Exception) { d.Clear(); };

                return d;
            }

		    // Some values need to be encoded when stored in the registry.
            // ',' is used as the delimiter. The character ':' is used as the escape character.
            // 
            // Encoding Rule:
            //  Encoded            Decoded
            //    ':1'             ','
            //    ':<anychar>'     ':<anychar>'        Encoded value and Decoded value are just the same!           
            private static string DecodeValue(string value)
            {
                if (value == null)
                {
                    return null;
                }

                StringBuilder newValue = new StringBuilder();
                for (int i = 0; i < value.Length; i++)
                {
                    // ":1" becomes ','. A ':' before any other character is dropped and that
                    // character kept, so ":2" decodes to "2" and "::" to ":".
                    if (value[i] == ':')
                    {
                        i++;
                        if (value[i] == '1')
                        {
                            newValue.Append(',');
                            continue;
                        }
                    }
                    newValue.Append(value[i]);
                }

                return newValue.ToString();
            }

            public bool SameAs(RegistryValue otherValue)
            {
                // Compares all three fields with ordinal, case-sensitive string equality.
                return Key == otherValue.Key &&
                    Name == otherValue.Name &&
                    Data == otherValue.Data;

            }
        }

        [Serializable]
        public class RegistryDataDict : Dictionary<string, string>
        {
            public string TryGetValue(string key, string defaultValue = "")
            {
                // Returns the stored value, which may itself be null, or defaultValue (empty
                // unless given) when the key is absent; unlike Dictionary.TryGetValue, it gives no
                // found flag.
                string value = defaultValue;
                if (ContainsKey(key))
                {
                    value = this[key];
                }
                return value;
            }
        }
        [DataMember]
        public PolicyClass Class { get; set; }

        [DataMember]
        public string OU { get; set; }

        /// <summary>
        /// Keys compare case-insensitively, but the inner dictionaries created in this class use
        /// the default comparer, so value names are case-sensitive.
        /// </summary>
        [DataMember]
        protected Dictionary<string, Dictionary<string, RegistryValue>> m_keyValues =
                            new Dictionary<string, Dictionary<string, RegistryValue>>(StringComparer.OrdinalIgnoreCase);

        // each entry in the list looks like:
        //    '**DEL.Name'  or
        //    '**DELVALS'  or
        //    '**DELETEKEYS'  or
        //    '**SECUREKEY=<trusteeSID>,<accessMask>'
        protected Dictionary<string, List<string>> m_specialValues = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        const string DELETE_VALUES = "**DELETEVALUES";
        const string DELETE_VALUE  = "**DEL.";
        const string DELVALS = "**DELVALS";
        const string DELETEKEYS = "**DELETEKEYS";
        const string SECUREKEY = "**SECUREKEY";

        private void RemoveValue(string key, string name)
        {
            // Does nothing when the key or the name is absent.
            if (m_keyValues.ContainsKey(key) && m_keyValues[key].ContainsKey(name))
            {
                m_keyValues[key].Remove(name);
            }
        }
        protected void ApplySpecialValue(string key, string value)
        {
            if (value.StartsWith(DELETE_VALUES, StringComparison.OrdinalIgnoreCase))
            {
            }
            else if (value.StartsWith(DELETE_VALUE, StringComparison.OrdinalIgnoreCase))
            {
                // The text after the first '.' names the value to remove from this key, so
                // "**DEL.Foo" removes Foo; no other prefix tested here changes the values.
                string name = value.Substring(value.IndexOf(".") + 1);
                RemoveValue(key, name);
            } 
            else if (value.StartsWith(DELVALS, StringComparison.OrdinalIgnoreCase))
            {
            }
            else if (value.StartsWith(DELETEKEYS, StringComparison.OrdinalIgnoreCase))
            {
            }
            else if (value.StartsWith(SECUREKEY, StringComparison.OrdinalIgnoreCase))
            {
            }
        }

        protected void AddSpecialValue(string key, string value, bool force = false)
        {
            // A null key or value is ignored. The key's list is created before the prefix test, so
            // any directive leaves at least an empty list for its key.
            if (key ==null || value == null)
            {
                return;
            }
            if (!m_specialValues.ContainsKey(key))
            {
                m_specialValues.Add(key, new List<string>());
            }
            if (value.StartsWith(DELETE_VALUES, StringComparison.OrdinalIgnoreCase))
            {
            }
            else if (value.StartsWith(DELETE_VALUE, StringComparison.OrdinalIgnoreCase))
            {
                string name = value.Substring(value.IndexOf(".") + 1);
                // A **DEL. directive is recorded once per exact string. It is not recorded when
                // the named value already exists and force is false, so a delete cannot remove a
                // value set by an earlier, higher-precedence policy; with force true it is
                // recorded anyway.
                if (!(m_keyValues.ContainsKey(key) && m_keyValues[key].ContainsKey(name) && !force) &&
                    !m_specialValues[key].Contains(value))
                {
                    m_specialValues[key].Add(value);
                }
            }
            else if (value.StartsWith(DELVALS, StringComparison.OrdinalIgnoreCase))
            {
            }
            else if (value.StartsWith(DELETEKEYS, StringComparison.OrdinalIgnoreCase))
            {
            }
            else if (value.StartsWith(SECUREKEY, StringComparison.OrdinalIgnoreCase))
            {
            }
        }

        protected void DeleteSpecialValue(string key, string value)
        {
            // Matches the directive **DEL.<name> while ignoring case, and removes only the first
            // match.
            var targetSettingToDelete = DELETE_VALUE + value;
            if (m_specialValues.ContainsKey(key))
            {
                var targetSetting = m_specialValues[key].Where(v => v.Equals(targetSettingToDelete, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (targetSetting != null)
                {
                    m_specialValues[key].Remove(targetSetting);
                }
            }
        }

        public List<string> GetKeys()
        {
            // Returns a new list, so changing it does not change the policy; the order follows
            // dictionary enumeration.
            List<string> keys = new List<string>();
            foreach (KeyValuePair<string, Dictionary<string, RegistryValue>> kvp in m_keyValues)
            {
                keys.Add(kvp.Key);
            }
            return keys;
        }

        [Serializable]
        public class ValueSet
        {
            private Dictionary<string, RegistryValue> m_values;

            public ValueSet(Dictionary<string, RegistryValue> values)
            {
                // Wraps the live inner dictionary rather than a copy, so later Combine calls on
                // the policy show through this set.
                m_values = values;
            }

            public string Get(string name)
            {
                // A missing name, or a set built over null, returns an empty string instead of
                // throwing.
                if (m_values != null && m_values.ContainsKey(name))
                {
                    return m_values[name].Data;
                }
                return "";
            }

            public int Count
            {
                get
                {
                    return (m_values == null) ? 0 : m_values.Count;
                }
            }

            public Dictionary<string, RegistryValue> Values
            {
                get
                {
                    return m_values;
                }
            }
        }

        /// <summary>
        /// Retrieves the values associated with the specified key.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        /// <exception cref="RegistryKeyNotFoundException"> if the spevified key does not exist </exception>
        public ValueSet GetValues(string key)
        {
            if (!m_keyValues.ContainsKey(key))
            {
                throw new RegistryKeyNotFoundException();
            }
            return new ValueSet(m_keyValues[key]);
        }

        /// <summary>
        /// Retrieves the data associated with the specified key and value name.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        /// <exception cref="RegistryKeyNotFoundException"> if the spevified key does not exist </exception>
        /// <exception cref="RegistryValueNotFoundException"> if the spevified value does not exist </exception>
        public string GetData(string key, string name)
        {
            if (!m_keyValues.ContainsKey(key))
            {
                throw new RegistryKeyNotFoundException();
            }
            // The key lookup ignores case, but the value name must match exactly.
            if (!m_keyValues[key].ContainsKey(name))
            {
                throw new RegistryValueNotFoundException();
            }
            return m_keyValues[key][name].Data;
        }

        public RegistryPolicy(PolicyClass type)
        {
            Class = type;
        }

        public RegistryPolicy()
        {
        }

        /// <summary>
        /// For debug only
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string s = "";
            foreach (string key in GetKeys())
            {
                s += "[" + key + "]\n";
                foreach (KeyValuePair<string, RegistryValue> kvp in GetValues(key).Values)
                {
                    s += "\t(" + kvp.Value.Name + ":" + kvp.Value.Data + ")\n";
                }
                s += "\n";
            }
            return s;
        }

        /// <summary>
        /// Test for if the contents of two policies are equal
        /// </summary>
        /// <param name="otherPolicy"></param>
        /// <returns></returns>
        public bool SameAs(RegistryPolicy otherPolicy)
        {
            // Only values are compared, not the class, the OU or the directive lists. Equal counts
            // at both levels, together with every key and name being found in the other policy,
            // make the check symmetric.
            if (m_keyValues.Count != otherPolicy.m_keyValues.Count)
            {
                return false;
            }
            foreach (var kvKeyValueSet in m_keyValues)
            {
                var key = kvKeyValueSet.Key;
                if (!otherPolicy.m_keyValues.ContainsKey(key))
                {
                    return false;
                }
                if (m_keyValues[key].Count != otherPolicy.m_keyValues[key].Count)
                {
                    return false;
                }
                foreach (var kvValue in m_keyValues[key])
                {
                    var valuename = kvValue.Key;
                    if (!otherPolicy.m_keyValues[key].ContainsKey(valuename))
                    {
                        return false;
                    }
                    if (!m_keyValues[key][valuename].SameAs(
                        otherPolicy.m_keyValues[key][valuename]))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Combine with other policy object
        /// </summary>
        /// <param name="otherPolicy"></param>
        /// <param name="force"></param>
        public virtual void Combine(RegistryPolicy otherPolicy, bool force)
        {
            // A null policy, as left when a GPO's file failed to load, adds nothing.
            if (otherPolicy == null)
            {
                return;
            }

            foreach (var kvKeyValueSet in otherPolicy.m_keyValues)
            {
                var key = kvKeyValueSet.Key;
                if (!m_keyValues.ContainsKey(key))
                {
                    m_keyValues.Add(key, new Dictionary<string, RegistryValue>());
                }
                foreach (var kvValue in otherPolicy.m_keyValues[key])
                {
                    // New names are added unchanged. An existing name is overwritten only by an
                    // enforced policy, and only while no enforced policy has been merged yet. For
                    // example, A=1 from an earlier GPO followed by an enforced GPO with A=2 gives
                    // A=2, and a later enforced GPO with A=3 leaves A=2.
                    if (!m_keyValues[key].ContainsKey(kvValue.Key))
                    {
                        m_keyValues[key].Add(kvValue.Key, kvValue.Value);
                    }
                    else if (force && !m_hasEnforced)
                    {
                        m_keyValues[key][kvValue.Key] = kvValue.Value;
                    }

                    if (force && !m_hasEnforced)
                    {
                        // An enforced value also clears any recorded **DEL. of the same name under
                        // this key, so a delete from an earlier policy cannot remove it when
                        // ApplySpecialValues runs below.
                        DeleteSpecialValue(key, kvValue.Key);
                    }
                }
            }

            // add Special values from otherPolicy into this policy
            foreach (var kvKeyValueSet in otherPolicy.m_specialValues)
            {
                foreach (string val in kvKeyValueSet.Value)
                {
                    // Passing force here lets an enforced policy's deletes be recorded even for
                    // values that are already present.
                    AddSpecialValue(kvKeyValueSet.Key, val, force && !m_hasEnforced);
                }
            }

            // All recorded deletes, old and new, are applied again to the merged values.
            ApplySpecialValues();

            if (!m_hasEnforced)
            {
                m_hasEnforced |= force;  // don't overwrite enforced policy once it's enforced.
            }
        }

        /// <summary>
        /// Invoked by subclass to add a value found in the RSOP object.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="name"></param>
        /// <param name="data"></param>
        protected void AddValue(string key, string name, string data)
        {
            // Entries with any null part, such as unsupported types or settings without data, are
            // skipped without error.
            if (name == null || data == null || key == null)
            {
                return;
            }
            RegistryValue v = new RegistryValue
            {
                Key = key,
                Name = name,
                Data = data
            };

            if (!m_keyValues.ContainsKey(key))
            {
                m_keyValues.Add(key, new Dictionary<string, RegistryValue>());
            }
            // Within one parse, a second value with the same key (ignoring case) and the exact
            // same name throws DuplicateKeyValueDuringParse; Combine does not go through this
            // method.
            if (m_keyValues[key].ContainsKey(name))
            {
                throw new DuplicateKeyValueDuringParse();
            }
            m_keyValues[key].Add(name, v);
        }

        protected virtual void ApplySpecialValues()
        {
            foreach (var kvKeyValueSet in m_specialValues)
            {
                foreach (string val in kvKeyValueSet.Value)
                {
                    // Runs each recorded directive against its own key; only **DEL. entries remove
                    // anything.
                    ApplySpecialValue(kvKeyValueSet.Key, val);   
                }
            }
        }
    };
}
