namespace Zalmevik.WinAgent.Config.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode"), global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1009:DeclareEventHandlersCorrectly")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zalmevik.WinAgent.Config.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string DESC_FAIL {
            get {
                return ResourceManager.GetString("DESC_FAIL", resourceCulture);
            }
        }
        
        internal static string DESC_SUCCESS {
            get {
                return ResourceManager.GetString("DESC_SUCCESS", resourceCulture);
            }
        }
        
        internal static string DESC_SUCCESS_ISSUES {
            get {
                return ResourceManager.GetString("DESC_SUCCESS_ISSUES", resourceCulture);
            }
        }
        
        internal static string DZGP_FAIL_ERROR {
            get {
                return ResourceManager.GetString("DZGP_FAIL_ERROR", resourceCulture);
            }
        }
        
        internal static string DZGP_FAIL_MUL_SCP {
            get {
                return ResourceManager.GetString("DZGP_FAIL_MUL_SCP", resourceCulture);
            }
        }
        
        internal static string DZGP_FAIL_NO_SCP {
            get {
                return ResourceManager.GetString("DZGP_FAIL_NO_SCP", resourceCulture);
            }
        }
        
        internal static string ERROR_FAILED_RESTART {
            get {
                return ResourceManager.GetString("ERROR_FAILED_RESTART", resourceCulture);
            }
        }
        
        internal static string ERROR_INSTALLATION_LOAD_FAILED {
            get {
                return ResourceManager.GetString("ERROR_INSTALLATION_LOAD_FAILED", resourceCulture);
            }
        }
        
        internal static string ERROR_INSTALLATION_LOAD_FAILED_ASK_CREDENTIALS {
            get {
                return ResourceManager.GetString("ERROR_INSTALLATION_LOAD_FAILED_ASK_CREDENTIALS", resourceCulture);
            }
        }
        
        internal static string ERROR_INSTALLATION_NOT_EXIST {
            get {
                return ResourceManager.GetString("ERROR_INSTALLATION_NOT_EXIST", resourceCulture);
            }
        }
        
        internal static string ERROR_LICENSE {
            get {
                return ResourceManager.GetString("ERROR_LICENSE", resourceCulture);
            }
        }
        
        internal static string ERROR_MFA_CONFIG_FAIL {
            get {
                return ResourceManager.GetString("ERROR_MFA_CONFIG_FAIL", resourceCulture);
            }
        }
        
        internal static string ERROR_NO_CLOUD_TENANT {
            get {
                return ResourceManager.GetString("ERROR_NO_CLOUD_TENANT", resourceCulture);
            }
        }
        
        internal static string ERROR_NO_INSTALLATION {
            get {
                return ResourceManager.GetString("ERROR_NO_INSTALLATION", resourceCulture);
            }
        }
        
        internal static string ERROR_NO_LICENSE {
            get {
                return ResourceManager.GetString("ERROR_NO_LICENSE", resourceCulture);
            }
        }
        
        internal static string ERROR_NO_ZONE {
            get {
                return ResourceManager.GetString("ERROR_NO_ZONE", resourceCulture);
            }
        }
        
        internal static string ERROR_NOT_IN_DOMAIN {
            get {
                return ResourceManager.GetString("ERROR_NOT_IN_DOMAIN", resourceCulture);
            }
        }
        
        internal static string ERROR_NOT_INSTALLED {
            get {
                return ResourceManager.GetString("ERROR_NOT_INSTALLED", resourceCulture);
            }
        }
        
        internal static string ERROR_START_CANNOT_RESTART {
            get {
                return ResourceManager.GetString("ERROR_START_CANNOT_RESTART", resourceCulture);
            }
        }
        
        internal static string ERROR_START_NOT_INSTALLED {
            get {
                return ResourceManager.GetString("ERROR_START_NOT_INSTALLED", resourceCulture);
            }
        }
        
        internal static string ERROR_VALIDATE_INSTALLATION_FAILED {
            get {
                return ResourceManager.GetString("ERROR_VALIDATE_INSTALLATION_FAILED", resourceCulture);
            }
        }
        
        internal static string ERROR_VALIDATE_ZONE_FAILED {
            get {
                return ResourceManager.GetString("ERROR_VALIDATE_ZONE_FAILED", resourceCulture);
            }
        }
        
        internal static string ERROR_ZONE_LOAD_FAILED {
            get {
                return ResourceManager.GetString("ERROR_ZONE_LOAD_FAILED", resourceCulture);
            }
        }
        
        internal static string ERROR_ZONE_LOAD_FAILED_ASK_CREDNETIALS {
            get {
                return ResourceManager.GetString("ERROR_ZONE_LOAD_FAILED_ASK_CREDNETIALS", resourceCulture);
            }
        }
        
        internal static string ERROR_ZONE_NOT_VALID {
            get {
                return ResourceManager.GetString("ERROR_ZONE_NOT_VALID", resourceCulture);
            }
        }
        
        internal static string FINAL_PAGE_CANCEL {
            get {
                return ResourceManager.GetString("FINAL_PAGE_CANCEL", resourceCulture);
            }
        }
        
        internal static string FINAL_PAGE_FINISH {
            get {
                return ResourceManager.GetString("FINAL_PAGE_FINISH", resourceCulture);
            }
        }
        
        internal static string JOIN_ZONE_INSUFFICIENT_PERMISSION {
            get {
                return ResourceManager.GetString("JOIN_ZONE_INSUFFICIENT_PERMISSION", resourceCulture);
            }
        }
        
        internal static string LOADING_ZONES {
            get {
                return ResourceManager.GetString("LOADING_ZONES", resourceCulture);
            }
        }
        
        internal static string PROGRESS_CONFIGURE_DIRECTAUDIT {
            get {
                return ResourceManager.GetString("PROGRESS_CONFIGURE_DIRECTAUDIT", resourceCulture);
            }
        }
        
        internal static string PROGRESS_JOIN_COMPUTER_TO_ZONE {
            get {
                return ResourceManager.GetString("PROGRESS_JOIN_COMPUTER_TO_ZONE", resourceCulture);
            }
        }
        
        internal static string PROGRESS_RESTART_DIRECTAUDIT_AGENT {
            get {
                return ResourceManager.GetString("PROGRESS_RESTART_DIRECTAUDIT_AGENT", resourceCulture);
            }
        }
        
        internal static string PROVIDE_ALTERNATIVE_DOMAIN_CREDENTIALS {
            get {
                return ResourceManager.GetString("PROVIDE_ALTERNATIVE_DOMAIN_CREDENTIALS", resourceCulture);
            }
        }
        
        internal static string PROVIDE_ALTERNATIVE_DOMAIN_CREDENTIALS_WITH_ERROR {
            get {
                return ResourceManager.GetString("PROVIDE_ALTERNATIVE_DOMAIN_CREDENTIALS_WITH_ERROR", resourceCulture);
            }
        }
        
        internal static string QUESTION_RESTART {
            get {
                return ResourceManager.GetString("QUESTION_RESTART", resourceCulture);
            }
        }
        
        internal static string QUESTION_RESTART_EX {
            get {
                return ResourceManager.GetString("QUESTION_RESTART_EX", resourceCulture);
            }
        }
        
        internal static string QUESTION_RESTART_LOCAL_USER {
            get {
                return ResourceManager.GetString("QUESTION_RESTART_LOCAL_USER", resourceCulture);
            }
        }
        
        internal static string TITLE_FAIL {
            get {
                return ResourceManager.GetString("TITLE_FAIL", resourceCulture);
            }
        }
        
        internal static string TITLE_OBJECT_PICKER_CHANGE_ZONE {
            get {
                return ResourceManager.GetString("TITLE_OBJECT_PICKER_CHANGE_ZONE", resourceCulture);
            }
        }
        
        internal static string TITLE_SUCCESS {
            get {
                return ResourceManager.GetString("TITLE_SUCCESS", resourceCulture);
            }
        }
        
        internal static string TITLE_WIZARD {
            get {
                return ResourceManager.GetString("TITLE_WIZARD", resourceCulture);
            }
        }
        
        internal static string WARN_HTTPS_CERT_ERROR {
            get {
                return ResourceManager.GetString("WARN_HTTPS_CERT_ERROR", resourceCulture);
            }
        }
        
        internal static string WARNING_FORCE_JOIN_ZONE {
            get {
                return ResourceManager.GetString("WARNING_FORCE_JOIN_ZONE", resourceCulture);
            }
        }
        
        internal static string WARNING_LICENSE {
            get {
                return ResourceManager.GetString("WARNING_LICENSE", resourceCulture);
            }
        }
        
        internal static string WIZARD_DESCRIPTION {
            get {
                return ResourceManager.GetString("WIZARD_DESCRIPTION", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap WizardWelcomePageBannerBitmap {
            get {
                object obj = ResourceManager.GetObject("WizardWelcomePageBannerBitmap", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static string ZONE_HIERARCHICAL_SFU {
            get {
                return ResourceManager.GetString("ZONE_HIERARCHICAL_SFU", resourceCulture);
            }
        }
        
        internal static string ZONE_HIERARCHICAL_STANDARD {
            get {
                return ResourceManager.GetString("ZONE_HIERARCHICAL_STANDARD", resourceCulture);
            }
        }
        
        internal static string ZONE_UNKNOWN {
            get {
                return ResourceManager.GetString("ZONE_UNKNOWN", resourceCulture);
            }
        }
    }
}
