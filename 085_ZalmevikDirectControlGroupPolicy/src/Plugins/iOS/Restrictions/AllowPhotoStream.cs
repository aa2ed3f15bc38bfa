/*
 * Declares a computer-class iOS restriction by overriding BooleanPolicyBase members with
 * constants. It provides the GUID Id, the iOS and Restrictions category path, localized titles,
 * label and explain text, the restriction icons, the shared restriction key, the value name
 * allowPhotoStream and a help page constant. No member holds state or computes a value.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowPhotoStream : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID, distinct from every other Id in this folder.
            get { return "{BDB90495-51A5-4B27-A246-E7F651637A66}"; }
        }

        public override string[] Category
        {
            get
            {
                // Each read returns a new array, so callers cannot alter the category seen by
                // later reads.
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
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_TITLE);
            }
        }

        public override string PropertiesTitle => Resources.POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_PROPERTIES_TITLE;

        public override string SmallIcon => RestrictionsSettings_16x16;

        public override string LargeIcon => RestrictionsSettings_32x32;

        protected override string ValueLabel
        {
            get { return Resources.POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_VALUE_LABEL; }
        }

        public override string KeyName => KEY_NAME_RESTRICTION;

        protected override string ValueName
        {
            // The literal is used as is. It does not follow the class or resource names
            // automatically.
            get { return "allowPhotoStream"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_ALLOW_PHOTO_STREAM_EXPLAIN); }
        }
        
        public override string HelpPage => Util.HelpPage.GP_ALLOW_PHOTO_STREAM;
    }
}
