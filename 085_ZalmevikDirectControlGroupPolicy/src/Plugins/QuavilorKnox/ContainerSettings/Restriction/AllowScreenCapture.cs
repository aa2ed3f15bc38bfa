/*
 * Provides the Knox container screen-capture restriction as a computer-class boolean policy. It is
 * made only of BooleanPolicyBase overrides that return constants and resource strings: a GUID,
 * three categories, title, label and explain text, the Knox restrictions key and the value name.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowScreenCapture : BooleanPolicyBase
    {
        public override string Id { get { return "{9B4ADF5F-4E5D-497E-8A36-0CCEA12CB813}"; } }
        public override string[] Category
        {
            get
            {
                return new[]
                {
                    Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
                    Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                    Properties.Resources.POLICY_CATEGORY_RESTRICTION
                };
            }
        }

        public override string Title { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_CAPTURE_TITLE); } }
        public override string PropertiesTitle { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_CAPTURE_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        /// <summary>
        /// Label and explain text come from the ALLOW_SCREEN resource keys, while both titles use
        /// the ALLOW_SCREEN_CAPTURE keys.
        /// </summary>
        protected override string ValueLabel { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_KNOX_RESTRICTIONS; } }
        /// <summary>
        /// The value is named SetScreenCapture, unlike the Allow prefix of the class, and this
        /// literal is what ties the policy to its registry entry.
        /// </summary>
        protected override string ValueName { get { return "SetScreenCapture"; } }
        protected override string ExplainText { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_SCREEN_EXPLAIN); } }
    }
}
