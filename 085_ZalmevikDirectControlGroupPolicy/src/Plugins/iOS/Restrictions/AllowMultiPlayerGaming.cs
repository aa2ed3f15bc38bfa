/*
 * Declares one computer-class iOS restriction policy by overriding members of BooleanPolicyBase
 * with constants: a fixed Id, the iOS then Restrictions category path, localized titles and
 * labels, the restriction icons, the restriction key and the value name allowMultiplayerGaming. It
 * has no logic of its own. Every member returns either a literal, an inherited constant or a
 * resource string.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowMultiPlayerGaming : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID string. Each plugin in this folder returns a different one.
            get { return "{8AC9437F-5B37-46C6-A34A-9B5F76CEFDB9}"; }
        }

        public override string[] Category
        {
            get
            {
                // Each read builds a new two-element array, so a caller that changes the returned
                // array does not affect later reads.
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
                // Title is resolved through Resx.GetString with a lambda, while PropertiesTitle
                // and ValueLabel read the Resources properties directly.
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_TITLE);
            }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_VALUE_LABEL; }
        }

        public override string KeyName => KEY_NAME_RESTRICTION;

        protected override string ValueName
        {
            get { return "allowMultiplayerGaming"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_MULTI_PLAYER_GAMING_EXPLAIN); }
        }
        
        public override string HelpPage => Util.HelpPage.GP_ALLOW_MULTI_PLAYER_GAMING;
    }
}
