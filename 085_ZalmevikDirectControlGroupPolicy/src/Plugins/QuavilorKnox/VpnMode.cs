/*
 * Declares a device-class selection policy for the Knox VPN mode, stored as VPNModeOfOperation
 * under KEY_NAME_KNOX. SelectionPolicyBase receives the choices through AllowedValues, a map from
 * stored value to display label with exactly two entries: 0 for non-FIPS mode and 1 for FIPS mode.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using System.Collections.Generic;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;
using HelpPageEnum = Zalmevik.DirectControl.Util.HelpPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox
{
    [PolicyPlugin(PolicyClass.Device)]
    class VpnMode : SelectionPolicyBase
    {
        public override string Id => "{FC8B39FE-8DBF-4907-8A24-1A40955A3C87}";

        public override string[] Category => new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX };

        public override string Title => Resx.GetString(() => Resources.POLICY_KNOX_VPN_MODE_TITLE);

        public override string PropertiesTitle => Resources.POLICY_KNOX_VPN_MODE_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;

        public override string KeyName => KEY_NAME_KNOX;

        protected override string ValueName => "VPNModeOfOperation";

        protected override string ExplainText => Resx.GetString(() => Resources.POLICY_KNOX_VPN_MODE_EXPLAIN);

        protected override string ValueLabel => Resources.POLICY_KNOX_VPN_MODE_VALUE_LABEL;

        protected override Dictionary<string, string> AllowedValues => ALLOWED_VALUES;

        public override string HelpPage => HelpPageEnum.GP_VPN_SETTINGS;

        /// <summary>
        /// Static and built once, when the class is first initialised, so the two option labels are
        /// read from Resources at that moment and every later read of AllowedValues returns the
        /// same dictionary.
        /// </summary>
        private static readonly Dictionary<string, string> ALLOWED_VALUES
            = new Dictionary<string, string>
            {
            { "0", Resources.OPTION_VPN_MODE_NONFIPS_MODE },
            { "1", Resources.OPTION_VPN_MODE_FIPS_MODE }
        };
    }
}
