/*
 * Declares a computer-class iOS restriction as a set of BooleanPolicyBase overrides. They return a
 * fixed GUID Id, the iOS and Restrictions category path, resource-backed titles, label and explain
 * text, the restriction icons, a help page constant, the restriction key and the value name
 * allowUntrustedTLSPrompt. No member keeps state or computes anything beyond a resource lookup.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowUntrustedTLSPrompt : BooleanPolicyBase
    {
        public override string Id
        {
            // GUID literal. Each plugin in this folder returns a different one.
            get { return "{AF455A21-C82A-4133-9BE8-E99A94CDE124}"; }
        }

        public override string[] Category
        {
            get
            {
                // The category array is rebuilt on every read, so changes a caller makes to it do
                // not persist.
                return new[]
                {
                    Resources.POLICY_CATEGORY_IOS,
                    Resources.POLICY_CATEGORY_RESTRICTIONS
                };
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_TITLE);
            }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_VALUE_LABEL; }
        }

        public override string KeyName => KEY_NAME_RESTRICTION;

        protected override string ValueName
        {
            // The literal is used as written and does not follow renames of the class or
            // resources.
            get { return "allowUntrustedTLSPrompt"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_UNTRUSTED_TLS_PROMPT_EXPLAIN); }
        }
        
        public override string HelpPage => Util.HelpPage.GP_ALLOW_UNTRUSTED_TLS_PROMPT;
    }
}
