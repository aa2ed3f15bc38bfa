/*
 * Turns enum values from the gateway database and logic API into display text taken from the
 * assembly's resources, and formats durations and sizes. Every enum overload is a static switch.
 * Except for AffinityType, each starts from an empty string and assigns the resource for each
 * listed member, so any value without a case comes back as string.Empty. The AffinityType overload
 * instead returns hard-coded text, with a combined label for anything unlisted. The class has only
 * a private constructor and no state, so its members are called statically and need no particular
 * order.
 */
extern alias gateway;
using System;
using System.Text;
using System.Globalization;

using Zalmevik.Garratia;
using gateway::Zalmevik.DirectAudit.GatewayDatabase;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit.Common.Logic
{
	/// <summary>
	/// Provides string conversion for enums.
	/// </summary>
	public sealed class DisplayString
	{
        /// <summary>
        /// One unit
        /// </summary>
        private const double ONE_UNIT = 1024;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
		private DisplayString() { }
		#endregion

		#region Installation Right
        /// <summary>
        /// Maps each of the fourteen listed installation rights to its label. A value matching no
        /// case, such as a member added to the enum later or an integer cast to it, falls through
        /// with rt still empty.
        /// </summary>
        public static string Get(InstallationRight accessRight)
		{
            string rt = string.Empty;

            switch (accessRight)
            {
                case InstallationRight.ChangePermission:
                    rt = Properties.Resources.INSTALL_RIGHT_CHANGE_PERMISSION;
                    break;

                case InstallationRight.ManageAuditDatabaseList:
                    rt = Properties.Resources.INSTALL_RIGHT_MANAGE_AUDIT_DB_LIST;
                    break;

                case InstallationRight.ManageAuditedMachine:
                    rt = Properties.Resources.INSTALL_RIGHT_MANAGE_AUDITED_MACHINES;
                    break;

                case InstallationRight.ManageAuditRole:
                    rt = Properties.Resources.INSTALL_RIGHT_MANAGE_AUDIT_ROLE;
                    break;

                case InstallationRight.ManageCollector:
                    rt = Properties.Resources.INSTALL_RIGHT_MANAGE_COLLECTOR;
                    break;

                case InstallationRight.ManageLicense:
                    rt = Properties.Resources.INSTALL_RIGHT_MANAGE_LICENSE;
                    break;

                case InstallationRight.ManageMangementDatabaseList:
                    rt = Properties.Resources.INSTALL_RIGHT_MANAGE_MGNT_DB_LIST;
                    break;

                case InstallationRight.ManagePublication:
                    rt = Properties.Resources.INSTALL_RIGHT_MANAGE_PUBLICATION;
                    break;

                case InstallationRight.ManageQuery:
                    rt = Properties.Resources.INSTALL_RIGHT_MANAGE_QUERY;
                    break;

                case InstallationRight.ModifyName:
                    rt = Properties.Resources.INSTALL_RIGHT_MODIFY_NAME;
                    break;

                case InstallationRight.ManageReporting:
                    rt = Properties.Resources.INSTALL_RIGHT_MANAGE_REPORTING;
                    break;

                case InstallationRight.ManageAlerts:
                    rt = Properties.Resources.INSTALL_RIGHT_MANAGE_ALERTS; 
                    break;
                case InstallationRight.ManagePopup:
                    rt = Properties.Resources.INSTALL_RIGHT_MODIFY_POPUP;
                    break;
                case InstallationRight.ManageAuditOption:
                    rt = Properties.Resources.INSTALL_RIGHT_MODIFY_AUDIT_OPTION;
                    break;
            }

			// Callers get an empty string rather than null or an exception for an unmapped right,
			// so a blank label is the only sign that a case is missing.
			return rt;
		}
		#endregion

		#region Management Database Right
        /// <summary>
        /// Covers six management database rights with MGNT_DB_RIGHT resource keys; ManageSQLLogin
        /// reads the MANAGE_LOGIN key.
        /// </summary>
        public static string Get(ManagementDatabaseRight accessRight)
		{
            string rt = string.Empty;

            switch (accessRight)
            {
                case ManagementDatabaseRight.ChangePermission:
                    rt = Properties.Resources.MGNT_DB_RIGHT_CHANGE_PERMISSION;
                    break;

                case ManagementDatabaseRight.ManageSite:
                    rt = Properties.Resources.MGNT_DB_RIGHT_MANAGE_SITE;
                    break;

                case ManagementDatabaseRight.ManageSQLLogin:
                    rt = Properties.Resources.MGNT_DB_RIGHT_MANAGE_LOGIN;
                    break;

                case ManagementDatabaseRight.ModifyName:
                    rt = Properties.Resources.MGNT_DB_RIGHT_MODIFY_NAME;
                    break;

                case ManagementDatabaseRight.RemoveDatabase:
                    rt = Properties.Resources.MGNT_DB_RIGHT_REMOVE_DATABASE;
                    break;

                case ManagementDatabaseRight.ManageTrace:
                    rt = Properties.Resources.MGNT_DB_RIGHT_MANAGE_TRACE;
                    break;
            }

			return rt;
		}
		#endregion

		#region Audit Store Right
        /// <summary>
        /// Covers eight audit store rights. Several members share names with
        /// ManagementDatabaseRight, but the argument's enum type picks the overload, so each enum
        /// gets its own label set.
        /// </summary>
        public static string Get(AuditStoreRight accessRight)
		{
            string rt = string.Empty;

            switch (accessRight)
            {
                case AuditStoreRight.ChangePermission:
                    rt = Properties.Resources.AUDIT_STORE_RIGHT_CHANGE_PERMISSION;
                    break;

                case AuditStoreRight.ManageSite:
                    rt = Properties.Resources.AUDIT_STORE_RIGHT_MANAGE_SITE;
                    break;

                case AuditStoreRight.ManageSQLLogin:
                    rt = Properties.Resources.AUDIT_STORE_RIGHT_MANAGE_LOGIN;
                    break;

                case AuditStoreRight.ModifyName:
                    rt = Properties.Resources.AUDIT_STORE_RIGHT_MODIFY_NAME;
                    break;

                case AuditStoreRight.ManageDatabase:
                    rt = Properties.Resources.AUDIT_STORE_RIGHT_MANAGE_DB;
                    break;

                case AuditStoreRight.ManageCollector:
                    rt = Properties.Resources.AUDIT_STORE_RIGHT_MANAGE_COLLECTOR;
                    break;

                case AuditStoreRight.ManageAuditedMachine:
                    rt = Properties.Resources.AUDIT_STORE_RIGHT_MANAGE_AUDITED_MACHINE;
                    break;

                case AuditStoreRight.ManageTrace:
                    rt = Properties.Resources.AUDIT_STORE_RIGHT_MANAGE_TRACE;
                    break;
            }

			return rt;
		}
		#endregion

		#region Query Right
        /// <summary>
        /// Four query rights, each with its own QUERY_RIGHT resource; any other value returns the
        /// empty string.
        /// </summary>
        public static string Get(QueryRight accessRight)
		{
            string rt = string.Empty;

			switch ( accessRight )
			{
				case QueryRight.ChangePermission:
                    rt = Properties.Resources.QUERY_RIGHT_CHANGE_PERMISSION;
					break;

				case QueryRight.Delete:
                    rt = Properties.Resources.QUERY_RIGHT_DELETE ;
					break ;

				case QueryRight.Modify:
                    rt = Properties.Resources.QUERY_RIGHT_MODIFY;
					break ;

				case QueryRight.Read:
                    rt = Properties.Resources.QUERY_RIGHT_READ;
					break ;
			}

			return rt ;
		}
		#endregion

		#region Audit Trail Right
        /// <summary>
        /// Gives the short label for the four audit trail rights; GetDescription returns the longer
        /// text for the same members.
        /// </summary>
        public static string Get(AuditTrailRight accessRight)
		{
            string rt = string.Empty;

			switch ( accessRight )
            {
                case AuditTrailRight.Read:
                    rt = Properties.Resources.AUDIT_TRAIL_READ;
					break ;

                case AuditTrailRight.UpdateStatus:
                    rt = Properties.Resources.AUDIT_TRAIL_UPDATE_STATUS;
					break;

                case AuditTrailRight.Replay:
                    rt = Properties.Resources.AUDIT_TRAIL_REPLAY;
					break ;

                case AuditTrailRight.Delete:
                    rt = Properties.Resources.AUDIT_TRAIL_DELETE;
					break ;
			}

			return rt;
		}
		#endregion

		#region Audit Role Right
        /// <summary>
        /// Only three role rights are mapped: membership, definition and permission changes.
        /// </summary>
        public static string Get(AuditRoleRight accessRight)
		{
            string rt = string.Empty;

			switch ( accessRight )
			{

                case AuditRoleRight.ChangeMembership:
                    rt = Properties.Resources.ROLE_RIGHT_CHANGE_MEMBERSHIP;
					break ;

                case AuditRoleRight.ChangeDefinition:
                    rt = Properties.Resources.ROLE_RIGHT_CHANGE_DEFINITION;
					break ;

				case AuditRoleRight.ChangePermission:
                    rt = Properties.Resources.ROLE_RIGHT_CHANGE_PERMISSION;
					break ;
			}

			return rt ;
		}
        #endregion

        #region SessionState
        public static string Get(State state)
        {
            string rt = string.Empty;

            // Both sides are cast to int, so matching is by numeric value and picks the same case
            // as switching on the enum directly; a number with no member listed here returns
            // empty.
            switch ((int)state)
            {
                case (int)State.Unknown:
                    rt = Properties.Resources.SESSION_STATE_UNKNOWN;
                    break;

                case (int)State.InProgress:
                    rt = Properties.Resources.SESSION_STATE_INPROGRESS;
                    break;

                case (int)State.Terminated:
                    rt = Properties.Resources.SESSION_STATE_TERMINATED;
                    break;

                case (int)State.Disconnected:
                    rt = Properties.Resources.SESSION_STATE_DISCONNECTED;
                    break;

                case (int)State.Completed:
                    rt = Properties.Resources.SESSION_STATE_COMPLETED;
                    break;
                }

            return rt;
        }
        #endregion

        #region SessionStatus
        /// <summary>
        /// Six session statuses, from None through ToBeDeleted, each with its own resource; None
        /// has explicit text of its own rather than falling through to empty.
        /// </summary>
        public static string Get(SessionStatus sessionStatus)
        {
            string rt = string.Empty;

            switch (sessionStatus)
            {
                case SessionStatus.None:
                    rt = Properties.Resources.SESSION_STATUS_NONE;
                    break;

                case SessionStatus.ToBeReviewed:
                    rt = Properties.Resources.SESSION_STATUS_TO_BE_REVIEWED;
                    break;

                case SessionStatus.Reviewed:
                    rt = Properties.Resources.SESSION_STATUS_REVIEWED;
                    break;

                case SessionStatus.PendingForAction:
                    rt = Properties.Resources.SESSION_STATUS_PENDING_FOR_ACTION;
                    break;

                case SessionStatus.KeepForever:
                    rt = Properties.Resources.SESSION_STATUS_KEEP_FOREVER;
                    break;

                case SessionStatus.ToBeDeleted:
                    rt = Properties.Resources.SESSION_STATUS_TO_BE_DELETED;
                    break;

            }

            return rt;
        }
        #endregion

        #region Audit Trail Right
        /// <summary>
        /// Returns the long description for an audit trail right from the _DESC resources, covering
        /// the same four members as the short-label Get overload.
        /// </summary>
        public static string GetDescription(AuditTrailRight accessRight)
		{
            string rt = string.Empty;

			switch (accessRight)
            {
                case AuditTrailRight.Read:
                    rt = Properties.Resources.AUDIT_TRAIL_READ_DESC;
					break ;

                case AuditTrailRight.UpdateStatus:
                    rt = Properties.Resources.AUDIT_TRAIL_RIGHT_UPDATE_STATUS_DESC;
					break;

                case AuditTrailRight.Replay:
                    rt = Properties.Resources.AUDIT_TRAIL_REPLAY_DESC;
					break ;

				case AuditTrailRight.Delete:
                    rt = Properties.Resources.AUDIT_TRAIL_DELETE_DESC;
					break ;
			}

			return rt;
		}
		#endregion

		#region Browse Database Result
        /// <summary>
        /// Unknown has its own resource here, so the empty string comes back only for values
        /// outside the six listed members.
        /// </summary>
        public static string Get(BrowseDatabaseResult browseStatus)
		{
			string text = string.Empty ;

			switch ( browseStatus )
			{
				case BrowseDatabaseResult.Valid :
							text = text = Properties.Resources.BROWSE_DB_RESULT_VALID;
							break ;

				case BrowseDatabaseResult.AccessDenied :
							text = Properties.Resources.BROWSE_DB_RESULT_ACCESS_DENIED;
							break ;

				case BrowseDatabaseResult.AlreadyExists :
							text = Properties.Resources.BROWSE_DB_RESULT_ALREADY_EXISTS;
							break ;

				case BrowseDatabaseResult.InvalidDatabaseType :
                            text = Properties.Resources.BROWSE_DB_RESULT_INVALID_DB_TYPE;
							break ;

				case BrowseDatabaseResult.AlreadyUsedByAnotherInstallation :
							text = Properties.Resources.BROWSE_DB_RESULT_USERD_BY_ANOTHER_INSTALLATION;
							break ;

				case BrowseDatabaseResult.Unknown :
                            text = Properties.Resources.BROWSE_DB_RESULT_UNKNOWN;
							break ;
			}

			return text ;
		}
        #endregion

		#region Database Status
		/// <summary>
		/// Three database states are mapped, Unknown included; anything else yields an empty
		/// string.
		/// </summary>
		public static string Get( DatabaseStatus status )
		{
			string statusText = string.Empty ;

			switch ( status )
			{
				case DatabaseStatus.Connected :
					statusText = Properties.Resources.DB_STATUS_CONNECTED;
					break ;

				case DatabaseStatus.Disconnected :
					statusText = Properties.Resources.DB_STATUS_DISCONNECTED;
					break ;

				case DatabaseStatus.Unknown :
					statusText = Properties.Resources.DB_STATUS_UNKNOWN;
					break ;
			}

			return statusText ;
		}
		#endregion

		#region Audited Machine Status
        /// <summary>
        /// Connected, SpoolPartitionFull and Disconnected are the only machine states with text.
        /// </summary>
        public static string Get(AuditedMachineStatus status)
		{
			string statusText = string.Empty ;

			switch ( status )
			{
				case AuditedMachineStatus.Connected :
					statusText = Properties.Resources.MACHINE_STATUS_CONNECTED;
					break ;

				case AuditedMachineStatus.SpoolPartitionFull :
					statusText = Properties.Resources.MACHINE_STATUS_SPOOL_PARTITION_FULL;
					break ;

				case AuditedMachineStatus.Disconnected :
					statusText = Properties.Resources.MACHINE_STATUS_DISCONNECTED;
					break ;
			}

			return statusText ;
		}
		#endregion

		#region Collector Status
        /// <summary>
        /// Collector states mirror the machine states, with AddressInUse taking the place of the
        /// spool case.
        /// </summary>
        public static string Get(CollectorStatus status)
		{
			string statusText = string.Empty ;

			switch ( status )
			{
				case CollectorStatus.Connected :
					statusText = Properties.Resources.COLLECTOR_STATUS_CONNECTED;
					break ;

				case CollectorStatus.AddressInUse :
					statusText = Properties.Resources.COLLECTOR_STATUS_ADDRESS_IN_USE;
					break ;

				case CollectorStatus.Disconnected :
					statusText = Properties.Resources.COLLECTOR_STATUS_DISCONNECTED;
					break ;
			}

			return statusText ;
		}
		#endregion

		#region Publication Status
        /// <summary>
        /// Only the two publication states are mapped.
        /// </summary>
        public static string Get(PublicationStatus status)
		{
			string statusText = string.Empty ;

			switch ( status )
			{
				case PublicationStatus.Synchronized :
					statusText = Properties.Resources.PUBLICATION_STATUS_SYNC;
					break ;

				case PublicationStatus.NonSynchronized :
					statusText = Properties.Resources.PUBLICATION_STATUS_NON_SYNC;
					break ;
			}

			return statusText ;
		}
		#endregion

		#region VersionDatabaseType
        /// <summary>
        /// Gets text based on the database type
        /// </summary>
        /// <param name="databaseType">Parameter type is VersionDatabaseType</param>
        /// <returns>string</returns>
        public static string Get(VersionDatabaseType databaseType)
        {
            // Matching cases return directly, so text is reached only through default and stays
            // empty.
            string text = string.Empty;

            switch (databaseType)
            {
                case VersionDatabaseType.AuditServer:
                    return Properties.Resources.VERSIONDATABASETYPE_AUDIT_SERVER;

                case VersionDatabaseType.AuditStoreDatabase:
                    return Properties.Resources.VERSIONDATABASETYPE_AUDIT_STORE_DATABASE;

                case VersionDatabaseType.Reporting:
                    return Properties.Resources.VERSIONDATABASETYPE_REPORTING_DATABASE;

                default:
                    break;
            }

            return text;
        }    
        #endregion

        #region WashEventType
        /// <summary>
        /// Maps the thirteen listed window event types to EVENT_TYPE resources; an unlisted type
        /// gives the empty string.
        /// </summary>
        public static string Get(WashEventType value)
        {
            string rt = string.Empty;

            switch (value)
            {
                case WashEventType.Activate:
                    rt = Properties.Resources.EVENT_TYPE_ACTIVATE;
                    break;

                case WashEventType.Clicktext:
                    rt = Properties.Resources.EVENT_TYPE_CLICKTEXT;
                    break;

                case WashEventType.ConsoleText:
                    rt = Properties.Resources.EVENT_TYPE_CONSOLETEXT;
                    break;

                case WashEventType.Create:
                    rt = Properties.Resources.EVENT_TYPE_CREATE;
                    break;

                case WashEventType.Deactivate:
                    rt = Properties.Resources.EVENT_TYPE_DEACTIVATE;
                    break;

                case WashEventType.Destroy:
                    rt = Properties.Resources.EVENT_TYPE_DESTROY;
                    break;

                case WashEventType.Maximize:
                    rt = Properties.Resources.EVENT_TYPE_MAXIMIZE;
                    break;

                case WashEventType.Minimize:
                    rt = Properties.Resources.EVENT_TYPE_MINIMIZE;
                    break;

                case WashEventType.RectangleChange:
                    rt = Properties.Resources.EVENT_TYPE_RECTANGLECHANGE;
                    break;

                case WashEventType.Restore:
                    rt = Properties.Resources.EVENT_TYPE_RESTORE;
                    break;

                case WashEventType.Settext:
                    rt = Properties.Resources.EVENT_TYPE_SETTEXT;
                    break;

                case WashEventType.WindowActivate:
                    rt = Properties.Resources.EVENT_TYPE_WINDOWACTIVATE;
                    break;

                case WashEventType.Desktop:
                    rt = Properties.Resources.EVENT_TYPE_DESKTOP;
                    break;
            }

            return rt;
        }    
        #endregion

        #region Time
        /// <summary>
        /// The agent systems an audit store takes.
        /// </summary>
        public static string Get(AffinityType affinity)
        {
            // The labels here are literals, not resources, so they are not localized. Every value
            // other than Windows and Unix, including any unlisted or combined value, returns the
            // combined label.
            switch (affinity)
            {
                case AffinityType.Windows:
                    return "Windows";
                case AffinityType.Unix:
                    return "UNIX";
                default:
                    return "Windows and UNIX";
            }
        }

        /// <summary>
        /// Appends each non-zero part in the order days, hours, minutes, seconds. Each part uses
        /// the singular resource when it is exactly 1 and the plural when it is greater. Example: 3
        /// days, 0 hours, 5 minutes and 1 second gives TEXT_DAYS(3) + TEXT_MINUTES(5) +
        /// TEXT_SECOND(1). No separators are added, so any spacing must come from the resource
        /// formats.
        /// </summary>
        public static string Get(TimeSpan time)
        {
            StringBuilder sb = new StringBuilder();

            // A zero duration shows as one second instead of an empty string. A non-zero duration
            // under a second, such as 500 ms, has all four parts at 0 and returns empty, and so
            // does a negative duration, whose parts are never 1 or greater.
            if (time.Ticks == 0)
                sb.AppendFormat(Properties.Resources.TEXT_SECOND, 1);

            if (time.Days == 1)
                sb.AppendFormat(Properties.Resources.TEXT_DAY, time.Days);
            else if (time.Days > 1)
                sb.AppendFormat(Properties.Resources.TEXT_DAYS, time.Days);

            if (time.Hours == 1)
                sb.AppendFormat(Properties.Resources.TEXT_HOUR, time.Hours);
            else if (time.Hours > 1)
                sb.AppendFormat(Properties.Resources.TEXT_HOURS, time.Hours);

            if (time.Minutes == 1)
                sb.AppendFormat(Properties.Resources.TEXT_MINUTE, time.Minutes);
            else if (time.Minutes > 1)
                sb.AppendFormat(Properties.Resources.TEXT_MINUTES, time.Minutes);

            if (time.Seconds == 1)
                sb.AppendFormat(Properties.Resources.TEXT_SECOND, time.Seconds);
            else if (time.Seconds > 1)
                sb.AppendFormat(Properties.Resources.TEXT_SECONDS, time.Seconds);

            // Milliseconds are never shown, and Days has no upper cap, so long spans stay in days
            // rather than rolling into larger units.
            return sb.ToString();
        }    
        #endregion

        #region Size
        /// <summary>
        /// Picks the largest of KB, MB or GB that keeps the shown number below 1024.
        /// </summary>
        public static string GetSize(int size)
        {
            string sizeString = string.Empty;

            // The figure in KB is size times 8, computed in double so large sizes do not overflow
            // int; for example, 100 gives 800.
            double kb = size * 8d;

            // A result under 1024 KB, including zero or a negative size, is shown in KB; 800
            // prints as 800.00 in cultures with two default decimal digits.
            if (kb < ONE_UNIT)
                sizeString = string.Format(CultureInfo.CurrentCulture, Properties.Resources.TEXT_KB, kb.ToString("F", CultureInfo.CurrentCulture));
            else
            {
                // For example, size 200 gives 1600 KB, which is 1.5625 MB and shows as 1.56 with
                // the "F" format's culture default of decimal digits.
                double mb = kb / ONE_UNIT;
                if (mb < ONE_UNIT)
                {
                    sizeString = string.Format(CultureInfo.CurrentCulture, Properties.Resources.TEXT_MB, mb.ToString("F", CultureInfo.CurrentCulture));
                }
                else
                {
                    // Reached once the MB value reaches 1024; for example, size 131072 gives
                    // 1048576 KB, which is 1024 MB and shows as 1.00 GB. There is no larger unit,
                    // so bigger sizes stay in GB.
                    double gb = mb / ONE_UNIT;
                    sizeString = string.Format(CultureInfo.CurrentCulture, Properties.Resources.TEXT_GB, gb.ToString("F", CultureInfo.CurrentCulture));
                }
            }

            return sizeString;
        }
        #endregion      
    }
}
