using System;
using System.IO;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.Util
{
	/// <summary>
	///  Calling Help.ShowHelp raise Zalmevik help dialog
	/// </summary>
	public class Help
	{
		/// <summary>
		/// The private constructor blocks instances, since every member is static.
		/// </summary>
		private Help() { }
        /// <summary>
        /// The full path of the compiled help file, or null when the install path is unknown.
        /// </summary>
        public static string HelpPath
        {
            get
            {
                // The lookup runs once; after that the cached value answers every call, so a later
                // change to Paths.InstallPath is not picked up.
                if ( m_helpPath == null ) {
                    // String.Empty marks "looked up, nothing found", so a missing install path is
                    // not retried. Null means "not yet looked up".
                    m_helpPath = String.Empty;
                    // With no install path the result stays empty and the property returns null,
                    // which turns the help calls into no-ops.
                    if ( Paths.InstallPath != null ) {
                        // HELP_PATH is relative, so the help file is always taken from the doc
                        // folder under the install path.
                        m_helpPath = Path.Combine( Paths.InstallPath, HELP_PATH );
                    }
                }
                // Callers only ever see null or a full path, never an empty string. The ShowHelp
                // overloads test only for null.
                return m_helpPath == String.Empty ? null : m_helpPath;
            }
        }

        /// <summary>
        ///  Display helps using default help file (zalmevikdc.chm)
        /// </summary>
        /// <param name="parent">The control calling ShowHelp. Used for event</param>
		public static void ShowHelp( Control parent )
        {
            // Without an install path this does nothing, so a help request shows no error.
            if ( HelpPath != null ) {
                // The parent control owns the help window that WinForms opens.
                System.Windows.Forms.Help.ShowHelp( parent, HelpPath );
            }
        }

        /// <summary>
        /// Display Admin Guide using default file type (.pdf)
        /// </summary>
        public static void ShowAdminGuide()
        {
            // Only Win32Exception is caught. Any other exception from Process.Start reaches the
            // caller.
            try {
                // Without an install path nothing is launched and no message appears.
                if ( Paths.InstallPath != null ) {
                    // The PDF is opened through the shell by its file association, so the program
                    // that opens it is whatever Windows has registered for the file type.
                    Process.Start( new ProcessStartInfo( Path.Combine( Paths.InstallPath, ADMIN_GUIDE_NAME ) ) );
                }
            } catch ( Win32Exception ex ) {
                // The full exception is traced before the user message, so the details survive
                // even though the dialog shows a short text.
                Trace.Warning( ex.ToString() );
                // ERROR_NO_ASSOCIATION is the Win32 error that Process.Start reports when no
                // application is registered for the file's type. Here that means no PDF reader.
                if ( ex.NativeErrorCode == ERROR_NO_ASSOCIATION ) {
                    // This is a friendlier text for the most likely failure when opening a PDF.
                    MessageBox.ShowError( "Cannot open this file because there is no available PDF reader." );
                } else {
                    // Any other Win32 failure, such as a missing file, shows the system message as
                    // it is.
                    MessageBox.ShowError( ex.Message );
                }
            }
        }

        /// <summary>
        /// Display Quick Start document
        /// </summary>
        public static void ShowQuickStart()
        {
            // This does the same as ShowAdminGuide, but for the quick start file. Changes to the
            // error handling should be made in both methods.
            try
            {
                // Without an install path nothing is launched and no message appears.
                if (Paths.InstallPath != null)
                {
                    // The file is opened by shell association, so the PDF reader in use is
                    // whichever one Windows has registered.
                    Process.Start(new ProcessStartInfo(Path.Combine(Paths.InstallPath, QUICK_START)));
                }
            }
            catch (Win32Exception ex)
            {
                // The exception is traced before the user sees a message.
                Trace.Warning(ex.ToString());
                // This checks for the same no-association error as ShowAdminGuide.
                if (ex.NativeErrorCode == ERROR_NO_ASSOCIATION)
                {
                    // This message names a PDF reader because QUICK_START points to a PDF. If the
                    // file type changes, the text must change too.
                    MessageBox.ShowError("Cannot open this file because there is no available PDF reader.");
                }
                else
                {
                    // Other Win32 failures show the system message text.
                    MessageBox.ShowError(ex.Message);
                }
            }
        }
 
        /// <summary>
        /// Display per context helps using default help file
        /// </summary>
        /// <param name="parent">The control calling ShowContextHelp. Used for event</param>
        /// <param name="keyword">The html to locate in help file.</param>
		public static void ShowHelp( Control parent, string keyword )
        { 
            // The same null guard as the first overload, so a missing install path leaves the
            // keyword request with no effect.
            if ( HelpPath != null ) {
                // The keyword is passed to the help file as a topic lookup. Whether it matches a
                // topic is decided by the help viewer, not here.
                System.Windows.Forms.Help.ShowHelp( parent, HelpPath, keyword );
            }
        }

        /// <summary>
        /// Display per context helps.
        /// </summary>
        /// <param name="parent">The control calling ShowContextHelp. Used for event</param>
        /// <param name="path">The html to locate in help file.</param>
        /// <param name="page">The page/keyword in html to display.</param>
		public static void ShowHelp( Control parent, string path, string page )
        {
            // The path is made from the caller's path rather than HelpPath, so this overload can
            // open a help file other than the default one.
            string helpPath = GetHelpFullPath( path );
            // GetHelpFullPath returns an empty string, not null, on failure, so the test has to
            // check for empty as well.
            if ( ! string.IsNullOrEmpty(helpPath) ) {
                // The page names the topic inside that file, usually one of the constants below.
                System.Windows.Forms.Help.ShowHelp( parent, helpPath, page );
            }
        }

        /// <summary>
        /// Get help source file full path.
        /// </summary>
        /// <param name="path">The html to locate in help file.</param>
        public static string GetHelpFullPath( string path )
        {
            // An empty string, not null, is the "no path" result. ShowHelp with three arguments
            // relies on this.
            string helpPath = string.Empty;
            // Both parts must be non-empty. If either is null or empty the result is empty, and
            // Path.Combine never sees a null argument.
            if ( ! string.IsNullOrEmpty(Paths.InstallPath) && ! string.IsNullOrEmpty(path) ) {
                // If path is already rooted, Path.Combine returns it unchanged and the install
                // path is ignored.
                helpPath = Path.Combine( Paths.InstallPath, path );
            }
            // The result is not checked for existence on disk. A missing file only shows up when
            // the help viewer opens it.
            return helpPath;
        }

        /// <summary>
        /// This path is relative to the install path. HelpPath combines the two.
        /// </summary>
        private const string HELP_PATH       = @"doc\zalmevikdc.chm";
        /// <summary>
        /// This path is relative to the install path. It is opened by shell association in
        /// ShowAdminGuide.
        /// </summary>
        private const string ADMIN_GUIDE_NAME = @"doc\AdminGuide.pdf";
        /// <summary>
        /// This path is relative to the install path. It is opened by shell association in
        /// ShowQuickStart.
        /// </summary>
        private const string QUICK_START     = @"doc\QuickStart.pdf";
        /// <summary>
        /// This is the Win32 error code that the two PDF methods compare against NativeErrorCode.
        /// </summary>
        private const int ERROR_NO_ASSOCIATION = 1155;


        /// <summary>
        /// Lazily filled by HelpPath. It holds null before the first lookup and String.Empty when
        /// the install path was missing.
        /// </summary>
        private static string m_helpPath;

        /// <summary>
        /// Use for connect other forest dialog 
        /// </summary>
        public const string CONNECT_FOREST = @"ADM_D_Connect_to_a_different_forest.html";
        
        /// <summary>
        /// Use for manage zone dialog
        /// </summary>
        public const string ZONES               = @"adm_Managing_zones.html";
        /// <summary>
        /// Use for Understand zone
        /// </summary>
        public const string ZONES_UNDERSTAND    = @"Understanding_zones.html";
        /// <summary>
        /// Use for create new zone
        /// </summary>
        public const string ZONES_CREATE        = @"adm_Creating_new_zones.html";
        /// <summary>
        /// Use for zone property general page
        /// </summary>
        public const string ZONE_PROPERTY_GENERAL    = @"ADM_T_ZoneProperties_General.html";
        /// <summary>
        /// Use for zone property general for SFU page
        /// </summary>
        public const string ZONE_PROPERTY_GENERAL_SFU = @"ADM_T_ZoneProperties_General_SFU.html";
        /// <summary>
        /// Use for zone property UID page
        /// </summary>
        public const string ZONE_PROPERTY_UID        = @"ADM_T_ZoneProperties_UID.html";
        /// <summary>
        /// Use for zone property GID page
        /// </summary>
        public const string ZONE_PROPERTY_GID        = @"ADM_T_ZoneProperties_GID.html";
        /// <summary>
        /// Use for zone property pending data storage page
        /// </summary>
        public const string ZONE_PROPERTY_PENDINGDATASTORAGE        = @"ADM_T_ZoneProperties_PendingDataStorage.html";
        /// <summary>
        /// Use for zone property default value page
        /// </summary>
        public const string ZONE_PROPERTY_DEFAULTVALUE        = @"ADM_T_ZoneProperties_DefaultValue.html";
        /// <summary>
        /// Use for auto zone dialog
        /// </summary>
        public const string AUTO_ZONE           = @"adm_Managing_autozone.html";
        /// <summary>
        /// Use for computer dialog
        /// </summary>
        public const string COMPUTERS           = @"adm_Managing_computers.html";
        /// <summary>
        /// Use for computer property
        /// </summary>
        public const string COMPUTER_PROPERTY   = @"ADM_T_ComputerProperties_ZalmevikProfile.html";
        /// <summary>
        /// Use for user dialog
        /// </summary>
        public const string USERS               = @"adm_ManagingUsers.html";
        /// <summary>
        /// Use for user property dialog
        /// </summary>
        public const string USER_PROPERTY       = @"ADM_D_Set_Unix_User_Profile.html";
        /// <summary>
        /// Use for group dialog
        /// </summary>
        public const string GROUPS              = @"adm_ManagingUsers.html";
        /// <summary>
        /// Use for group property dialog
        /// </summary>
        public const string GROUP_PROPERTY      = @"ADM_D_Set_Unix_Group_Profile.html";
        /// <summary>
        /// Use for license dialog
        /// </summary>
        public const string LICENSES            = @"ADM_Managing_licenses.html";
        /// <summary>
        /// Use for license summary dialog
        /// </summary>
        public const string LICENSE_SUMMARY     = @"ADM_T_License_Summary.html";
        /// <summary>
        /// Use for license update dialog
        /// </summary>
        public const string LICENSE_UPDATE      = @"ADM_T_License_Update.html";
        /// <summary>
        /// Use for analyze forest
        /// </summary>
        public const string ANALYSE             = @"adm_Analyzing_the_forest.html";

        // ------ Wizard New Zone help setting ------

        /// <summary>
        /// Use for new zone wizard general page
        /// </summary>
        public const string WIZARD_NEW_ZONE_GENERAL         = @"ADM_W_Create_new_zone_Name.html";
        /// <summary>
        /// Use for select zone type page
        /// </summary>
        public const string WIZARD_NEW_ZONE_TYPE            = @"ADM_W_Create_new_zone_SFU.html";
        /// <summary>
        /// Use for 3.x compatibility page
        /// </summary>
        public const string WIZARD_NEW_ZONE_COMPATIBILITY   = @"ADM_W_Create_new_zone_3x_compatibility.html";
        /// <summary>
        /// Use for DefaultValueZone page
        /// </summary>
        public const string WIZARD_NEW_ZONE_DEFAULT_VALUE_ZONE   = @"ADM_W_Create_new_zone_existing_profiles.html";
        /// <summary>
        /// Use for UID page
        /// </summary>
        public const string WIZARD_NEW_ZONE_UID             = @"ADM_W_Create_new_zone_UID.html";
        /// <summary>
        /// Use for GID page
        /// </summary>
        public const string WIZARD_NEW_ZONE_GID             = @"ADM_W_Create_new_zone_GID.html";
        /// <summary>
        /// Use for home page
        /// </summary>
        public const string WIZARD_NEW_ZONE_HOME            = @"ADM_W_Create_new_zone_Home.html";
        /// <summary>
        /// Use for shell page
        /// </summary>
        public const string WIZARD_NEW_ZONE_SHELL           = @"ADM_W_Create_new_zone_Shell.html";
        /// <summary>
        /// Use for primary group page
        /// </summary>
        public const string WIZARD_NEW_ZONE_PRIMARY_GROUP   = @"ADM_W_Create_new_zone_PrimaryGroup.html";
        /// <summary>
        /// Use for select AD Group page
        /// </summary>
        public const string WIZARD_NEW_ZONE_SELECT_AD_GROUP   = @"ADM_W_Create_new_zone_Select_AD_Group.html";
        /// <summary>
        /// Use for finish page of new zone wizard
        /// </summary>
        public const string WIZARD_NEW_ZONE_FINISH          = @"ADM_W_Create_new_zone_Finish.html";
        /// <summary>
        /// Use for agentless support page of new zone wizard
        /// </summary>
        public const string WIZARD_NEW_ZONE_AGENTLESS_SUPPORT          = @"ADM_W_Create_new_zone_Specify_Agentless_Suport_Info.html";

        // ------ Wizard Import help setting ------
        /// <summary>
        /// Use for wizard import from UIDGIDFile
        /// </summary>
        public const string IMPORTS = @"adm_users_importing_information.html";
        /// <summary>
        /// Use for Report page
        /// </summary>
        public const string REPORTS             = @"adm_Run_reports.html";
        /// <summary>
        /// Use for report viewer page
        /// </summary>
        public const string REPORT_VIEWER       = @"adm_Report_Viewer.html";
        /// <summary>
        /// Use for find dialog
        /// </summary>
        public const string FIND_OBJECT         = @"ADM_D_FindObject.html";

        // ------ Wizard Setup help setting ------
        /// <summary>
        /// Use for welcome page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_WELCOME     = @"ADM_W_Setup_Welcome.html";
        /// <summary>
        /// Use for user credentials page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_USER_CREDENTIALS    = @"ADM_W_Setup_UserCredentials.html";
        /// <summary>
        /// Use for license container page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_LICENSE_CONTAINER    = @"ADM_W_Setup_LicenseContainer.html";
        /// <summary>
        /// Use for license key page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_LICENSE_KEYS    = @"ADM_W_Setup_LicenseKeys.html";
        /// <summary>
        /// Use for accept permission page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_LICENSE_ACCEPT_PERMISSIONS    = @"ADM_W_Setup_AcceptPermissions.html";
        /// <summary>
        /// Use for zone container page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_ZONE_CONTAINER    = @"ADM_W_Setup_ZoneContainer.html";
        /// <summary>
        /// Use for zone container page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_CHANGE_ZONE_CONTAINER    = @"ADM_W_Setup_Change_ZoneContainer.html";
        /// <summary>
        /// Use for zone location page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_ZONE_LOCATION    = @"ADM_W_Setup_ZoneLocation.html";
        /// <summary>
        /// Use for default zone page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_DEFAULT_ZONE   = @"ADM_W_Setup_defaultZone.html";
        /// <summary>
        /// Use for default value zone page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_DEFAULT_ZONE_DEFAULT_VALUE_ZONE   = @"ADM_W_Setup_ExistingProfilesZone.html";
        /// <summary>
        /// Use for default location page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_DEFAULT_LOCATION = @"ADM_W_Setup_defaultLocation.html";
        /// <summary>
        /// Use for convert old AD schema zone to high zone
        /// </summary>
        public const string WIZARD_SETUP_CONVERT_ZONES = @"ADM_W_Setup_Convert_Zones.html";
        /// <summary>
        /// Use for convert old AD schema zone to high zone
        /// </summary>
        public const string WIZARD_SETUP_SELECT_ZONES_TO_CONVERT = @"ADM_W_Setup_Select_Zones_to_Convert.html";
        /// <summary>
        /// Use for private container page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_PRIVATE_CONTAINER    = @"ADM_W_Setup_PrivateContainer.html";
        /// <summary>
        /// Use for private location page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_PRIVATE_LOCATION   = @"ADM_W_Setup_PrivateLocation.html";
        /// <summary>
        /// Use for  Notification Handler page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_ZALMEVIK_PROFILE    = @"ADM_W_Setup_NotificationHandler.html"; 
        /// <summary>
        /// Use for delegation permission of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_DELEGATION_PERMISSION   = @"ADM_W_Setup_Delegate_Permission.html";
        /// <summary>
        /// Use for summary page of setup wizard
        /// </summary>
        public const string WIZARD_SETUP_SUMMARY    = @"ADM_W_Setup_Summary.html";



        // --------- Delegate out Wizard ---------
        
        /// <summary>
        /// Use for welcome page of delegate permission wizard
        /// </summary>
        public const string WIZARD_DELEGATE_ZONE_CONTROL_WELCOME  = @"ADM_W_Delegate_Zone_Control_Welcome.html";
        /// <summary>
        /// Use for users page of delegate permission wizard
        /// </summary>
        public const string WIZARD_DELEGATE_ZONE_CONTROL_USERS  = @"ADM_W_Delegate_Zone_Control_Users.html";
        /// <summary>
        /// Use for tasks page of delegate permission wizard
        /// </summary>
        public const string WIZARD_DELEGATE_ZONE_CONTROL_TASKS  = @"ADM_W_Delegate_Zone_Control_Tasks.html";
        /// <summary>
        /// Use for finish page of delegate permission wizard
        /// </summary>
        public const string WIZARD_DELEGATE_ZONE_CONTROL_FINISH  = @"ADM_W_Delegate_Zone_Control_Finish.html";

        // --------- Import from UIDGID file wizard ---------
        /// <summary>
        /// Use for Unix source page of import from UIDGID file wizard
        /// </summary>
        public const string WIZARD_IMPORT_UNIX_SOURCE  = @"ADM_W_Import_Unix_Source.html";
        /// <summary>
        /// Use for objects page of import from UIDGID file wizard
        /// </summary>
        public const string WIZARD_IMPORT_OBJECTS  = @"ADM_W_Import_Objects.html";
        /// <summary>
        /// Use for finish page of import from UIDGID file wizard
        /// </summary>
        public const string WIZARD_IMPORT_FINISH  = @"ADM_W_Import_Finish.html";
        /// <summary>
        /// Use for destination page of import from UIDGID file wizard
        /// </summary>
        public const string WIZARD_IMPORT_DESTINATION  = @"ADM_W_Import_Destination.html";

        // --------- Import NIS map wizard ---------
        /// <summary>
        /// Use for NIS map definition page of import NIS map file wizard
        /// </summary>
        public const string WIZARD_IMPORT_NIS_MAP_SOURCE  = @"ADM_W_Import_NIS_Map_Source.html";
        /// <summary>
        /// Use for auto updated page of import NIS map file wizard
        /// </summary>
        public const string WIZARD_IMPORT_NIS_FILE_DEFINITION = @"ADM_W_Import_NIS_File_Definition.html";
        /// <summary>
        /// Use for finish page of import NIS map file wizard
        /// </summary>
        public const string WIZARD_IMPORT_NIS_FINISH  = @"ADM_W_Import_NIS_Finish.html";

        /// <summary>
        /// Use for add NIS map dialog
        /// </summary>
        public const string ADD_NIS_MAP                   = @"ADM_D_Add_NIS_map.html";

        /// <summary>
        /// Use for add NIS extensions dialog
        /// </summary>
        public const string ADM_M_NIS_EXTENSION           = @"ADM_M_NIS_Extensions_Help.html";

        /// <summary>
        /// Use for new NIS object dialog (AutoMaster)
        /// </summary>
        public const string ADM_D_NIS_NEW_AUTOMASTER      = @"ADM_D_NIS_New_AutoMaster.html";

        /// <summary>
        /// Use for new NIS object dialog (AutoMount)
        /// </summary>
        public const string ADM_D_NIS_NEW_AUTOMOUNT       = @"ADM_D_NIS_New_AutoMount.html";

        /// <summary>
        /// Use for new NIS object dialog (Generic)
        /// </summary>
        public const string ADM_D_NIS_NEW_GENERIC         = @"ADM_D_NIS_New_Generic.html";

        /// <summary>
        /// Use for new NIS object dialog (Alias)
        /// </summary>
        public const string ADM_D_NIS_NEW_ALIAS           = @"ADM_D_NIS_New_Alias.html";

        /// <summary>
        /// Use for new NIS object dialog (AuthAttr)
        /// </summary>
        public const string ADM_D_NIS_NEW_AUTHATTR        = @"ADM_D_NIS_New_AuthAttr.html";

        /// <summary>
        /// Use for new NIS object dialog (AuUser)
        /// </summary>
        public const string ADM_D_NIS_NEW_AUUSER          = @"ADM_D_NIS_New_AuUser.html";

        /// <summary>
        /// Use for new NIS object dialog (Bootparams)
        /// </summary>
        public const string ADM_D_NIS_NEW_BOOTPARAMS      = @"ADM_D_NIS_New_Bootparams.html";

        /// <summary>
        /// Use for new NIS object dialog (Ether)
        /// </summary>
        public const string ADM_D_NIS_NEW_ETHER           = @"ADM_D_NIS_New_Ether.html";

        /// <summary>
        /// Use for new NIS object dialog (ExecAttr)
        /// </summary>
        public const string ADM_D_NIS_NEW_EXECATTR        = @"ADM_D_NIS_New_ExecAttr.html";

        /// <summary>
        /// Use for new NIS object dialog (Host)
        /// </summary>
        public const string ADM_D_NIS_NEW_HOST            = @"ADM_D_NIS_New_Host.html";

        /// <summary>
        /// Use for new NIS object dialog (Netmask)
        /// </summary>
        public const string ADM_D_NIS_NEW_NETMASK         = @"ADM_D_NIS_New_Netmask.html";

        /// <summary>
        /// Use for new NIS object dialog (Network)
        /// </summary>
        public const string ADM_D_NIS_NEW_NETWORK         = @"ADM_D_NIS_New_Network.html";

        /// <summary>
        /// Use for new NIS object dialog (Printer)
        /// </summary>
        public const string ADM_D_NIS_NEW_PRINTER         = @"ADM_D_NIS_New_Printer.html";

        /// <summary>
        /// Use for new NIS object dialog (ProfAttr)
        /// </summary>
        public const string ADM_D_NIS_NEW_PROFATTR        = @"ADM_D_NIS_New_ProfAttr.html";

        /// <summary>
        /// Use for new NIS object dialog (Project)
        /// </summary>
        public const string ADM_D_NIS_NEW_PROJECT         = @"ADM_D_NIS_New_Project.html";

        /// <summary>
        /// Use for new NIS object dialog (Protocol)
        /// </summary>
        public const string ADM_D_NIS_NEW_PROTOCOL        = @"ADM_D_NIS_New_Protocol.html";

        /// <summary>
        /// Use for new NIS object dialog (Rpc)
        /// </summary>
        public const string ADM_D_NIS_NEW_RPC             = @"ADM_D_NIS_New_Rpc.html";

        /// <summary>
        /// Use for new NIS object dialog (Service)
        /// </summary>
        public const string ADM_D_NIS_NEW_SERVICE         = @"ADM_D_NIS_New_Service.html";

        /// <summary>
        /// Use for new NIS object dialog (UserAttr)
        /// </summary>
        public const string ADM_D_NIS_NEW_USERATTR        = @"ADM_D_NIS_New_UserAttr.html";

        /// <summary>
        /// Use for map entries for current NIS Map (AutoMaster)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_AUTOMASTER = @"ADM_D_NIS_MapEntry_AutoMaster.html";

        /// <summary>
        /// Use for map entries for current NIS Map (AutoMount)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_AUTOMOUNT  = @"ADM_D_NIS_MapEntry_AutoMount.html";

        /// <summary>
        /// Use for options for current NIS Map
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_OPTIONS    = @"ADM_D_NIS_MapEntry_Options.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Generic)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_GENERIC   = @"ADM_D_NIS_MapEntry_Generic.html";

        /// <summary>
        /// Use for new Entry dialog for netgroup
        /// </summary>
        public const string ADM_D_NEW_NETGROUP_ENTRY          = @"ADM_D_New_Netgroup_Entry.html";

        /// <summary>
        /// Use for add netgroup dialog
        /// </summary>
        public const string ADM_D_NIS_NETGROUP_ADDNETGROUP = @"ADM_D_NIS_Netgroup_AddNetgroup.html";

        /// <summary>
        /// Use for add netgroup entry dialog
        /// </summary>
        public const string ADM_D_NIS_NETGROUP_ADDENTRY   = @"ADM_D_NIS_Netgroup_AddEntry.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Alias)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_ALIAS      = @"ADM_D_NIS_MapEntry_Alias.html";

        /// <summary>
        /// Use for map entries for current NIS Map (AuthAttr)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_AUTHATTR   = @"ADM_D_NIS_MapEntry_AuthAttr.html";

        /// <summary>
        /// Use for map entries for current NIS Map (AuUser)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_AUUSER     = @"ADM_D_NIS_MapEntry_AuUser.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Bootparams)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_BOOTPARAMS = @"ADM_D_NIS_MapEntry_Bootparams.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Ether)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_ETHER      = @"ADM_D_NIS_MapEntry_Ether.html";

        /// <summary>
        /// Use for map entries for current NIS Map (ExecAttr)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_EXECATTR   = @"ADM_D_NIS_MapEntry_ExecAttr.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Host)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_HOST       = @"ADM_D_NIS_MapEntry_Host.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Netmask)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_NETMASK    = @"ADM_D_NIS_MapEntry_Netmask.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Network)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_NETWORK    = @"ADM_D_NIS_MapEntry_Network.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Printer)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_PRINTER    = @"ADM_D_NIS_MapEntry_Printer.html";

        /// <summary>
        /// Use for map entries for current NIS Map (ProfAttr)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_PROFATTR   = @"ADM_D_NIS_MapEntry_ProfAttr.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Project)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_PROJECT    = @"ADM_D_NIS_MapEntry_Project.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Protocol)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_PROTOCOL   = @"ADM_D_NIS_MapEntry_Protocol.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Rpc)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_RPC        = @"ADM_D_NIS_MapEntry_Rpc.html";

        /// <summary>
        /// Use for map entries for current NIS Map (Service)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_SERVICE    = @"ADM_D_NIS_MapEntry_Service.html";

        /// <summary>
        /// Use for map entries for current NIS Map (UserAttr)
        /// </summary>
        public const string ADM_D_NIS_MAPENTRY_USERATTR   = @"ADM_D_NIS_MapEntry_UserAttr.html";

        // --------- Analyze AD help ---------
        /// <summary>
        /// Use for Analyze AD wizard welcome page
        /// </summary>
        public const string WIZARD_ANALYZE_AD_WELCOME      = @"ADM_W_Analyze_Welcome.html";
        /// <summary>
        /// Use for Analyze AD wizard preferences page
        /// </summary>
        public const string WIZARD_ANALYZE_AD_SELECT       = @"ADM_W_AnalyzeAD_Select.html";
        /// <summary>
        /// Use for Analyze AD wizard finish page
        /// </summary>
        public const string WIZARD_ANALYZE_AD_FINISH      = @"ADM_W_AnalyzeAD_Finish.html";
        /// <summary>
        /// User for Analyze AD wizard summary result page
        /// </summary>
        public const string WIZARD_ANALYZE_AD_SUMMARY     = @"ADM_W_AnalyzeAD_Summary.html";
 
        // --------- Pending Objects help ---------
        /// <summary>
        /// Use for Pending objects wizard
        /// </summary>
        public const string WIZARD_PENDING_SELECT_EXISTING_GROUP  = @"ADM_W_Pending_Select_Existing_Group.html";
        /// <summary>
        /// These are help topic page names for the pending group pages. Like the constants above,
        /// they are passed as the keyword or page to ShowHelp.
        /// </summary>
        public const string WIZARD_PENDING_ENABLE_GROUP_FINISH    = @"ADM_W_Pending_Enable_Group_Finish.html";
        public const string WIZARD_PENDING_CREATE_NEW_GROUP      = @"ADM_W_Pending_Create_New_Group.html";
        public const string WIZARD_PENDING_CREATE_NEW_GROUP_FINISH = @"ADM_W_Pending_Create_New_Group_Finish.html";

        /// <summary>
        /// These are help topic page names for the pending user pages. A page name must match a
        /// topic in the help file, or the help viewer cannot show it.
        /// </summary>
        public const string WIZARD_PENDING_SELECT_EXISTING_USER    = @"ADM_W_Pending_Select_Existing_User.html";
        public const string WIZARD_PENDING_ENABLE_USER_FINISH      = @"ADM_W_Pending_Enable_User_Finish.html";
        public const string WIZARD_PENDING_CREATE_NEW_USER         = @"ADM_W_Pending_Create_New_User.html";
        public const string WIZARD_PENDING_NEW_USER_REVIEW         = @"ADM_W_Pending_New_User_Review.html";
        public const string WIZARD_PENDING_NEW_USER_FINISH         = @"ADM_W_Pending_New_User_Finish.html";



        /// <summary>
        /// Use for SMTP options dialog
        /// </summary>
        public const string SMTP_OPTIONS                  = @"ADM_D_Options_SMTP_Configuration.html";
        /// <summary>
        /// Use for logging options dialog
        /// </summary>
        public const string LOGGING_OPTIONS               = @"ADM_D_Options_Logging.html";
        /// <summary>
        /// Use for filter options dialog
        /// </summary>
        public const string FILTER_OPTIONS                = @"ADM_D_Options_Filter.html";
        /// <summary>
        /// Use for add licensekey dialog
        /// </summary>
        public const string LICENSE_ADD_KEY               = @"ADM_D_Add_License_Key.html";
        /// <summary>
        /// Use for edit zone information dialog
        /// </summary>
        public const string ZONE_EDIT_INFORMATION         = @"ADM_D_Edit_Zone_Information.html";
        /// <summary>
        /// Use for open zone dialog
        /// </summary>
        public const string OPEN_ZONE                     = @"ADM_D_OpenZone.html";
        /// <summary>
        /// Use for enter available shell dialog
        /// </summary>
        public const string ENTER_AVAILABLE_SHELL         = @"ADM_D_Enter_Available_Shell.html";
        /// <summary>
        /// Use for select a group dialog
        /// </summary>
        public const string SELECT_A_GROUP                = @"ADM_D_Select_a_Group.html";
        /// <summary>
        /// Use for find group dialog
        /// </summary>
        public const string FIND_GROUPS                   = @"ADM_D_FindGroups.html";
        /// <summary>
        /// Use for browse container dialog
        /// </summary>
        public const string BROWSE_CONTAINER              = @"ADM_D_BrowseContainer.html";
        /// <summary>
        /// Use for create new OU dialog.
        /// </summary>
        public const string NEW_CONTAINER_OBJECT          = @"ADM_D_NewContainerObject.html";

        /// <summary>
        /// Use for edit reserved UID dialog.
        /// </summary>        
        public const string RESERVED_UID                  = @"ADM_D_Reserved_UID.html";
        /// <summary>
        /// Use for edit reserved GID dialog.
        /// </summary>        
        public const string RESERVED_GID                  = @"ADM_D_Reserved_GID.html";
        /// <summary>
        /// Use for add group to zone dialog.
        /// </summary>        
        public const string ADD_GROUPS_TO_ZONE            = @"ADM_D_Add_Groups_to_Zone.html";
        /// <summary>
        /// Use for add user to zone dialog.
        /// </summary>        
        public const string ADD_USERS_TO_ZONE             = @"ADM_D_Add_Users_to_Zone.html";
        /// <summary>
        /// Use for add group to ZAG dialog.
        /// </summary>        
        public const string ADD_ZAG_TO_ZONE               = @"ADM_D_Add_Zags_to_Zone.html";
        /// <summary>
        /// Use for add user to ZAG dialog.
        /// </summary>        
        public const string ADD_USERS_TO_GROUP            = @"ADM_D_Add_User_to_Group.html";
        
        // --------------- Group ---------------
        /// <summary>
        /// Use for Group -> Property -> Unix Attributes page.
        /// </summary>        
        public const string GROUP_PROPERTIES_ZALMEVIK_PROFILE   = @"ADM_T_GroupProperties_ZalmevikProfile.html";

        // --------------- Dialog option help ---------------
        /// <summary>
        /// Use for browse zone in forest dialog.
        /// </summary>        
        public const string FIND_ZONES                 = @"ADM_D_Find%20Zones.html";
        /// <summary>
        /// Use for User -> Property -> Unix Attributes page.
        /// </summary>        
        public const string USER_PROPERTIES_ZALMEVIK_PROFILE    = @"ADM_T_UserProperties_ZalmevikProfile.html";

        /// <summary>
        /// Use for option - pendeing data storage dialog.
        /// </summary>        
        public const string OPTION_PENDING_DATA_STORAGE       = @"ADM_D_Options_Pending_Data_Storage.html";
        /// <summary>
        /// Use for option - pendeing data storage dialog.
        /// </summary>        
        public const string OPTION_PENDING_DATA_STORAGE_ZONE  = @"ADM_D_Pending_Data_Storage_Zone.html";

        /// <summary>
        /// Use for Manage GPO dialog
        /// </summary>
        public const string GROUP_POLICY            = @"adm_ManagingGroupPolicy.html";

        /// <summary>
        /// Use for Set Master Domain Controller dialog.
        /// </summary>
        public const string MASTER_DOMAIN_CONTROLLER = @"ADM_D_Master_Domain_Controller.html";

        /// <summary>
        /// Use for Prewelcome Computer object welcome page
        /// </summary>
        public const string PRECREATE_COMPTER_WELCOME = @"ADM_W_Precreate_Computer_Object_Welcome.html";
        /// <summary>
        /// Use for Prewelcome Computer object computer page
        /// </summary>
        public const string PRECREATE_COMPUTER_SPECIFY_COMPUTER = @"ADM_W_Precreate_Computer_Object_Specify_Computer.html";
        /// <summary>
        /// Use for Prewelcome Computer object computer page
        /// </summary>
        public const string PRECREATE_COMPUTER_COMPUTER_INFO = @"ADM_W_Precreate_Computer_Object_Specify_Computer_Info.html";
        /// <summary>
        /// Use for Prewelcome Computer object user page
        /// </summary>
        public const string PRECREATE_COMPUTER_DELEGATED_USER = @"ADM_W_Precreate_Computer_Object_Specify_Delegated_User.html";
        /// <summary>
        /// Use for Prewelcome Computer object complete page
        /// </summary>
        public const string PRECREATE_COMPUTER_COMPLETE = @"ADM_W_Precreate_Computer_Object_Complete.html";

        /// <summary>
        /// Use for Reports new report wizard welcome page
        /// </summary>
        public const string NEW_REPORT_WELCOME = @"ADM_W_New_Report_Welcome.html";
        /// <summary>
        /// Use for Reports new report wizard general info page
        /// </summary>
        public const string NEW_REPORT_GENERAL_INFO = @"ADM_W_New_Report_General_Info.html";
        /// <summary>
        /// Use for Reports new report wizard select objects page
        /// </summary>
        public const string NEW_REPORT_SELECT_OBJECTS = @"ADM_W_New_Report_Select_Objects.html";
        /// <summary>
        /// Use for Reports new report wizard select object properties page
        /// </summary>
        public const string NEW_REPORT_SELECT_OBJECT_PROPERTIES = @"ADM_W_New_Report_Select_Object_Properties.html";
        /// <summary>
        /// Use for Reports new report wizard add filters page
        /// </summary>
        public const string NEW_REPORT_ADD_FILTERS = @"ADM_W_New_Report_Add_Filters.html";
        /// <summary>
        /// Use for Reports new report wizard select summary page
        /// </summary>
        public const string NEW_REPORT_SUMMARY = @"ADM_W_New_Report_Summary.html";

        /// <summary>
        /// Use for Reports new report wizard select related objects page
        /// </summary>
        public const string NEW_REPORT_SELECT_RELEATED_OBJECTS = @"ADM_W_New_Report_Select_Related_Objects.html";

        /// <summary>
        /// Use for Reports format report page
        /// </summary>
        public const string REPORT_FORMAT = @"ADM_T_Format_Report.html";
        /// <summary>
        /// Use for Reports format report - group page
        /// </summary>
        public const string REPORT_FORMAT_GROUP = @"ADM_T_Format_Report_Group.html";
        /// <summary>
        /// Use for Reports format report - sort page
        /// </summary>
        public const string REPORT_FORMAT_SORT = @"ADM_T_Format_Report_Sort.html";
        /// <summary>
        /// Use for Reports format report - layout page
        /// </summary>
        public const string REPORT_FORMAT_LAYOUT = @"ADM_T_Format_Report_Layout.html";
        /// <summary>
        /// Use for Reports format report - style page
        /// </summary>
        public const string REPORT_FORMAT_STYLE = @"ADM_T_Format_Report_Style.html";

        /// <summary>
        /// this is merge wizard finish page.
        /// </summary>
        public const string MERGE_PENDING_GROUP_FINISH = @"ADM_W_Pending_Merge_Finish.html";
        /// <summary>
        /// this is merge wizard select group page.
        /// </summary>
        public const string MERGE_PENDING_GROUP_PROFILE = @"ADM_W_Pending_Merge.html";

        /// <summary>
        /// this is merge merge group status in pro[erty dialog.
        /// </summary>
        public const string PENDING_IMPORT_GROUP_STATUS = @"ADM_T_GroupsPendingImport_Status.html";
        /// <summary>
        /// This is merged group members property page.
        /// </summary>
        public const string PENDING_IMPORT_GROUP_MEMBERS = @"ADM_T_GroupsPendingImport_Members.html";
        /// <summary>
        /// This is merged group unix property page.
        /// </summary>
        public const string PENDING_IMPORT_GROUP_UNIX_INFO = @"ADM_T_GroupsPendingImport_UNIX.html";

        /// <summary>
        /// this is merged user status page of property dialog.
        /// </summary>
        public const string PENDING_IMPORT_USER_STATUS = @"ADM_T_UsersPendingImport_Status.html";
        /// <summary>
        /// this is merged user unix page of property dialog.
        /// </summary>
        public const string PENDING_IMPORT_USER_UNIX_INFO = @"ADM_T_UsersPendingImport_UNIX.html";

        /// <summary>
        /// this is the default computer access report
        /// </summary>
        public const string DEFAULT_REPORT_COMPUTER_ACCESS       = @"ADM_N_Report_Computer_Access.html";
        /// <summary>
        /// this is the default computer report
        /// </summary>
        public const string DEFAULT_REPORT_COMPUTER     = @"ADM_N_Report_Computers.html";
        /// <summary>
        /// this is the default group report
        /// </summary>
        public const string DEFAULT_REPORT_GROUP       = @"ADM_N_Report_Groups.html";
        /// <summary>
        /// this is the default license detail report
        /// </summary>
        public const string DEFAULT_REPORT_LICENSE_DETAIL      = @"ADM_N_Report_LicenseDetail.html";
        /// <summary>
        /// this is the license summary report
        /// </summary>
        public const string DEFAULT_REPORT_LICENSE_SUMMARY      = @"ADM_N_Report_LicenseSummary.html";
        /// <summary>
        /// this is the default user account report
        /// </summary>
        public const string DEFAULT_REPORT_USER_ACCOUNT       = @"ADM_N_Report_UserAccount.html";
        /// <summary>
        /// this is the default user report
        /// </summary>
        public const string DEFAULT_REPORT_USER        = @"ADM_N_Report_Users.html";
        /// <summary>
        /// this is the default zone delegation report
        /// </summary>
        public const string DEFAULT_REPORT_ZONE_DELEGATION       = @"ADM_N_Report_Delegation.html";
        /// <summary>
        /// this is the default zone report
        /// </summary>
        public const string DEFAULT_REPORT_ZONE               = @"ADM_N_Report_Zones.html";

        /// <summary>
        /// this is the default user access report
        /// </summary>
        public const string DEAULT_REPORT_USER_ACCESS = @"ADM_N_Report_User_Access.html";
        /// <summary>
        /// this is the default user priv commands report
        /// </summary>
        public const string DEFAULT_REPORT_USER_PRIVILEGED_CMDS = @"ADM_N_Report_User_Privileged_Cmds.html";
        /// <summary>
        /// this is the default user role assinment report
        /// </summary>
        public const string DEFAULT_REPORT_USER_ROLE_ASSIGNMENTS = @"ADM_N_Report_User_Role_Assignments.html";

        /// <summary>
        /// this is the connect to foreset dialog
        /// </summary>
        public const string CONNECT_TO_FOREST               = @"ADM_D_Connect_Forest.html";

        /// <summary>
        /// this is the group zone settings dialog
        /// </summary>
        public const string GROUP_ZONE_SETTING              = @"ADM_T_Group_ZoneSettings.html";

        /// <summary>
        /// this is the user zone settings dialog
        /// </summary>
        public const string USER_ZONE_SETTING               = @"ADM_T_User_ZoneSettings.html";

        /// <summary>
        /// this is the reset password dialog
        /// </summary>
        public const string RESET_PASSWORD               = @"ADM_D_Reset_Password.html";

        /// <summary>
        /// this is the report viewer format report - font color page
        /// </summary>
        public const string REPORT_FORMAT_FONT_COLOR              = @"ADM_T_Format_Report_Font_Color.html";
        
        /// <summary>
        /// this is the report viewer format report - paper page
        /// </summary>
        public const string REPORT_FORMAT_PAPER      = @"ADM_T_Format_Report_Paper.html";

        /// <summary>
        /// this is the report viewer format report - header page
        /// </summary>
        public const string REPORT_FORMAT_HEADER_FOOTER = @"ADM_T_Format_Report_Header.html";

        /// <summary>
        /// This is the scan existing zone info
        /// </summary>
        public const string ZONE_CONVERSION_NAME        = @"ADM_W_ZoneConversionName.html";

        /// <summary>
        /// this is finish pending for Conv
        /// </summary>
        public const string ZONE_CONVERSION_FINISH      = @"ADM_W_ZoneConversionFinish.html";


        // ******** DirectAuthorize help ********
        
        /// <summary>
        /// Use for DZ extention overview help page
        /// </summary>
        public const string DZ_EXTENSION_HELP                = @"What_does_DirectAuthorize_provide.html";

        /// <summary>
        /// Use for DZ extention roles node help page
        /// </summary>
        public const string ADM_N_DZ_ROLES_NODE              = @"ADM_N_Roles_Node.html";

        /// <summary>
        /// Use for DZ extention rights node help page
        /// </summary>
        public const string ADM_N_DZ_RIGHTS_NODE             = @"ADM_N_Rights_Node.html";

 
        /// <summary>
        /// Use for DZ extention new privilege command dlg general page help
        /// </summary>
        public const string ADM_T_DZ_PRIVCMD_GENERAL         = @"ADM_T_DZ_PrivCmd_General.html";
        /// <summary>
        /// Use for DZ extention new privilege command dlg RunAs page help
        /// </summary>
        public const string ADM_T_DZ_PRIVCMD_RUNAS           = @"ADM_T_DZ_PrivCmd_RunAs.html";
        /// <summary>
        /// Use for DZ extention new privilege command dlg New User help page (for RunAs)
        /// </summary>
        public const string ADM_D_DZ_PRIVCMD_NEW_USER        = @"ADM_D_DZ_PrivCmd_New_User.html";
        /// <summary>
        /// Use for DZ extention new privilege command dlg Env page help
        /// </summary>
        public const string ADM_T_DZ_PRIVCMD_ENV             = @"ADM_T_DZ_PrivCmd_Env.html";
        /// <summary>
        /// Use for DZ extention new privilege command dlg Enter Environment Variable dlg
        /// </summary>
        public const string ADM_D_DZ_ENTER_ENV_VAR        = @"ADM_D_DZ_Enter_Env_Var.html";        
        /// <summary>
        /// Use for DZ extention new privilege command dlg Attr page help
        /// </summary>
        public const string ADM_T_DZ_PRIVCMD_ATTR            = @"ADM_T_DZ_PrivCmd_Attr.html";
        /// <summary>
        /// Use for DZ extention new privilege command dlg PAM Rights page help
        /// </summary>
        public const string ADM_D_DZ_PAM_RIGHTS              = @"ADM_D_DZ_PAM_Rights.html";

        /// <summary>
        /// Use for DZ extention new allowed shell dlg General page help
        /// </summary>
        public const string ADM_T_DZ_SHELL_GENERAL           = @"ADM_T_DZ_Shell_General.html";
        /// <summary>
        /// Use for DZ extention new allowed shell dlg Cmds page help
        /// </summary>
        public const string ADM_T_DZ_SHELL_CMDS              = @"ADM_T_DZ_Shell_Cmds.html";
        /// <summary>
        /// Use for DZ extention new allowed shell dlg Cmds->Properties | General page help
        /// </summary>
        public const string ADM_T_DZ_SHELL_CMD_GENERAL       = @"ADM_T_DZ_Shell_Cmd_General.html";
        /// <summary>
        /// Use for DZ extention new allowed shell dlg Cmds->Properties | Env page help
        /// </summary>
        public const string ADM_T_DZ_SHELL_CMD_ENV           = @"ADM_T_DZ_Shell_Cmd_Env.html";
        /// <summary>
        /// Use for DZ extention new allowed shell dlg Cmds->Properties | Attr page help
        /// </summary>
        public const string ADM_T_DZ_SHELL_CMD_ATTR          = @"ADM_T_DZ_Shell_Cmd_Attr.html";

        /// <summary>
        /// Use for DZ extention new role dlg General page help
        /// </summary>
        public const string ADM_T_DZ_NEW_ROLE_GENERAL        = @"ADM_T_DZ_New_Role_General.html";
        /// <summary>
        /// Use for DZ extention new role dlg Command Access page help
        /// </summary>
        public const string ADM_T_DZ_NEW_ROLE_CMDACCESS      = @"ADM_T_DZ_New_Role_CmdAccess.html";
        /// <summary>
        /// Use for DZ extention new role dlg PAM Access page help
        /// </summary>
        public const string ADM_T_DZ_NEW_ROLE_PAM            = @"ADM_T_DZ_New_Role_PAM.html";

        /// <summary>
        /// Use for DZ extention role properties dlg General page help
        /// </summary>
        public const string ADM_T_DZ_ROLE_PROPERTIES_GENERAL     = @"ADM_T_DZ_Role_Properties_General.html";
        /// <summary>
        /// Use for DZ extention role properties dlg Command Access page help
        /// </summary>
        public const string ADM_T_DZ_ROLE_PROPERTIES_CMDACCESS    = @"ADM_T_DZ_Role_Properties_CmdAccess.html";
        /// <summary>
        /// Use for DZ extention role properties dlg PAM Access page help
        /// </summary>
        public const string ADM_T_DZ_ROLE_PROPERTIES_PAM          = @"ADM_T_DZ_Role_Properties_PAM.html";
        /// <summary>
        /// Use for DZ extention new role dlg General page help for availability control
        /// </summary>
        public const string ADM_D_DZ_ROLE_AVAILABILITY       = @"ADM_D_DZ_Role_Availability.html";
        /// <summary>
        /// Use for DZ extention new privilege command dlg General page help for available commands
        /// </summary>
        public const string ADM_D_DZ_ROLE_AVAILABLE_PRIVCMDS = @"ADM_D_DZ_Role_Available_PrivCmds.html";
        /// <summary>
        /// Use for DZ extention new privilege command dlg General page help for available apps
        /// </summary>
        public const string ADM_D_DZ_ROLE_AVAILABLE_PAM_APPS = @"ADM_D_DZ_Role_Available_PAM_apps.html";

        /// <summary>
        /// Use for DZ extention PAM accesses folder help page
        /// </summary>
        public const string ADM_N_DZ_PAM_ACCESS_NODE         = @"ADM_N_DZ_PAM_Access_Node.html";

        /// <summary>
        /// Use for DZ extention Privileged Commands folder help page
        /// </summary>
        public const string ADM_N_DZ_PRIVILEGED_CMDS_NODE    = @"ADM_N_DZ_Privileged_Cmds_Node.html";

        /// <summary>
        /// Use for DZ extention Restricted Environment folder help page
        /// </summary>
        public const string ADM_N_DZ_RESTRICTED_ENV_NODE     = @"ADM_N_DZ_Restricted_Env_Node.html";

        /// <summary>
        /// Use for DZ extention Role Assignments folder help page
        /// </summary>
        public const string ADM_N_DZ_ROLE_ASSIGNMENTS_NODE   = @"ADM_N_DZ_Role_Assignments_Node.html";

        /// <summary>
        /// Use for DZ extention New role assignment help page
        /// </summary>
        public const string ADM_D_DZ_NEW_ROLE_ASSIGNMENT     = @"ADM_D_DZ_New_Role_Assignment.html";

        /// <summary>
        /// Use for DZ extention role assignment properties general tab help page
        /// </summary>
        public const string ADM_T_DZ_ROLE_ASSIGNMENT_PROPERTIES_GENERAL = @"ADM_T_DZ_Role_Assignment_Properties_General.html";
        /// <summary>
        /// Use for DZ extention PAM access general tab help page
        /// </summary>
        public const string ADM_T_DZ_PAM_ACCESS_RIGHT_GENERAL = @"ADM_T_DZ_PAM_Access_Right_General.html";

        /// <summary>
        /// Use for DZ extention zone properties - DirectAuthorize tab help page
        /// </summary>
        public const string ADM_T_DZ_ZONEPROPERTIES_DIRECTAUTHORIZE = @"ADM_T_ZoneProperties_DirectAuthorize.html";
        /// <summary>
        /// Use for DZ extention user rights - Role Assignment UI
        /// </summary>
        public const string ADM_T_DZ_USERRIGHTS_ROLE_ASSIGNMENT = @"ADM_T_UserRights_Role_Assignment.html";
        /// <summary>
        /// Use for DZ extention user rights - Privileged Commands UI
        /// </summary>
        public const string ADM_T_DZ_USERRIGHTS_PRIVCOMMANDS = @"ADM_T_UserRights_PrivCommands.html";
        /// <summary>
        /// Use for DZ extention user rights - PAM access UI
        /// </summary>
        public const string ADM_T_DZ_USERRIGHTS_PAM_ACCESS = @"ADM_T_UserRights_PAM_Access.html";

        /// <summary>
        /// Use for DZ extention import from file wizard welcome page help
        /// </summary>
        public const string ADM_W_DZ_IMPORT_WELCOME          = @"ADM_W_DZ_Import_Welcome.html";
        /// <summary>
        /// Use for DZ extention import from file wizard import path page help
        /// </summary>
        public const string ADM_W_DZ_IMPORT_PATH             = @"ADM_W_DZ_Import_Path.html";
        /// <summary>
        /// Use for DZ extention import from file wizard select data page help
        /// </summary>
        public const string ADM_W_DZ_IMPORT_SELECTDATA       = @"ADM_W_DZ_Import_SelectData.html";
        /// <summary>
        /// Use for DZ extention import from file wizard finish page help
        /// </summary>
        public const string ADM_W_DZ_IMPORT_FINISH           = @"ADM_W_DZ_Import_Finish.html";

        /// <summary>
        /// Use for DZ extention export to file wizard welcome page help
        /// </summary>
        public const string ADM_W_DZ_EXPORT_WELCOME          = @"ADM_W_DZ_Export_Welcome.html";
        /// <summary>
        /// Use for DZ extention export to file wizard select data page help
        /// </summary>
        public const string ADM_W_DZ_EXPORT_SELECTDATA       = @"ADM_W_DZ_Export_SelectData.html";
        /// <summary>
        /// Use for DZ extention export to file wizard export path page help
        /// </summary>
        public const string ADM_W_DZ_EXPORT_PATH             = @"ADM_W_DZ_Export_Path.html";
        /// <summary>
        /// Use for DZ extention export to file wizard finish page help
        /// </summary>
        public const string ADM_W_DZ_EXPORT_FINISH           = @"ADM_W_DZ_Export_Finish.html";

        /// <summary>
        /// Use for DZ extention find objects dlg for zone admins help page
        /// </summary>
        public const string ADM_D_DZ_FINDOBJECTS_DZ_ADMINS   = @"ADM_D_FindObjects_DZ_Admins.html";
        /// <summary>
        /// Use for DZ extention find objects dlg for UR UI help page
        /// </summary>
        public const string ADM_D_DZ_FINDUSER_USERRIGHTS     = @"ADM_D_FindUser_UserRights.html";

        /// <summary>
        /// Use for DZ extention enable/disable help page
        /// </summary>
        public const string ADM_D_DZ_ENABLE_DIRECTAUTHORIZE = @"ADM_D_Enable_DirectAuthorize.html";

        /// <summary>
        /// this is report email to dialog.
        /// </summary>
        public const string ADM_D_EMAIL_REPORT_TO = @"ADM_D_Email_Report_To.html";

    }
}
