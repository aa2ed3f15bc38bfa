/*
 * Keeps a computer policy's list of Exchange profile strings in registry values under the
 * BasicSettings\Exchange subkey, each named "Exchange_<index>_<profile name>". LoadValues merges
 * these with items from the older iOSSettings\Exchange subkey when that key's enable value is set,
 * and records that it found such a key. That flag makes CheckPolicyEnabled report the policy as
 * enabled and makes Validate ask the user before saving. ClearValues first moves the old key's
 * items into the BasicSettings and TouchdownSettings subkeys, then deletes the current list
 * values, and StoreValues writes the list back with indices starting at 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
	[PolicyPlugin(PolicyClass.Computer)]
	internal class ExchangeSettings : ListPolicyBase
	{
		public const string ITEM_VALUE_NAME_OLD_PREFIX = "Settings";
		private const string ITEM_VALUE_NAME_PREFIX = "Exchange";
		private const string VALUE_NAME_ENABLED = "ExchangeActiveSync";
		private const string VALUE_PROFILE_NAME = "PayloadDisplayName";
		private const string VALUE_DEVICE_TYPE = "DeviceType";
		private const string DEVICE_TYPE_ANDROID = "A";
		private const string DEVICE_TYPE_IOS = "I";
		public const string REG_SUB_KEY_OLD = "iOSSettings\\Exchange";
		public const string REG_SUB_KEY = "BasicSettings\\Exchange";
		private const string REG_SUB_KEY_TOUCHDOWN = "TouchdownSettings\\Exchange";
		/// <summary>
		/// Set only by LoadValues, so CheckPolicyEnabled and Validate see the result of the most
		/// recent load.
		/// </summary>
		private bool m_isOldPolicyEnabled;
		public override string Id => "{8797B180-875A-4832-BF89-82DE896C96B4}";

		public override string[] Category => new[] {Properties.Resources.POLICY_CATEGORY_IOS};

		protected override string EmptyErrorMsg => Properties.Resources.POLICY_EXCHANGE_CHECK_EMTPY;

		public override string Title => Properties.Resources.POLICY_EXCHANGE_TITLE;

		public override string SmallIcon => ExchangeActiveSync_16x16;

		public override string LargeIcon => ExchangeActiveSync_32x32;

		public override string KeyName => "Software\\Policies\\Zalmevik";

		protected override string SubKeyName => REG_SUB_KEY;

		protected override string ValueLabel => Properties.Resources.POLICY_EXCHANGE_VALUE_LABEL;

		protected override string ExplainText => Properties.Resources.POLICY_EXCHANGE_EXPLAIN;

		protected override string ValueName => VALUE_NAME_ENABLED;

		protected override PropertyPage.PluginListItemDialog GetItemDialog()
		{
			return new ExchangeProfileDialog();
		}

		public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_EXCHANGE_SETTINGS;

		protected override bool?  CheckPolicyEnabled(RegistryKey regKey, RegistryKey rootKey)
		{
			// Only a null result (no decision from the base) is turned into true; an explicit true
			// or false from the base is kept as it is.
			bool?  ret = base.CheckPolicyEnabled(regKey, rootKey);
			if (ret == null && m_isOldPolicyEnabled)
				ret = true;
			return ret;
		}

		protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
		{
			// Old items are read only when the old key exists and its enable value is set. Their
			// names must start with "Settings" or "Exchange", entries with a null name, value or
			// key are dropped, and IsValidOldPolicyItem removes items that are not for iOS.
			var oldKey = rootKey.OpenSubKey(REG_SUB_KEY_OLD, true);
			var isOldEnabled = oldKey != null && CheckIsEnabled(oldKey, VALUE_NAME_ENABLED);
			var oldValues = isOldEnabled ? oldKey.GetValueNames() : Enumerable.Empty<string>();
			var oldItemValues = oldValues.Select(n => ListItemValue.Get(oldKey, n, VALUE_PROFILE_NAME))
				.Where(v =>
				{
					if ((v.ValueName == null) || (v.Value == null) || (v.Key == null))
						return false;
					return v.ValueName.StartsWith(ITEM_VALUE_NAME_OLD_PREFIX, StringComparison.OrdinalIgnoreCase) ||
					       v.ValueName.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase);
				})
				.Where(v => IsValidOldPolicyItem(v.Value));
			var newItemValues = regKey.GetValueNames().Select(n => ListItemValue.Get(regKey, n, VALUE_PROFILE_NAME))
				.Where(v =>
				{
					if ((v.ValueName == null) || (v.Value == null) || (v.Key == null))
						return false;
					return v.ValueName.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase);
				});
			m_isOldPolicyEnabled = isOldEnabled;
			// The new items come first in the Union, and the comparer matches on profile name, so
			// a new item replaces an old item that has the same profile name. The merged list is
			// sorted by the index GetIndex reads from each value name, and only the raw strings
			// are returned.
			return
				newItemValues.Union(oldItemValues, ListItemValue.Comparer)
					.OrderBy(v => GetIndex(v.ValueName))
					.Select(v => v.Value);
		}

		public static bool IsValidOldPolicyItem(string rawValue)
		{
			// An item with a DeviceType of "A" is rejected. A missing DeviceType, an empty one, or
			// "I" passes.
			var deviceType = PropertyPage.PluginListItemDialog.GetKeyValue(rawValue, VALUE_DEVICE_TYPE, null);
			return (deviceType == null) //If old item not contain device type, it's belong to ios item.
				|| (Equals(deviceType, string.Empty)) || (Equals(deviceType, DEVICE_TYPE_IOS));
		}

		protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
		{
			// Each value is paired with its PayloadDisplayName, and values without a display name
			// are dropped, so they are not stored at all. For example, profiles "Work" and "Home"
			// are written as Exchange_1_Work and Exchange_2_Home.
			var profileNames =
				values.Select(v => Tuple.Create(v, PropertyPage.PluginListItemDialog.GetKeyValue(v, VALUE_PROFILE_NAME,
					defaultValue: "")))
					.Where(v => !String.IsNullOrEmpty(v.Item2))
					.Select(v => Tuple.Create(v.Item2, v.Item1));
            int index = 1;
			foreach (var profile in profileNames)
			{
				var name = ITEM_VALUE_NAME_PREFIX + "_" + index++ + "_" + profile.Item1;
				regKey.SetValue(name, profile.Item2);
			}
		}

		protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
		{
			// Old data is moved out before anything is deleted, so old items survive a clear in
			// their new subkeys. The "Settings" prefix is matched without an underscore, but the
			// "Exchange" prefix requires one.
			ConvertOldData(rootKey);
			foreach (var n in regKey.GetValueNames())
				if(n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_", StringComparison.OrdinalIgnoreCase)
					|| n.StartsWith(ITEM_VALUE_NAME_OLD_PREFIX, StringComparison.OrdinalIgnoreCase))
					regKey.DeleteValue(n, throwOnMissingValue: false);
		}

		protected override bool Validate()
		{
			var ret = true;
			// When the last load found an enabled old key, saving goes ahead only if the user
			// answers Yes to the upgrade warning.
			if (m_isOldPolicyEnabled)
			{
				ret = (Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(Properties.Resources.WARNING_UPGRADE_EXCHANGE)) == 
					System.Windows.Forms.DialogResult.Yes;
			}
			return ret;
		}

		public static void ConvertOldData(RegistryKey rootKey)
		{
			// The Lazy wrappers open each target subkey and set its enable value to 1 only on
			// first use. As a result, neither key is touched when there is no enabled old key to
			// convert.
			var lazyBasicKey = new Lazy<RegistryKey>(() =>
			{
				var ret = GetRegistryKey(rootKey, REG_SUB_KEY);
				ret.SetValue(VALUE_NAME_ENABLED, 1);
				return ret;
			});
			var lazyTouchdownKey = new Lazy<RegistryKey>(() =>
			{
				var ret = GetRegistryKey(rootKey, REG_SUB_KEY_TOUCHDOWN);
				ret.SetValue(VALUE_NAME_ENABLED, 1);
				return ret;
			});
			ConvertPoliciesFromV1_0_X(rootKey, lazyBasicKey, lazyTouchdownKey);
		}

		private static List<string> GetNewPolicyValueNames(RegistryKey regKey)
		{
			var ret = new List<string>();
			foreach (var valueName in regKey.GetValueNames())
			{
				var value = regKey.GetValue(valueName) as string;
				if (value != null)
				{
					// This collects profile names, not value names, from "Exchange" string values.
					// ConvertPoliciesFromV1_0_X uses the count to continue numbering and uses the
					// names to skip duplicates.
					var profileName = PluginListItemDialog.GetKeyValue(value, VALUE_PROFILE_NAME, defaultValue: "");
					if (profileName != null && valueName.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
						ret.Add(profileName);
				}
			}
			return ret;
		}

		private static void ConvertPoliciesFromV1_0_X(RegistryKey rootKey, Lazy<RegistryKey> basicKey,
			Lazy<RegistryKey> touchdownKey)
		{
			var oldKey = rootKey.OpenSubKey(REG_SUB_KEY_OLD, true);
			if (oldKey == null)
				return;
			if (!CheckIsEnabled(oldKey, VALUE_NAME_ENABLED))
				return;
			if (basicKey.Value == null || touchdownKey.Value == null)
			{
				Log.Warning("Failure in converting Exchange settings");
				return;
			}
			// Both counters start at 1. The first read of each pending list adds the number of
			// profiles already in that key, so migrated names continue after them. For example, if
			// the basic key holds two profiles, the next migrated basic item is Exchange_3_<name>.
			// The lazy list is read inside the condition, before the increment, so the offset is
			// already applied.
			var touchdownIndex = 1;
			var basicIndex = 1;
			var pendingConvertBasicValueNamesLazy = new Lazy<List<string>>(() =>
			{
				var ret = GetNewPolicyValueNames(basicKey.Value);
				basicIndex += ret.Count;
				return ret;
			});
			var pendingConvertTouchdownValueNamesLazy = new Lazy<List<string>>(() =>
			{
				var ret = GetNewPolicyValueNames(touchdownKey.Value);
				touchdownIndex += ret.Count;
				return ret;
			});
			foreach (var valueName in oldKey.GetValueNames())
			{
				if (!valueName.StartsWith(ITEM_VALUE_NAME_OLD_PREFIX, StringComparison.OrdinalIgnoreCase)
					&& !valueName.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
					continue;
				var value = oldKey.GetValue(valueName) as string;
				if (value == null)
					continue;
				var profileName = PluginListItemDialog.GetKeyValue(value, VALUE_PROFILE_NAME, defaultValue: "");
				if (profileName == null)
					continue;
				// One old item can be copied to both the Touchdown and the basic subkey. Each copy
				// is skipped when that subkey already has a profile with the same name.
				if (Touchdown.ExchangeSettings.IsValidOldPolicyItem(value) && !pendingConvertTouchdownValueNamesLazy.Value.Contains(profileName))
				{
					var newTouchdownValueName = ITEM_VALUE_NAME_PREFIX + "_" + touchdownIndex++ + "_" + profileName;
					touchdownKey.Value.SetValue(newTouchdownValueName, value);
				}
				if (IsValidOldPolicyItem(value) && !pendingConvertBasicValueNamesLazy.Value.Contains(profileName))
				{
					var newBasicValueName = ITEM_VALUE_NAME_PREFIX + "_" + basicIndex++ + "_" + profileName;
					basicKey.Value.SetValue(newBasicValueName, value);
				}
				// The old value is deleted whether or not it was copied anywhere.
				oldKey.DeleteValue(valueName);
			}
			// Removing the enable value last means later loads no longer treat the old key as
			// active. Passing false avoids an exception if the value is already gone.
			oldKey.DeleteValue(VALUE_NAME_ENABLED, false);
		}
	}
}
