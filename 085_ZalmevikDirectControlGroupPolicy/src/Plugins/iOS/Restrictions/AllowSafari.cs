/*
 * Defines an iOS restriction made of one main switch, allowSafari, plus five related values under
 * the same restriction key. For that reason it derives from PolicyBase and builds its own pages,
 * context and template rather than relying on BooleanPolicyBase. GetPropertyPages hands the
 * GetContext method group to the policy page together with a PluginAllowSafariPanel. GetContext
 * fixes the order of the six value names, and GetEnabledValue depends on that order by reading
 * index 0. WritePolicyTemplate emits the same six names.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowSafari : PolicyBase
    {
        const string ID = "{2723D64A-6F6F-4193-949E-05698276DE89}";
        
        /// <summary>
        /// Main switch. GetContext passes it first, so it sits at index 0, which is the index
        /// GetEnabledValue reads. The five constants below are the sub-settings.
        /// </summary>
        const string VALUE_NAME = "allowSafari";
        const string VALUE_AUTOFILL = "safariAllowAutoFill";
        const string VALUE_FRAUD_WARNING = "safariForceFraudWarning";
        const string VALUE_JAVASCRIPT = "safariAllowJavaScript";
        const string VALUE_POPUPS = "safariAllowPopups";
        const string VALUE_ACCEPT_COOKIES = "safariAcceptCookies";
        
        public override string Id { get { return ID; } }

        public override string[] Category
        {
            get
            {
                return new[]
                {
                    Resources.POLICY_CATEGORY_IOS,
                    Resources.POLICY_CATEGORY_RESTRICTIONS
                };
            }
        }

        public override string Title
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_TITLE); }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;

        public override string KeyName => KEY_NAME_RESTRICTION;

        
        public override IList GetPropertyPages()
        {
            // Two pages, in order: first the editing page, which receives Title, SmallIcon, the
            // GetContext method group, a new panel and this plugin. Second comes the explain page
            // with the localized explain text.
            return new List<API.PropertyPage>()
            {
                new PluginPolicyPage(
                    Title,
                    SmallIcon,
                    GetContext,
                    new PluginAllowSafariPanel(),
                    this),
                
                new PluginExplainPage(Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_EXPLAIN)),
            };
        }

        protected override PolicyContext GetContext(RegistryKey regKey)
        {
            // The order of the names defines their indexes: allowSafari is 0, safariAllowAutoFill
            // 1, and so on up to safariAcceptCookies at 5. Reordering them changes what
            // GetEnabledValue reads at index 0.
            return new BooleanPolicyContext(regKey, VALUE_NAME,
                    VALUE_AUTOFILL,
                    VALUE_FRAUD_WARNING,
                    VALUE_JAVASCRIPT,
                    VALUE_POPUPS,
                    VALUE_ACCEPT_COOKIES
                    );
        }

        protected override string GetEnabledValue(PolicyContext context)
        {
            // The cast to bool? gives null when GetValue returns null, and throws
            // InvalidCastException for any object that is not a boxed bool. For example, a stored
            // true gives "True", while a missing value gives the not-configured text.
            bool? enabled = (bool?) context.GetValue(0);

            if (! enabled.HasValue)
                return Resources.POLICY_SETTING_NOT_CONFIGURED;

            // Boolean.ToString ignores its format provider, so the result is "True" or "False"
            // regardless of the UI culture.
            return enabled.Value.ToString(CultureInfo.CurrentUICulture);
        }

        public override string HelpPage => Util.HelpPage.GP_ALLOW_SAFARI;

        public override void WritePolicyTemplate(IPolicyTemplateCreator writer)
        {
            // AddPolicy takes allowSafari as the main value and the raw Resources explain string,
            // not the Resx.GetString form. Each part label passes through EscapeAccessKey. The
            // cookies part maps the stored integers 0, 1 and 2 to three resource strings.
            writer.AddPolicy(Category, Title, KeyName, Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_EXPLAIN, VALUE_NAME)
                    .AddBooleanPart(EscapeAccessKey(Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_AUTOFILL), VALUE_AUTOFILL)
                    .AddBooleanPart(EscapeAccessKey(Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_FRAUD_WARNINGL), VALUE_FRAUD_WARNING)
                    .AddBooleanPart(EscapeAccessKey(Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_JAVASCRIPT), VALUE_JAVASCRIPT)
                    .AddBooleanPart(EscapeAccessKey(Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_POPUPS), VALUE_POPUPS)
                    .AddSelectionPart(EscapeAccessKey(Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES), VALUE_ACCEPT_COOKIES, new Dictionary<int, string>()
                    {
                        {0, Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_1},
                        {1, Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_2},
                        {2, Resources.POLICY_RESTRICTIONS_ALLOW_SAFARI_VALUE_ACCEPT_COOKIES_3},
                    });
        }
    }
}
