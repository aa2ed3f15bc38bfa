/*
 * Keeps the page names of the product's compiled HTML help file as public string constants, and
 * offers static helpers to locate that file, open it at a keyword, and check email and site
 * strings against fixed patterns. ShowHelp reads the HelpPath property. On first use, HelpPath
 * builds the help file's path next to the executing assembly and keeps it in two static fields
 * shared by every caller in the process. When the installation state is anything other than Admin,
 * the path resolves to an empty string and ShowHelp does nothing. The two validators do not touch
 * the help state, and each builds a fresh Regex per call.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common
{
    /// <summary>
    /// Help utility to store help file related data and functions.
    /// </summary>
    public class HelpUtils
    {
        /// <summary>
        /// Help file name
        /// </summary>
        private const String HELP_FILE = "zalmevikda.chm";

        //
        // Help topic file name
        //
        #region Audit Gateway Data Store
  
        public const String ADGD_W_AGENT_CONFIG_COLOR           = @"DA-AdGd_W_Agent_Config.html";
        /// <summary>
        /// Every topic name below is a public const, so C# copies its value into each assembly that
        /// references it at compile time. Renaming a page therefore means changing the string here
        /// and rebuilding every caller, not only this assembly. Each value is a bare page name with
        /// no folder part.
        /// </summary>
        public const String ADGD_W_AGENT_CONFIG_INSTALLATION    = @"Agent_CP_W_Installation.html";
        public const String ADGD_W_AGENT_CONFIG_OFFLINE         = @"Agent_CP_W_Offline.html";
        public const String ADGD_D_AGENT_CPNL_GENTAB            = @"DA-AdGd_D_Agent_CPnl_GenTab.html";
        public const String ADGD_D_AGENT_CPNL_TROUBLETAB        = @"Agent_CP_T_Troubleshoot.html";
        public const String ADGD_D_DIAGNOSE_AGENT               = @"DA-AdGd_D_Diagnose_Agent.html";

        public const String ADGD_W_COLLECTOR_CONFIG_PORT            = @"DA-AdGd_W_Collector_Config.html";
        public const String ADGD_W_COLLECTOR_CONFIG_INSTALLATION    = @"Audit_W_Installation.html";
        public const String ADGD_W_COLLECTOR_CONFIG_AUTHTYPE        = @"Audit_W_AuthType.html";
        public const String ADGD_W_COLLECTOR_CONFIG_MAXPOOL         = @"Audit_W_Max_Pool.html";
        public const String ADGD_D_COLLEC_CPNL_GENTAB               = @"DA-AdGd_D_Collec_CPnl_GenTab.html";
        public const String ADGD_D_COLLEC_CPNL_TROUBLETAB           = @"DA-AdGd_GD_CP_TroubleTab.html";
        public const String ADGD_D_DIAGNOSE_COLLECTOR               = @"DA-AdGd_D_Diagnose_Collector.html";

        /// <summary>
        /// The values are plain page names, and no code here checks that a named page exists in the
        /// help file. A typo in a value shows up only when that page is asked for.
        /// </summary>
        public const String ADGD_W_NEW_INST_SETUP_AUDITSERVER_DB    = @"DA-AdGd_W_New_Inst_SetUp_AuditServer_DB.html";
        public const String ADGD_W_NEW_INST_LIC                     = @"DA-AdGd_W_New_Inst_Lic.html";
        public const String ADGD_W_NEW_INST                         = @"DA-AdGd_W_New_Inst.html";
        public const String ADGD_P_INST_GENTAB                      = @"DA-AdGd_P_Inst_GenTab.html";
        public const String ADGD_T_INST_PUBLISH                     = @"DA-AdGd_T_Inst_Publish.html";
        public const String ADGD_P_INST_OPTION                      = @"Audit_Mgr_P_Inst_Options.html";
        /// <summary>
        /// ADGD_W_INST_OPTION holds the same page name as AUDIT_MGR_W_OPTIONS further down, so both
        /// constants open one page. Changing one of them without the other makes them point at
        /// different pages.
        /// </summary>
        public const String ADGD_W_INST_OPTION                      = @"Audit_Mgr_W_Options.html";
        public const String ADGD_T_INST_POPUP                       = @"DA-AdGd_T_Inst_Notification.html";
        public const String ADGD_T_INST_DBTRACE                     = @"DA-AdGd_T_Inst_DBTrace.html";
        public const String ADGD_W_EXPORT_DBTRACE                   = @"DA-AdGd_W_Export_DBTrace.html";
        public const String ADGD_D_ADD_LIC_KEY                      = @"DA-AdGd_D_Add_Lic_Key.html";

        public const String ADGD_D_BROWSE_SQL_LOGIN                 = @"DA-AdGd_D_Browse_SQL_Login.html";
        public const String ADGD_D_BROWSE_LOGIN_ON_AUDITSTORE_DB    = @"DA-AdGd_D_Browse_Login_On_AuditStore_DB.html";
        public const String ADGD_D_BROWSE_LOGIN_ON_V1_DB            = @"DA-AdGd_D_Browse_Login_On_V1_DB.html";
        public const String ADGD_D_CREATE_SQL_LOGIN                 = @"DA-AdGd_D_Create_Sql_Login.html";

        public const String ADGD_D_MANAGE_LICENSES                  = @"DA-AdGd_D_Manage_Licenses.html";

        public const String ADGD_OUTGOING_ACCT                      = @"DA-AdGd_Outgoing_Acct.html";
        public const String ADGD_W_ADD_AUDITSERVER_DB               = @"DA-AdGd_W_Add_AuditServer_DB.html";
        public const String ADGD_P_AUDITSERVER_GENTAB               = @"DA-AdGd_P_AuditServer_GenTab.html";
        public const String ADGD_T_AUDITSERVER_SCOPE                = @"DA-AdGd_T_AuditServer_Scope.html";
        public const String ADGD_T_AUDITSERVER_ADVANCED             = @"DA-AdGd_T_AuditServer_Advanced.html";
        public const String ADGD_D_AUDITSERVER_LISTADDRMVCONNPROP   = @"DA-AdGd_P_AuditServer_dialog.html";
        public const String ADGD_D_AUDITSERVER_RMVDEL_DB            = @"DA-AdGd_D_AuditServer_RmvDel_DB.html";

        public const String ADGD_W_ADD_AUDITSTORE                   = @"DA-AdGd_W_Add_AuditStore.html";
        public const String ADGD_P_AUDITSTORE_GENTAB                = @"DA-AdGd_P_AuditStore_GenTab.html";
        public const String ADGD_T_AUDITSTORE_SCOPE                 = @"DA-AdGd_T_AuditStore_Scope.html";
        public const String ADGD_T_AUDITSTORE_ADVANCED              = @"DA-AdGd_T_AuditStore_Advanced.html";

        public const String ADGD_W_ADD_AUDITSTORE_DB                = @"DA-AdGd_W_Add_AuditStore_DB.html";
        public const String ADGD_W_ATTACH_AUDITSTORE_DB             = @"DA-AdGd_W_Attach_AuditStore_DB.html";
        public const String ADGD_P_AUDITSTORE_DB_GENTAB             = @"DA-AdGd_P_AuditStore_DB_GenTab.html";
        public const String ADGD_T_AUDITSTORE_DB_ADVANCED           = @"DA-AdGd_T_AuditStore_DB_Advanced.html";

        public const String ADGD_D_AUDITSTORE_DB_ADV_ADDINCOLLEC    = @"DA-AdGd_D_AuditStore_DB_Adv_AddInCollec.html";
        public const String ADGD_D_AUDITSTORE_DB_ADV_ADDINAUSR      = @"DA-AdGd_D_AuditStore_DB_Adv_AddInAuSR.html";

        public const String ADGD_W_ATTACH_V1_DB                     = @"DA-AdGd_W_Attach_V1_DB.html";
        public const String ADGD_P_AUDITSTORE_V1_DB_GENTAB          = @"DA-AdGd_P_AuditStore_V1_DB_GenTab.html";
        public const String ADGD_T_AUDITSTORE_V1_DB_ADVANCED        = @"DA-AdGd_T_AuditStore_V1_DB_Advanced.html";

        public const String ADGD_W_ADD_AUDITROLE                    = @"DA-AdGd_W_Add_AuditRole.html";
        public const String ADGD_W_ADD_AUDITROLE_PRIVILEGE          = @"Audit_W_Add_AuditRole_Privilege.html";
        public const String ADGD_P_AUDITROLE_GENTAB                 = @"DA-AdGd_P_AuditRole_GenTab.html";
        public const String ADGD_T_AUDITROLE_ACCESS                 = @"DA-AdGd_T_AuditRole_Access.html";
        public const String ADGD_T_AUDITROLE_PRIVILEGE              = @"DA-AdGd_T_AuditRole_Privilege.html";
        public const String ADGD_D_AUDITROLE_SESSIONS               = @"DA-AdGd-D-AuditRole_Sessions.html";

        /// <summary>
        /// The _X values are lower case after the DA-AdGd_n_ part, while their constant names are
        /// upper case. The value, not the name, must match the page name in the help file.
        /// </summary>
        public const String ADGD_N_ADMIN_CONSOLE                    = @"DA-AdGd_N_Admin_Console.html";
        public const String ADGD_N_INSTALLATION_X                   = @"DA-AdGd_n_installation_x.html";
        public const String ADGD_N_AUDITED_SYSTEMS                  = @"DA-AdGd_N_Audited_Systems.html";
        public const String ADGD_N_AUDITEDSYSTEM_X                  = @"DA-AdGd_n_auditedsystem_x.html";
        public const String ADGD_N_COLLECTORS                       = @"DA-AdGd_N_Collectors.html";
        public const String ADGD_N_COLLECTOR_X                      = @"DA-AdGd_n_collector_x.html";
        public const String ADGD_N_AUDIT_STORES                     = @"DA-AdGd_N_Audit_Stores.html";
        public const String ADGD_N_AUDITSTORE_X                     = @"DA-AdGd_n_auditstore_x.html";
        public const String ADGD_N_DATABASES                        = @"DA-AdGd_N_Databases.html";
        public const String ADGD_N_AUDIT_ROLES                      = @"DA-AdGd_N_Audit_Roles.html";
        public const String ADGD_N_AUDITROLE_X                      = @"DA-AdGd_n_auditrole_x.html";


        #endregion

        #region Audit Management Database

        /// <summary>
        /// These management-database wizard topics use the same Audit_Mgr_ prefix as
        /// ADGD_P_INST_OPTION and ADGD_W_INST_OPTION above, although they sit in their own region.
        /// The prefix is part of the page name, not a folder.
        /// </summary>
        public const String AUDIT_MGR_W_MANAGEMENT_DB   = @"Audit_Mgr_W_Management_DB.htm";
        public const String AUDIT_MGR_W_OPTIONS         = @"Audit_Mgr_W_Options.html";
        public const String AUDIT_MGR_W_PUBLICATION     = @"Audit_Mgr_W_Publication.html";
        public const String AUDIT_MGR_W_SUMMARY         = @"Audit_Mgr_W_Summary.html";
        public const String AUDIT_MGR_W_COMPLETE        = @"Audit_Mgr_W_Complete.html";

        #endregion

        #region Audit Management Server

        /// <summary>
        /// A single constant covers the management server node. The deployment pages for that
        /// server are further down, under the Management Server Deployment Engine region.
        /// </summary>
        public const String ADGD_N_AUDIT_MANAGEMENT_SERVERS = @"DA-AdGd_N_AMS.html";

        #endregion

        #region Shared Queries
        #region Meta-Queries

        /// <summary>
        /// Constants in this block mix the string and String spellings. Both name System.String, so
        /// the values behave alike.
        /// </summary>
        public const string ADGD_N_AUDITOR_CONSOLE              = @"DA-AdGd_N_Auditor_Console.html";
        public const string ADGD_GN_PREDEFINEDQUERY_X           = @"DA-AdGd_GN_predefinedquery_x.html";
        public const string ADGD_N_ALL_SHARED_QUERIES           = @"DA-AdGd_N_All_Shared_Queries.html";
        public const string ADGD_N_SHARED_QUERY                 = @"DA-AdGd_N_Shared_Query.html";
        public const string ADGD_N_PRIVATE_QUERY                = @"DA-AdGd_N_Private_Query.html";
        public const string ADGD_N_QUICK_QUERY                  = @"DA-AdGd_N_Quick_Query.html";
        public const string ADGD_N_GROUPBY_USER_X               = @"DA-AdGd_n_groupby_user_x.html";
        public const string ADGD_N_GROUPBY_MACHINE_X            = @"DA-AdGd_n_groupby_machine_x.html";
        public const string ADGD_N_GROUPBY_AUDITSTORE_X         = @"DA-AdGd_n_groupby auditstore_x.html";

        public const string ADGD_P_SESSION_X_GENTAB             = @"DA-AdGd_P_session_x_GenTab.html";
        public const string ADGD_T_SESSION_X_REVIEWSTATUS       = @"DA-AdGd_T_session_x_ReviewStatus.html";
        public const string ADGD_T_SESSION_X_COMMENTS           = @"DA-AdGd_T_session_x_Comments.html";
        public const string ADGD_D_ADD_COMMENTS                 = @"DA-AdGd_D_Add_Comments.html";

        public const String ADGD_D_NEW_QUERY                    = @"DA-AdGd_D_New_Query.html";
        public const String ADGD_D_NEW_QUICK_QUERY              = @"DA-AdGd_D_New_Quick_Query.html";
        public const String ADGD_D_OPEN_QUERIES                 = @"DA-AdGd_D_Open_Queries.html";
        public const string ADGD_D_UX_INDEXEDCOMMANDLIST        = @"DA-AdGd_D_UX_IndexedCommandList.html";
        public const string ADGD_D_WIN_INDEXEDEVENTLIST         = @"DA-AdGd_D_Win_IndexedEventList.html";

        public const string ADGD_P_QUERY_GENTAB                 = @"DA-AdGd_P_Query_GenTab.html";
        public const string ADGD_T_QUERY_DEFINITION             = @"DA-AdGd_T_Query_Definition.html";
        public const string ADGD_T_QUICK_QUERY_DEFINITION       = @"Audit_T_Quick_Query_Definition.html";
        public const string ADGD_T_QUERY_SECURITY               = @"DA-AdGd_T_Query_Security.html";

        public const string AUDIT_N_SUBFOLDER                   = @"Audit_N_Subfolder.html";


        // Options object
        public const String ADM_D_Options_SMTP_Configuration    = @"ADM_D_Options_SMTP_Configuration.html";
        /// <summary>
        /// ADM_D_Options_SMTP_Configuration above breaks the upper-case naming of the other
        /// constants. Callers must use that exact casing because C# identifiers are case-sensitive.
        /// </summary>
        public const string AUDIT_T_OPTIONS_PLAYER_SETTINGS     = @"Audit_T_Options_Player_Settings.html";
        public const string AUDIT_T_OPTIONS_QUERY_SETTINGS      = @"Audit_T_Options_Query_Settings.html";

        // Email
        public const string AUDIT_D_SEND_EMAIL                  = @"Audit_D_Send_Email.html";
        #endregion
        #endregion
        #region Audit Sessions

        /// <summary>
        /// ADGD_N_AUDIT_SESSIONS carries the ADGD_ prefix, but its value starts with Audit_N_. The
        /// constant's prefix therefore does not tell which page family a value belongs to; go by
        /// the value.
        /// </summary>
        public const string ADGD_N_AUDIT_SESSIONS                   = @"Audit_N_Audit_Sessions.html";
        public const string AUDIT_N_SESSIONS_BY_USER                = @"Audit_N_Sessions_By_User.html";
        public const string AUDIT_N_SESSIONS_BY_MACHINE             = @"Audit_N_Sessions_By_Computer.html";
        public const string AUDIT_N_SESSIONS_BY_AUDITSTORE          = @"Audit_N_Sessions_By_AuditStore.html";
        public const string AUDIT_N_ALL_SESSIONS_USER               = @"Audit_N_All_Sessions_User.html";
        public const string AUDIT_N_ALL_SESSIONS_MACHINE            = @"Audit_N_All_Sessions_Machine.html";
        public const string AUDIT_N_ALL_SESSIONS_AUDITSTORE         = @"Audit_N_All_Sessions_AuditStore.html";
        public const string AUDIT_N_ALL_SESSIONS_TODAY              = @"Audit_N_All_Sessions_Today.html";
        public const string AUDIT_N_ALL_SESSIONS_YESTERDAY          = @"Audit_N_All_Sessions_Yesterday.html";
        public const string AUDIT_N_ALL_SESSIONS_THIS_WEEK          = @"Audit_N_All_Sessions_ThisWeek.html";
        public const string AUDIT_N_ALL_SESSIONS_THIS_MONTH         = @"Audit_N_All_Sessions_ThisMonth.html";
        public const string AUDIT_N_ACTIVE_SESSIONS                 = @"Audit_N_Active_Sessions.html";
        public const string AUDIT_N_SESSIONS_TO_BE_REVIEWED         = @"Audit_N_Sessions_To_Be_Reviewed.html";
        public const string AUDIT_N_SESSIONS_PENDING_ACTION         = @"Audit_N_Sessions_Pending_Action.html";
        public const string AUDIT_N_UNIX_PASSWORD                   = @"Audit_N_Unix_Password.html";
        public const string AUDIT_N_UNIX_SOFTWARE_INSTALL           = @"Audit_N_Unix_Software_Install.html";
        public const string AUDIT_N_PRIVILEGED_UNIX_CMDS            = @"Audit_N_Privileged_Unix_Cmds.html";
        public const string AUDIT_N_DA_UNIX_ACTIONS                 = @"Audit_N_DA_Unix_Actions.html";
        public const string AUDIT_N_WINDOWS_MMC                     = @"Audit_N_Windows_MMC.html";
        public const string AUDIT_N_UAC_PROMPT                      = @"Audit_N_UAC_Prompt.html";
        public const string AUDIT_N_WINDOWS_CMD_PROMPT              = @"Audit_N_Windows_Cmd_Prompt.html";
        public const string AUDIT_N_REGISTRY_EDITOR                 = @"Audit_N_Registry_Editor.html";
        public const string AUDIT_N_WINDOWS_DA_TOOLS                = @"Audit_N_Windows_DA_Tools.html";
        public const string AUDIT_N_SESSIONS_TO_DELETE              = @"Audit_N_Sessions_to_Delete.html";
        public const string AUDIT_N_ALL_QUICK_QUERIES               = @"Audit_N_All_Quick_Queries.html";
        public const string AUDIT_N_ALL_PRIVATE_QUERIES             = @"Audit_N_All_Private_Queries.html";

        public const string AUDIT_N_INFRA_PRIVILEGED_SESSIONS       = @"Audit_N_Infra-Privileged-sessions.html";

        public const string AUDIT_D_ADD_CRITERIA                    = @"Audit_D_Add_Criteria.html";
        public const string AUDIT_D_EDIT_CRITERIA                   = @"Audit_D_Edit_Criteria.html";

        #endregion

        #region Audit Events

        public const string AUDIT_N_AUDIT_EVENTS                    = @"Audit_N_Audit_Events.html";
        public const string AUDIT_N_TRAIL_EVENTS_USER               = @"Audit_N_Trail_Events_User.html";
        public const string AUDIT_N_TRAIL_EVENTS_MACHINE            = @"Audit_N_Trail_Events_Machine.html";
        public const string AUDIT_N_TRAIL_EVENTS_ROLE               = @"Audit_N_Trail_Events_Role.html";
        public const string AUDIT_N_TRAIL_EVENTS_TODAY              = @"Audit_N_Trail_Events_Today.html";
        public const string AUDIT_N_EVENTS_BY_SPECIFIC_MACHINE      = @"Audit_N_Events_By_Specific_Machine.html";
        public const string AUDIT_N_EVENTS_BY_SPECIFIC_USER         = @"Audit_N_Events_By_Specific_User.html";
        public const string AUDIT_N_EVENTS_BY_SPECIFIC_ROLE         = @"Audit_N_Events_By_Specific_Role.html";
        public const string AUDIT_N_EVENTS_BY_CUSTOM_QUERY          = @"Audit_N_Events_By_Custom_Query.html";
        /// <summary>
        /// The constant names AUDIT_N_AUDIT_T_EVENT_QUERY_DEFINITION and
        /// ADGD_D_NEW_AUDIT_EVENT_QUERY differ from their values' Audit_T_ and Audit_D_ prefixes.
        /// Match pages by value, not by name.
        /// </summary>
        public const string AUDIT_N_AUDIT_T_EVENT_QUERY_DEFINITION  = @"Audit_T_Event_Query_Definition.html";
        public const string ADGD_D_NEW_AUDIT_EVENT_QUERY            = @"Audit_D_New_Event_Query.html";
        public const string AUDIT_D_EVENT_TYPES_LIST                = @"Audit_D_Event_Types_List.html";
        public const string AUDIT_D_ADD_EVENT_PARAMS                = @"Audit_D_Add_Event_Params.html";
        #endregion

        #region Standard Reports - Audit OLAP Cube

        public const string AUDIT_N_REPORTS= @"Audit_N_Reports.html";

        /// <summary>
        /// From here on, each report topic is followed by a criteria topic whose value inserts D_
        /// after Audit_ and appends _Criteria. A new report laid out the same way takes two
        /// constants.
        /// </summary>
        public const string AUDIT_USER_ACTIVITY_REPORT             = @"Audit_User_Activity_Report.html";
        public const string AUDIT_D_USER_ACTIVITY_REPORT_CRITERIA  = @"Audit_D_User_Activity_Report_Criteria.html";
       
        public const string AUDIT_PRIVILEGED_ACTIVITY_REPORT       = @"Audit_Privileged_Activity_Report.html";
        public const string AUDIT_D_PRIVILEGED_ACTIVITY_REPORT_CRITERIA    = @"Audit_D_Privileged_Activity_Report_Criteria.html";

        public const string AUDIT_ZONEADMIN_ACTIVITY_REPORT  = @"Audit_ZoneAdmin_Activity_Report.html";
        public const string AUDIT_D_ZONEADMIN_ACTIVITY_REPORT_CRITERIA = @"Audit_D_ZoneAdmin_Activity_Report_Criteria.html";

        public const string AUDIT_LOGIN_BY_USER_REPORT             = @"Audit_Login_By_User_Report.html";
        public const string AUDIT_D_LOGIN_BY_USER_REPORT_CRITERIA  = @"Audit_D_Login_By_User_Report_Criteria.html";

        public const string AUDIT_LOGIN_BY_COMPUTER_REPORT             = @"Audit_Login_By_Computer_Report.html";
        public const string AUDIT_D_LOGIN_BY_COMPUTER_REPORT_CRITERIA  = @"Audit_D_Login_By_Computer_Report_Criteria.html";

        public const string AUDIT_AUTHORIZATION_FAILED_REPORT      = @"Audit_Authorization_Failed_Report.html";
        public const string AUDIT_D_AUTHORIZATION_FAILED_REPORT_CRITERIA   = @"Audit_D_Authorization_Failed_Report_Criteria.html";
     
        public const string AUDIT_MONITORED_COMMAND_REPORT         = @"Audit_Monitored_Command_Report.html";
        public const string AUDIT_D_MONITORED_COMMAND_REPORT_CRITERIA   = @"Audit_D_Monitored_Command_Report_Criteria.html";      

        public const string AUDIT_FILE_MONITOR_REPORT              = @"Audit_File_Monitor_Report.html";
        public const string AUDIT_D_FILE_MONITOR_REPORT_CRITERIA   = @"Audit_D_File_Monitor_Report_Criteria.html";

        public const string AUDIT_COMMAND_DETAIL_REPORT = @"Audit_Command_Detail_Report.html";
        public const string AUDIT_D_COMMAND_DETAIL_REPORT_CRITERIA  = @"Audit_D_Command_Detail_Report_Criteria.html";

        #region Multi-factor Authentication (MFA)
        public const string AUDIT_MFA_FAILURE_REPORT = @"MFA_Failed_Report.html";
        public const string AUDIT_D_MFA_FAILURE_REPORT_CRITERIA = @"Audit_D_MFA_Failed_Report_Criteria.html";
        #endregion Multi-factor Authentication (MFA)

        public const string AUDIT_N_CROSSPLATFORM_REPORTS = @"Audit_N_CrossPlatform_Reports.html";
        public const string AUDIT_N_WINDOWS_REPORTS       = @"Audit_N_Windows_Reports.html";

        /// <summary>
        /// The saved-report and specific-user topics below are pages separate from the report and
        /// criteria pages above. The authorization-failure and MFA families have only a saved page
        /// here, while every other family also has a specific-user or specific-computer page.
        /// </summary>
        public const string AUDIT_N_SAVED_LOGIN_BY_USER_REPORT = @"Audit_N_Saved_Login_By_User_Report.html";
        public const string AUDIT_N_LOGIN_BY_USER_SPECIFIC_USER = @"Audit_N_Login_By_User_Specific_User.html";

        public const string AUDIT_N_SAVED_LOGIN_BY_COMPUTER_REPORT = @"Audit_N_Saved_Login_By_Computer_Report.html";
        public const string AUDIT_N_LOGIN_BY_COMPUTER_SPECIFIC_COMPUTER = @"Audit_N_Login_By_Computer_Specific_Computer.html";

        public const string AUDIT_N_SAVED_AUTH_FAILURE_REPORT = @"Audit_N_Saved_Auth_Failure_Report.html";

        public const string AUDIT_N_SAVED_USER_ACTIVITY_REPORT = @"Audit_N_Saved_User_Activity_Report.html";
        public const string AUDIT_N_USER_ACTIVITY_SPECIFIC_USER = @"Audit_N_User_Activity_Specific_User.html";
        
        public const string AUDIT_N_SAVED_PRIV_ACTIVITY_REPORT = @"Audit_N_Saved_Priv_Activity_Report.html";
        public const string AUDIT_N_PRIV_ACTIVITY_SPECIFIC_USER = @"Audit_N_Priv_Activity_Specific_User.html";

        public const string AUDIT_N_SAVED_ZONE_ACTIVITY_REPORT = @"Audit_N_Saved_Zone_Activity_Report.html";

        public const string AUDIT_N_SAVED_MONITORED_COMMAND_REPORT = @"Audit_N_Saved_Monitored_Command_Report.html";

        public const string AUDIT_N_SAVED_FILE_MONITOR_REPORT = @"Audit_N_Saved_File_Monitor_Report.html";

        public const string AUDIT_N_SAVED_COMMAND_DETAIL_REPORT = @"Audit_N_Saved_Command_Detail_Report.html";

        public const string AUDIT_N_SAVED_MFA_FAILURE_REPORT = @"Audit_N_Saved_MFA_Failure_Report.html";

        public const string AUDIT_N_ZONE_ACTIVITY_SPECIFIC_USER = @"Audit_N_Zone_Activity_Specific_User.html";

        public const string AUDIT_N_MONITORED_COMMAND_SPECIFIC_USER = @"Audit_N_Monitored_Command_Specific_User.html";

        public const string AUDIT_N_FILE_MONITOR_SPECIFIC_USER = @"Audit_N_File_Monitor_Specific_User.html";

        public const string AUDIT_N_COMMAND_DETAIL_SPECIFIC_USER = @"Audit_N_Command_Detail_Specific_User.html";


        #endregion

        #region Reporting

        public const string AUDIT_T_REPORT_GENERAL          = @"Audit_T_Report_General.html";
        public const string AUDIT_T_REPORT_DEFINITION       = @"Audit_T_Report_Definition.html";
        public const string AUDIT_D_SAVE_QUERY              = @"Audit_D_Save_Query.html";

        public const string ADM_REPORT_VIEWER               = @"ADM_Report_Viewer.html";

        #endregion

        #region Shared - Dialogs

        public const string ADGD_D_PLAYER                   = @"DA-AdGd_D_Player.html";

        public const string ADGD_D_BROWSE_DB                = @"DA-AdGd_D_Browse_DB.html";
        public const string ADGD_D_BROWSE_LOGIN             = @"DA-AdGd_D_Browse_Login.html";
        public const string ADGD_D_BROWSE_SERVERS           = @"DA-AdGd_D_Browse_Servers.html";
        public const string ADGD_D_CONNECT_TO               = @"DA-AdGd_D_Connect_To.html";
        public const string ADGD_D_LICENSE_WARN             = @"DA-AdGd_D_License_Warn.html";

        public const string ADGD_D_SELECT_DB                = @"DA-AdGd_D_Select_DB.html";

        public const string ADGD_GD_SETVIEW_LOG             = @"DA-AdGd_GD_SetView_Log.html";
        
        public const string ADGD_GT_SECURITY                = @"DA-AdGd_GT_Security.html";

        public const string ADGD_GD_ADDINCOMING_WIN_SQL     = @"DA-AdGd_GD_AddIncoming_Win-SQL.html";
        public const string ADGD_GD_ADD_SITE                = @"DA-AdGd_GD_Add_Site.html";
        public const string ADGD_GD_ADD_SUBNET              = @"DA-AdGd_GD_Add_Subnet.html";
        public const string ADGD_GD_ADD_CRITERIA            = @"DA-AdGd_GD_Add_Criteria.html";
        #endregion

        #region Updated Online Help for 15.6 New Features
        #region AuditSession-Find Sessions Help topic

        public const string AUDDA_FINDSESS_D_FINDSESSIONUTILITY    = @"Using_Find_Sessions.html";
        #endregion

        #region Management Server Deployment Engine
        public const string ADGD_W_AUDIT_MGMT_CONFIG_INSTALLATION    = @"DA-AdGd_W_AuditMgmt_Config.html";
        public const string ADGD_W_AUDIT_MGMT_CONFIG_AUTHTYPE        = @"DA_MgmtServer_W_Authentication.html";
        public const string ADGD_D_AUDIT_MGMT_CPNL_GENTAB = @"MgmtSvr_CP_GenTab.html";
        public const string ADGD_D_AUDIT_MGMT_CPNL_TROUBLETAB = @"MgmtSvr_CP_Troublehoot.html";
        #endregion
        #endregion
        //
        // Help file management
        //
        private static bool m_Initialized;
        /// <summary>
        /// Holds the result of HelpPath. It is null until the first read of that property. While
        /// m_Initialized is still false, it may hold the path of a file that does not exist.
        /// </summary>
        private static string m_HelpPath;

        /// <summary>
        /// Email regular expression. We only support sub-domain in both user name and domain name.
        /// </summary>
        private const string EMAIL_PATTERN = @"^[a-zA-Z_0-9+\-.]+@[a-zA-Z_0-9\-+]+(\.[a-zA-Z_0-9\-+]+)+$";

        /// <summary>
        /// AD Site Name regular expression.
        /// </summary>
        private const string ADSITE_PATTERN = @"^[a-zA-Z_0-9\-]+@[a-zA-Z0-9\-]+(\.[a-zA-Z0-9\-]+)+$";

        /// <summary>
        /// The private constructor stops code outside the class from creating instances. Every
        /// member is static or const and is reached through the type name.
        /// </summary>
        private HelpUtils()
        {
        }

        /// <summary>
        /// Check email, e.g. "user@example.com" or "user@dept.example.com"
        /// </summary>
        /// <param name="email"></param>
        /// <returns></returns>
        public static bool IsValidEmail(String email)
        {
            // Starts false, so null or empty input reports invalid without reaching the regex.
            Boolean valid = false;
            // A new Regex is built from EMAIL_PATTERN on every call, including calls with empty
            // input, so no pattern object is shared between calls.
            var regex = new Regex(EMAIL_PATTERN);

            // The guard also keeps null away from Regex.Match, which throws ArgumentNullException
            // for a null input.
            if (!String.IsNullOrEmpty(email))
            {
                valid = regex.Match(email).Success;
            }

            return valid;
        }

        /// <summary>
        /// Applies the same check as IsValidEmail but with ADSITE_PATTERN. Its left side allows
        /// only letters, digits, underscore and hyphen, and its dot-separated right side also drops
        /// underscore and plus.
        /// </summary>
        public static bool IsValidADSite(String adSite)
        {
            Boolean valid = false;
            // Built per call, as in IsValidEmail. The pattern needs an @ and at least one dot
            // after it, so "site@corp" fails.
            var regex = new Regex(ADSITE_PATTERN);

            if (!String.IsNullOrEmpty(adSite))
            {
                valid = regex.Match(adSite).Success;
            }

            return valid;
        }

        //
        // Handle help file path related
        #region Help path related

        /// <summary>
        /// Returns Help file path
        /// </summary>
        public static string HelpPath
        {
            // The getter finds the help file lazily and keeps the result in the static fields.
            // Once m_Initialized is set, later reads return the stored string without checking the
            // installation state or the file system.
            get
            {
                // Initialize
                if (!m_Initialized)
                {
                    // do not check
                    if (SystemInfo.GetInstallationState() != SystemInfo.InstallationState.Admin)
                    {
                        // Any installation state other than Admin stores an empty path and marks
                        // the lookup as done. The state is read once, the help file is never
                        // located, and ShowHelp then returns without opening anything.
                        m_HelpPath = String.Empty;
                        m_Initialized = true;
                        return m_HelpPath;
                    }

                    // The help file is looked for in the directory of the assembly that holds this
                    // code, not in the process's current directory.
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    // When GetDirectoryName gives null, the bare file name is kept. File.Exists
                    // then resolves that relative name against the current directory.
                    m_HelpPath = path != null ? Path.Combine(path, HELP_FILE) : HELP_FILE;

                    // The path is logged before the existence check, so a missing file still
                    // leaves a verbose log line showing the path that was tried.
                    Log.Verbose("Help file path : {0}", m_HelpPath);

                    // Only an existing file ends the lookup. If the file is missing, m_Initialized
                    // stays false but m_HelpPath still holds the non-empty path and is returned.
                    // Every later read then repeats the installation check, the path build and the
                    // log line, and picks up the file once it appears.
                    if (File.Exists(m_HelpPath))
                    {
                        m_Initialized = true;
                    }
                }

                return m_HelpPath;
            }
        }

        /// <summary>
        /// Handle F1 help button pressed
        /// </summary>
        /// <param name="parent">Parent control, e.g. dialog form.</param>
        /// <param name="keyword">Index keyword</param>
        public static void ShowHelp(Control parent, String keyword)
        {
            // The first read of HelpPath may run the lookup. An empty result, as in a non-Admin
            // state, turns the F1 request into a no-op.
            if (String.IsNullOrEmpty(HelpPath))
            {
                return;
            }

            // A non-empty path reaches Windows Forms Help.ShowHelp even when the lookup did not
            // find the file, because HelpPath returns the tried path in that case. HelpPath is
            // read a second time here, which repeats the lookup while the file is still missing.
            // The keyword is handed over unchanged, so to open one of the pages named above, pass
            // its constant.
            Help.ShowHelp(parent, HelpPath, keyword);
        }
        #endregion

    }
}
