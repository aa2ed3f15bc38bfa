/*
 * Declares a computer-class on/off policy in the Knox container category, stored as the value
 * AllowPlayStore under KEY_NAME_KNOX. The class only supplies its identity, category, display
 * strings and registry location. BooleanPolicyBase does all reading, writing and enabled/disabled
 * handling.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings
{
    [PolicyPlugin(PolicyClass.Computer)]
    class AllowPlayStore : BooleanPolicyBase
    {
        public override string Id
        {
            // Fixed GUID returned as the policy's identity; it has to stay stable for the same
            // policy.
            get { return "{F7FDD2E8-2B50-4DFB-B666-B567C1C2C738}"; }
        }

        public override string[] Category
        {
            get { return new [] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER }; }
        }

        public override string Title
        {
            // Only the title goes through Resx.GetString; the other strings are read from
            // Resources directly.
            get { return Resx.GetString(() => Resources.POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_TITLE); }
        }

        public override string PropertiesTitle
        {
            get { return Resources.POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_PROPERTIES_TITLE; }
        }

        public override string SmallIcon
        {
            // No icons are supplied: both icon properties return null.
            get { return null; }
        }

        public override string LargeIcon
        {
            get { return null; }
        }

        protected override string ValueLabel
        {
            get { return Resources.POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX; }
        }

        protected override string ValueName
        {
            // Registry value name under KeyName; this class never writes it itself, the base class
            // does.
            get { return "AllowPlayStore"; }
        }
        
        protected override string ExplainText
        {
            get { return Resources.POLICY_KNOX_CONTAINER_ALLOW_PLAY_STORE_EXPLAIN; }
        }
    }
}
