/*
 * Registers the boolean computer policy for moving files into the Knox container. It is a
 * stateless BooleanPolicyBase subclass whose overrides hand back a fixed GUID, the Knox, container
 * and restriction category path, localized strings, and the AllowMoveFilesToContainer value under
 * the shared Knox restrictions key.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowMoveFilesToContainer : BooleanPolicyBase
    {
        /// <summary>
        /// This GUID differs from those of every other policy class shown; keep it distinct when
        /// adding another policy modeled on this one.
        /// </summary>
        public override string Id { get { return "{9AA88B7E-36C8-4E9A-AF8D-A51B1A289D15}"; } }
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

        public override string Title { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_TITLE); } }
        public override string PropertiesTitle { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_PROPERTIES_TITLE; } }
        /// <summary>
        /// Both icon properties return null, so no icon resource is tied to this policy.
        /// </summary>
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        protected override string ValueLabel { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_KNOX_RESTRICTIONS; } }
        protected override string ValueName { get { return "AllowMoveFilesToContainer"; } }
        protected override string ExplainText { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_TO_CONTAINER_EXPLAIN); } }
    }
}
