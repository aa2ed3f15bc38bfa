/*
 * Declares, for computers, the boolean policy for whether the user may delete the Knox container.
 * The stateless class answers BooleanPolicyBase overrides with its GUID, category path and
 * resource strings, plus the shared Knox restrictions key and the value name
 * AllowKnoxContainerDeleteByUser.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Restriction
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowKnoxContainerDeleteByUser : BooleanPolicyBase
    {
        public override string Id { get { return "{603549E1-0092-4D19-881B-5B5630D8ED52}"; } }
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

        public override string Title { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_TITLE); } }
        public override string PropertiesTitle { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_PROPERTIES_TITLE; } }
        public override string SmallIcon { get { return null; } }
        public override string LargeIcon { get { return null; } }
        /// <summary>
        /// Title and ExplainText go through Resx.GetString with a lambda over the resource, while
        /// PropertiesTitle and ValueLabel read the resource property directly.
        /// </summary>
        protected override string ValueLabel { get { return Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_VALUE_LABEL; } }
        /// <summary>
        /// The inherited key is shared with the other Knox restriction classes shown, which differ
        /// only by value name, or for the sync list by a subkey.
        /// </summary>
        public override string KeyName { get { return KEY_NAME_KNOX_RESTRICTIONS; } }
        protected override string ValueName { get { return "AllowKnoxContainerDeleteByUser"; } }
        protected override string ExplainText { get { return Resx.GetString(() => Properties.Resources.POLICY_KNOX_RESTRICTION_ALLOW_KNOX_CONTAINER_DELETE_BY_USER_EXPLAIN); } }
    }
}
