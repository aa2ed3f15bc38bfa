/*
 * Declares a computer-scope on/off policy for device encryption. It sits directly under the root
 * category, has no icons, and writes "EncryptInternalStorage" in the "iOSSettings" subkey below a
 * literal policy path. It also supplies a label text and an IsShowLabel predicate that reads a
 * value under the registry key it is handed. MaxFailedAttempts and PasscodeHistory repeat the same
 * predicate body.
 */
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.Passcode
{
    [PolicyPlugin(PolicyClass.Computer)]
    internal class DeviceEncryption : BooleanPolicyBase
    {
        public override string Id
        {
            get { return "{6CB6FFBE-8E6C-496D-9B16-4CA2592E2234}"; }
        }
        public override string[] Category
        {
            get { return new[] { Resources.POLICY_CATEGORY_ROOT }; }
        }
        public override string Title
        {
            get { return Resources.POLICY_ENCRYPT_DEVICE; }
        }

        protected override string LabelText
        {
            get { return Resources.POLICY_KNOX_ENABEL_CC_MODE_ENFORCED_DESCRIPTION; }
        }
        /// <summary>
        /// Returns true only when the QuavilorKnoxSettings subkey has a value CCModeEnable that is
        /// the string "1". A missing subkey, a missing value, or a DWORD 1 (not a string) all hide
        /// the label.
        /// </summary>
        protected override bool IsShowLabel(RegistryKey reg)
        {
            // reg is dereferenced here, so it must not be null. OpenSubKey yields null when the
            // subkey is absent, and the next check then leads straight to false.
            RegistryKey knoxSettings = reg.OpenSubKey("QuavilorKnoxSettings");
            if (knoxSettings != null)
            {
                foreach (string name in knoxSettings.GetValueNames())
                {
                    // Both tests must hold. A value named CCModeEnable holding "0" fails the
                    // second test, the loop moves on, and with no other such name the method ends
                    // at false.
                    if ((name == "CCModeEnable") &&
                        (knoxSettings.GetValue(name) as string == "1"))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public override string PropertiesTitle
        {
            get { return Resources.POLICY_ENCRYPT_DEVICE_PROPERTIES_TITLE; }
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
            get { return Resources.POLICY_ENCRYPT_DEVICE_VALUE_LABEL; }
        }
        public override string KeyName
        {
            // A literal path rather than a shared constant; SubKeyName adds "iOSSettings" below
            // it.
            get { return "Software\\Policies\\Zalmevik"; }
        }
        protected override string SubKeyName
        {
            get { return "iOSSettings"; }
        }
        protected override string ValueName
        {
            get { return "EncryptInternalStorage"; }
        }
        protected override string ExplainText
        {
            get { return Resources.POLICY_ENCRYPT_DEVICE_EXPLAIN; }
        }
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_ENCRYPT_DEVICE; }
        }
    }
}
