/*
 * Declares a device-class on/off policy for the Knox audit log, stored as AuditLogEnabled under
 * KEY_NAME_KNOX. It is filed under both the Knox category and the Knox device category and, unlike
 * several sibling Knox policies, overrides no HelpPage, so the inherited member applies.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.DeviceSettings
{
    [PolicyPlugin(PolicyClass.Device)]
    class AuditLog : BooleanPolicyBase
    {
        public override string Id => "{D74CE941-4A17-4C07-8686-6EBF7CEA347A}";

        /// <summary>
        /// A new array is built on each read, so callers never share or alter one list.
        /// </summary>
        public override string[] Category => new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX, Resources.POLICY_CATEGORY_QUAVILOR_KNOX_DEVICE };

        public override string Title => Resx.GetString(() => Resources.POLICY_KNOX_AUDIT_LOG_TITLE);

        public override string PropertiesTitle => Resources.POLICY_KNOX_AUDIT_LOG_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;

        protected override string ValueLabel => Resources.POLICY_KNOX_AUDIT_LOG_VALUE_LABEL;

        protected override string ExplainText => Resx.GetString(() => Resources.POLICY_KNOX_AUDIT_LOG_EXPLAIN);

        public override string KeyName => KEY_NAME_KNOX;

        protected override string ValueName => "AuditLogEnabled";
    }
}
