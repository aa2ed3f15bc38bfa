/*
 * Declares one computer-scope on/off policy for smartcard authentication in the container browser,
 * built on BooleanPolicyBase like the other browser policies. It keeps its flag in the
 * SmartCardAuth value under KEY_NAME_KNOX_BROWSER. Its Title and ExplainText go through
 * Resx.GetString, while its other texts read Resources directly.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Browser
{
    [PolicyPlugin(PolicyClass.Computer)]
    class BrowserSmartcard : BooleanPolicyBase
    {
        public override string Id => "{FD19D21F-726E-45CE-ACEB-5A55B837EBDF}";
        public override string[] Category =>
            new string[]
            {
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                Resources.POLICY_CATEGORY_BROWSER
            };

        public override string Title => Resx.GetString(() => Resources.POLICY_KNOX_BROWSER_SMARTCARD_TITLE);

        public override string PropertiesTitle => Resources.POLICY_KNOX_BROWSER_SMARTCARD_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;
        protected override string ValueLabel => Resources.POLICY_KNOX_BROWSER_SMARTCARD_VALUE_LABEL;

        public override string KeyName => KEY_NAME_KNOX_BROWSER;
        /// <summary>
        /// This value name must not collide with the other browser flags under
        /// KEY_NAME_KNOX_BROWSER, since no sub-key separates them.
        /// </summary>
        protected override string ValueName => "SmartCardAuth";

        protected override string ExplainText => Resx.GetString(() => Resources.POLICY_KNOX_BROWSER_SMARTCARD_EXPLAIN);

        public override string HelpPage => Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_BROWSER_SMARTCARD;
    }
}
