/*
 * Base for list policies whose items are stored as values named "<prefix>_1", "<prefix>_2" and so
 * on under the policy subkey. Loading reads the prefixed values in the order given by GetIndex.
 * Storing renumbers the items from 1, clearing deletes every prefixed value, and the template
 * declares a list part that uses the same prefix.
 */
using System.Collections.Generic;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
	internal abstract class StringListPolicyBase : ListPolicyBase
	{
		protected virtual string ItemValueNamePrefix => "Setting";
		protected virtual string DataFiledName => "data";

		protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
		{
			// Values that are not strings are dropped after sorting, so they leave no gaps in the
			// returned list.
			return regKey.GetValueNames()
				.Where(n => n.StartsWith(ItemValueNamePrefix + "_", System.StringComparison.OrdinalIgnoreCase))
				.OrderBy(GetIndex)
				.Select(n => regKey.GetValue(n) as string)
				.Where(v => v != null);
		}

		protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
		{
			// Items whose data field is missing or empty are not stored, and later items take over
			// their numbers. For example, with three items where the middle one is empty, the
			// other two become Setting_1 and Setting_2.
			var profileNames =
				values.Select(v => new {v,n = PluginListItemDialog.GetKeyValue(v, DataFiledName, defaultValue: "")})
					.Where(v => !string.IsNullOrEmpty(v.n));
			int index = 1;
			foreach (var profile in profileNames)
			{
				var name = ItemValueNamePrefix + "_" + index++;
				regKey.SetValue(name, profile.v);
			}
		}

		protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
		{
			var prefix = ItemValueNamePrefix + "_";
			var names = regKey.GetValueNames().Where(n => n.StartsWith(prefix, System.StringComparison.OrdinalIgnoreCase));
			foreach (var n in names)
				regKey.DeleteValue(n, throwOnMissingValue: false);
		}

		public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
		{
			writer.AddPolicy(Category,
				Title,
				$@"{KeyName}\{SubKeyName}",
				ExplainText,
				ValueName)
				.AddListPart(EscapeAccessKey(ValueLabel), ItemValueNamePrefix);
		}
	}
}
