/*
 * Shared base for policy plugins. It holds the registry paths and embedded icon resource names,
 * declares the members each subclass must supply, and implements the IPolicy reads on top of a
 * PolicyContext. GetSetting and GetState both call the subclass's GetContext on the given key,
 * then branch on the three states of CheckPolicyEnabled. Only the enabled branch of GetSetting
 * goes back to the subclass, through the virtual GetEnabledValue. EscapeAccessKey turns a label
 * with ampersand access-key markers into plain text for template output.
 */
using System.Collections;
using System.Text;

using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins
{
    /// <summary>
    /// Implements both interfaces, so one object serves the property-page UI and the administrative
    /// template export.
    /// </summary>
    internal abstract class PolicyBase : IPolicy, IAdministrativeTemplate
    {
        //---------------------------------------------------------------------
        //
        // Constants
        //
        //---------------------------------------------------------------------

        #region Constant Registry Key Names

        protected const string KEY_NAME_ROOT = @"Software\Policies\Zalmevik\iOSSettings";
        /// <summary>
        /// Registry paths for subclasses to use as KeyName. Each nested area repeats its parent's
        /// full path rather than being built from it.
        /// </summary>
        protected const string KEY_NAME_PASSCODE = @"Software\Policies\Zalmevik\iOSSettings\Passcode";
        protected const string KEY_NAME_RESTRICTION = @"Software\Policies\Zalmevik\iOSSettings\Restrictions";
        protected const string KEY_NAME_COMMON_RESTRICTION = @"Software\Policies\Zalmevik\Common\Restrictions";
        protected const string KEY_NAME_KNOX = @"Software\Policies\Zalmevik\QuavilorKnoxSettings";
        protected const string KEY_NAME_KNOX_BROWSER = @"Software\Policies\Zalmevik\QuavilorKnoxSettings\Browser";
        protected const string KEY_NAME_KNOX_PASSCODE = @"Software\Policies\Zalmevik\QuavilorKnoxSettings\Passcode";
        protected const string KEY_NAME_KNOX_EMAIL = @"Software\Policies\Zalmevik\QuavilorKnoxSettings\Email";
        protected const string KEY_NAME_KNOX_APPLICATION = @"Software\Policies\Zalmevik\QuavilorKnoxSettings\Application";
        protected const string KEY_NAME_KNOX_RESTRICTIONS = @"Software\Policies\Zalmevik\QuavilorKnoxSettings\Restrictions";
        protected const string KEY_NAME_KNOX_FIREWALL = @"Software\Policies\Zalmevik\QuavilorKnoxSettings\Firewall";
        protected const string KEY_NAME_KNOX_SEANDROID = @"Software\Policies\Zalmevik\QuavilorKnoxSettings\SEAndroid";
        protected const string KEY_NAME_KNOX_CERTIFICATE = @"Software\Policies\Zalmevik\QuavilorKnoxSettings\Certificate";
        protected const string KEY_NAME_SAFE = @"Software\Policies\Zalmevik\QuavilorSafeSettings";
        protected const string KEY_NAME_SAFE_KIOSK_MODE = @"Software\Policies\Zalmevik\QuavilorSafeSettings\KioskMode";
        protected const string KEY_NAME_SAFE_RESTRICTION = @"Software\Policies\Zalmevik\QuavilorSafeSettings\Restrictions";
        protected const string KEY_NAME_SAFE_WIFIPOLICY = @"Software\Policies\Zalmevik\QuavilorSafeSettings\WiFiPolicy";
        protected const string KEY_NAME_SAFE_DEVICEINVENTORY = @"Software\Policies\Zalmevik\QuavilorSafeSettings\DeviceInventory";
        protected const string KEY_NAME_SAFE_VPNPOLICY = @"Software\Policies\Zalmevik\QuavilorSafeSettings\VPNPolicy";
        protected const string KEY_NAME_SAFE_PASSWORD = @"Software\Policies\Zalmevik\QuavilorSafeSettings\Password";
        protected const string KEY_NAME_SAFE_ROAMING = @"Software\Policies\Zalmevik\QuavilorSafeSettings\Roaming";
        protected const string KEY_NAME_SAFE_SECURITY = @"Software\Policies\Zalmevik\QuavilorSafeSettings\Security";
        protected const string KEY_NAME_OSX_RESTRICTION = @"Software\Policies\Zalmevik\OSXSettings\Restrictions";
        protected const string KEY_NAME_SAFE_FIREWALL = @"Software\Policies\Zalmevik\QuavilorSafeSettings\Firewall";
        protected const string KEY_NAME_SAFE_APPLICATION = @"Software\Policies\Zalmevik\QuavilorSafeSettings\Application";
        protected const string KEY_NAME_SAFE_BLUETOOTH = @"Software\Policies\Zalmevik\QuavilorSafeSettings\Bluetooth";
        protected const string KEY_NAME_KNOX_VAULT = @"Software\Policies\Zalmevik\Mobile\Application\KNOXVault";
        protected const string KEY_NAME_KNOX_VAULT_SDK_DEMO = @"Software\Policies\Zalmevik\Mobile\Application\SDKDemo";

        /// <summary>
        /// The kiosk path is a child of KEY_NAME_ROOT, written out in full like the others.
        /// </summary>
        protected const string KEY_NAME_ROOT_KIOSK = @"Software\Policies\Zalmevik\iOSSettings\KioskSettings";
        #endregion

        #region Constant Icon Resource Names

        /// <summary>
        /// Manifest resource names of embedded icons, in 16x16 and 32x32 pairs.
        /// </summary>
        protected const string PasscodeSettings_16x16 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico";
        protected const string PasscodeSettings_32x32 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico";
        protected const string RestrictionsSettings_16x16 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.RestrictionsSettings_16x16.ico";
        protected const string RestrictionsSettings_32x32 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.RestrictionsSettings_32x32.ico";
        /// <summary>
        /// A null entry gives the same result as the default SmallIcon and LargeIcon, which also
        /// return null.
        /// </summary>
        protected const string DeviceEncryption_16x16 = null;
        protected const string DeviceEncryption_32x32 = null;
        protected const string EnableDebugLogging_16x16 = null;
        protected const string EnableDebugLogging_32x32 = null;
        protected const string VPNSettings_16x16 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.VPNSettings_16x16.ico";
        protected const string VPNSettings_32x32 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.VPNSettings_32x32.ico";

        protected const string ExchangeActiveSync_16x16 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.ExchangeActiveSync_16x16.ico";
        protected const string ExchangeActiveSync_32x32 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.ExchangeActiveSync_32x32.ico";
        protected const string WiFiSettings_16x16 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.WiFiSettings_16x16.ico";
        protected const string WiFiSettings_32x32 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.WiFiSettings_32x32.ico";
        protected const string MailSettings_16x16 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.MailIcon_16x16.ico";
        protected const string MailSettings_32x32 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.MailIcon_32x32.ico";
        protected const string ContactsSettings_16x16 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.Contact_16x16.ico";
        protected const string ContactsSettings_32x32 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.Contact_32x32.ico";
        protected const string CalendarSettings_16x16 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.Calendar_16x16.ico";
        protected const string CalendarSettings_32x32 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.Calendar_32x32.ico";
        protected const string LDAPSettings_16x16 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.LDAP_16x16.ico";
        protected const string LDAPSettings_32x32 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.LDAP_32x32.ico";
        protected const string KnoxSettings_16x16 = null;
        protected const string KnoxSettings_32x32 = null;
        protected const string SAFESettings_16x16 = null;
        protected const string SAFESettings_32x32 = null;
        protected const string DeviceInventorySettings_16x16 = null;
        protected const string DeviceInventorySettings_32x32 = null;
        /// <summary>
        /// The password icons reuse the passcode resource files.
        /// </summary>
        protected const string PasswordSettings_16x16 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_16x16.ico";
        protected const string PasswordSettings_32x32 = @"Zalmevik.DirectControl.GroupPolicy.UI.Resources.PasscodeSettings_32x32.ico";
        protected const string RoamingSettings_16x16 = null;
        protected const string RoamingSettings_32x32 = null;
        protected const string SecuritySettings_16x16 = null;
        protected const string SecuritySettings_32x32 = null;
        protected const string FirewallSettings_16x16 = null;
        protected const string FirewallSettings_32x32 = null;
        protected const string ApplicationSettings_16x16 = null;
        protected const string ApplicationSettings_32x32 = null;
        protected const string BluetoothSettings_16x16 = null;
        protected const string BluetoothSettings_32x32 = null;
        protected const string KnoxVaultSettings_16x16 = null;
        protected const string KnoxVaultSettings_32x32 = null;
        protected const string iOSPerAppVpn_16x16 = null;
        protected const string iOSPerAppVpn_32x32 = null;
        protected const string iOSKioskMode_16x16 = null;
        protected const string iOSKioskMode_32x32 = null;
        protected const string OSXSettings_16x16 = null;
        protected const string OSXSettings_32x32 = null;
        protected const string iOSHTTPProxy_16x16 = null;
        protected const string iOSHTTPProxy_32x32 = null;
        #endregion

        //---------------------------------------------------------------------
        //
        // Abstract Public Properties
        //
        //---------------------------------------------------------------------

        #region (Public) Abstract IPolicy & IAdministrativeTemplate Properties

        // From IPolicy
        public abstract string Id { get; }

        // From IAdministrativeTemplate
        public abstract string[] Category { get; }
        /// <summary>
        /// Title feeds both the property page and the template entry; KeyName is the registry path
        /// the template records.
        /// </summary>
        public abstract string Title { get; }
        public abstract string KeyName { get; }
        #endregion


        //---------------------------------------------------------------------
        //
        // Abstract Methods
        //
        //---------------------------------------------------------------------

        #region (Public) Abstract IPolicy Methods

        // From IPolicy
        public abstract IList GetPropertyPages();
        #endregion

        #region (Protected) Abstract PolicyBase Methods
        /// <summary>
        /// Subclasses wrap the given key, or a subkey of it, in the PolicyContext kind that matches
        /// their value type. Every read in this class goes through that context.
        /// </summary>
        protected abstract PolicyContext GetContext(RegistryKey regKey);
        #endregion

        #region (Public) Abstract IAdministrativeTemplate Methods

        // From IAdministrativeTemplate
        public abstract void WritePolicyTemplate(IPolicyTemplateCreator writer);
        #endregion

        //-----------------------------------------------------------------------
        //
        // Virtual Public Properties
        //
        //-----------------------------------------------------------------------

        #region (Virtual) Public IPolicy & IAdministrativeTemplate Properties

        // From IPolicy
        public virtual string PropertiesTitle { get { return null; } }
        /// <summary>
        /// Virtual so a subclass can return one of the resource constants above; the base supplies
        /// no icon.
        /// </summary>
        public virtual string LargeIcon { get { return null; } }
        public virtual string SmallIcon { get { return null; } }
        /// <summary>
        /// Default sort position for every policy that does not override it.
        /// </summary>
        public virtual int SortIndex { get { return 100; } }
        /// <summary>
        /// The help defaults point to the shared home page and path from Util.HelpPage.
        /// </summary>
        public virtual string HelpPage { get { return Util.HelpPage.HOME_PAGE; } }
        public virtual string HelpPath { get { return Util.HelpPage.DEFAULT_PATH; } }
        #endregion

        #region IPolicy Methods

        /// <summary>
        /// Returns display text: not configured, disabled, or whatever GetEnabledValue produces for
        /// an enabled policy.
        /// </summary>
        public string GetSetting(RegistryKey regKey)
        {
            // The shown contexts read registry values when they are constructed, so each call sees
            // the data as it is now.
            var context = GetContext(regKey);

            // In the base context, CheckPolicyEnabled looks only at the first value name and its
            // delete marker.
            var enabled = context.CheckPolicyEnabled();
            // Null means neither the value nor its delete marker exists.
            if (enabled == null)
            {
                return Resources.POLICY_SETTING_NOT_CONFIGURED;
            }
            // Compared to false explicitly because enabled is a bool?; the null case was handled
            // above.
            if (enabled == false)
            {
                return Resources.POLICY_SETTING_DISABLED;
            }

            // Reached only when enabled is true. Subclasses override GetEnabledValue to show the
            // stored data.
            return GetEnabledValue(context);
        }

        /// <summary>
        /// Makes the same three-way decision as GetSetting, but returns a PolicyState instead of
        /// text.
        /// </summary>
        public PolicyState GetState(RegistryKey regKey)
        {
            var context = GetContext(regKey);

            var enabled = context.CheckPolicyEnabled();
            if (enabled == null)
            {
                return PolicyState.NotConfigured;
            }

            // enabled has a value here because the null case returned earlier.
            return (enabled.Value ? PolicyState.Enabled : PolicyState.Disabled);
        }
        #endregion

        #region (Virtual) Protected PolicyBase Methods
        /// <summary>
        /// Fallback for an enabled policy whose subclass does not format a value: the generic
        /// enabled text.
        /// </summary>
        protected virtual string GetEnabledValue(PolicyContext context)
        {
            return Resources.POLICY_SETTING_ENABLED;
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Strips access-key ampersands. A single '&amp;' is dropped and the character after it is
        /// kept, a doubled '&amp;&amp;' becomes one '&amp;', and a lone '&amp;' at the end is
        /// dropped. For example "&amp;File" gives "File", "A&amp;&amp;B" gives "A&amp;B", and
        /// "X&amp;" gives "X".
        /// </summary>
        protected string EscapeAccessKey(string text)
        {
            // Null and empty input are returned unchanged.
            if(string.IsNullOrEmpty(text))
            {
                return text;
            }

            // Built one character at a time because the meaning of '&' depends on the character
            // after it.
            var builder = new StringBuilder();
            for(int i = 0; i < text.Length; i++)
            {
                // The index moves past the '&' here, so the loop's own increment then moves beyond
                // the character that followed it.
                if(text[i] == '&')
                {
                    // make sure the next character is still inside the string.
                    i++;
                    if(text.Length <= i)
                    {
                        break;  // Drop '&' at the last.
                    }

                    // A second '&' is emitted once, and continue skips it so it is not appended
                    // again below.
                    if(text[i] == '&')
                    {
                        builder.Append('&');    // Change combination to single character.
                        continue;
                    }
                }

                // Reached for ordinary characters and for the character after a single '&', which
                // is kept as plain text.
                builder.Append(text[i]);
            }
            return builder.ToString();
        }
        #endregion
    }
}
