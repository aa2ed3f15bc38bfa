/*
 * Declares a computer-scope on/off policy for debug logging, placed under the root category only,
 * with no icons and no HelpPage override. Its value "AllowDebugLogging" lives in the "iOSSettings"
 * subkey below the same literal path DeviceEncryption uses, so only the value names separate the
 * two there.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Passcode
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class EnableDebugLogging : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{8DF068A9-DCE8-4ED6-8E51-69E8223330CD}"; }
        }
        public override string[] Category
        {
            // Only the root category, unlike the passcode policies beside it, which add a second
            // level.
            get { return new[] { Resources.POLICY_CATEGORY_ROOT }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_ENCRYPT_DEBUG_LOGGING_TITLE; }
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_ENCRYPT_DEBUG_LOGGING_PROPERTIES_TITLE; }
        }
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
            get { return Resources.POLICY_ENCRYPT_DEBUG_LOGGING_LABEL; }
        }
        public override string KeyName
        {
            get { return "Software\\Policies\\Zalmevik"; }
        }
        protected override string SubKeyName
        {
            get { return "iOSSettings"; }
        }
        protected override string ValueName
        {
            get { return "AllowDebugLogging"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_ENCRYPT_DEBUG_LOGGING_EXPLAIN; }
        }
    }
}
