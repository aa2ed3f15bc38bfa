/*
 * Declares a device-class on/off policy for creating the container at enrolment, supplying a fixed
 * GUID, the Knox category, resource texts, no icons, and the KEY_NAME_KNOX key with value name
 * containerCreate to BooleanPolicyBase.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;
using HelpPageEnum = Zalmevik.DirectControl.Util.HelpPage;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox
{
    [PolicyPlugin(PolicyClass.Device)]
    class ContainerCreateAtEnroll : BooleanPolicyBase
    {
        public override string Id => "{E079F96D-2145-40C7-8E8B-942BFFBF6A8B}";

        public override string[] Category => new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX };

        /// <summary>
        /// Unlike the sibling Knox policies, every text here is read straight from Resources,
        /// without Resx.GetString.
        /// </summary>
        public override string Title => Resources.POLICY_KNOX_CONTAINER_CREATE_TITLE;

        public override string PropertiesTitle => Resources.POLICY_KNOX_CONTAINER_CREATE_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;

        protected override string ValueLabel => Resources.POLICY_KNOX_CONTAINER_CREATE_VALUE_LABEL;

        public override string KeyName => KEY_NAME_KNOX;

        /// <summary>
        /// Lower-case c, unlike the PascalCase value names of the other Knox policies; keep the
        /// exact spelling.
        /// </summary>
        protected override string ValueName => "containerCreate";

        protected override string ExplainText => Resources.POLICY_KNOX_CONTAINER_CREATE_EXPLAIN;

        public override string HelpPage => HelpPageEnum.GP_KNOX_CONTAINER_CREATE;
    }
}
