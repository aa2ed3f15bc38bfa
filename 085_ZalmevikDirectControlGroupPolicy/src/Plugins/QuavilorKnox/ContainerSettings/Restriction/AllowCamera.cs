/*
 * Declares the Knox container camera restriction as a boolean policy for computers. The class
 * holds no state and only overrides BooleanPolicyBase members, returning its GUID, category path,
 * resource-backed strings, a help page, and the registry key and value name that hold the setting.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowCamera : BooleanPolicyBase
    {
        public override string Id { get { return "{4D88F27C-0580-49B2-96DF-05042B5D914D}"; } }
        public override string[] Category
        {
            get
            {
                // Builds a new array on every read, so a caller that edits the result cannot
                // change later reads. The three entries go Knox, then container, then restriction.
                return new[]
                {
                    Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                    Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                    Properties.Resources.POLICY_CATEGORY_RESTRICTION
                };
            }
        }

        public override string Title { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_TITLE); } }
        public override string PropertiesTitle { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        protected override string ValueLabel { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_KNOX_RESTRICTIONS; } }
        /// <summary>
        /// The stored value name is this literal and is not derived from the class name, so
        /// renaming the class does not move the setting.
        /// </summary>
        protected override string ValueName { get { return "AllowCamera"; } }
        protected override string ExplainText { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_CAMERA_EXPLAIN); } }
        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_SAFE_ALLOW_CAMERA;
            }
        }
    }
}
