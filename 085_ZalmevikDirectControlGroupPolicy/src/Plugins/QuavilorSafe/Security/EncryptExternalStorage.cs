using Zalmevik.DirectControl.GroupPolicy.API;

namespace Zalmevik.DirectControl.GroupPolicy.UI.Plugins.QuavilorSafe.Security
{
    /// <summary>
    /// Class Encrypt External storage.
    /// Implements the <see cref="BooleanPolicyBase" />
    /// </summary>
    /// <seealso cref="BooleanPolicyBase" />
    [PolicyPlugin(PolicyClass.Computer)]
    internal class EncryptExternalStorage : BooleanPolicyBase
    {
        /// <summary>
        /// Gets the policy's GUID.
        /// </summary>
        /// <value>The identifier.</value>
        public override string Id
        {
            // This GUID identifies the policy, so changing it orphans existing settings.
            get { return "{4A1C6344-6EA4-4E00-B4D3-2A9F2E026529}"; }
        }

        /// <summary>
        /// The policy categories
        /// </summary>
        /// <value>The category.</value>
        public override string[] Category
        {
            get
            {
                return new[] { Properties.Resources.POLICY_CATEGORY_QUAVILOR_SAFE, Properties.Resources.POLICY_CATEGORY_SECURITY };
            }
        }

        /// <summary>
        /// Gets the policy title.
        /// </summary>
        /// <value>The title.</value>
        public override string Title
        {
            get { return Properties.Resources.POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE; }
        }

        protected override string LabelText
        {
            get
            {
                return Properties.Resources.POLICY_KNOX_ENABEL_CC_MODE_ENFORCED_DESCRIPTION;
            }
        }
        /// <summary>
        /// The label is shown only when the QuavilorKnoxSettings subkey holds CCModeEnable as the
        /// string "1".
        /// </summary>
        protected override bool IsShowLabel(RegistryKey reg)
        {
            // The subkey is opened under the key passed in, and when it is absent no label is
            // shown.
            var key = reg.OpenSubKey("QuavilorKnoxSettings");
            if (key != null)
            {
                foreach (var n in key.GetValueNames())
                {
                    // The name comparison is exact and case-sensitive, and a DWORD value of 1 is
                    // not a string, so it does not count.
                    if (n == "CCModeEnable" && key.GetValue(n) as string == "1") return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Gets the properties title.
        /// </summary>
        /// <value>The properties title.</value>
        public override string PropertiesTitle
        {
            get
            {
                return Properties.Resources.POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE_PROPERTIES_TITLE;
            }
        }

        /// <summary>
        /// Gets the small icon resource name.
        /// </summary>
        /// <value>The small icon.</value>
        /// <remarks>A small image of size 16x16 square pixels for display in listviews.</remarks>
        public override string SmallIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the large icon resource name.
        /// </summary>
        /// <value>The large icon.</value>
        /// <remarks>A large image of size 32x32 square pixels for display in listviews.</remarks>
        public override string LargeIcon
        {
            get { return null; }
        }

        /// <summary>
        /// Gets the value label for list editor.
        /// </summary>
        /// <value>The value label.</value>
        protected override string ValueLabel
        {
            get { return Properties.Resources.POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE_VALUE_LABEL; }
        }

        /// <summary>
        /// Gets the name of the registry key.
        /// Only where all policies be stored,base key.
        /// </summary>
        /// <value>The name of the key.</value>
        public override string KeyName
        {
            // This is the shared base key. The policy value lives in the subkey below it.
            get { return "Software\\Policies\\Zalmevik"; }
        }

        /// <summary>
        /// Gets the name of the registry sub key.
        /// The key specified by application.
        /// </summary>
        /// <value>The name of the sub key.</value>
        protected override string SubKeyName
        {
            // The subkey and value name together give the registry location, so renaming either
            // one makes previously written values unreadable.
            get { return "QuavilorSafeSettings\\Security"; }
        }

        /// <summary>
        /// Gets the name of the registry value.
        /// The value name to store checkbox selected status.
        /// </summary>
        /// <value>The name of the value.</value>
        protected override string ValueName
        {
            get { return "EncryptExternalStorage"; }
        }

        /// <summary>
        /// Gets the text to display in the Explain tab.
        /// </summary>
        /// <value>The explain text.</value>
        protected override string ExplainText
        {
            get
            {
                return Properties.Resources.POLICY_SAFE_SECURITY_ENCRYPT_EXTERNAL_STORAGE_EXPLAIN;
            }
        }

        /// <summary>
        /// Gets the help page.
        /// </summary>
        /// <value>The help page.</value>
        public override string HelpPage
        {
            get { return Util.HelpPage.GP_ENCRYPT_EXTERNAL_STORAGE; }
        }
    }

}
