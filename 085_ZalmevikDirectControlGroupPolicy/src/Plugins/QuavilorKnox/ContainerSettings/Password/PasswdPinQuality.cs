/*
 * Defines a computer-class policy that picks one option from a fixed set. It is stored as
 * pinQuality under KEY_NAME_KNOX_PASSCODE. SelectionPolicyBase drives the choice and reads the
 * options through the AllowedValues override. That override hands back a static table pairing each
 * value string with a resource label.
 */
using Zalmevik.DirectControl.GroupPolicy.API;
using System.Collections.Generic;
using Resx = Zalmevik.DirectControl.GroupPolicy.UI.Resx;
using R = Zalmevik.DirectControl.GroupPolicy.UI.Properties.Resources;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorKnox.ContainerSettings.Password
{
    [PolicyPlugin(PolicyClass.Computer)]
    class PasswdPinQuality : SelectionPolicyBase
    {
        /// <summary>
        /// This table is static, so it and its resource labels are built once for the type and
        /// shared by every instance. Each key is a digit string and each value a label; the key "0"
        /// pairs with the undefined label.
        /// </summary>
        static Dictionary<string, string> ALLOWED_VALUES = new Dictionary<string, string>() {
            {"0", R.POLICY_KNOX_PASSWD_PIN_QUALITY_UNDEFINED},
            {"393216", R.POLICY_KNOX_PASSWD_PIN_QUALITY_VALUES_COMPLEX},
            {"327680", R.POLICY_KNOX_PASSWD_PIN_QUALITY_VALUES_ALPHANUMERIC},
            {"131072", R.POLICY_KNOX_PASSWD_PIN_QUALITY_PIN},
            {"69632", R.POLICY_KNOX_PASSWD_PIN_QUALITY_FINGERPRINT},
            {"65536", R.POLICY_KNOX_PASSWD_PIN_QUALITY_PATTERN}
        };

        public override string Id => "{E252ABED-5DDA-4B26-BFE4-248B889F37D8}";

        /// <summary>
        /// This is the passcode category path, built anew on each read.
        /// </summary>
        public override string[] Category
        {
            get
            {
                return new[] { 
                R.POLICY_CATEGORY_QUAVILOR_KNOX, 
                R.POLICY_CATEGORY_QUAVILOR_KNOX_CONTAINER,
                R.POLICY_CATEGORY_PASSCODE
            };
            }
        }

        public override string Title
        {
            get { return R.POLICY_KNOX_PASSWD_PIN_QUALITY_TITLE; }
        }

        public override string PropertiesTitle
        {
            get { return R.POLICY_KNOX_PASSWD_PIN_QUALITY_PROPERTIES_TITLE; }
        }

        /// <summary>
        /// The icon resource names are shared with the other passcode policies.
        /// </summary>
        public override string SmallIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico"; }
        }

        public override string LargeIcon
        {
            get { return "Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico"; }
        }

        protected override string ValueLabel
        {
            get { return R.POLICY_KNOX_PASSWD_PIN_QUALITY_VALUE_LABEL; }
        }

        public override string KeyName
        {
            get { return KEY_NAME_KNOX_PASSCODE; }
        }

        protected override string ValueName
        {
            get { return "pinQuality"; }
        }

        protected override string ExplainText
        {
            get { return R.POLICY_KNOX_PASSWD_PIN_QUALITY_EXPLAIN; }
        }

        public override string HelpPage
        {
            get
            {
                return Zalmevik.DirectControl.Util.HelpPage.GP_KNOX_PASSWD_pinQuality;
            }
        }

        /// <summary>
        /// Returns the same shared dictionary object on each call, with no per-instance copy.
        /// </summary>
        protected override Dictionary<string, string> AllowedValues
        {
            get { return ALLOWED_VALUES; }
        }
    }
}
