/*
 * Defines five OS X policy plugins that edit values under one policies registry key. Three list
 * policies keep each entry as a separate string value named prefix_N: they read entries back in
 * GetIndex order, write them numbered from 1, and delete them by prefix. The network-mounts policy
 * also forwards each load, store and clear to a login settings panel, but only once that panel has
 * been created. A boolean policy stores one flag beside the login item lists. The security policy
 * maps a master value plus four boolean values onto a panel and a policy template.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage.OSX;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.OSX
{

	#region Loginitems

	/// <summary>
	/// List policy whose entries share the OSXSettings\LoginItems subkey with LoginItemsItems, so
	/// the two lists are told apart only by the value-name prefix.
	/// </summary>
	[PolicyPlugin(PolicyClass.Ac)]
	internal class LoginItemsAuthNetworkMounts : ListPolicyBase
	{
		/// <summary>
		/// Serves both as ValueName and as the stem of each entry's name, so entries read
		/// authenticatedNetworkMounts_1, authenticatedNetworkMounts_2 and so on.
		/// </summary>
		private const string ITEM_VALUE_NAME_PREFIX = "authenticatedNetworkMounts";

		public override string Id
		{
			get { return "{3D842F39-7F66-4A1C-A45A-8CE7308AD514}"; }
		}

		public override string[] Category
		{
			get { return new[] { Resources.POLICY_CATEGORY_OSX }; }
		}

		protected override string EmptyErrorMsg
		{
			get { return Resources.POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_CHECK_EMPTY; }
		}

		public override string Title
		{
			get { return Resx.GetString(() => Resources.POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_TITLE); }
		}

		public override string PropertiesTitle
		{
			get { return Resources.POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_PROPERTIES_TITLE; }
		}

		public override string SmallIcon
		{
			get { return null; }
		}

		public override string LargeIcon
		{
			get { return null; }
		}

		protected override string ValueLabel
		{
			get { return Resources.POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_VALUE_LABEL; }
		}

		protected override string ExplainText
		{
			get { return Resx.GetString(() => Resources.POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNT_EXPLAIN); }
		}

		public override string HelpPage
		{
			get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_APP_FOLDER; }
		}

		public override string KeyName
		{
			get { return "Software\\Policies\\Zalmevik"; }
		}

		protected override string SubKeyName
		{
			get { return "OSXSettings\\LoginItems"; }
		}

		protected override string ValueName
		{
			get { return ITEM_VALUE_NAME_PREFIX; }
		}

		protected override PluginListItemDialog GetItemDialog()
		{
			return new LoginItemsNetworkMountsDialog();
		}

        /// <summary>
        /// Holds the panel built by the latest GetPluginCustomPanel call and stays null until then;
        /// the three registry methods below skip the panel while it is null.
        /// </summary>
        PluginCustomPanel m_customPanel;
        protected override PluginCustomPanel GetPluginCustomPanel()
        {
            // Each call builds a new panel and replaces any earlier one, so only the most recent
            // panel takes part in later loads, stores and clears.
            m_customPanel = new LoginSettingPanel();
            return m_customPanel;
        }
        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // The panel reads its own settings from the same key before the list entries are
            // gathered.
            if (m_customPanel != null)
                m_customPanel.LoadValues(regKey,rootKey);
            // Only names with the prefix plus an underscore count as entries. A value that is not
            // a string becomes null through the as cast and is dropped, which shortens the list
            // instead of failing. The GetValue reads are deferred until the caller enumerates the
            // result, so regKey must still be usable then.
            return regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_"))
                .OrderBy(GetIndex)
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
	        // Numbering starts at 1 and follows the order of values, so three items are written as
	        // authenticatedNetworkMounts_1, _2 and _3. Nothing is deleted here, so entries
	        // numbered above the new count stay in place unless ClearValues has removed them
	        // first.
	        var index = 1;
	        foreach (var value in values)
	        {
		        var key = ITEM_VALUE_NAME_PREFIX + "_" + index++;
		        regKey.SetValue(key, value);
	        }
            // Panel settings are written after the list entries, on the same key.
            if (m_customPanel != null)
                m_customPanel.StoreValues(regKey, rootKey);
        }

	    protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
	    {
	        // Unlike LoadValues, this match uses the bare prefix without the underscore and
	        // ignores case. It therefore covers every value whose name begins with
	        // authenticatedNetworkMounts in any casing, not only the numbered entries.
	        foreach (var n in regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX, 
                                                                    System.StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(n, false);
	        }
            if (m_customPanel != null)
                m_customPanel.ClearValues(regKey, rootKey);
        }
    }

    /// <summary>
    /// Same numbered-entry layout as the network-mounts policy, but with the items prefix and no
    /// custom panel; it also uses that policy's empty-list message.
    /// </summary>
    [PolicyPlugin(PolicyClass.Ac)]
    internal class LoginItemsItems : ListPolicyBase
    {
        private const string ITEM_VALUE_NAME_PREFIX = "items";

        public override string Id
        {
            get { return "{BF9DB71D-5A74-4E2A-BAA3-593D088ABE86}"; }
        }

        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_OSX }; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_LOGIN_ITEMS_AUTHENTICATED_NETWORK_MOUNTS_CHECK_EMPTY; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_LOGIN_ITEMS_ITEMS_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_LOGIN_ITEMS_ITEMS_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_LOGIN_ITEMS_ITEMS_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_LOGIN_ITEMS_ITEMS_EXPLAIN); }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_APP_FOLDER; }
        }

        public override string KeyName
        {
            get { return "Software\\Policies\\Zalmevik"; }
        }

        protected override string SubKeyName
        {
            get { return "OSXSettings\\LoginItems"; }
        }

        protected override string ValueName
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            return new LoginItemsDialog();
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // Entries are items_1, items_2 and so on; requiring the underscore keeps other names
            // that merely start with items out of the list.
            return regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_"))
                .OrderBy(GetIndex)
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Writes items_1 upward in the order given; an empty sequence writes nothing and
            // leaves any existing entries untouched.
            var index = 1;
            foreach (var value in values)
            {
                var key = ITEM_VALUE_NAME_PREFIX + "_" + index++;
                regKey.SetValue(key, value);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            // The case-insensitive bare-prefix match removes every value beginning with items,
            // which is a wider set than the items_ filter used when loading.
            foreach (var n in regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX,
                                                                System.StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(n, false);
            }
        }
    }
    #endregion Loginitems

    /// <summary>
    /// Numbered-entry list policy kept under its own OSXSettings\CustomSettings subkey, so its
    /// entries sit apart from the login item lists.
    /// </summary>
    [PolicyPlugin(PolicyClass.Ac)]
    internal class CustomSettings : ListPolicyBase
    {
        private const string ITEM_VALUE_NAME_PREFIX = "customSettings";

        public override string Id
        {
            get { return "{16A03AFD-A876-420D-8292-910A43EAFAE5}"; }
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_CUSTOM_SETTINGS_CHECK_EMPTY; }
        }

        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_OSX }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_CUSTOM_SETTINGS_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_CUSTOM_SETTINGS_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_CUSTOM_SETTINGS_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_CUSTOM_SETTINGS_EXPLAIN); }
        }

        public override string HelpPage
        {
            get { return Zalmevik.DirectControl.Util.HelpPage.GP_ALLOW_APP_FOLDER; }
        }

        public override string KeyName
        {
            get { return "Software\\Policies\\Zalmevik"; }
        }

        protected override string SubKeyName
        {
            get { return "OSXSettings\\CustomSettings"; }
        }

        protected override string ValueName
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            return new CustomSettingsDialog();
        }

        protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
        {
            return regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX + "_"))
                .OrderBy(GetIndex)
                .Select(n => regKey.GetValue(n) as string)
                .Where(v => v != null);
        }

        protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
        {
            // Writes customSettings_1 upward in the order given. As in the other lists, stale
            // higher-numbered entries survive unless they were cleared before this runs.
            var index = 1;
            foreach (var value in values)
            {
                var key = ITEM_VALUE_NAME_PREFIX + "_" + index++;
                regKey.SetValue(key, value);
            }
        }

        protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
        {
            foreach (var n in regKey.GetValueNames().Where(n => n.StartsWith(ITEM_VALUE_NAME_PREFIX,
                                                                System.StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(n, false);
            }
        }
    }


    /// <summary>
    /// Boolean policy whose KeyName spells out the LoginItems path that the list policies reach
    /// through SubKeyName. Its value name starts with neither items nor authenticatedNetworkMounts,
    /// so those policies' prefix-based clears do not match it.
    /// </summary>
    [PolicyPlugin(PolicyClass.Ac)]
	internal class LoginItemsAllowSkipByShiftKey : BooleanPolicyBase
	{
		public override string Id
		{
			get { return "{C23A336A-1F3D-40B4-8492-D52907ED02C8}"; }
		}

		public override string[] Category
		{
			get { return new[] { Resources.POLICY_CATEGORY_OSX }; }
		}

		public override string Title
		{
			get { return Resx.GetString(() => Resources.POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_TITLE); }
		}

		public override string PropertiesTitle
		{
			get { return Resources.POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_PROPERTIES_TITLE; }
		}

		public override string SmallIcon
		{
			get { return null; }
		}

		public override string LargeIcon
		{
			get { return null; }
		}

		protected override string ValueLabel
		{
			get { return Resources.POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_VALUE_LABEL;}
		}

		public override string KeyName
		{
			get { return "Software\\Policies\\Zalmevik\\OSXSettings\\LoginItems"; }
		}

		protected override string ValueName
		{
			get { return "allowShiftToPreventItemOpen";}
		}

		protected override string ExplainText 
		{
			get { return Resx.GetString(() => Resources.POLICY_LOGIN_ITEMS_ALLOW_SKIP_BY_SHIFT_KEY_EXPLAIN); }
		}
	}

	/// <summary>
	/// Policy with a master switch and four boolean settings. VALUE_NAMES and VALUE_LABELS are
	/// parallel arrays, so entry i of one must describe entry i of the other.
	/// </summary>
	[PolicyPlugin(PolicyClass.Ac)]
	internal class SecurityAndPrivacy : PolicyBase
	{
		private const string MASTER_VALUE_NAME = "securityAndPrivacy";
		private static readonly string[] VALUE_NAMES = new[] { "disableGatekeeperOverride", "allowUserToChangePassword", "requirePasswordAfterSleepOrScreensaver", "allowUserToSetLockMessage" };
		/// <summary>
		/// The template pairs labels with names by position, so the first label goes with
		/// disableGatekeeperOverride, the second with allowUserToChangePassword, and so on;
		/// reordering one array without the other mislabels the settings.
		/// </summary>
		private static readonly string[] VALUE_LABELS = new[] { Resources.POLICY_SECURITY_AND_PRIVACY_GATEKEEPER, Resources.POLICY_SECURITY_AND_PRIVACY_CHANGE_PWD, Resources.POLICY_SECURITY_AND_PRIVACY_WAKEUP, Resources.POLICY_SECURITY_AND_PRIVACY_LOCK_MESSAGE };

		public override string Id
		{
			get { return "{C7362249-C55E-4FD9-9DF8-10D8B21C3E27}"; }
		}

		public override string[] Category
		{
			get { return new[] { Resources.POLICY_CATEGORY_OSX }; }
		}

		public override string Title
		{
			get
			{
				return Resx.GetString(() => Resources.POLICY_SECURITY_AND_PRIVACY_TITLE);
			}
		}

		public override string PropertiesTitle
		{
			get { return Resources.POLICY_SECURITY_AND_PRIVACY_PROPERTIES_TITLE; }
		}

		public override string SmallIcon
		{
			get { return null; }
		}

		public override string LargeIcon
		{
			get { return null; }
		}

		public override string KeyName
		{
			get
			{
				return "Software\\Policies\\Zalmevik\\iOSSettings\\SecurityAndPrivacy";
			}
		}

		/// <summary>
		/// Returns two pages: the policy page, which receives GetContext as its context factory and
		/// a panel built from the labels, and an explain page.
		/// </summary>
		public override System.Collections.IList GetPropertyPages()
		{
			return new List<API.PropertyPage>()
			{
				new PluginPolicyPage(Title, SmallIcon, GetContext,
					new SecurityAndPrivacyPanel(VALUE_LABELS),
					this),
				new PluginExplainPage(Resx.GetString(() => Resources.POLICY_SECURITY_AND_PRIVACY_OSX_EXPLAIN))
			};
		}

		protected override PolicyContext GetContext(RegistryKey regKey)
		{
			// The context is built from the master value name and the four setting names;
			// GetEnabledValue reads position 0 from it as the master setting.
			return new BooleanPolicyContext(regKey, MASTER_VALUE_NAME, VALUE_NAMES);
		}

		protected override string GetEnabledValue(PolicyContext context)
		{
			// A null result means the master value is not configured and yields the not-configured
			// text. Otherwise the bool is rendered through bool.ToString, which gives True or
			// False whatever culture is passed.
			var masterSetting = (bool?)context.GetValue(0);
			if (!masterSetting.HasValue)
				return Resources.POLICY_SETTING_NOT_CONFIGURED;

			return masterSetting.Value.ToString(CultureInfo.CurrentUICulture);
		}

		public override void WritePolicyTemplate(Zalmevik.DirectControl.GroupPolicy.API.IPolicyTemplateCreator writer)
		{
			// When the two arrays differ in length, nothing is written for this policy, so a
			// mismatch leaves it out of the template entirely.
			if (VALUE_NAMES.Length == VALUE_LABELS.Length)
			{
				var settings = new List<KeyValuePair<string, string>>();
				for (int i = 0; i < VALUE_NAMES.Length; i++)
				{
					settings.Add(new KeyValuePair<string, string>(VALUE_NAMES[i], VALUE_LABELS[i]));
				}

				// The policy is registered under the master value name, and then one boolean part
				// is added per pair. Each label goes through EscapeAccessKey, and each registry
				// name becomes that part's value name.
				writer.AddPolicy(this.Category, Title, KeyName, Resources.POLICY_SECURITY_AND_PRIVACY_OSX_EXPLAIN, MASTER_VALUE_NAME)
					.BatchAddPart(settings, (value, partWriter) =>
					{
						partWriter.AddBooleanPart(EscapeAccessKey(value.Value), value.Key);
					});
			}
		}
	}
}
