/*
 * Maps list policies onto registry values. Each ListDef names a subkey, an enable value, a prefix
 * for numbered item values, the item's primary data key and optional fixed key/value pairs. Items
 * are strings of comma-separated key:value pairs. LoadValues reads the numbered values in suffix
 * order, strips the fixed pairs and appends this list's fixed pairs. StoreValues does the reverse,
 * sending each item only to the list whose fixed values it carries. ClearValues, SetDisableValues
 * and CheckPolicyEnabled manage the enable value and a delete marker value. StoreValues numbers
 * from 1 and removes nothing, so items are cleared before they are stored.
 */
#region Class PolicyHelper

using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
    internal static class PolicyHelper
    {
        #region Constants

        /// <summary>
        /// Name-value pair separator in list data
        /// </summary>
        const String DATA_KEY_VALUE_SEPARATOR = ":";

        /// <summary>
        /// Data separator in list data
        /// </summary>
        const String DATA_SEPARATOR = ",";

        /// <summary>
        /// Value name index separator
        /// </summary>
        const char VALUE_NAME_SEPARATOR = '_';

        /// <summary>
        /// Delete value name format
        /// </summary>
        const String DELETE_VALUE_NAME_FORMAT = "**Del.{0}";

        /// <summary>
        /// Delete value name data
        /// </summary>
        const String DELETE_VALUE_DATA = " ";

        #endregion

        #region Public methods

        /// <summary>
        /// Compare two policy item value.
        /// </summary>
        /// <param name="value1">Item value 1</param>
        /// <param name="value2">Item value 2</param>
        /// <param name="keys">Nested key list</param>
        /// <returns>0 when equal</returns>
        public static int SortItems(String value1, String value2, IEnumerable<String> keys)
        {
            // Keys are compared in the given order and the first difference decides. E.g. with
            // keys ["a"], "a:1,b:2" and "a:1,b:3" tie on a, so the whole strings are compared.
            foreach (var key in keys)
            {
                String n1 = PluginListItemDialog.GetKeyValue(value1, key);
                String n2 = PluginListItemDialog.GetKeyValue(value2, key);
                int compareValue = n1.CompareTo(n2);
                if (compareValue != 0)
                {
                    return compareValue;
                }
            }

            return value1.CompareTo(value2);
        }

        public static IEnumerable<string> LoadValues(
            RegistryKey regKey,
            IEnumerable<ListDef> lists,
            string valueName = null)
        {
            // An optional single value is read from regKey itself and placed before all list
            // items; it is null when missing or not a string. StoreValues mirrors this by writing
            // the first element to valueName.
            var one = string.IsNullOrEmpty(valueName)
                ? Enumerable.Empty<string>()
                : Enumerable.Repeat(regKey.GetValue(valueName) as string, 1);

            // Lists are read in the given order and flattened. The query is lazy, so the registry
            // is read only when the result is enumerated.
            var two = lists.Select(v =>
                LoadValues(
                    regKey,
                    v.SubKeyName,
                    v.ValueNamePrefix,
                    v.FixedDataKeys,
                    v.FixedDataValues)).SelectMany(v => v);

            return one.Concat(two);
        }

        static IEnumerable<String> LoadValues(
            RegistryKey key,
            String subKeyName,
            String prefix,
            IList<String> fixDataKeys,
            IList<String> fixDataValues)
        {
            RegistryKey subKey = null;
            try
            {
                // The subkey is opened read-only; a null from OpenSubKey means the list yields
                // nothing. Because this is an iterator, the subkey stays open until enumeration
                // ends or the enumerator is disposed, when finally runs.
                if (!String.IsNullOrEmpty(subKeyName))
                {
                    subKey = key.OpenSubKey(subKeyName, false);
                    key = subKey;
                }

                if (key == null)
                {
                    yield break;
                }

                String fixedData = GetFixedDataValue(fixDataKeys, fixDataValues);
                // The prefix match ignores case. Ordering by numeric suffix puts "list_2" before
                // "list_10", and a non-numeric suffix gets -1 and sorts first. Values that are not
                // strings, or that are missing, are dropped.
                var values = from name in key.GetValueNames()
                    where name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                    orderby GetIndex(name)
                    let data = key.GetValue(name) as string
                    let value = CleanUpInternalKeys(data, fixDataKeys)
                    where value != null
                    select value;

                foreach (var item in values)
                {
                    // E.g. fixed keys ["type"] with values ["A"] give ",type:A", so a stored
                    // "name:x" is returned as "name:x,type:A".
                    yield return item + fixedData;
                }
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Dispose();
                }
            }
        }

        public static bool StoreValues(
            RegistryKey regKey,
            IEnumerable<ListDef> lists,
            IEnumerable<string> values,
            string valueName = null)
        {
            // When valueName is given, values must hold at least one element, since First is used;
            // the rest go to the lists.
            if (!string.IsNullOrEmpty(valueName))
            {
                regKey.SetValue(valueName, values.First());
                values = values.Skip(1);
            }

            // The per-list StoreValues always returns true, so All visits every list. Each list
            // receives the whole remaining sequence and picks its own items.
            return lists.All(v => StoreValues(
                regKey,
                v.SubKeyName,
                v.ValueNamePrefix,
                v.ValueName,
                values,
                v.DataPrimaryKey,
                v.FixedDataKeys,
                v.FixedDataValues));
        }

        /// <summary>
        /// Set 'Not Configured' policy to true
        /// </summary>
        /// <param name="regKey"></param>
        /// <param name="lists"></param>
        public static void SetDisableValues(RegistryKey regKey, IEnumerable<ListDef> lists)
        {
            // Writes the delete marker under each list's subkey, creating the subkey if it is
            // missing; stored items are left in place.
            foreach (var item in lists)
            {
                String subKeyName = item.SubKeyName;
                String valueName = item.ValueName;
                UseSubKey(regKey, subKeyName, key =>
                {
                    key.SetValue(String.Format(DELETE_VALUE_NAME_FORMAT, valueName), DELETE_VALUE_DATA);
                });
            }
        }

        /// <summary>
        /// Check whether policy is enabled or not.
        /// </summary>
        /// <param name="regKey">registry keys</param>
        /// <param name="lists">List policys</param>
        /// <returns>null if need to check base policy key. true if policy is enabled. false if policy is not configured.</returns>
        public static bool? CheckPolicyEnabled(RegistryKey regKey, IEnumerable<ListDef> lists)
        {
            // The result stays null when no list has a subkey with the enable value or marker. A
            // list whose enable value is 1 returns true at once. A marker sets false but the loop
            // continues, so a later enabled list still wins. The cast assumes any stored enable
            // value is an int.
            bool? value = null;
            foreach (var item in lists)
            {
                String subKeyName = item.SubKeyName;
                String valueName = item.ValueName;
                RegistryKey subKey = null;
                try
                {
                    subKey = regKey.OpenSubKey(subKeyName, false);
                    if (subKey != null)
                    {
                        if ((int)subKey.GetValue(valueName, 0) == 1)
                        {
                            value = true;
                            break;
                        }

                        if (!string.IsNullOrEmpty(subKey.GetValue(String.Format(
                            DELETE_VALUE_NAME_FORMAT,
                            valueName)) as string))
                        {
                            value = false;
                        }
                    }
                }
                finally
                {
                    if (subKey != null)
                    {
                        subKey.Dispose();
                    }
                }
            }

            return value;
        }

        static bool StoreValues(
            RegistryKey regKey,
            String subKeyName,
            String prefix,
            String valueName,
            IEnumerable<String> values,
            String primaryKey,
            IEnumerable<String> fixDataKeys,
            IEnumerable<String> fixDataValues)
        {
            // Null fixed lists count as empty, so a list without fixed data takes only items whose
            // fixed values are also empty.
            fixDataKeys = fixDataKeys ?? Enumerable.Empty<string>();
            fixDataValues = fixDataValues ?? Enumerable.Empty<string>();

            UseSubKey(regKey, subKeyName, key =>
            {
                // Items whose primary key is missing or empty are dropped. Fixed values are taken
                // from the raw item, before its fixed pairs are stripped.
                var add = from v in values
                          select new
                          {
                              value = v,
                              name = PluginListItemDialog.GetKeyValue(v, primaryKey),
                          } into a
                          where !string.IsNullOrEmpty(a.name)
                          select new
                          {
                              value = CleanUpInternalKeys(a.value, fixDataKeys),
                              fixValues = from k in fixDataKeys
                                          select PluginListItemDialog.GetKeyValue(a.value, k),
                          };

                // The enable value is set to 1 even when no item ends up stored.
                key.SetValue(valueName, 1);
                // Only copy data which has the same fix data values as this list.
                // Some data items share a fixed data key value with another list but carry
                // a different number of fix data keys; copying them would overwrite the
                // values of that other list.
                int nextIndex = 1;
                // E.g. a list with fixed type A stores "name:x,type:A" as prefix+"1" = "name:x",
                // skips "name:y,type:B", and numbers the rest consecutively from 1.
                var stores = from a in add
                    where a.fixValues.SequenceEqual(fixDataValues)
                    select a.value;
                foreach (var value in stores)
                {
                    String name = prefix + nextIndex;
                    key.SetValue(name, value);
                    nextIndex++;
                }
            });
            return true;
        }

        /// <summary>
        /// Clear valule of listed policys
        /// </summary>
        /// <param name="rootKey">Registry key</param>
        /// <param name="lists">List of ListDef</param>
        /// <returns>True if everything is awesome</returns>
        public static bool ClearValues(RegistryKey rootKey, IList<ListDef> lists)
        {
            // The per-list ClearValues always returns true, so every list is cleared.
            return lists.All(v => ClearValues(rootKey, v.SubKeyName, v.ValueNamePrefix, v.ValueName));
        }

        static bool ClearValues(RegistryKey regKey, String subKeyName, String prefix, String valueName)
        {
            UseSubKey(regKey, subKeyName, key =>
            {
                // The query is lazy, so value names are read when the foreach runs, after the two
                // deletes. The enable value and the marker do not start with the prefix a ListDef
                // builds, so they are removed explicitly.
                var values = from name in key.GetValueNames()
                             where name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                             select name;

                // Passing false makes a missing value no error.
                key.DeleteValue(valueName, false);
                key.DeleteValue(String.Format(DELETE_VALUE_NAME_FORMAT, valueName), false);

                foreach (var value in values)
                {
                    key.DeleteValue(value, false);
                }
            });
            return true;
        }

        /// <summary>
        /// The action receives whatever OpenSubKey returns, possibly null, and the key is disposed
        /// after the action returns.
        /// </summary>
        public static TReturn UseKey<TReturn>(RegistryKey rootKey, String keyName, bool writable, Func<RegistryKey, TReturn> action)
        {
            using (var key = rootKey.OpenSubKey(keyName, writable))
            {
                return action(key);
            }
        }

        #endregion

        /// <summary>
        /// An empty subKeyName runs the action on the given key itself. Otherwise the subkey is
        /// opened writable or created. Only a subkey opened here is disposed, never the caller's
        /// key.
        /// </summary>
        static void UseSubKey(RegistryKey key, String subKeyName, Action<RegistryKey> action)
        {
            RegistryKey subKey = null;
            try
            {
                if (!String.IsNullOrEmpty(subKeyName))
                {
                    subKey = key.OpenSubKey(subKeyName, true) ?? key.CreateSubKey(subKeyName);
                    key = subKey;
                }

                action(key);
            }
            finally
            {
                if (subKey != null)
                {
                    subKey.Dispose();
                }
            }
        }

        /// <summary>
        /// Builds one ",key:value" pair per fixed key; e.g. ["type","zone"] with ["A","1"] gives
        /// ",type:A,zone:1". The values list is indexed by the key position, so it needs at least
        /// as many entries as keys.
        /// </summary>
        static string GetFixedDataValue(IList<String> fixDataKeys, IList<String> fixDataValues)
        {
            if (fixDataKeys == null)
            {
                return String.Empty;
            }

            if (fixDataValues == null)
            {
                return String.Empty;
            }

            var sb = new System.Text.StringBuilder();
            for (int i = 0; i < fixDataKeys.Count; i++)
            {
                sb.AppendFormat(",{0}:{1}", fixDataKeys[i], fixDataValues[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Strips each fixed key's pair with its separator. E.g. for "name:x,type:A,id:1" and key
        /// "type", "type:" is found at 7 after a comma; index moves to 6 and endIndex is 13, so
        /// removing 7 characters gives "name:x,id:1". For "type:A,name:x" the match is at 0;
        /// endIndex 6 becomes 7, giving "name:x". For "name:x,type:A" no later comma exists, so
        /// everything from index 6 is cut.
        /// </summary>
        static String CleanUpInternalKeys(String value, IEnumerable<String> fixDataKeys)
        {
            if (value == null)
            {
                return null;
            }

            if (fixDataKeys == null)
            {
                return value;
            }

            foreach (var item in fixDataKeys)
            {
                String itemKeyName = item;
                // Appending the separator keeps a key from matching a longer key's name that
                // merely starts with it.
                if (!item.EndsWith(DATA_KEY_VALUE_SEPARATOR))
                {
                    itemKeyName = item + DATA_KEY_VALUE_SEPARATOR;
                }

                int index = value.IndexOf(itemKeyName);
                if (index < 0)
                {
                    continue;
                }

                if (index > 0 && value[index - 1] != DATA_SEPARATOR[0])
                {
                    // Not completed matched.
                    // Maybe abc,keyname2:123; then find a keyname:456;
                    // keyname2 matched. Should keyname also match it?
                    continue;
                }

                int endIndex = value.IndexOf(DATA_SEPARATOR, index);
                if (index == 0)
                {
                    // item is the first in the list, so remove it and it's separator.
                    endIndex = endIndex + 1;
                }
                else
                {
                    // Remove item and it's separator
                    index = index - 1;
                }

                if (endIndex < index)
                {
                    value = value.Remove(index);
                }
                else
                {
                    int length = endIndex - index;
                    value = value.Remove(index, length);
                }
            }

            return value;
        }

        /// <summary>
        /// Same rule as ListPolicyBase.GetIndex: "list_10" gives 10, and a missing or non-numeric
        /// suffix gives -1.
        /// </summary>
        static int GetIndex(String value)
        {
            String index = value.Split(VALUE_NAME_SEPARATOR).LastOrDefault();
            int result = -1;
            if (!String.IsNullOrEmpty(index))
            {
                if (!int.TryParse(index, out result))
                {
                    result = -1;
                }
            }

            return result;
        }

        #region Nested types

        /// <summary>
        /// Create uses one name for the subkey and the enable value and derives the item prefix
        /// from it. E.g. Create("Servers", "host") reads and writes items "Servers_1", "Servers_2",
        /// and so on, under subkey Servers.
        /// </summary>
        public class ListDef
        {
            public static ListDef Create(string name, String dataPrimaryKey)
            {
                return Create(name, dataPrimaryKey, null, null);
            }

            public static ListDef Create(string name, String dataPrimaryKey, IList<String> dataKeys, IList<String> dataValues)
            {
                return new ListDef
                {
                    SubKeyName = name,
                    ValueName = name,
                    ValueNamePrefix = name + VALUE_NAME_SEPARATOR,
                    DataPrimaryKey = dataPrimaryKey,
                    FixedDataKeys = dataKeys,
                    FixedDataValues = dataValues,
                };
            }

            #region Public properties

            public String SubKeyName
            {
                get;
                private set;
            }

            public String ValueName
            {
                get;
                private set;
            }

            public String ValueNamePrefix
            {
                get;
                private set;
            }

            public String DataPrimaryKey
            {
                get;
                private set;
            }

            public IList<String> FixedDataKeys
            {
                get;
                private set;
            }

            public IList<String> FixedDataValues
            {
                get;
                private set;
            }

            #endregion
        }

        #endregion
    }
}
#endregion
