#define CODE_ANALYSIS

namespace Zalmevik.DirectAudit.Common.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Zalmevik.DirectAudit.Common.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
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

        public static string ADD_AUDIT_STORE_AFFINITY
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_AFFINITY", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_ACTIVE_DB
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_ACTIVE_DB", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_CANNOT_CANCEL
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_CANNOT_CANCEL", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_DATABASE", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_DISPLAY_NAME
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_DISPLAY_NAME", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_FINAL_FAILED
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_FINAL_FAILED", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_FINAL_FAILED_FIXSPN
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_FINAL_FAILED_FIXSPN", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_FINAL_GENERATE_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_FINAL_GENERATE_SCRIPT", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_FINAL_PARTIAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_FINAL_PARTIAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_FINAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_FINAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_FINAL_TITLE
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_FINAL_TITLE", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_FIXSPN_CONFIRM
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_FIXSPN_CONFIRM", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_FIXSPN_SCRIPT_LOCATION
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_FIXSPN_SCRIPT_LOCATION", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_FIXSPNS_CONFIRM
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_FIXSPNS_CONFIRM", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_IS_RDS
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_IS_RDS", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_PROGRESS
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_PROGRESS", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_PROGRESS_FIXSPN
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_PROGRESS_FIXSPN", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_PROGRESS_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_PROGRESS_SCRIPT", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_SCRIPT_LOCATION
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_SCRIPT_LOCATION", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_SERVER
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_SERVER", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_SET_ACTIVE_DB
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_SET_ACTIVE_DB", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_SUMMARY_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_SUMMARY_DATABASE", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_SUMMARY_INSTALL
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_SUMMARY_INSTALL", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_SUMMARY_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_SUMMARY_SCRIPT", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DB_UPGRADE_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DB_UPGRADE_DATABASE", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_DISPLAY_NAME
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_DISPLAY_NAME", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_ENABLE_REPORTING
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_ENABLE_REPORTING", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_FINAL_FAILED
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_FINAL_FAILED", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_FINAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_FINAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_FINAL_TITLE
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_FINAL_TITLE", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_PROGRESS
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_PROGRESS", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_SITE
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_SITE", resourceCulture);
            }
        }

        public static string ADD_AUDIT_STORE_SUMMARY
        {
            get
            {
                return ResourceManager.GetString("ADD_AUDIT_STORE_SUMMARY", resourceCulture);
            }
        }

        public static string ADD_DB_FIXSPN_GENERATE_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ADD_DB_FIXSPN_GENERATE_SCRIPT", resourceCulture);
            }
        }

        public static string ADD_DB_FIXSPN_GENERATE_SCRIPT_FILTER
        {
            get
            {
                return ResourceManager.GetString("ADD_DB_FIXSPN_GENERATE_SCRIPT_FILTER", resourceCulture);
            }
        }

        public static string ADD_DB_FIXSPN_GENERATE_SCRIPT_TITLE
        {
            get
            {
                return ResourceManager.GetString("ADD_DB_FIXSPN_GENERATE_SCRIPT_TITLE", resourceCulture);
            }
        }

        public static string ADD_DB_UPGRADE_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ADD_DB_UPGRADE_DATABASE", resourceCulture);
            }
        }

        public static string ADD_INSTALLATION_DB_FINAL_GENERATE_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ADD_INSTALLATION_DB_FINAL_GENERATE_SCRIPT", resourceCulture);
            }
        }
        
        public static string ADD_MGNT_DB_CANNOT_CANCEL
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_CANNOT_CANCEL", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_DATABASE", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_DATABASE_SITE
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_DATABASE_SITE", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_DISPLAY_NAME
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_DISPLAY_NAME", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_FINAL_FAILED
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_FINAL_FAILED", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_FINAL_GENERATE_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_FINAL_GENERATE_SCRIPT", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_FINAL_PARTIAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_FINAL_PARTIAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_FINAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_FINAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_FINAL_TITLE
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_FINAL_TITLE", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_PROGRESS_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_PROGRESS_DATABASE", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_PROGRESS_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_PROGRESS_SCRIPT", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_SCRIPT_LOCATION
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_SCRIPT_LOCATION", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_SERVER
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_SERVER", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_SUMMARY_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_SUMMARY_DATABASE", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_SUMMARY_INSTALL
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_SUMMARY_INSTALL", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_SUMMARY_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_SUMMARY_SCRIPT", resourceCulture);
            }
        }

        public static string ADD_MGNT_DB_UPGRADE_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ADD_MGNT_DB_UPGRADE_DATABASE", resourceCulture);
            }
        }

        public static string ADD_V1_DB_CANNOT_CANCEL
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_CANNOT_CANCEL", resourceCulture);
            }
        }

        public static string ADD_V1_DB_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_DATABASE", resourceCulture);
            }
        }

        public static string ADD_V1_DB_DISPLAY_NAME
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_DISPLAY_NAME", resourceCulture);
            }
        }

        public static string ADD_V1_DB_FINAL_FAILED
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_FINAL_FAILED", resourceCulture);
            }
        }

        public static string ADD_V1_DB_FINAL_FAILED_FIXSPN
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_FINAL_FAILED_FIXSPN", resourceCulture);
            }
        }

        public static string ADD_V1_DB_FINAL_GENERATE_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_FINAL_GENERATE_SCRIPT", resourceCulture);
            }
        }

        public static string ADD_V1_DB_FINAL_PARTIAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_FINAL_PARTIAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ADD_V1_DB_FINAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_FINAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ADD_V1_DB_FINAL_TITLE
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_FINAL_TITLE", resourceCulture);
            }
        }

        public static string ADD_V1_DB_FIXSPN_SCRIPT_LOCATION
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_FIXSPN_SCRIPT_LOCATION", resourceCulture);
            }
        }

        public static string ADD_V1_DB_GENERAL_PAGE_DESC
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_GENERAL_PAGE_DESC", resourceCulture);
            }
        }

        public static string ADD_V1_DB_PROGRESS
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_PROGRESS", resourceCulture);
            }
        }

        public static string ADD_V1_DB_PROGRESS_FIXSPN
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_PROGRESS_FIXSPN", resourceCulture);
            }
        }

        public static string ADD_V1_DB_PROGRESS_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_PROGRESS_SCRIPT", resourceCulture);
            }
        }

        public static string ADD_V1_DB_SCRIPT_LOCATION
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_SCRIPT_LOCATION", resourceCulture);
            }
        }

        public static string ADD_V1_DB_SERVER
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_SERVER", resourceCulture);
            }
        }

        public static string ADD_V1_DB_SUMMARY
        {
            get
            {
                return ResourceManager.GetString("ADD_V1_DB_SUMMARY", resourceCulture);
            }
        }

        public static string ADVANCED_PAGE_SELECT_SQL_LOGIN
        {
            get
            {
                return ResourceManager.GetString("ADVANCED_PAGE_SELECT_SQL_LOGIN", resourceCulture);
            }
        }

        public static string ADVANCED_PAGE_SP_SERVICE_ACC_DB_OWNER_DESC
        {
            get
            {
                return ResourceManager.GetString("ADVANCED_PAGE_SP_SERVICE_ACC_DB_OWNER_DESC", resourceCulture);
            }
        }

        public static string ADVANCED_PAGE_SP_SERVICE_ACC_DESC
        {
            get
            {
                return ResourceManager.GetString("ADVANCED_PAGE_SP_SERVICE_ACC_DESC", resourceCulture);
            }
        }

        public static string ADVANCED_PAGE_SP_SERVICE_ACC_SYSADMIN_DESC
        {
            get
            {
                return ResourceManager.GetString("ADVANCED_PAGE_SP_SERVICE_ACC_SYSADMIN_DESC", resourceCulture);
            }
        }

        public static string ADVANCED_PAGE_SPECIFY_SQL_LOGIN
        {
            get
            {
                return ResourceManager.GetString("ADVANCED_PAGE_SPECIFY_SQL_LOGIN", resourceCulture);
            }
        }

        public static string AT_LEAST_ONE_AUDITSTORE_CRITERIA
        {
            get
            {
                return ResourceManager.GetString("AT_LEAST_ONE_AUDITSTORE_CRITERIA", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_ACTIVE_DB
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_ACTIVE_DB", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_CANNOT_CANCEL
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_CANNOT_CANCEL", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_DATABASE", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_DISPLAY_NAME
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_DISPLAY_NAME", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_FINAL_FAILED
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_FINAL_FAILED", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_FINAL_FAILED_FIXSPN
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_FINAL_FAILED_FIXSPN", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_FINAL_PARTIAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_FINAL_PARTIAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_FINAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_FINAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_FINAL_TITLE
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_FINAL_TITLE", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_PROGRESS
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_PROGRESS", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_PROGRESS_FIXSPN
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_PROGRESS_FIXSPN", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_SERVER
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_SERVER", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_SET_ACTIVE_DB
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_SET_ACTIVE_DB", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_SUMMARY
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_SUMMARY", resourceCulture);
            }
        }

        public static string ATTACH_AUDIT_STORE_DB_UPGRADE_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ATTACH_AUDIT_STORE_DB_UPGRADE_DATABASE", resourceCulture);
            }
        }

        public static string ATTACH_V1_DB_UPGRADE_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ATTACH_V1_DB_UPGRADE_DATABASE", resourceCulture);
            }
        }

        public static string AUDIT_STORE_ENABLE_REPORTING
        {
            get
            {
                return ResourceManager.GetString("AUDIT_STORE_ENABLE_REPORTING", resourceCulture);
            }
        }

        public static string BROWSE_FOR_MORE
        {
            get
            {
                return ResourceManager.GetString("BROWSE_FOR_MORE", resourceCulture);
            }
        }

        public static string CANNOT_CONNECT_TO_LOCAL_SITE_DB_DESC
        {
            get
            {
                return ResourceManager.GetString("CANNOT_CONNECT_TO_LOCAL_SITE_DB_DESC", resourceCulture);
            }
        }

        public static string CHANGE_ACTIVE_DB_DESC
        {
            get
            {
                return ResourceManager.GetString("CHANGE_ACTIVE_DB_DESC", resourceCulture);
            }
        }

        public static string COMMENT_ADD_ROLE
        {
            get
            {
                return ResourceManager.GetString("COMMENT_ADD_ROLE", resourceCulture);
            }
        }

        public static string COMMENT_CHECK_DB_OWNER
        {
            get
            {
                return ResourceManager.GetString("COMMENT_CHECK_DB_OWNER", resourceCulture);
            }
        }

        public static string COMMENT_CONTROL_DB
        {
            get
            {
                return ResourceManager.GetString("COMMENT_CONTROL_DB", resourceCulture);
            }
        }

        public static string COMMENT_CREATE_DB_USER
        {
            get
            {
                return ResourceManager.GetString("COMMENT_CREATE_DB_USER", resourceCulture);
            }
        }

        public static string COMMENT_CREATE_SQL_LOGIN
        {
            get
            {
                return ResourceManager.GetString("COMMENT_CREATE_SQL_LOGIN", resourceCulture);
            }
        }

        public static string COMMENT_CREATE_WINDOWS_LOGIN
        {
            get
            {
                return ResourceManager.GetString("COMMENT_CREATE_WINDOWS_LOGIN", resourceCulture);
            }
        }

        public static string COMMENT_GRANT_CONTROL_DB
        {
            get
            {
                return ResourceManager.GetString("COMMENT_GRANT_CONTROL_DB", resourceCulture);
            }
        }

        public static string COMMENT_GRANT_CONTROL_DB_FAILED
        {
            get
            {
                return ResourceManager.GetString("COMMENT_GRANT_CONTROL_DB_FAILED", resourceCulture);
            }
        }

        public static string COMMENT_GRANT_CURRENT_USER
        {
            get
            {
                return ResourceManager.GetString("COMMENT_GRANT_CURRENT_USER", resourceCulture);
            }
        }

        public static string COMMENT_SET_ADMIN
        {
            get
            {
                return ResourceManager.GetString("COMMENT_SET_ADMIN", resourceCulture);
            }
        }

        public static string CONFIG_REPORTING_PROGRESS_INSTALL
        {
            get
            {
                return ResourceManager.GetString("CONFIG_REPORTING_PROGRESS_INSTALL", resourceCulture);
            }
        }

        public static string CONFIG_REPORTING_PROGRESS_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("CONFIG_REPORTING_PROGRESS_SCRIPT", resourceCulture);
            }
        }

        public static string CONFIRM_ATTACH_DB_WITH_INSUFFICIENT_PATCH_LEVEL
        {
            get
            {
                return ResourceManager.GetString("CONFIRM_ATTACH_DB_WITH_INSUFFICIENT_PATCH_LEVEL", resourceCulture);
            }
        }

        public static string CONFIRM_ATTACH_DB_WITH_UNDETERMINED_PATCH_LEVEL
        {
            get
            {
                return ResourceManager.GetString("CONFIRM_ATTACH_DB_WITH_UNDETERMINED_PATCH_LEVEL", resourceCulture);
            }
        }

        public static string CONFIRM_GENERATE_UPGRADE_SCRIPTS
        {
            get
            {
                return ResourceManager.GetString("CONFIRM_GENERATE_UPGRADE_SCRIPTS", resourceCulture);
            }
        }

        public static string DB_AUDIT_ROLE_DESC
        {
            get
            {
                return ResourceManager.GetString("DB_AUDIT_ROLE_DESC", resourceCulture);
            }
        }

        public static string DB_AUDIT_ROLE_NAME
        {
            get
            {
                return ResourceManager.GetString("DB_AUDIT_ROLE_NAME", resourceCulture);
            }
        }

        public static string DEFAULT_AUDIT_STORE_NAME
        {
            get
            {
                return ResourceManager.GetString("DEFAULT_AUDIT_STORE_NAME", resourceCulture);
            }
        }

        public static string DEFAULT_INSTALL_NAME
        {
            get
            {
                return ResourceManager.GetString("DEFAULT_INSTALL_NAME", resourceCulture);
            }
        }

        public static string DEFAULT_MGNT_DB_NAME
        {
            get
            {
                return ResourceManager.GetString("DEFAULT_MGNT_DB_NAME", resourceCulture);
            }
        }

        public static string DEFAULT_PRIMARY_MNGT_DB_NAME
        {
            get
            {
                return ResourceManager.GetString("DEFAULT_PRIMARY_MNGT_DB_NAME", resourceCulture);
            }
        }

        public static string DEFAULT_V1_DB_NAME
        {
            get
            {
                return ResourceManager.GetString("DEFAULT_V1_DB_NAME", resourceCulture);
            }
        }

        public static string DIRECTAUTHORIZE_VIRTUAL_ROW
        {
            get
            {
                return ResourceManager.GetString("DIRECTAUTHORIZE_VIRTUAL_ROW", resourceCulture);
            }
        }

        public static string DISABLE_SELF_DELETE
        {
            get
            {
                return ResourceManager.GetString("DISABLE_SELF_DELETE", resourceCulture);
            }
        }

        public static string DISABLE_SELF_REVIEW
        {
            get
            {
                return ResourceManager.GetString("DISABLE_SELF_REVIEW", resourceCulture);
            }
        }

        public static string DISABLED_ITEM
        {
            get
            {
                return ResourceManager.GetString("DISABLED_ITEM", resourceCulture);
            }
        }

        public static string EDIT_CRITERIA_TITLE
        {
            get
            {
                return ResourceManager.GetString("EDIT_CRITERIA_TITLE", resourceCulture);
            }
        }

        public static string EMPTY_STRING_CRITERIA_ERROR
        {
            get
            {
                return ResourceManager.GetString("EMPTY_STRING_CRITERIA_ERROR", resourceCulture);
            }
        }

        public static string ENABLE_REPORTING_CANNOT_CANCEL
        {
            get
            {
                return ResourceManager.GetString("ENABLE_REPORTING_CANNOT_CANCEL", resourceCulture);
            }
        }

        public static string ENABLE_REPORTING_FINAL_FAILED
        {
            get
            {
                return ResourceManager.GetString("ENABLE_REPORTING_FINAL_FAILED", resourceCulture);
            }
        }

        public static string ENABLE_REPORTING_FINAL_GENERATE_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ENABLE_REPORTING_FINAL_GENERATE_SCRIPT", resourceCulture);
            }
        }

        public static string ENABLE_REPORTING_FINAL_PARTIAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ENABLE_REPORTING_FINAL_PARTIAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ENABLE_REPORTING_FINAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("ENABLE_REPORTING_FINAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string ENABLE_REPORTING_SCRIPT_LOCATION
        {
            get
            {
                return ResourceManager.GetString("ENABLE_REPORTING_SCRIPT_LOCATION", resourceCulture);
            }
        }

        public static string ENABLE_REPORTING_SUMMARY
        {
            get
            {
                return ResourceManager.GetString("ENABLE_REPORTING_SUMMARY", resourceCulture);
            }
        }

        public static string ENABLE_REPORTING_SUMMARY_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ENABLE_REPORTING_SUMMARY_DATABASE", resourceCulture);
            }
        }

        public static string ENABLE_REPORTING_SUMMARY_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("ENABLE_REPORTING_SUMMARY_SCRIPT", resourceCulture);
            }
        }

        public static string ENABLE_VIDEO_AUDIT
        {
            get
            {
                return ResourceManager.GetString("ENABLE_VIDEO_AUDIT", resourceCulture);
            }
        }

        public static string ENABLED_ITEM
        {
            get
            {
                return ResourceManager.GetString("ENABLED_ITEM", resourceCulture);
            }
        }

        public static string ENTIRE_FOREST_TITLE
        {
            get
            {
                return ResourceManager.GetString("ENTIRE_FOREST_TITLE", resourceCulture);
            }
        }

        public static string ERROR_ADD_AUDIT_STORE_DB_INSUFFICIENT_RIGHT
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_AUDIT_STORE_DB_INSUFFICIENT_RIGHT", resourceCulture);
            }
        }

        public static string ERROR_ADD_COLLECTOR_ACCOUNT_TO_THIS_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_COLLECTOR_ACCOUNT_TO_THIS_DB", resourceCulture);
            }
        }

        public static string ERROR_ADD_DATABASE_ACCOUNT_TO_AUDIT_STORE_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_DATABASE_ACCOUNT_TO_AUDIT_STORE_DB", resourceCulture);
            }
        }

        public static string ERROR_ADD_DATABASE_ACCOUNT_TO_THIS_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_DATABASE_ACCOUNT_TO_THIS_DB", resourceCulture);
            }
        }

        public static string ERROR_ADD_DATABASE_ACCOUNT_TO_V1_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_DATABASE_ACCOUNT_TO_V1_DB", resourceCulture);
            }
        }

        public static string ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_AUDIT_STORE_DBS
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_AUDIT_STORE_DBS", resourceCulture);
            }
        }

        public static string ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_THIS_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_THIS_DB", resourceCulture);
            }
        }

        public static string ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_V1_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_INVALID_DATABASE_ACCOUNT_TO_V1_DB", resourceCulture);
            }
        }

        public static string ERROR_ADD_MGNT_DB_INSUFFICIENT_RIGHT
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_MGNT_DB_INSUFFICIENT_RIGHT", resourceCulture);
            }
        }

        public static string ERROR_ADD_SQL_AUTH_COLLECTOR_ACCOUNT_TO_THIS_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_SQL_AUTH_COLLECTOR_ACCOUNT_TO_THIS_DB", resourceCulture);
            }
        }

        public static string ERROR_ADD_SQL_AUTH_DATABASE_ACCOUNT_TO_AUDIT_STORE_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_SQL_AUTH_DATABASE_ACCOUNT_TO_AUDIT_STORE_DB", resourceCulture);
            }
        }

        public static string ERROR_ADD_SQL_AUTH_DATABASE_ACCOUNT_TO_THIS_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_SQL_AUTH_DATABASE_ACCOUNT_TO_THIS_DB", resourceCulture);
            }
        }

        public static string ERROR_ADD_SQL_AUTH_DATABASE_ACCOUNT_TO_V1_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_ADD_SQL_AUTH_DATABASE_ACCOUNT_TO_V1_DB", resourceCulture);
            }
        }

        public static string ERROR_AUDIT_STORE_DB_MIXEDMODE_AUTH_NOTSET
        {
            get
            {
                return ResourceManager.GetString("ERROR_AUDIT_STORE_DB_MIXEDMODE_AUTH_NOTSET", resourceCulture);
            }
        }

        public static string ERROR_BETWEEN_VALUE_IS_THE_SAME
        {
            get
            {
                return ResourceManager.GetString("ERROR_BETWEEN_VALUE_IS_THE_SAME", resourceCulture);
            }
        }

        public static string ERROR_CHANGE_ACTIVE_AUDIT_STORE_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_CHANGE_ACTIVE_AUDIT_STORE_DB", resourceCulture);
            }
        }

        public static string ERROR_CHANGE_ACTIVE_AUDIT_STORE_DB_MISSING_COLLECTOR_ACCOUNT
        {
            get
            {
                return ResourceManager.GetString("ERROR_CHANGE_ACTIVE_AUDIT_STORE_DB_MISSING_COLLECTOR_ACCOUNT", resourceCulture);
            }
        }

        public static string ERROR_CREATE_FOLDER_FAILED
        {
            get
            {
                return ResourceManager.GetString("ERROR_CREATE_FOLDER_FAILED", resourceCulture);
            }
        }

        public static string ERROR_CREATE_FOLDER_INSUFFICIENT_RIGHT
        {
            get
            {
                return ResourceManager.GetString("ERROR_CREATE_FOLDER_INSUFFICIENT_RIGHT", resourceCulture);
            }
        }

        public static string ERROR_CREATE_PUBLICATION
        {
            get
            {
                return ResourceManager.GetString("ERROR_CREATE_PUBLICATION", resourceCulture);
            }
        }

        public static string ERROR_DATABASE_ALREADY_EXISTS
        {
            get
            {
                return ResourceManager.GetString("ERROR_DATABASE_ALREADY_EXISTS", resourceCulture);
            }
        }

        public static string ERROR_DATABASE_NOT_FOUND
        {
            get
            {
                return ResourceManager.GetString("ERROR_DATABASE_NOT_FOUND", resourceCulture);
            }
        }

        public static string ERROR_DATABASE_VERSION_INCOMPATIBLE
        {
            get
            {
                return ResourceManager.GetString("ERROR_DATABASE_VERSION_INCOMPATIBLE", resourceCulture);
            }
        }

        public static string ERROR_DIRECTORY_NOT_FOUND
        {
            get
            {
                return ResourceManager.GetString("ERROR_DIRECTORY_NOT_FOUND", resourceCulture);
            }
        }

        public static string ERROR_FILE_ACCESS_DENIED
        {
            get
            {
                return ResourceManager.GetString("ERROR_FILE_ACCESS_DENIED", resourceCulture);
            }
        }

        public static string ERROR_GENERATE_SSPI_CONTEXT
        {
            get
            {
                return ResourceManager.GetString("ERROR_GENERATE_SSPI_CONTEXT", resourceCulture);
            }
        }

        public static string ERROR_GROUP_OR_USER_ALREADY_EXISTS
        {
            get
            {
                return ResourceManager.GetString("ERROR_GROUP_OR_USER_ALREADY_EXISTS", resourceCulture);
            }
        }

        public static string ERROR_ILLEGAL_CHARATER
        {
            get
            {
                return ResourceManager.GetString("ERROR_ILLEGAL_CHARATER", resourceCulture);
            }
        }

        public static string ERROR_INSUFFICIENT_PERMISSION_ON_CONTAINER
        {
            get
            {
                return ResourceManager.GetString("ERROR_INSUFFICIENT_PERMISSION_ON_CONTAINER", resourceCulture);
            }
        }

        public static string ERROR_INSUFFICIENT_PERMISSION_ON_CONTAINER_EXCEPT_COMPUTER
        {
            get
            {
                return ResourceManager.GetString("ERROR_INSUFFICIENT_PERMISSION_ON_CONTAINER_EXCEPT_COMPUTER", resourceCulture);
            }
        }

        public static string ERROR_INSUFFICIENT_PERMISSION_ON_NEW_PUBLICATIION
        {
            get
            {
                return ResourceManager.GetString("ERROR_INSUFFICIENT_PERMISSION_ON_NEW_PUBLICATIION", resourceCulture);
            }
        }

        public static string ERROR_INVALID_ADD_AUDIT_STORE_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_INVALID_ADD_AUDIT_STORE_DB", resourceCulture);
            }
        }

        public static string ERROR_INVALID_ADSITE
        {
            get
            {
                return ResourceManager.GetString("ERROR_INVALID_ADSITE", resourceCulture);
            }
        }

        public static string ERROR_INVALID_AUDIT_STORE_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_INVALID_AUDIT_STORE_DB", resourceCulture);
            }
        }

        public static string ERROR_INVALID_AUDIT_STORE_DB_USED_BY_ANOTHER_INSTALLATION
        {
            get
            {
                return ResourceManager.GetString("ERROR_INVALID_AUDIT_STORE_DB_USED_BY_ANOTHER_INSTALLATION", resourceCulture);
            }
        }

        public static string ERROR_INVALID_EXISTING_AUDIT_STORE_DB
        {
            get
            {
                return ResourceManager.GetString("ERROR_INVALID_EXISTING_AUDIT_STORE_DB", resourceCulture);
            }
        }

        public static string ERROR_INVALID_MGNT_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ERROR_INVALID_MGNT_DATABASE", resourceCulture);
            }
        }

        public static string ERROR_INVALID_NETWORK_ADDRESS
        {
            get
            {
                return ResourceManager.GetString("ERROR_INVALID_NETWORK_ADDRESS", resourceCulture);
            }
        }

        public static string ERROR_INVALID_REPORTING_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ERROR_INVALID_REPORTING_DATABASE", resourceCulture);
            }
        }

        public static string ERROR_INVALID_SYNC_FREQUENCY
        {
            get
            {
                return ResourceManager.GetString("ERROR_INVALID_SYNC_FREQUENCY", resourceCulture);
            }
        }

        public static string ERROR_LAUNCH_FILE
        {
            get
            {
                return ResourceManager.GetString("ERROR_LAUNCH_FILE", resourceCulture);
            }
        }

        public static string ERROR_LAUNCH_FILE_NO_ASSOCIATION
        {
            get
            {
                return ResourceManager.GetString("ERROR_LAUNCH_FILE_NO_ASSOCIATION", resourceCulture);
            }
        }

        public static string ERROR_LICENSE_OVERDEPLOYED
        {
            get
            {
                return ResourceManager.GetString("ERROR_LICENSE_OVERDEPLOYED", resourceCulture);
            }
        }

        public static string ERROR_LICENSE_SERVER_MUST_BE_SETUP
        {
            get
            {
                return ResourceManager.GetString("ERROR_LICENSE_SERVER_MUST_BE_SETUP", resourceCulture);
            }
        }

        public static string ERROR_NEWER_MANAGEMENT_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ERROR_NEWER_MANAGEMENT_DATABASE", resourceCulture);
            }
        }

        public static string ERROR_NO_AVAILABLE_GC
        {
            get
            {
                return ResourceManager.GetString("ERROR_NO_AVAILABLE_GC", resourceCulture);
            }
        }

        public static string ERROR_NOT_FULL_PATH
        {
            get
            {
                return ResourceManager.GetString("ERROR_NOT_FULL_PATH", resourceCulture);
            }
        }

        public static string ERROR_NOT_VALID_PATH
        {
            get
            {
                return ResourceManager.GetString("ERROR_NOT_VALID_PATH", resourceCulture);
            }
        }

        public static string ERROR_REPORTING_DISABLE_AUDIT_STORE
        {
            get
            {
                return ResourceManager.GetString("ERROR_REPORTING_DISABLE_AUDIT_STORE", resourceCulture);
            }
        }

        public static string ERROR_REPORTING_ENABLE_AUDIT_STORE
        {
            get
            {
                return ResourceManager.GetString("ERROR_REPORTING_ENABLE_AUDIT_STORE", resourceCulture);
            }
        }

        public static string ERROR_REPORTING_NO_AUDIT_STORES_SELECTED
        {
            get
            {
                return ResourceManager.GetString("ERROR_REPORTING_NO_AUDIT_STORES_SELECTED", resourceCulture);
            }
        }

        public static string ERROR_REPORTING_SAVE_SETTINGS
        {
            get
            {
                return ResourceManager.GetString("ERROR_REPORTING_SAVE_SETTINGS", resourceCulture);
            }
        }

        public static string ERROR_RESOLVE_MACHINE_ACCOUNT
        {
            get
            {
                return ResourceManager.GetString("ERROR_RESOLVE_MACHINE_ACCOUNT", resourceCulture);
            }
        }

        public static string ERROR_RETRIEVE_COMPUTER_NAME
        {
            get
            {
                return ResourceManager.GetString("ERROR_RETRIEVE_COMPUTER_NAME", resourceCulture);
            }
        }

        public static string ERROR_SAVE_LOG_SETTING_INSUFFICIENT_RIGHT
        {
            get
            {
                return ResourceManager.GetString("ERROR_SAVE_LOG_SETTING_INSUFFICIENT_RIGHT", resourceCulture);
            }
        }

        public static string ERROR_SAVE_REPORTING_SETTINGS
        {
            get
            {
                return ResourceManager.GetString("ERROR_SAVE_REPORTING_SETTINGS", resourceCulture);
            }
        }

        public static string ERROR_SELECT_SERVER
        {
            get
            {
                return ResourceManager.GetString("ERROR_SELECT_SERVER", resourceCulture);
            }
        }

        public static string ERROR_SESSION_NOT_FOUND
        {
            get
            {
                return ResourceManager.GetString("ERROR_SESSION_NOT_FOUND", resourceCulture);
            }
        }

        public static string ERROR_SET_OUTGOING_ACCOUNT
        {
            get
            {
                return ResourceManager.GetString("ERROR_SET_OUTGOING_ACCOUNT", resourceCulture);
            }
        }

        public static string ERROR_UPGRADE_DATABASE
        {
            get
            {
                return ResourceManager.GetString("ERROR_UPGRADE_DATABASE", resourceCulture);
            }
        }

        public static string ERROR_VALUE_OUT_OF_RANGE
        {
            get
            {
                return ResourceManager.GetString("ERROR_VALUE_OUT_OF_RANGE", resourceCulture);
            }
        }

        public static string EVALUATION_LICENSE
        {
            get
            {
                return ResourceManager.GetString("EVALUATION_LICENSE", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_AUDIT_SERVER_COMPUTER_NAME
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_AUDIT_SERVER_COMPUTER_NAME", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_AUDIT_SERVER_COMPUTER_NAMES
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_AUDIT_SERVER_COMPUTER_NAMES", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_CANNOT_CANCEL
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_CANNOT_CANCEL", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_CRITERIA_TITLE
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_CRITERIA_TITLE", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_DATETIME_DESC
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_DATETIME_DESC", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_DATETIME_NO_RANGE
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_DATETIME_NO_RANGE", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_EXPORT_FILE
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_EXPORT_FILE", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_EXPORT_FILES
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_EXPORT_FILES", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_FILE_ACCESS_DENIED
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_FILE_ACCESS_DENIED", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_FILE_FOLDER_NOT_EXISTS
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_FILE_FOLDER_NOT_EXISTS", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_FILE_INVALID_PATH
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_FILE_INVALID_PATH", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_FILE_MISSING
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_FILE_MISSING", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_FILE_NOT_FULL_PATH
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_FILE_NOT_FULL_PATH", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_FINAL_FAILED
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_FINAL_FAILED", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_FINAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_FINAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_FINAL_TITLE
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_FINAL_TITLE", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_FOLDER_DIALOG_DESC
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_FOLDER_DIALOG_DESC", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_FROM_DATETIME
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_FROM_DATETIME", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_INCOMING_AUDIT_SERVER_COMPUTER
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_INCOMING_AUDIT_SERVER_COMPUTER", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_INCOMING_AUDIT_SERVER_COMPUTER_DESC
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_INCOMING_AUDIT_SERVER_COMPUTER_DESC", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_INCOMING_AUDIT_SERVER_COMPUTERS
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_INCOMING_AUDIT_SERVER_COMPUTERS", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_INCOMING_COLLECTOR
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_INCOMING_COLLECTOR", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_INCOMING_COLLECTOR_DESC
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_INCOMING_COLLECTOR_DESC", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_INCOMING_COLLECTORS
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_INCOMING_COLLECTORS", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_INCOMING_USER
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_INCOMING_USER", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_INCOMING_USER_DESC
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_INCOMING_USER_DESC", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_INCOMING_USERS
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_INCOMING_USERS", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_PROGRESS
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_PROGRESS", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_PROGRESS_FORMAT
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_PROGRESS_FORMAT", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_SUMMARY
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_SUMMARY", resourceCulture);
            }
        }

        public static string EXPORT_TRACE_TO_DATETIME
        {
            get
            {
                return ResourceManager.GetString("EXPORT_TRACE_TO_DATETIME", resourceCulture);
            }
        }

        public static string FailedSaveSessionComment
        {
            get
            {
                return ResourceManager.GetString("FailedSaveSessionComment", resourceCulture);
            }
        }

        public static string FULL_PERMISSION
        {
            get
            {
                return ResourceManager.GetString("FULL_PERMISSION", resourceCulture);
            }
        }

        public static string GENERATE_UPGRADE_SCRIPT_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("GENERATE_UPGRADE_SCRIPT_SUCCEEDED", resourceCulture);
            }
        }

        public static string INDENT_SPACE
        {
            get
            {
                return ResourceManager.GetString("INDENT_SPACE", resourceCulture);
            }
        }

        public static string LAUNCH_ADD_AUDIT_STORE_DATABASE_WIZARD
        {
            get
            {
                return ResourceManager.GetString("LAUNCH_ADD_AUDIT_STORE_DATABASE_WIZARD", resourceCulture);
            }
        }

        public static string LAUNCH_ADD_AUDIT_STORE_WIZARD
        {
            get
            {
                return ResourceManager.GetString("LAUNCH_ADD_AUDIT_STORE_WIZARD", resourceCulture);
            }
        }

        public static string LICENSE_IMPORT_FILE_FILTER
        {
            get
            {
                return ResourceManager.GetString("LICENSE_IMPORT_FILE_FILTER", resourceCulture);
            }
        }

        public static string LICENSE_OKAY_BUTTON
        {
            get
            {
                return ResourceManager.GetString("LICENSE_OKAY_BUTTON", resourceCulture);
            }
        }

        public static string LICENSE_WAITING_BUTTON
        {
            get
            {
                return ResourceManager.GetString("LICENSE_WAITING_BUTTON", resourceCulture);
            }
        }

        public static string LICENSE_WARNING_NON_FIPS_KEY
        {
            get
            {
                return ResourceManager.GetString("LICENSE_WARNING_NON_FIPS_KEY", resourceCulture);
            }
        }

        public static string LICENSE_WARNING_NON_FIPS_KEY_ASK_REMOVE
        {
            get
            {
                return ResourceManager.GetString("LICENSE_WARNING_NON_FIPS_KEY_ASK_REMOVE", resourceCulture);
            }
        }

        public static string LICENSE_WARNING_NON_FIPS_KEY_MIXED
        {
            get
            {
                return ResourceManager.GetString("LICENSE_WARNING_NON_FIPS_KEY_MIXED", resourceCulture);
            }
        }

        public static string LICENSE_WARNING_NON_FIPS_KEY_MIXED_ASK_REMOVE
        {
            get
            {
                return ResourceManager.GetString("LICENSE_WARNING_NON_FIPS_KEY_MIXED_ASK_REMOVE", resourceCulture);
            }
        }

        public static string LICENSE_WARNING_NON_FIPS_KEYS
        {
            get
            {
                return ResourceManager.GetString("LICENSE_WARNING_NON_FIPS_KEYS", resourceCulture);
            }
        }

        public static string LICENSE_WARNING_NON_FIPS_KEYS_ASK_REMOVE
        {
            get
            {
                return ResourceManager.GetString("LICENSE_WARNING_NON_FIPS_KEYS_ASK_REMOVE", resourceCulture);
            }
        }

        public static string LICENSE_WARNING_NON_FIPS_KEYS_MIXED
        {
            get
            {
                return ResourceManager.GetString("LICENSE_WARNING_NON_FIPS_KEYS_MIXED", resourceCulture);
            }
        }

        public static string LICENSE_WARNING_NON_FIPS_KEYS_MIXED_ASK_REMOVE
        {
            get
            {
                return ResourceManager.GetString("LICENSE_WARNING_NON_FIPS_KEYS_MIXED_ASK_REMOVE", resourceCulture);
            }
        }

        public static string LOADING_ITEM
        {
            get
            {
                return ResourceManager.GetString("LOADING_ITEM", resourceCulture);
            }
        }

        public static string LOADING_SQL_SERVERS
        {
            get
            {
                return ResourceManager.GetString("LOADING_SQL_SERVERS", resourceCulture);
            }
        }

        public static string NEW_INSTAL_LICENSE
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTAL_LICENSE", resourceCulture);
            }
        }

        public static string NEW_INSTALL_ADLOCATION {
            get {
                return ResourceManager.GetString("NEW_INSTALL_ADLOCATION", resourceCulture);
            }
        }

        public static string NEW_INSTALL_CANNOT_CANCEL
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_CANNOT_CANCEL", resourceCulture);
            }
        }

        public static string NEW_INSTALL_DATABASE
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_DATABASE", resourceCulture);
            }
        }

        public static string NEW_INSTALL_FINAL_FAILED
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_FINAL_FAILED", resourceCulture);
            }
        }

        public static string NEW_INSTALL_FINAL_PARTIAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_FINAL_PARTIAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string NEW_INSTALL_FINAL_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_FINAL_SUCCEEDED", resourceCulture);
            }
        }

        public static string NEW_INSTALL_FINAL_TITLE
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_FINAL_TITLE", resourceCulture);
            }
        }

        public static string NEW_INSTALL_NAME
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_NAME", resourceCulture);
            }
        }

        public static string NEW_INSTALL_PROGRESS_INSTALL
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_PROGRESS_INSTALL", resourceCulture);
            }
        }

        public static string NEW_INSTALL_PROGRESS_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_PROGRESS_SCRIPT", resourceCulture);
            }
        }

        public static string NEW_INSTALL_SCRIPT_LOCATION
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_SCRIPT_LOCATION", resourceCulture);
            }
        }

        public static string NEW_INSTALL_SERVER
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_SERVER", resourceCulture);
            }
        }

        public static string NEW_INSTALL_SUMMARY_DATABASE
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_SUMMARY_DATABASE", resourceCulture);
            }
        }

        public static string NEW_INSTALL_SUMMARY_INSTALL
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_SUMMARY_INSTALL", resourceCulture);
            }
        }

        public static string NEW_INSTALL_SUMMARY_SCRIPT
        {
            get
            {
                return ResourceManager.GetString("NEW_INSTALL_SUMMARY_SCRIPT", resourceCulture);
            }
        }

        public static string NO_LOCAL_SITE_DB_DESC
        {
            get
            {
                return ResourceManager.GetString("NO_LOCAL_SITE_DB_DESC", resourceCulture);
            }
        }

        public static string NO_SESSION_TYPE_SELECTED
        {
            get
            {
                return ResourceManager.GetString("NO_SESSION_TYPE_SELECTED", resourceCulture);
            }
        }

        public static string NONE_LICENSE_INSTALLED_WARNING
        {
            get
            {
                return ResourceManager.GetString("NONE_LICENSE_INSTALLED_WARNING", resourceCulture);
            }
        }

        public static string OPEN_EXPORT_FOLDER_OPTION
        {
            get
            {
                return ResourceManager.GetString("OPEN_EXPORT_FOLDER_OPTION", resourceCulture);
            }
        }

        public static string OPERATION_CANNOT_CANCEL
        {
            get
            {
                return ResourceManager.GetString("OPERATION_CANNOT_CANCEL", resourceCulture);
            }
        }

        public static string PLAYER_SETTINGS_TITLE
        {
            get
            {
                return ResourceManager.GetString("PLAYER_SETTINGS_TITLE", resourceCulture);
            }
        }

        public static string QUERY_SETTINGS_TITLE
        {
            get
            {
                return ResourceManager.GetString("QUERY_SETTINGS_TITLE", resourceCulture);
            }
        }

        public static string REPORTING_AUDIT_STORES
        {
            get
            {
                return ResourceManager.GetString("REPORTING_AUDIT_STORES", resourceCulture);
            }
        }

        public static string REPORTING_DATA_COLLECTION_FREQUENCY
        {
            get
            {
                return ResourceManager.GetString("REPORTING_DATA_COLLECTION_FREQUENCY", resourceCulture);
            }
        }

        public static string REPORTING_DATABASE_DATABASE_NAME
        {
            get
            {
                return ResourceManager.GetString("REPORTING_DATABASE_DATABASE_NAME", resourceCulture);
            }
        }

        public static string REPORTING_DATABASE_SERVER_NAME
        {
            get
            {
                return ResourceManager.GetString("REPORTING_DATABASE_SERVER_NAME", resourceCulture);
            }
        }

        public static string REPORTING_ENGINE_NAME
        {
            get
            {
                return ResourceManager.GetString("REPORTING_ENGINE_NAME", resourceCulture);
            }
        }

        public static string REPORTING_SCHEDULING_DATA_COLLECTION_FREQUENCY
        {
            get
            {
                return ResourceManager.GetString("REPORTING_SCHEDULING_DATA_COLLECTION_FREQUENCY", resourceCulture);
            }
        }

        public static string REPORTING_SCHEDULING_DATA_COLLECTION_SCHEDULE
        {
            get
            {
                return ResourceManager.GetString("REPORTING_SCHEDULING_DATA_COLLECTION_SCHEDULE", resourceCulture);
            }
        }

        public static string REPORTING_SCHEDULING_TITLE
        {
            get
            {
                return ResourceManager.GetString("REPORTING_SCHEDULING_TITLE", resourceCulture);
            }
        }

        public static string RETRIEVING_DATA
        {
            get
            {
                return ResourceManager.GetString("RETRIEVING_DATA", resourceCulture);
            }
        }

        public static string SELECT_SQL_SERVER_SETUP_FILE
        {
            get
            {
                return ResourceManager.GetString("SELECT_SQL_SERVER_SETUP_FILE", resourceCulture);
            }
        }

        public static string SESSION_DATA_INTEGRITY_CHECK_SUCCEEDED
        {
            get
            {
                return ResourceManager.GetString("SESSION_DATA_INTEGRITY_CHECK_SUCCEEDED", resourceCulture);
            }
        }

        public static string SET_ACTIVE_DB_DESC
        {
            get
            {
                return ResourceManager.GetString("SET_ACTIVE_DB_DESC", resourceCulture);
            }
        }

        public static string SHOW_SQL_SCRIPTS_BUTTON
        {
            get
            {
                return ResourceManager.GetString("SHOW_SQL_SCRIPTS_BUTTON", resourceCulture);
            }
        }

        public static string SHOW_SQL_SCRIPTS_OPTION
        {
            get
            {
                return ResourceManager.GetString("SHOW_SQL_SCRIPTS_OPTION", resourceCulture);
            }
        }

        public static string SKIP_OVER_TIME_BETWEEN
        {
            get
            {
                return ResourceManager.GetString("SKIP_OVER_TIME_BETWEEN", resourceCulture);
            }
        }

        public static string STRING_CONSOLE_OPTIONS_WARNING_MESSAGE
        {
            get
            {
                return ResourceManager.GetString("STRING_CONSOLE_OPTIONS_WARNING_MESSAGE", resourceCulture);
            }
        }

        public static string STRING_DATABASE_USERD_BY_ANOTHER_INSTALLATION
        {
            get
            {
                return ResourceManager.GetString("STRING_DATABASE_USERD_BY_ANOTHER_INSTALLATION", resourceCulture);
            }
        }

        public static string STRING_DETECTING_SETTINGS
        {
            get
            {
                return ResourceManager.GetString("STRING_DETECTING_SETTINGS", resourceCulture);
            }
        }

        public static string STRING_EMPTY_LOG_PATH
        {
            get
            {
                return ResourceManager.GetString("STRING_EMPTY_LOG_PATH", resourceCulture);
            }
        }

        public static string STRING_FAIL_TO_RESTART_LOG_SERVICE
        {
            get
            {
                return ResourceManager.GetString("STRING_FAIL_TO_RESTART_LOG_SERVICE", resourceCulture);
            }
        }

        public static string STRING_FOLDER_NOT_EXIST
        {
            get
            {
                return ResourceManager.GetString("STRING_FOLDER_NOT_EXIST", resourceCulture);
            }
        }

        public static string STRING_LOG_SETTING_PAGE
        {
            get
            {
                return ResourceManager.GetString("STRING_LOG_SETTING_PAGE", resourceCulture);
            }
        }

        public static string STRING_NO_PERMISSION_MODIFY_REGISTRY
        {
            get
            {
                return ResourceManager.GetString("STRING_NO_PERMISSION_MODIFY_REGISTRY", resourceCulture);
            }
        }

        public static string STRING_NONE
        {
            get
            {
                return ResourceManager.GetString("STRING_NONE", resourceCulture);
            }
        }

        public static string STRING_NOT_NUMBER
        {
            get
            {
                return ResourceManager.GetString("STRING_NOT_NUMBER", resourceCulture);
            }
        }

        public static string STRING_NUMBER_BETWEEN
        {
            get
            {
                return ResourceManager.GetString("STRING_NUMBER_BETWEEN", resourceCulture);
            }
        }

        public static string STRING_Query_SETTING_PAGE
        {
            get
            {
                return ResourceManager.GetString("STRING_Query_SETTING_PAGE", resourceCulture);
            }
        }

        public static string STRING_SERVICE_OPTIONS_WARNING_MESSAGE
        {
            get
            {
                return ResourceManager.GetString("STRING_SERVICE_OPTIONS_WARNING_MESSAGE", resourceCulture);
            }
        }

        public static string STRING_UPGRADE_DATABASE_NO
        {
            get
            {
                return ResourceManager.GetString("STRING_UPGRADE_DATABASE_NO", resourceCulture);
            }
        }

        public static string STRING_UPGRADE_DATABASE_YES
        {
            get
            {
                return ResourceManager.GetString("STRING_UPGRADE_DATABASE_YES", resourceCulture);
            }
        }

        public static string TRUSTEE_PERMISSION
        {
            get
            {
                return ResourceManager.GetString("TRUSTEE_PERMISSION", resourceCulture);
            }
        }

        public static string USER_CRED_CREATE_DATABASE_DESC
        {
            get
            {
                return ResourceManager.GetString("USER_CRED_CREATE_DATABASE_DESC", resourceCulture);
            }
        }

        public static string USER_CRED_SETUP_DATABASE_DESC
        {
            get
            {
                return ResourceManager.GetString("USER_CRED_SETUP_DATABASE_DESC", resourceCulture);
            }
        }

        public static string USER_CRED_SETUP_V1_DATABASE_DESC
        {
            get
            {
                return ResourceManager.GetString("USER_CRED_SETUP_V1_DATABASE_DESC", resourceCulture);
            }
        }

        public static string WARN_DAYS_LEFT_TO_SETUP_LICENSE_SERVER
        {
            get
            {
                return ResourceManager.GetString("WARN_DAYS_LEFT_TO_SETUP_LICENSE_SERVER", resourceCulture);
            }
        }

        public static string WARN_EXECUTEAS_ACCOUNT_EXISTS_VALIDATION_FAILED
        {
            get
            {
                return ResourceManager.GetString("WARN_EXECUTEAS_ACCOUNT_EXISTS_VALIDATION_FAILED", resourceCulture);
            }
        }

        public static string WARN_EXECUTEAS_ACCOUNT_VALIDATION_FAILED
        {
            get
            {
                return ResourceManager.GetString("WARN_EXECUTEAS_ACCOUNT_VALIDATION_FAILED", resourceCulture);
            }
        }

        public static string WARN_RETIRED_DB_FROM_ANOTHER_AUDIT_STORE
        {
            get
            {
                return ResourceManager.GetString("WARN_RETIRED_DB_FROM_ANOTHER_AUDIT_STORE", resourceCulture);
            }
        }

        public static string WARN_USAGE_BETWEEN_90_AND_100_LICENSE_MARKER_NOT_PRESENT
        {
            get
            {
                return ResourceManager.GetString("WARN_USAGE_BETWEEN_90_AND_100_LICENSE_MARKER_NOT_PRESENT", resourceCulture);
            }
        }

        public static string WARN_USAGE_BETWEEN_90_AND_100_LICENSE_MARKER_PRESENT
        {
            get
            {
                return ResourceManager.GetString("WARN_USAGE_BETWEEN_90_AND_100_LICENSE_MARKER_PRESENT", resourceCulture);
            }
        }

        public static string WARN_USAGE_EXCEEDS_100_LICENSE_MARKER_NOT_PRESENT
        {
            get
            {
                return ResourceManager.GetString("WARN_USAGE_EXCEEDS_100_LICENSE_MARKER_NOT_PRESENT", resourceCulture);
            }
        }

        public static string WARN_USAGE_EXCEEDS_100_LICENSE_MARKER_PRESENT
        {
            get
            {
                return ResourceManager.GetString("WARN_USAGE_EXCEEDS_100_LICENSE_MARKER_PRESENT", resourceCulture);
            }
        }

        public static string WIZARD_AUDIT_STORE_DB_TITLE
        {
            get
            {
                return ResourceManager.GetString("WIZARD_AUDIT_STORE_DB_TITLE", resourceCulture);
            }
        }

        public static string WIZARD_MGNT_DB_TITLE
        {
            get
            {
                return ResourceManager.GetString("WIZARD_MGNT_DB_TITLE", resourceCulture);
            }
        }

        public static string WIZARD_PROGRESS_TITLE
        {
            get
            {
                return ResourceManager.GetString("WIZARD_PROGRESS_TITLE", resourceCulture);
            }
        }

        public static string WIZARD_REPORTING_DB_TITLE
        {
            get
            {
                return ResourceManager.GetString("WIZARD_REPORTING_DB_TITLE", resourceCulture);
            }
        }

        public static string WIZARD_REPORTING_PROGRESS
        {
            get
            {
                return ResourceManager.GetString("WIZARD_REPORTING_PROGRESS", resourceCulture);
            }
        }

        public static string WIZARD_REPORTING_PROGRESS_FINAL
        {
            get
            {
                return ResourceManager.GetString("WIZARD_REPORTING_PROGRESS_FINAL", resourceCulture);
            }
        }

        public static string WIZARD_REPORTING_SELECT_AUDIT_STORES
        {
            get
            {
                return ResourceManager.GetString("WIZARD_REPORTING_SELECT_AUDIT_STORES", resourceCulture);
            }
        }

        public static string WIZARD_REPORTING_SELECT_SCHEDULE
        {
            get
            {
                return ResourceManager.GetString("WIZARD_REPORTING_SELECT_SCHEDULE", resourceCulture);
            }
        }

        public static string WIZARD_SUMMARY_ADDITIONAL_CONNECTION_PARAMETERS
        {
            get
            {
                return ResourceManager.GetString("WIZARD_SUMMARY_ADDITIONAL_CONNECTION_PARAMETERS", resourceCulture);
            }
        }

        public static string WIZARD_SUMMARY_DATA_INTEGRITY_CHECK_ENABLED
        {
            get
            {
                return ResourceManager.GetString("WIZARD_SUMMARY_DATA_INTEGRITY_CHECK_ENABLED", resourceCulture);
            }
        }

        public static string WIZARD_SUMMARY_DB_SERVICE_ACCOUNT
        {
            get
            {
                return ResourceManager.GetString("WIZARD_SUMMARY_DB_SERVICE_ACCOUNT", resourceCulture);
            }
        }

        public static string WIZARD_SUMMARY_DESC
        {
            get
            {
                return ResourceManager.GetString("WIZARD_SUMMARY_DESC", resourceCulture);
            }
        }

        public static string WIZARD_SUMMARY_TITLE
        {
            get
            {
                return ResourceManager.GetString("WIZARD_SUMMARY_TITLE", resourceCulture);
            }
        }

        public static System.Drawing.Bitmap WizardWelcomePageBannerBitmap
        {
            get
            {
                object obj = ResourceManager.GetObject("WizardWelcomePageBannerBitmap", resourceCulture);
                return ((System.Drawing.Bitmap)obj);
            }
        }
    }
}
