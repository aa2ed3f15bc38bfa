/*
 * Declares a computer-class iOS restriction through BooleanPolicyBase overrides. Each override
 * returns a constant: the GUID Id, the iOS and Restrictions category path, localized strings, the
 * restriction icons, a help page constant and the restriction key. The value name is
 * allowScreenShot, even though the class and its resources speak of screen capture.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowScreenCapture : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID. Every plugin in this folder uses a different one.
            get { return "{48E16984-FA50-4D4A-80A4-3C7BDF44BF29}"; }
        }

        public override string[] Category
        {
            get
            {
                // A new array is built on each read.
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
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_TITLE);
            }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;
        
        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_VALUE_LABEL; }
        }

        public override string KeyName => KEY_NAME_RESTRICTION;

        protected override string ValueName
        {
            // The value name is allowScreenShot, not a form of the class name. Renaming the class
            // or the SCREEN_CAPTURE resources leaves this literal unchanged.
            get { return "allowScreenShot"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_SCREEN_CAPTURE_EXPLAIN); }
        }
        
        public override string HelpPage => Util.HelpPage.GP_ALLOW_SCREEN_CAPTURE;
    }
}
