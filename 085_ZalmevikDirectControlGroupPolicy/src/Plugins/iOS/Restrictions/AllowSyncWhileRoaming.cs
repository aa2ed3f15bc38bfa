/*
 * Declares a computer-class iOS restriction as constant overrides of BooleanPolicyBase. These
 * cover the GUID Id, the iOS and Restrictions category path, localized strings, the restriction
 * icons, a help page constant and the restriction key. Its value name is
 * allowGlobalBackgroundFetchWhenRoaming, which does not follow the sync-while-roaming wording of
 * the class and its resources.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowSyncWhileRoaming : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID, distinct from the other plugins in this folder.
            get { return "{A5F06CE0-A433-4AA3-8DC7-0ABCEA7A5288}"; }
        }

        public override string[] Category
        {
            get
            {
                // Each read returns a newly allocated two-element array.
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
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_TITLE);
            }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_VALUE_LABEL; }
        }

        public override string KeyName => KEY_NAME_RESTRICTION;

        protected override string ValueName
        {
            // The value name is allowGlobalBackgroundFetchWhenRoaming, not derived from the class
            // name. Changing the class or the SYNC_WHILE_ROAMING resources does not touch it.
            get { return "allowGlobalBackgroundFetchWhenRoaming"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_SYNC_WHILE_ROAMING_EXPLAIN); }
        }
        
        public override string HelpPage => Util.HelpPage.GP_ALLOW_SYNC_WHILE_ROAMING;
    }
}
