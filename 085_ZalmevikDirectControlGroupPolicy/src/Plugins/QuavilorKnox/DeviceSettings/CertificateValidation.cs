/*
 * Declares a device-class on/off policy for validating certificates before install, stored as
 * CertificateValidationBeforeInstall under KEY_NAME_KNOX_CERTIFICATE rather than the KEY_NAME_KNOX
 * key the other Knox policies use. Like AuditLog it lists both the Knox and Knox device categories
 * and overrides no HelpPage.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.DeviceSettings
{
    [PolicyPlugin(PolicyClass.Device)]
    class CertificateValidation : BooleanPolicyBase
    {
        public override string Id => "{C0807848-DDD1-4517-B3F8-7153C09B5529}";

        /// <summary>
        /// Resources is reached through the Properties prefix because this file has no using for
        /// Zalmevik.DirectControl.GroupPolicy.UI.Properties.
        /// </summary>
        public override string[] Category => new string[]
        {
            Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX,
            Properties.Resources.POLICY_CATEGORY_QUAVILOR_KNOX_DEVICE
        };

        public override string Title => Resx.GetString(() => Properties.Resources.POLICY_KNOX_CERTIFICATE_VALIDATION_TITLE);

        public override string PropertiesTitle => Properties.Resources.POLICY_KNOX_CERTIFICATE_VALIDATION_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;

        protected override string ValueLabel => Properties.Resources.POLICY_KNOX_CERTIFICATE_VALIDATION_VALUE_LABEL;

        public override string KeyName => KEY_NAME_KNOX_CERTIFICATE;

        protected override string ValueName => "CertificateValidationBeforeInstall";

        protected override string ExplainText => Resx.GetString(() => Properties.Resources.POLICY_KNOX_CERTIFICATE_VALIDATION_EXPLAIN);
    }
}
