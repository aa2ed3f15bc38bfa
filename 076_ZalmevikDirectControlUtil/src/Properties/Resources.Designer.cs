using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Zalmevik.DirectControl.Util.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Zalmevik.DirectControl.Util.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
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

        internal static string CannotWriteOnReadOnlyDc
        {
            get { return ResourceManager.GetString("CannotWriteOnReadOnlyDc", resourceCulture); }
        }

        internal static string DefaultConnectionString
        {
            get { return ResourceManager.GetString("DefaultConnectionString", resourceCulture); }
        }

        internal static string DefaultFilePath
        {
            get { return ResourceManager.GetString("DefaultFilePath", resourceCulture); }
        }

        internal static string DefaultTable
        {
            get { return ResourceManager.GetString("DefaultTable", resourceCulture); }
        }

        internal static string DefaultXMLString
        {
            get { return ResourceManager.GetString("DefaultXMLString", resourceCulture); }
        }

        internal static string ERROR_CANONICAL_NAME_TRANSLATION
        {
            get { return ResourceManager.GetString("ERROR_CANONICAL_NAME_TRANSLATION", resourceCulture); }
        }

        internal static string ERROR_CREATE_DATABASE
        {
            get { return ResourceManager.GetString("ERROR_CREATE_DATABASE", resourceCulture); }
        }

        internal static string ERROR_DELEGATION_LOAD_TASK_MSG
        {
            get { return ResourceManager.GetString("ERROR_DELEGATION_LOAD_TASK_MSG", resourceCulture); }
        }

        internal static string ERROR_DS_GET_WELLKNONW_PRINCIPAL
        {
            get { return ResourceManager.GetString("ERROR_DS_GET_WELLKNONW_PRINCIPAL", resourceCulture); }
        }

        internal static string ERROR_DS_NO_ADMIN_PRIV
        {
            get { return ResourceManager.GetString("ERROR_DS_NO_ADMIN_PRIV", resourceCulture); }
        }

        internal static string ERROR_DS_REFERRAL
        {
            get { return ResourceManager.GetString("ERROR_DS_REFERRAL", resourceCulture); }
        }

        internal static string ERROR_DS_RESET_COMPUTER_ADMIN_PRIV
        {
            get { return ResourceManager.GetString("ERROR_DS_RESET_COMPUTER_ADMIN_PRIV", resourceCulture); }
        }

        internal static string ERROR_DS_RESET_COMPUTER_FAIL
        {
            get { return ResourceManager.GetString("ERROR_DS_RESET_COMPUTER_FAIL", resourceCulture); }
        }

        internal static string ERROR_DS_SERVER_DOWN
        {
            get { return ResourceManager.GetString("ERROR_DS_SERVER_DOWN", resourceCulture); }
        }

        internal static string ERROR_EMPTY_LOG_FILE_PATH
        {
            get { return ResourceManager.GetString("ERROR_EMPTY_LOG_FILE_PATH", resourceCulture); }
        }

        internal static string ERROR_INCORRECT_COLUMN_TYPE
        {
            get { return ResourceManager.GetString("ERROR_INCORRECT_COLUMN_TYPE", resourceCulture); }
        }

        internal static string ERROR_LOGON_FAILURE
        {
            get { return ResourceManager.GetString("ERROR_LOGON_FAILURE", resourceCulture); }
        }

        internal static string ERROR_MEMBER_ALREADY_EXISTS
        {
            get { return ResourceManager.GetString("ERROR_MEMBER_ALREADY_EXISTS", resourceCulture); }
        }

        internal static string ERROR_MISSING_COLUMN
        {
            get { return ResourceManager.GetString("ERROR_MISSING_COLUMN", resourceCulture); }
        }

        internal static string ERROR_MISSING_DATABASE
        {
            get { return ResourceManager.GetString("ERROR_MISSING_DATABASE", resourceCulture); }
        }

        internal static string ERROR_MISSING_FULL_TEXT_CATALOG
        {
            get { return ResourceManager.GetString("ERROR_MISSING_FULL_TEXT_CATALOG", resourceCulture); }
        }

        internal static string ERROR_MISSING_FULL_TEXT_INDEX
        {
            get { return ResourceManager.GetString("ERROR_MISSING_FULL_TEXT_INDEX", resourceCulture); }
        }

        internal static string ERROR_MISSING_FULL_TEXT_INDEXED_COLUMN
        {
            get { return ResourceManager.GetString("ERROR_MISSING_FULL_TEXT_INDEXED_COLUMN", resourceCulture); }
        }

        internal static string ERROR_MISSING_PRIMARY_KEY
        {
            get { return ResourceManager.GetString("ERROR_MISSING_PRIMARY_KEY", resourceCulture); }
        }

        internal static string ERROR_MISSING_PRIMARY_KEY_COLUMN
        {
            get { return ResourceManager.GetString("ERROR_MISSING_PRIMARY_KEY_COLUMN", resourceCulture); }
        }

        internal static string ERROR_MISSING_TABLE
        {
            get { return ResourceManager.GetString("ERROR_MISSING_TABLE", resourceCulture); }
        }

        internal static string ERROR_NO_SUCH_DOMAIN
        {
            get { return ResourceManager.GetString("ERROR_NO_SUCH_DOMAIN", resourceCulture); }
        }

        internal static string ERROR_NOT_IMPLEMENTED_EXCEPTION
        {
            get { return ResourceManager.GetString("ERROR_NOT_IMPLEMENTED_EXCEPTION", resourceCulture); }
        }

        internal static string ERROR_SQLSERVER_CONNECT_FAILURE
        {
            get { return ResourceManager.GetString("ERROR_SQLSERVER_CONNECT_FAILURE", resourceCulture); }
        }

        internal static string FAILED_ENABLE_USER
        {
            get { return ResourceManager.GetString("FAILED_ENABLE_USER", resourceCulture); }
        }

        internal static string INVALID_DIRECTORY_PATH_NAME
        {
            get { return ResourceManager.GetString("INVALID_DIRECTORY_PATH_NAME", resourceCulture); }
        }

        internal static string STRING_AS_ERROR_OCCURRED
        {
            get { return ResourceManager.GetString("STRING_AS_ERROR_OCCURRED", resourceCulture); }
        }

        internal static string STRING_CONNECT_TO
        {
            get { return ResourceManager.GetString("STRING_CONNECT_TO", resourceCulture); }
        }

        internal static string STRING_CONNECTING_TO
        {
            get { return ResourceManager.GetString("STRING_CONNECTING_TO", resourceCulture); }
        }

        internal static string UNKNOWN_THREAD_ERROR
        {
            get { return ResourceManager.GetString("UNKNOWN_THREAD_ERROR", resourceCulture); }
        }
    }
}
