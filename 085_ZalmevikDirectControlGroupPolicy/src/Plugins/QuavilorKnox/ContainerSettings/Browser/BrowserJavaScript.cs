/*
 * Declares three computer-scope on/off policies for the container browser: JavaScript, autofill
 * and forced fraud warnings. Each derives from BooleanPolicyBase and supplies only its Id, the
 * shared three-level browser category, its texts, its help page and its registry value name. All
 * three use the KEY_NAME_KNOX_BROWSER key and none overrides SubKeyName, so ValueName is the only
 * thing that tells them apart. Title and ExplainText are fetched through Resx.GetString with a
 * lambda, while PropertiesTitle and ValueLabel read the Resources properties directly.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Browser
{
    [PolicyPlugin(PolicyClass.Computer)]
    class BrowserJavaScript : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed identifier for this policy; each class in this file carries its own distinct one.
        /// </summary>
        public override string Id => "{518A0560-E785-48C9-87C6-015BB7CCA9D3}";
        /// <summary>
        /// A new category array is built on every read, and the same three entries appear in each
        /// class of this file.
        /// </summary>
        public override string[] Category =>
            new string[]
            {
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                Resources.POLICY_CATEGORY_BROWSER
            };

        public override string Title => Resx.GetString(()=> Resources.POLICY_KNOX_BROWSER_JAVA_SCRIPT_TITLE);

        public override string PropertiesTitle => Resources.POLICY_KNOX_BROWSER_JAVA_SCRIPT_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;
        protected override string ValueLabel => Resources.POLICY_KNOX_BROWSER_JAVA_SCRIPT_VALUE_LABEL;

        public override string KeyName => KEY_NAME_KNOX_BROWSER;
        /// <summary>
        /// The flag is stored under this value name. It must stay distinct from SetAutoFillSetting
        /// and SetForceFraudWarningSetting, which share the same KEY_NAME_KNOX_BROWSER key.
        /// </summary>
        protected override string ValueName => "SetJavaScriptSetting";

        protected override string ExplainText => Resx.GetString(()=> Resources.POLICY_KNOX_BROWSER_JAVA_SCRIPT_EXPLAIN);

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_BROWSER_JAVA_SCRIPT;
    }

    /// <summary>
    /// Same shape as BrowserJavaScript, with its flag kept in the SetAutoFillSetting value.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class BrowserAutoFill : BooleanPolicyBase
    {
        public override string Id => "{8B00604F-C88F-4965-9D6A-FFB66D6305A4}";
        public override string[] Category =>
            new string[]
            {
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                Resources.POLICY_CATEGORY_BROWSER
            };

        public override string Title => Resx.GetString(()=> Resources.POLICY_KNOX_BROWSER_AUTO_FILL_TITLE);

        public override string PropertiesTitle => Resources.POLICY_KNOX_BROWSER_AUTO_FILL_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;
        protected override string ValueLabel => Resources.POLICY_KNOX_BROWSER_AUTO_FILL_VALUE_LABEL;

        public override string KeyName => KEY_NAME_KNOX_BROWSER;
        protected override string ValueName => "SetAutoFillSetting";

        protected override string ExplainText => Resx.GetString(()=> Resources.POLICY_KNOX_BROWSER_AUTO_FILL_EXPLAIN);

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_BROWSER_AUTO_FILL;
    }

    /// <summary>
    /// Same shape again, with its flag kept in the SetForceFraudWarningSetting value.
    /// </summary>
    [PolicyPlugin(PolicyClass.Computer)]
    class BrowserForceFraudWarning : BooleanPolicyBase
    {
        public override string Id => "{C2558CBE-D830-4E41-B831-E665C2496C9D}";
        public override string[] Category =>
            new string[]
            {
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                Resources.POLICY_CATEGORY_BROWSER
            };

        public override string Title => Resx.GetString(()=> Resources.POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_TITLE);

        public override string PropertiesTitle => Resources.POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;
        protected override string ValueLabel => Resources.POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_VALUE_LABEL;

        public override string KeyName => KEY_NAME_KNOX_BROWSER;
        protected override string ValueName => "SetForceFraudWarningSetting";

        protected override string ExplainText => Resx.GetString(()=> Resources.POLICY_KNOX_BROWSER_FORCE_FRAUD_WARNING_EXPLAIN);

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_BROWSER_FORCE_FRAUD_WARNING;
    }
}
