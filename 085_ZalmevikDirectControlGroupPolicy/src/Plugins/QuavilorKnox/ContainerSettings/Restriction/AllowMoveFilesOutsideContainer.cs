/*
 * Adds a computer-class boolean policy for moving files out of the Knox container, filed under the
 * Knox, container and restriction categories. The class carries no state and supplies only fixed
 * overrides for its GUID, resource strings, registry key and value name.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowMoveFilesOutsideContainer : BooleanPolicyBase
    {
        public override string Id { get { return "{F6D97FF7-51A8-4D9D-9BC3-AA55A3E75AA4}"; } }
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

        /// <summary>
        /// Its resource keys use MOVE_FILE in the singular, and edits to the resource file must
        /// keep that spelling.
        /// </summary>
        public override string Title { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_TITLE); } }
        public override string PropertiesTitle { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        protected override string ValueLabel { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_VALUE_LABEL; } }
        public override string KeyName { get { return KEY_NAME_KNOX_RESTRICTIONS; } }
        /// <summary>
        /// The registry value is named AllowMoveFilesToOwner rather than after the class, so
        /// anything that looks the setting up by name must use this string.
        /// </summary>
        protected override string ValueName { get { return "AllowMoveFilesToOwner"; } }
        protected override string ExplainText { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_MOVE_FILE_OUTSIDE_CONTAINER_EXPLAIN); } }
    }
}
