namespace Zalmevik.DirectAuthorize.Mfa.Properties
{
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Globalization;
    using System.Resources;

    [DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class Resources
    {
        private static ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    ResourceManager manager = new ResourceManager("Zalmevik.DirectAuthorize.Mfa.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ERROR_MFA_CONFIG_FAIL
        {
            get
            {
                return ResourceManager.GetString("ERROR_MFA_CONFIG_FAIL", resourceCulture);
            }
        }

        internal static string ERROR_PASSCODE_VERIFY
        {
            get
            {
                return ResourceManager.GetString("ERROR_PASSCODE_VERIFY", resourceCulture);
            }
        }

        internal static string ErrorReauthenticationGeneral
        {
            get
            {
                return ResourceManager.GetString("ErrorReauthenticationGeneral", resourceCulture);
            }
        }

        internal static string MFA_FAIL_EXCEPTION
        {
            get
            {
                return ResourceManager.GetString("MFA_FAIL_EXCEPTION", resourceCulture);
            }
        }

        internal static string MFA_FAIL_PASSWORD_RESET
        {
            get
            {
                return ResourceManager.GetString("MFA_FAIL_PASSWORD_RESET", resourceCulture);
            }
        }

        internal static string MFA_FAIL_TIME_OUT
        {
            get
            {
                return ResourceManager.GetString("MFA_FAIL_TIME_OUT", resourceCulture);
            }
        }

        internal static string OFFLINE_WIZARD_DESC
        {
            get
            {
                return ResourceManager.GetString("OFFLINE_WIZARD_DESC", resourceCulture);
            }
        }

        internal static string OFFLINE_WIZARD_FINISH_DESC
        {
            get
            {
                return ResourceManager.GetString("OFFLINE_WIZARD_FINISH_DESC", resourceCulture);
            }
        }

        internal static string OFFLINE_WIZARD_FINISH_TITLE
        {
            get
            {
                return ResourceManager.GetString("OFFLINE_WIZARD_FINISH_TITLE", resourceCulture);
            }
        }

        internal static string OFFLINE_WIZARD_FINISH_YUBIKEY_DESC
        {
            get
            {
                return ResourceManager.GetString("OFFLINE_WIZARD_FINISH_YUBIKEY_DESC", resourceCulture);
            }
        }

        internal static string OFFLINE_WIZARD_TITLE
        {
            get
            {
                return ResourceManager.GetString("OFFLINE_WIZARD_TITLE", resourceCulture);
            }
        }

        internal static string OFFLINE_WIZARD_TITLE_RENEW
        {
            get
            {
                return ResourceManager.GetString("OFFLINE_WIZARD_TITLE_RENEW", resourceCulture);
            }
        }

        internal static string WARN_HTTPS_CERT_ERROR
        {
            get
            {
                return ResourceManager.GetString("WARN_HTTPS_CERT_ERROR", resourceCulture);
            }
        }

        internal static Bitmap WizardWelcomePageBannerBitmap
        {
            get
            {
                object obj2 = ResourceManager.GetObject("WizardWelcomePageBannerBitmap", resourceCulture);
                return (Bitmap)obj2;
            }
        }
    }
}
