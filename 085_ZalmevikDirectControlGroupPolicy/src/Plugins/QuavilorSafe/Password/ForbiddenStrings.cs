/*
 * Keeps a list of forbidden password strings as numbered registry values in the key the list base
 * passes in. The base uses GetItemDialog to edit one entry, LoadValues to read entries back in
 * index order, StoreValues to write them and ClearValues to remove them. Each entry becomes a
 * value whose name is Setting_, a running index, an underscore and the entry itself, with the
 * entry as its data.
 */
using System.Linq;
using System.Collections;
using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Password
{
	[PolicyPlugin(PolicyClass.Computer)]
	class ForbiddenStrings : ListPolicyBase
	{
		#region properties
		public override string Id { get { return "{7EBBA5C1-D0A1-4EEF-BEE0-60F67B9E4108}"; } }

		public override string[] Category
		{
			get { return new string[] { Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Resources.POLICY_CATEGORY_PASSCODE, Resources.POLICY_CATEGORY_ADVANCED_PASSCODE }; }
		}

		protected override string EmptyErrorMsg
		{
			get { return Resources.POLICY_PASSWORD_SAFE_ForbiddenStrings_CHECK_EMTPY; }
		}

		public override string Title { get { return Resources.POLICY_PASSWORD_SAFE_ForbiddenStrings_TITLE; } }

		public override string PropertiesTitle { get { return Resources.POLICY_PASSWORD_SAFE_ForbiddenStrings_PROPERTIES_TITLE; } }

		public override string SmallIcon { get { return @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; } }

		public override string LargeIcon { get { return @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; } }

		protected override string ValueLabel
		{
			get { return Resources.POLICY_PASSWORD_SAFE_ForbiddenStrings_VALUE_LABEL; }
		}

		protected override string ExplainText { get { return Resources.POLICY_PASSWORD_SAFE_ForbiddenStrings_EXPLAIN; } }

        public override string HelpPage { get { return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ForbiddenStrings; } }

        public override string KeyName { get { return KEY_NAME_SAFE_PASSWORD; } }

		protected override string SubKeyName { get { return "ForbiddenStrings"; } }

       
        protected override string ValueName
        {
            get
            {
                return "ForbiddenStrings";
            }
        }

        #endregion

        #region PolicyListBase
        const string ITEM_VALUE_NAME_PREFIX = @"Setting";

        const int MAX_LENGTH = 16;

		protected override PluginListItemDialog GetItemDialog()
		{
			// The field key "String" must match the key StoreValues passes to GetKeyValue, since
			// entries whose extracted field is empty are not stored; MAX_LENGTH caps input at 16
			// characters.
			return new TextDialog("String", null, null)
			{
				Title = Resources.POLICY_PASSWORD_SAFE_ForbiddenStrings_VALUE_TITLE,
				FieldName = Resources.POLICY_PASSWORD_SAFE_ForbiddenStrings_VALUE_FIELD,
				MaxLength = MAX_LENGTH
			};
		}


		protected override IEnumerable<string> LoadValues(RegistryKey regKey, RegistryKey rootKey)
		{
			// Only names with the case-sensitive Setting_ prefix are read, sorted by GetIndex, and
			// values whose data is not a string are skipped.
			return
				from n in regKey.GetValueNames()
				where n.StartsWith(@"Setting_")
				orderby GetIndex(n)
				select regKey.GetValue(n) as string into v
				where v != null
				select v;
		}

		protected override void StoreValues(RegistryKey regKey, RegistryKey rootKey, IEnumerable<string> values)
		{
			var pairs =
				from v in values
				select new
				{
					k = PluginListItemDialog.GetKeyValue(v, "String", ""),
					v = v
				}
				into pr
				where !String.IsNullOrEmpty(pr.k)
				select pr;
			// The counter starts at 1 and advances only for kept entries, so indexes stay
			// consecutive: two kept entries around a skipped one become Setting_1_<entry> and
			// Setting_2_<entry>. The index in the name also stops identical entries from
			// overwriting each other.
			int i = 1;
			foreach (var p in pairs)
			{
				var name = @"Setting_" + (i++) + "_" + p.v;
				regKey.SetValue(name, p.v);
			}
		}

		protected override void ClearValues(RegistryKey regKey, RegistryKey rootKey)
		{
			// Matching here ignores case, so it removes every name LoadValues would read;
			// DeleteValue is told not to throw if a name is already gone.
			string prefix = @"Setting_";
			var names =
				from n in regKey.GetValueNames()
				where n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
				select n;

			foreach (var name in names)
			{
				regKey.DeleteValue(name, false);
			}
		}
		#endregion
	}
}
