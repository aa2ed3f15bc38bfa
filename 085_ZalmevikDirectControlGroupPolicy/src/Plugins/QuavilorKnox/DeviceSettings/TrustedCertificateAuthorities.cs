/*
 * Keeps a list of trusted certificate authority entries, each added through
 * UploadCertificateDialog, as numbered string values in the TrustedCertificateAuthorities sub key
 * under KEY_NAME_KNOX_CERTIFICATE. ListPolicyBase runs the page and calls the storage hooks here.
 * StoreValues numbers items from 1 in list order, and LoadValues reads back the names with the
 * underscore prefix, ordered by GetIndex. ClearValues removes everything matching the bare prefix.
 */
using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using System.Linq;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.DeviceSettings
{
    [PolicyPlugin(PolicyClass.Computer)]
    class TrustedCertificateAuthorities : ListPolicyBase
    {
        /// <summary>
        /// Serves as sub key, base value name and deletion prefix; item values append an underscore
        /// and a number.
        /// </summary>
        private const string ITEM_VALUE_NAME_PREFIX = "TrustedCertificateAuthorities";

        public override string Id
        {
            get { return "{A6556193-50BC-4E72-A286-1748C659A9E6}"; }
        }

        public override string[] Category
        {
            get { return new [] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_DEVICE }; }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_VALUE_LABEL; }
        }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_EXPLAIN);
            }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_CERTIFICATE; }
        }

        protected override string SubKeyName
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        protected override string ValueName
        {
            get { return ITEM_VALUE_NAME_PREFIX; }
        }

        protected override PluginListItemDialog GetItemDialog()
        {
            // A new dialog on each call; the policy holds no reference to it.
            return new UploadCertificateDialog();
        }

        protected override string EmptyErrorMsg
        {
            get { return Resources.POLICY_TRUSTED_CERTIFICATE_AUTHORITIES_EMPTY_AUTHORITY_ERROR; }
        }

        protected override IEnumerable<string> LoadValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            // Example: TrustedCertificateAuthorities_1 and _2 holding strings plus a non-string _3
            // yield two entries, since the as-cast gives null and the filter drops it. The name
            // match is case-sensitive.
            return regKey.GetValueNames().Where(n => n.StartsWith("TrustedCertificateAuthorities_")).OrderBy(GetIndex).Select(
                n => regKey.GetValue(n) as string).Where(v => v != null);
        }

        protected override void StoreValues(API.RegistryKey regKey, API.RegistryKey rootKey, IEnumerable<string> values)
        {
            // Writes in enumeration order without deleting anything, so with a list shorter than
            // before the higher-numbered values stay unless ClearValues ran first.
            var index = 1;
            foreach (var value in values)
            {
                var name = "TrustedCertificateAuthorities_" + index++;
                regKey.SetValue(name, value);
            }
        }

        protected override void ClearValues(API.RegistryKey regKey, API.RegistryKey rootKey)
        {
            var prefix = ITEM_VALUE_NAME_PREFIX;
            // Case-insensitive match on the prefix without an underscore, so the bare
            // TrustedCertificateAuthorities value goes along with the numbered ones.
            foreach (var name in regKey.GetValueNames().Where(
                    n => n.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            {
                regKey.DeleteValue(name, false);
            }
        }
    }
}
