/*
 * Keeps a computer-policy list of VPN profiles as registry values under BasicSettings\VPN, each
 * named VPN_<index>_<name>. Loading merges this list with entries from two older locations
 * (iOSSettings\VPN\PPTP and iOSSettings\VPN), and clearing moves that older data into the new
 * layout when either old location was enabled. While a profile dialog is open, its name-change and
 * type-change events record renames and removals in two fields. Validate(regKey, rootKey) then
 * applies those records to the per-app VPN values under iOSSettings\PerAppVPN and empties both
 * fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
	[PolicyPlugin(PolicyClass.Computer)]
	class VpnSettings : ListPolicyBase
	{
		public override string Id
		{
			get { return "{622D1C37-A9B4-4499-BC42-8D822128429A}"; }
		}

		public override string[] Category
		{
			get { return new[] {Resources.POLICY_CATEGORY_OSX_AND_IOS}; }
		}

		protected override string EmptyErrorMsg
		{
			get { return Resources.POLICY_VPN_CHECK_EMPTY; }
		}

		public override string Title
		{
			get { return Resx.GetString(() => Resources.POLICY_VPN_TITLE); }
		}

		public override string PropertiesTitle
		{
			get { return Resources.POLICY_VPN_PROPERTIES_TITLE; }
		}

		public override string SmallIcon
		{
			get { return VPNSettings_16x16; }
		}

		public override string LargeIcon
		{
			get { return VPNSettings_32x32; }
		}

		public override string KeyName => "Software\\Policies\\Zalmevik";

		protected override string SubKeyName => REG_SUB_KEY;

		protected override string ValueLabel
		{
			get { return Resources.POLICY_VPN_VALUE_LABEL; }
		}

		protected override string ExplainText
		{
			get { return Resx.GetString(() => Resources.POLICY_VPN_EXPLAIN); }
		}

		/// <summary>
		/// The enabled flag is named "VPN", the same name CheckIsEnabled looks for in the v1.1.0
		/// beta key.
		/// </summary>
		protected override string ValueName => VALUE_NAME_ENABLED;

		protected override PluginListItemDialog GetItemDialog()
		{
			// Both tracking collections are reset for every new dialog, so renames and removals
			// only cover one editing session until Validate applies them.
			m_deletedPerAppVpns.Clear();
			m_modifiedRecords.Clear();
			var dialog = new VpnProfileDialog();

			dialog.ItemNameChanged += ItemNameChanged;
			dialog.VpnTypeChanged += VpnTypeChanged;
			return dialog;
		}

		/// <summary>
		/// An empty current name is handled as a removal, and a non-empty one as a rename or edit
		/// of the selected item.
		/// </summary>
		private void ItemNameChanged(object sender, PropertyChangedEventArgs e)
		{
			var dialog = sender as VpnProfileDialog;
			if (dialog == null)
			{
				return;
			}

			var selectItemName = dialog.SelectVpnItem;
			var currentItemName = dialog.CurrentVpnItem;

			if (string.IsNullOrWhiteSpace(selectItemName))
			{   // no items update
				return;
			}

			// Finds a rename already recorded this session whose new name is the selected name,
			// keyed by the first name. If none exists, FirstOrDefault yields a pair with a null
			// Key. Example: after A is renamed to B the map holds {A: B}, and renaming B to C
			// finds key A and stores {A: C}.
			var modifiedItem = m_modifiedRecords.Where(v => v.Value.Equals(selectItemName)).FirstOrDefault();
			if (string.IsNullOrWhiteSpace(currentItemName))
			{   // The item has been deleted
				// A removed item is tracked by its first name, with its rename entry dropped,
				// because that is the name still stored in the per-app values that GetUpdatedVpns
				// compares.
				var oldName = modifiedItem.Key ?? selectItemName;
				if (m_modifiedRecords.ContainsKey(oldName))
				{
					m_modifiedRecords.Remove(oldName);
				}

				// If the VPN had per-app connections we need to delete them in the policy, too.
				if (!m_deletedPerAppVpns.Contains(oldName))
				{
					m_deletedPerAppVpns.Add(oldName);
				}
			}
			else
			{   // the item has been modified
				if (modifiedItem.Key != null)
				{
					m_modifiedRecords[modifiedItem.Key] = currentItemName;
				}
				else if (!m_modifiedRecords.ContainsKey(selectItemName))
				{
					m_modifiedRecords[selectItemName] = currentItemName;
				}

				// When the item was marked for deletion but it has been modified, put it out of the deleting list
				if (m_deletedPerAppVpns.Contains(selectItemName))
				{
					m_deletedPerAppVpns.Remove(selectItemName);
					//   ...but add the new one (in case we modified the name of an existing item)
					if (!m_deletedPerAppVpns.Contains(currentItemName))
					{
						m_deletedPerAppVpns.Add(currentItemName);
					}
				}
			}
		}

		/// <summary>
		/// A per-app type clears the removal mark on the current name, and any other type adds one,
		/// so per-app values pointing at this profile are queued for deletion.
		/// </summary>
		private void VpnTypeChanged(object sender, PropertyChangedEventArgs e)
		{
			var dialog = sender as VpnProfileDialog;
			if (dialog == null)
			{
				return;
			}
			var currentItem = dialog.CurrentVpnItem;
			if (dialog.IsItemPerAppVpn)
			{
				if (m_deletedPerAppVpns.Contains(currentItem))
				{
					m_deletedPerAppVpns.Remove(currentItem);
				}
			}
			else
			{
				if (!m_deletedPerAppVpns.Contains(currentItem))
				{
					m_deletedPerAppVpns.Add(currentItem);
				}
			}
		}

		/// <summary>
		/// Only computes changes and writes nothing. It returns the per-app value names to delete
		/// and the re-encoded values to set, and both are empty when the PerAppVPN key is missing.
		/// </summary>
		private Tuple<List<string>, Dictionary<string, string>> GetUpdatedVpns(RegistryKey rootKey)
		{
			const string perAppVpnPath = "iOSSettings\\PerAppVPN";
			const string keyPrefix = "Setting";
			const string vpnKey = "vpn";
			var valueNamesToDelPerAppVpn = new List<string>();
			var valueToSetPerAppVpn = new Dictionary<string, string>();

			var perAppVpnKey = rootKey.OpenSubKey(perAppVpnPath, true);
			if (perAppVpnKey == null)
			{   // We do not have any application-based VPN settings
				return Tuple.Create(valueNamesToDelPerAppVpn, valueToSetPerAppVpn);
			}

			var perAppConnections = from n in perAppVpnKey.GetValueNames()
									  where n.StartsWith(keyPrefix + "_")
									  select new KeyValuePair<string, string>(n, perAppVpnKey.GetValue(n) as string);
			// Values that are not strings become null through the as-cast and are skipped here.
			perAppConnections = perAppConnections.Where(v => v.Value != null);
			var newValues = new List<KeyValuePair<string, string>>();
			bool somethingModified = false;
			bool deleteValue = false;
			foreach (var perAppConnection in perAppConnections)
			{
				foreach (var rec in PerAppVpnDialog.Decode(perAppConnection.Value).ToList())
				{
					// Example: a value decoding to vpn=Office, with {Office: Work} recorded, is
					// re-encoded with vpn=Work. If Work is marked for removal, the whole value is
					// queued for deletion instead.
					if (rec.Key.Equals(vpnKey))
					{   // This record describes the actual VPN connection
						var vpnName = rec.Value;
						var isModified = m_modifiedRecords.ContainsKey(vpnName);
						var currentVpnName = isModified ? m_modifiedRecords[vpnName] : vpnName;
						if (m_deletedPerAppVpns.Contains(currentVpnName))
						{   // This VPN connection point to the deleted (or renamed) per-app connection
							deleteValue = true;
							break;
						}
						if (isModified)
						{
							somethingModified = true;
							newValues.Add(new KeyValuePair<string, string>(vpnKey, m_modifiedRecords[rec.Value]));
						}
					}
					else
					{   // Do not change other connections
						newValues.Add(rec);
					}
				}

				// Both flags and newValues are reset after each value, so one value's outcome
				// cannot spill into the next.
				if (deleteValue)
				{
					valueNamesToDelPerAppVpn.Add(perAppConnection.Key);
					deleteValue = false;
				}
				if (somethingModified)
				{
					valueToSetPerAppVpn[perAppConnection.Key] = PerAppVpnDialog.Encode(newValues);
					somethingModified = false;
				}

				newValues.Clear();
			}

			return Tuple.Create(valueNamesToDelPerAppVpn, valueToSetPerAppVpn);
		}

		/// <summary>
		/// Asks for confirmation only when per-app values would be deleted. Answering anything but
		/// Yes returns false before any write and keeps the tracking data. When the PerAppVPN key
		/// is missing both collections are empty, so neither loop uses the null key.
		/// </summary>
		protected override bool Validate(RegistryKey regKey, RegistryKey rootKey)
		{
			var updatedVpns = GetUpdatedVpns(rootKey);
			List<string> valueNamesToDelPerAppVpn = updatedVpns.Item1;
			Dictionary<string, string> valueToSetPerAppVpn = updatedVpns.Item2;

			var perAppVpnKey = rootKey.OpenSubKey("iOSSettings\\PerAppVPN", true);
			if (valueNamesToDelPerAppVpn.Count > 0)
			{
				if (MessageBox.ShowQuestion(Resources.POLICY_IOS_PER_APP_DIALOG_WARNING_SWITCH_TYPE) != System.Windows.Forms.DialogResult.Yes)
				{
					return false;
				}
				foreach (var valueName in valueNamesToDelPerAppVpn)
				{
					perAppVpnKey.DeleteValue(valueName, false);
				}
			}
			foreach (var vpnToUpdate in valueToSetPerAppVpn)
			{
				perAppVpnKey.SetValue(vpnToUpdate.Key, vpnToUpdate.Value);
			}

			m_modifiedRecords.Clear();
			m_deletedPerAppVpns.Clear();

			return true;
		}

		public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_VPN_SETTINGS;

		#region compatible with old VPN Settings

		/// <summary>
		/// Value prefixes, enabled-flag names and subkeys of the three storage layouts handled
		/// below: v1.0.x (PPTP), v1.1.0 beta, and the current BasicSettings\VPN.
		/// </summary>
		public const string ITEM_VALUE_NAME_OLD_PREFIX = "Settings";
		private const string ITEM_VALUE_NAME_PREFIX = "VPN";
		public const string VALUE_NAME_ENABLED_OLD = "PPTP";
		private const string VALUE_NAME_ENABLED = "VPN";
		private const string VALUE_NAME = "UserDefinedName";
		private const string VALUE_DEVICE_TYPE = "DeviceType";
		private const string DEVICE_TYPE_ANDROID = "A";
		private const string DEVICE_TYPE_IOS = "I";
		public const string REG_SUB_KEY_OLD = "iOSSettings\\VPN\\PPTP";
		private const string REG_SUB_KEY_PRE_1_1_0 = "iOSSettings\\VPN";
		public const string REG_SUB_KEY = "BasicSettings\\VPN";

		/// <summary>
		/// Set by LoadValues when either old location is enabled. It turns an unconfigured state
		/// into enabled, triggers conversion in ClearValues and the upgrade prompt in Validate().
		/// </summary>
		private bool m_isOldPolicyEnabled;

		// modified VPN def(old one -> new one)
		private readonly Dictionary<string, string> m_modifiedRecords = new Dictionary<string, string>();
		// deleted per-app VPN def
		private readonly List<string> m_deletedPerAppVpns = new List<string>();

		protected override bool? CheckPolicyEnabled(RegistryKey regKey, RegistryKey rootKey)
		{
			// Only an unconfigured (null) result is overridden. An explicit enabled or disabled
			// state from the base class stands.
			var configured = base.CheckPolicyEnabled(regKey, rootKey);
			
			if (!configured.HasValue && m_isOldPolicyEnabled)
			{
				configured = true;
			}
			return configured;
		}

		protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
		{
			// Both loaders are plain methods returning queries, so their ref flag updates run
			// right away, here, rather than when the query is enumerated.
			m_isOldPolicyEnabled = false;
			// Load the data policy from v1.0.0 - v1.1.0-beta
			var valuesNotModifiedAfterUpdate = Enumerable.Empty<ListItemValue.Entry>()
				.Concat(LoadValuesFromV1_0_X(rootKey, ref m_isOldPolicyEnabled))
				.Concat(LoadValuesFromV1_1_0_Beta(rootKey, ref m_isOldPolicyEnabled));

			var values = from n in regKey.GetValueNames() select ListItemValue.Get(regKey, n, VALUE_NAME);
			values = values.Where(v => v.ValueName != null && v.Value != null && v.Key != null);
			// The prefix test ignores case, so vpn_1_x is loaded too, while the "VPN" enabled flag
			// has no underscore and is excluded.
			values = values.Where(v => v.ValueName.StartsWith("VPN_", StringComparison.OrdinalIgnoreCase));

			// Union with ListItemValue.Comparer drops duplicates, keeping the old-layout entry
			// that comes first. The merged list is then sorted by the index read from each value
			// name.
			var vpns = valuesNotModifiedAfterUpdate.Union(values, ListItemValue.Comparer);
			var vpnsIndexed = from v in vpns orderby GetIndex(v.ValueName) select v;
			return from v in vpnsIndexed select v.Value;
		}

		// v1.0.X: iOSSettings\VPN\PPTP\UserDefinedName -> Settings_0_VPNName, Settings_1_VPNName, ...
		private static IEnumerable<ListItemValue.Entry> LoadValuesFromV1_0_X(RegistryKey rootKey, ref bool isPolicyEnabled)
		{
			var key = rootKey.OpenSubKey(REG_SUB_KEY_OLD, true);

			var enabled = key != null && CheckIsEnabled(key, VALUE_NAME_ENABLED_OLD);
			var valueNames = enabled ? key.GetValueNames() : Enumerable.Empty<string>();
			var values = from n in valueNames select ListItemValue.Get(key, n, VALUE_NAME);
			values = values.Where(v => v.ValueName != null && v.Value != null && v.Key != null);
			values = values.Where(v => v.ValueName.StartsWith(ITEM_VALUE_NAME_OLD_PREFIX, StringComparison.OrdinalIgnoreCase));
			// Old v1.0.x entries marked for another device type are dropped.
			values = values.Where(v => IsValidOldPolicyItem(v.Value));

			isPolicyEnabled |= enabled;
			return values;
		}

		// v1.1.0 Beta: iOSSettings\VPN\UserDefinedName -> VPN_0_VPNName, VPN_1_VPNName, ...
		private static IEnumerable<ListItemValue.Entry> LoadValuesFromV1_1_0_Beta(RegistryKey rootKey, ref bool isPolicyEnabled)
		{
			var key = rootKey.OpenSubKey(REG_SUB_KEY_PRE_1_1_0, false);

			var enabled = key != null && CheckIsEnabled(key, VALUE_NAME_ENABLED);
			var valueNames = enabled ? key.GetValueNames() : Enumerable.Empty<string>();
			var values = from n in valueNames select ListItemValue.Get(key, n, VALUE_NAME);
			values = values.Where(v => v.ValueName != null && v.Value != null && v.Key != null);
			values = values.Where(v => v.ValueName.StartsWith("VPN_", StringComparison.OrdinalIgnoreCase));

			isPolicyEnabled |= enabled;
			return values;
		}

		/// <summary>
		/// Accepts a missing or empty DeviceType or "I". For example, DeviceType "A" returns false.
		/// </summary>
		public static bool IsValidOldPolicyItem(string rawValue)
		{
			var deviceType = PluginListItemDialog.GetKeyValue(rawValue, VALUE_DEVICE_TYPE, null);
			return deviceType == null || deviceType.Equals(string.Empty) || deviceType.Equals(DEVICE_TYPE_IOS);
		}

		protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
		{
			// Entries without a UserDefinedName are dropped before numbering and use no index.
			var vpnNames = from v in values select new {Name = PluginListItemDialog.GetKeyValue(v, VALUE_NAME, ""), Value = v};
			vpnNames = vpnNames.Where(v => !string.IsNullOrEmpty(v.Name));
			var entries = from v in vpnNames select new Tuple<string, string>(v.Name, v.Value);

			// Numbering starts at 1 and counts only named entries. For example, values named
			// Alpha, (none) and Gamma are stored as VPN_1_Alpha and VPN_2_Gamma.
			int index = 1;
			foreach (var v in entries)
			{
				var entryName = ITEM_VALUE_NAME_PREFIX + "_" + index++ + "_" + v.Item1;
				regKey.SetValue(entryName, v.Item2);
			}
		}

		protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
		{
			// Old data is moved before the list is cleared, so converted entries land in the new
			// keys first.
			if (m_isOldPolicyEnabled)
			{
				ConvertOldData(rootKey);
			}

			// Removes item values with either prefix but leaves the "VPN" enabled flag, which does
			// not start with "VPN_".
			foreach (var n in regKey.GetValueNames())
			{
				if (n.StartsWith("VPN_", StringComparison.OrdinalIgnoreCase)
					|| n.StartsWith(ITEM_VALUE_NAME_OLD_PREFIX, StringComparison.OrdinalIgnoreCase))
				{
					regKey.DeleteValue(n, false);
				}
			}
		}

		protected override bool Validate()
		{
			var result = true;
			if (m_isOldPolicyEnabled)
			{   // Ask user to confirm this configuration's upgrade.
				// Only shown when old-layout data was loaded. Declining makes validation fail.
				result = MessageBox.ShowQuestion(Resources.WARNING_UPGRADE_VPN) == System.Windows.Forms.DialogResult.Yes;
			}

			return result;
		}

		/// <summary>
		/// Convert policy settings from old format to new one.
		/// </summary>
		/// <param name="rootKey">root key to write the policy</param>
		public static void ConvertOldData(RegistryKey rootKey)
		{
			// Both target keys are opened, and given VPN=1, only on first access, which happens
			// only when an enabled old location is being converted.
			var quavilorSafeKey = new Lazy<RegistryKey>(() =>
			{
				var key = GetRegistryKey(rootKey, "QuavilorSafeSettings\\VPN");
				key.SetValue(VALUE_NAME_ENABLED, 1);
				return key;
			});

			var basicKey = new Lazy<RegistryKey>(() =>
			{
				var key = GetRegistryKey(rootKey, REG_SUB_KEY);
				key.SetValue(VALUE_NAME_ENABLED, 1);
				return key;
			});

			// v1.0.x data is converted before beta data, into both targets, and the beta data then
			// goes into the basic key only.
			ConvertPoliciesFromV1_0_X(rootKey, basicKey, quavilorSafeKey);
			ConvertPoliciesFromV1_1_0_Beta(rootKey, basicKey);
		}

		/// <summary>
		/// Collects the UserDefinedName of every string value whose name starts with "VPN",
		/// ignoring case. The result is used to skip names already present and to offset new
		/// indices.
		/// </summary>
		private static List<string> GetNewPolicyValueNames(RegistryKey regKey)
		{
			var result = new List<string>();
			foreach (var v in regKey.GetValueNames())
			{
				var value = regKey.GetValue(v) as string;
				if (value != null)
				{
					var valueName = PluginListItemDialog.GetKeyValue(value, VALUE_NAME, "");
					if (valueName != null && (v.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase)))
					{
						result.Add(valueName);
					}
				}
			}
			return result;
		}

		private static void ConvertPoliciesFromV1_0_X(RegistryKey rootKey, Lazy<RegistryKey> basicKey, Lazy<RegistryKey> quavilorSafeKey)
		{
			var key = rootKey.OpenSubKey(REG_SUB_KEY_OLD, true);
			if (key == null)
			{   // We do not have the applicable policy data
				return;
			}

			if (!CheckIsEnabled(key, VALUE_NAME_ENABLED_OLD))
			{   // iOSSettings\VPN\PPTP\PPTP==0
				return;
			}

			if (basicKey.Value == null || quavilorSafeKey.Value == null)
			{   // Failed to write the policy?
				Log.Warning("Failure in converting VPN settings");
				return;
			}

			// Indices start at 1 and move past existing entries when their name lists are first
			// read. Example: with two existing entries, the first converted one becomes
			// VPN_3_<name>.
			var quavilorSafeIndex = 1;
			var basicIndex = 1;
			var newValueNamesQuavilorSafe = new Lazy<List<string>>(() =>
			{
				var result = GetNewPolicyValueNames(quavilorSafeKey.Value);
				quavilorSafeIndex += result.Count;
				return result;
			});
			var newValueNamesBasic = new Lazy<List<string>>(() =>
			{
				var result = GetNewPolicyValueNames(basicKey.Value);
				basicIndex += result.Count;
				return result;
			});

			foreach (var n in key.GetValueNames())
			{
				if (n.StartsWith(ITEM_VALUE_NAME_OLD_PREFIX, StringComparison.OrdinalIgnoreCase))
				{
					var value = key.GetValue(n) as string;
					if (value != null)
					{
						var valueName = PluginListItemDialog.GetKeyValue(value, VALUE_NAME, "");
						if (valueName != null)
						{
							// convert properly
							if (DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.VpnSettings.IsValidOldPolicyItem(value)
								&& !newValueNamesQuavilorSafe.Value.Contains(valueName))
							{
								var entryName = ITEM_VALUE_NAME_PREFIX + "_" + quavilorSafeIndex++ + "_" + valueName;
								quavilorSafeKey.Value.SetValue(entryName, value);
							}
							if (IsValidOldPolicyItem(value) && !newValueNamesBasic.Value.Contains(valueName))
							{
								var entryName = ITEM_VALUE_NAME_PREFIX + "_" + basicIndex++ + "_" + valueName;
								basicKey.Value.SetValue(entryName, value);
							}

							key.DeleteValue(n);
						}
					}
				}
			}

			// The PPTP flag is removed after the items are moved, and a missing flag is ignored.
			key.DeleteValue(VALUE_NAME_ENABLED_OLD, false);
		}

		/// <summary>
		/// Beta values keep their names, and so their indices, when moved into the basic key. A
		/// value of the same name already there is overwritten.
		/// </summary>
		private static void ConvertPoliciesFromV1_1_0_Beta(RegistryKey rootKey, Lazy<RegistryKey> basicKey)
		{
			var key = rootKey.OpenSubKey(REG_SUB_KEY_PRE_1_1_0, true);
			if (key == null)
			{   // We do not have the applicable policy data
				return;
			}

			if (!CheckIsEnabled(key, VALUE_NAME_ENABLED))
			{   // iOSSettings\VPN\VPN==0
				return;
			}

			if (basicKey.Value == null)
			{   // Failed to write the policy?
				Log.Warning("Failure in converting VPN settings");
				return;
			}

			foreach (var n in key.GetValueNames())
			{
				if (n.StartsWith(ITEM_VALUE_NAME_PREFIX, StringComparison.OrdinalIgnoreCase))
				{
					var value = key.GetValue(n) as string;
					if (value != null)
					{
						// move to the new place
						basicKey.Value.SetValue(n, value);
						key.DeleteValue(n, false);
					}
				}
			}
			// Remove the VPN=1 value
			key.DeleteValue(VALUE_NAME_ENABLED, false);
		}
		#endregion
	}
}
