/*
 * Defines a computer-class on/off policy. BooleanPolicyBase does the editing and storage. This
 * class only supplies the policy's identity, its text and its registry location: the value
 * AllowMoveAppToContainer under the KEY_NAME_KNOX_APPLICATION key. It holds no state of its own.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Resx = Zalmevik.DirectControl.GroupPolicy.UI.Resx;
using R = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.ApplicationManagement
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowMoveApp : BooleanPolicyBase
    {
        public override string Id => "{2BD316E1-C543-4334-BA0B-B888A013FC87}";

        /// <summary>
        /// A new three-level category path is built on every read, placing the policy under the
        /// container's application-management group.
        /// </summary>
        public override string[] Category
        {
            get
            {
                return new[] { 
                R.POLICY_CATEGORY_QUAVILOR_KNOX, 
                R.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                R.POLICY_CATEGORY_KNOX_APPMGMT 
            };
            }
        }

        public override string Title
        {
            get
            {
                return Resx.GetString(() => R.POLICY_KNOX_APP_ALLOW_MOVE_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get { return R.POLICY_KNOX_APP_ALLOW_MOVE_PROPERTIES_TITLE; }
        }

        /// <summary>
        /// Both icons return null, so no icon resource is named for this policy.
        /// </summary>
        public override string SmallIcon
        {
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
            get { return R.POLICY_KNOX_APP_ALLOW_MOVE_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_APPLICATION; }
        }

        /// <summary>
        /// This literal is the registry value name the on/off setting is kept in, so changing it
        /// points the policy at a different value.
        /// </summary>
        protected override string ValueName
        {
            get { return "AllowMoveAppToContainer"; }
        }

        protected override string ExplainText
        {
            get { return Resx.GetString(() => R.POLICY_KNOX_APP_ALLOW_MOVE_EXPLAIN); }
        }
    }
}
