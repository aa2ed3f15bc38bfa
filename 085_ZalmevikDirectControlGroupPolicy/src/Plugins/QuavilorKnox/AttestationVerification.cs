/*
 * Declares a device-class on/off policy for attestation verification by overriding the descriptive
 * members of BooleanPolicyBase: a fixed GUID identity, the Knox category, resource texts, no
 * icons, and the registry location KEY_NAME_KNOX with value name AttestationVerification. The
 * class holds no state; every member is an expression-bodied getter.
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
    class AttestationVerification : BooleanPolicyBase
    {
        public override string Id => "{F7FDD2E8-2B50-4DFB-B666-B567C1C2C738}";

        public override string[] Category => new string[] { Resources.POLICY_CATEGORY_QUAVILOR_KNOX };

        /// <summary>
        /// Title and ExplainText go through Resx.GetString with a lambda, while PropertiesTitle and
        /// ValueLabel read the resource property directly.
        /// </summary>
        public override string Title => Resx.GetString(() => Resources.POLICY_KNOX_ATTESTATION_VERIFICATION_TITLE);

        public override string PropertiesTitle => Resources.POLICY_KNOX_ATTESTATION_VERIFICATION_PROPERTIES_TITLE;

        public override string SmallIcon => null;

        public override string LargeIcon => null;

        protected override string ValueLabel => Resources.POLICY_KNOX_ATTESTATION_VERIFICATION_VALUE_LABEL;

        public override string KeyName => KEY_NAME_KNOX;

        protected override string ValueName => "AttestationVerification";

        protected override string ExplainText => Resx.GetString(() => Resources.POLICY_KNOX_ATTESTATION_VERIFICATION_EXPLAIN);

        public override string HelpPage => HelpPageEnum.GP_KNOX_ATTESTATION_VERIFICATION;
    }
}
