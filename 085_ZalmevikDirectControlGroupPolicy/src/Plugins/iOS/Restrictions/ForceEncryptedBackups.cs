/*
 * Declares a computer-side on/off iOS restriction whose setting is the value forceEncryptedBackup
 * under the restriction key. It appears in the iOS restrictions category with the restriction
 * icons and links to its own help page. Every member returns a constant or a resource text, and
 * all other behaviour comes from BooleanPolicyBase.
 */
using System.ComponentModel;
using System.Text;
using Zalmevik.DirectControl.GroupPolicy.API;
using Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.iOS.Restrictions
{
    [PolicyPlugin(PolicyClass.Computer)]
    class ForceEncryptedBackups : BooleanPolicyBase
    {
        /// <summary>
        /// Fixed GUID string, returned unchanged on every call.
        /// </summary>
        public override string Id { get { return "{F024226D-B1A4-4E50-8559-BCDF5A27D3A0}"; } }

        public override string[] Category
        {
            get
            {
                return new string[] { Resources.POLICY_CATEGORY_IOS, Resources.POLICY_CATEGORY_RESTRICTIONS };
            }
        }

        public override string Title
        {
            get
            {
                // Only the title and explain text go through Resx.GetString; the properties title
                // and value label read the resource properties directly.
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_TITLE);
            }
        }

        public override string PropertiesTitle
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_PROPERTIES_TITLE;
            }
        }

        public override string SmallIcon
        {
            get
            {
                return RestrictionsSettings_16x16;
            }
        }

        public override string LargeIcon
        {
            get
            {
                return RestrictionsSettings_32x32;
            }
        }

        protected override string ValueLabel
        {
            get
            {
                return Resources.POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_VALUE_LABEL;
            }
        }

        public override string KeyName
        {
            get
            {
                return KEY_NAME_RESTRICTION;
            }
        }

        /// <summary>
        /// The value name is the singular forceEncryptedBackup, although the class is named
        /// ForceEncryptedBackups; the literal is the name used.
        /// </summary>
        protected override string ValueName { get { return @"forceEncryptedBackup"; } }

        protected override string ExplainText
        {
            get
            {
                return Resx.GetString(() => Resources.POLICY_RESTRICTIONS_FORCE_ENCRYPTED_BACKUP_EXPLAIN);
            }
        }

        public override string HelpPage
        {
            get
            {
                // Help link taken from the shared HelpPage constants.
                return DirectControl.Util.HelpPage.GP_FORCE_ENCRYPTED_BACKUPS;
            }
        }

    }
}
