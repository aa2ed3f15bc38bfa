/*
 * Reads one registry string value into an Entry that holds the value name, the raw string and the
 * field extracted by the given tag. It also supplies a comparer that treats two entries as equal
 * when their extracted fields match ordinally, which lets LINQ set operations such as Union remove
 * duplicate list items by that field.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
	internal class ListItemValue
	{
		private class InternalComparer:IEqualityComparer<Entry>
		{
			public bool Equals(Entry x, Entry y)
			{
				if (x == null && y == null)
					return true;
				if (x == null || y == null)
					return false;
				// Two entries whose Key is null compare equal. GetHashCode returns 0 for them,
				// which keeps hashing consistent with this equality.
				return String.Equals(x.Key, y.Key, StringComparison.Ordinal);
			}

			public int GetHashCode(Entry obj)
			{
				if (obj == null || obj.Key == null)
					return 0;
				return obj.Key.GetHashCode();
			}
		}

		public class Entry
		{
			public string ValueName { get; set; }
			public string Value { get; set; }
			public string Key { get; set; }
		}

		private static readonly InternalComparer COMPARER = new InternalComparer();
		public static IEqualityComparer<Entry> Comparer => COMPARER;

		public static Entry Get(RegistryKey regKey, string name, string keyValueTag)
		{
			var v = regKey.GetValue(name) as string;
			var keyValue = PluginListItemDialog.GetKeyValue(v, keyValueTag, "");
			return new Entry()
			{
				ValueName = name,
				Value = v,
				Key = keyValue
			};
		}
	}
}
