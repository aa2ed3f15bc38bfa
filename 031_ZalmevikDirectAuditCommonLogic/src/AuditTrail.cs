using System;
using System.Data.SqlClient;
using System.Globalization;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.AuditTrail;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// The audit trail of the DirectAudit administration: each change the consoles make
    /// (installation, audit stores, roles, databases, services) is written, succeeded or failed,
    /// as an event with the change's parameters. Writing an event never fails the change; a
    /// failure to write is logged.
    /// </summary>
    public static class AuditTrail
    {
        public const string Product = "Zalmevik Suite";
        public const string Category = "DirectAudit - Administration";
        private const string CATEGORY_AGENT = "DirectAudit - Agent";

        /// <summary>
        /// The agent service's own events (recorded by wdad).
        /// </summary>
        private enum AgentEventId
        {
            StartAgentServiceSucceeded = 1,
            StartAgentServiceFailed = 2,
            StopAgentServiceSucceeded = 3,
            StopAgentServiceFailed = 4,
        }

        /// <summary>
        /// The event ids, in this order from FirstEventId.
        /// </summary>
        private enum AuditEventId
        {
            AddAuditRoleFailed = 100,
            AddAuditRoleSucceeded,
            AddAuditStoreDatabaseFailed,
            AddAuditStoreDatabaseSucceeded,
            AddAuditStoreFailed,
            AddAuditStoreSucceeded,
            AddManagementDatabaseFailed,
            AddManagementDatabaseSucceeded,
            AgentSettingsUpdateSucceeded,
            AttachAuditStoreDatabaseFailed,
            AttachAuditStoreDatabaseSucceeded,
            AttachV1AuditStoreDatabaseFailed,
            AttachV1AuditStoreDatabaseSucceeded,
            AuditRoleAssignMemberFailed,
            AuditRoleAssignMemberSucceeded,
            AuditRolePermissionsUpdateFailed,
            AuditRolePermissionsUpdateSucceeded,
            AuditRoleRemoveMemberFailed,
            AuditRoleRemoveMemberSucceeded,
            AuditRoleUpdateFailed,
            AuditRoleUpdateSucceeded,
            AuditStoreDatabaseUpdateFailed,
            AuditStoreDatabaseUpdateSucceeded,
            AuditStorePermissionsUpdateFailed,
            AuditStorePermissionsUpdateSucceeded,
            AuditStoreUpdateFailed,
            AuditStoreUpdateSucceeded,
            CreateInstallationFailed,
            CreateInstallationSucceeded,
            DeleteAuditRoleFailed,
            DeleteAuditRoleSucceeded,
            DeleteAuditStoreDatabaseFailed,
            DeleteAuditStoreDatabaseSucceeded,
            DetachAuditStoreDatabaseFailed,
            DetachAuditStoreDatabaseSucceeded,
            FailedToRestartAuditManagementService,
            FailedToRestartCollectorService,
            FailedToStartAuditManagementService,
            FailedToStartCollectorService,
            FailedToStopAuditManagementService,
            FailedToStopCollectorService,
            InstallationPermissionsUpdateFailed,
            InstallationPermissionsUpdateSucceeded,
            InstallationUpdateFailed,
            InstallationUpdateSucceeded,
            RemoveAuditStoreFailed,
            RemoveAuditStoreSucceeded,
            RemoveInstallationFailed,
            RemoveInstallationSucceeded,
            RemoveManagementDatabaseFailed,
            RemoveManagementDatabaseSucceeded,
            RestartedAuditManagementService,
            RestartedCollectorService,
            SetAuditStoreDatabaseActiveFailed,
            SetAuditStoreDatabaseActiveSucceeded,
            SetSessionReviewStatusFailed,
            SetSessionReviewStatusSucceeded,
            SetSessionReviewersFailed,
            SetSessionReviewersSucceeded,
            StartedAuditManagementService,
            StartedCollectorService,
            StoppedAuditManagementService,
            StoppedCollectorService,
        }

        /// <summary>
        /// The text an event gives for a failure: an SQL error's number and message, else the
        /// message.
        /// </summary>
        public static string GetExceptionMessage(Exception e)
        {
            SqlException sqlException = e as SqlException;
            if (sqlException != null)
            {
                return string.Format(CultureInfo.InvariantCulture, "{0} - {1}", sqlException.Number, sqlException.Message);
            }
            return e == null ? string.Empty : e.Message;
        }

        public static void NotifyStartAgentServiceSucceeded(string installationName, string machineName)
        {
            NotifyAgent(AgentEventId.StartAgentServiceSucceeded, installationName, machineName);
        }

        public static void NotifyStartAgentServiceFailed(string installationName, string machineName, string error)
        {
            NotifyAgent(AgentEventId.StartAgentServiceFailed, installationName, machineName, error);
        }

        public static void NotifyStopAgentServiceSucceeded(string installationName, string machineName)
        {
            NotifyAgent(AgentEventId.StopAgentServiceSucceeded, installationName, machineName);
        }

        public static void NotifyStopAgentServiceFailed(string installationName, string machineName, string error)
        {
            NotifyAgent(AgentEventId.StopAgentServiceFailed, installationName, machineName, error);
        }

        /// <summary>
        /// A failure to record is logged; the caller's work goes on.
        /// </summary>
        private static void NotifyAgent(AgentEventId eventId, params object[] parameters)
        {
            try
            {
                AuditTrailEventsLibrary.CreateEvent(Product, CATEGORY_AGENT, (int)eventId, parameters);
            }
            catch (Exception e)
            {
                Log.Warning("Unable to record audit-trail event {0}: {1}", eventId, e.Message);
            }
        }

        private static void Notify(AuditEventId eventId, object[] parameters)
        {
            try
            {
                Log.Verbose("Audit trail event {0}: {1}", eventId, AuditTrailUtil.ConvertToString(parameters));
                int result = AuditTrailEventsLibrary.CreateEvent(Product, Category, (int)eventId, parameters);
                if (result != AuditTrailResult.Success)
                {
                    Log.Warning("Audit trail event {0} was not written", eventId);
                }
            }
            catch (Exception e)
            {
                ZalmevikException.RethrowTerminationException(e);
                Log.Warning("Audit trail event {0} was not written: {1}", eventId, e.Message);
            }
        }

        public static void NotifyAddAuditRoleFailed(params object[] parameters)
        {
            Notify(AuditEventId.AddAuditRoleFailed, parameters);
        }

        public static void NotifyAddAuditRoleSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AddAuditRoleSucceeded, parameters);
        }

        public static void NotifyAddAuditStoreDatabaseFailed(params object[] parameters)
        {
            Notify(AuditEventId.AddAuditStoreDatabaseFailed, parameters);
        }

        public static void NotifyAddAuditStoreDatabaseSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AddAuditStoreDatabaseSucceeded, parameters);
        }

        public static void NotifyAddAuditStoreFailed(params object[] parameters)
        {
            Notify(AuditEventId.AddAuditStoreFailed, parameters);
        }

        public static void NotifyAddAuditStoreSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AddAuditStoreSucceeded, parameters);
        }

        public static void NotifyAddManagementDatabaseFailed(params object[] parameters)
        {
            Notify(AuditEventId.AddManagementDatabaseFailed, parameters);
        }

        public static void NotifyAddManagementDatabaseSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AddManagementDatabaseSucceeded, parameters);
        }

        public static void NotifyAgentSettingsUpdateSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AgentSettingsUpdateSucceeded, parameters);
        }

        public static void NotifyAttachAuditStoreDatabaseFailed(params object[] parameters)
        {
            Notify(AuditEventId.AttachAuditStoreDatabaseFailed, parameters);
        }

        public static void NotifyAttachAuditStoreDatabaseSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AttachAuditStoreDatabaseSucceeded, parameters);
        }

        public static void NotifyAttachV1AuditStoreDatabaseFailed(params object[] parameters)
        {
            Notify(AuditEventId.AttachV1AuditStoreDatabaseFailed, parameters);
        }

        public static void NotifyAttachV1AuditStoreDatabaseSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AttachV1AuditStoreDatabaseSucceeded, parameters);
        }

        public static void NotifyAuditRoleAssignMemberFailed(params object[] parameters)
        {
            Notify(AuditEventId.AuditRoleAssignMemberFailed, parameters);
        }

        public static void NotifyAuditRoleAssignMemberSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AuditRoleAssignMemberSucceeded, parameters);
        }

        public static void NotifyAuditRolePermissionsUpdateFailed(params object[] parameters)
        {
            Notify(AuditEventId.AuditRolePermissionsUpdateFailed, parameters);
        }

        public static void NotifyAuditRolePermissionsUpdateSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AuditRolePermissionsUpdateSucceeded, parameters);
        }

        public static void NotifyAuditRoleRemoveMemberFailed(params object[] parameters)
        {
            Notify(AuditEventId.AuditRoleRemoveMemberFailed, parameters);
        }

        public static void NotifyAuditRoleRemoveMemberSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AuditRoleRemoveMemberSucceeded, parameters);
        }

        public static void NotifyAuditRoleUpdateFailed(params object[] parameters)
        {
            Notify(AuditEventId.AuditRoleUpdateFailed, parameters);
        }

        public static void NotifyAuditRoleUpdateSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AuditRoleUpdateSucceeded, parameters);
        }

        public static void NotifyAuditStoreDatabaseUpdateFailed(params object[] parameters)
        {
            Notify(AuditEventId.AuditStoreDatabaseUpdateFailed, parameters);
        }

        public static void NotifyAuditStoreDatabaseUpdateSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AuditStoreDatabaseUpdateSucceeded, parameters);
        }

        public static void NotifyAuditStorePermissionsUpdateFailed(params object[] parameters)
        {
            Notify(AuditEventId.AuditStorePermissionsUpdateFailed, parameters);
        }

        public static void NotifyAuditStorePermissionsUpdateSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AuditStorePermissionsUpdateSucceeded, parameters);
        }

        public static void NotifyAuditStoreUpdateFailed(params object[] parameters)
        {
            Notify(AuditEventId.AuditStoreUpdateFailed, parameters);
        }

        public static void NotifyAuditStoreUpdateSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.AuditStoreUpdateSucceeded, parameters);
        }

        public static void NotifyCreateInstallationFailed(params object[] parameters)
        {
            Notify(AuditEventId.CreateInstallationFailed, parameters);
        }

        public static void NotifyCreateInstallationSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.CreateInstallationSucceeded, parameters);
        }

        public static void NotifyDeleteAuditRoleFailed(params object[] parameters)
        {
            Notify(AuditEventId.DeleteAuditRoleFailed, parameters);
        }

        public static void NotifyDeleteAuditRoleSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.DeleteAuditRoleSucceeded, parameters);
        }

        public static void NotifyDeleteAuditStoreDatabaseFailed(params object[] parameters)
        {
            Notify(AuditEventId.DeleteAuditStoreDatabaseFailed, parameters);
        }

        public static void NotifyDeleteAuditStoreDatabaseSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.DeleteAuditStoreDatabaseSucceeded, parameters);
        }

        public static void NotifyDetachAuditStoreDatabaseFailed(params object[] parameters)
        {
            Notify(AuditEventId.DetachAuditStoreDatabaseFailed, parameters);
        }

        public static void NotifyDetachAuditStoreDatabaseSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.DetachAuditStoreDatabaseSucceeded, parameters);
        }

        public static void NotifyFailedToRestartAuditManagementService(params object[] parameters)
        {
            Notify(AuditEventId.FailedToRestartAuditManagementService, parameters);
        }

        public static void NotifyFailedToRestartCollectorService(params object[] parameters)
        {
            Notify(AuditEventId.FailedToRestartCollectorService, parameters);
        }

        public static void NotifyFailedToStartAuditManagementService(params object[] parameters)
        {
            Notify(AuditEventId.FailedToStartAuditManagementService, parameters);
        }

        public static void NotifyFailedToStartCollectorService(params object[] parameters)
        {
            Notify(AuditEventId.FailedToStartCollectorService, parameters);
        }

        public static void NotifyFailedToStopAuditManagementService(params object[] parameters)
        {
            Notify(AuditEventId.FailedToStopAuditManagementService, parameters);
        }

        public static void NotifyFailedToStopCollectorService(params object[] parameters)
        {
            Notify(AuditEventId.FailedToStopCollectorService, parameters);
        }

        public static void NotifyInstallationPermissionsUpdateFailed(params object[] parameters)
        {
            Notify(AuditEventId.InstallationPermissionsUpdateFailed, parameters);
        }

        public static void NotifyInstallationPermissionsUpdateSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.InstallationPermissionsUpdateSucceeded, parameters);
        }

        public static void NotifyInstallationUpdateFailed(params object[] parameters)
        {
            Notify(AuditEventId.InstallationUpdateFailed, parameters);
        }

        public static void NotifyInstallationUpdateSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.InstallationUpdateSucceeded, parameters);
        }

        public static void NotifyRemoveAuditStoreFailed(params object[] parameters)
        {
            Notify(AuditEventId.RemoveAuditStoreFailed, parameters);
        }

        public static void NotifyRemoveAuditStoreSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.RemoveAuditStoreSucceeded, parameters);
        }

        public static void NotifyRemoveInstallationFailed(params object[] parameters)
        {
            Notify(AuditEventId.RemoveInstallationFailed, parameters);
        }

        public static void NotifyRemoveInstallationSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.RemoveInstallationSucceeded, parameters);
        }

        public static void NotifyRemoveManagementDatabaseFailed(params object[] parameters)
        {
            Notify(AuditEventId.RemoveManagementDatabaseFailed, parameters);
        }

        public static void NotifyRemoveManagementDatabaseSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.RemoveManagementDatabaseSucceeded, parameters);
        }

        public static void NotifyRestartedAuditManagementService(params object[] parameters)
        {
            Notify(AuditEventId.RestartedAuditManagementService, parameters);
        }

        public static void NotifyRestartedCollectorService(params object[] parameters)
        {
            Notify(AuditEventId.RestartedCollectorService, parameters);
        }

        public static void NotifySetAuditStoreDatabaseActiveFailed(params object[] parameters)
        {
            Notify(AuditEventId.SetAuditStoreDatabaseActiveFailed, parameters);
        }

        public static void NotifySetAuditStoreDatabaseActiveSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.SetAuditStoreDatabaseActiveSucceeded, parameters);
        }

        public static void NotifySetSessionReviewStatusFailed(params object[] parameters)
        {
            Notify(AuditEventId.SetSessionReviewStatusFailed, parameters);
        }

        public static void NotifySetSessionReviewStatusSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.SetSessionReviewStatusSucceeded, parameters);
        }

        public static void NotifySetSessionReviewersFailed(params object[] parameters)
        {
            Notify(AuditEventId.SetSessionReviewersFailed, parameters);
        }

        public static void NotifySetSessionReviewersSucceeded(params object[] parameters)
        {
            Notify(AuditEventId.SetSessionReviewersSucceeded, parameters);
        }

        public static void NotifyStartedAuditManagementService(params object[] parameters)
        {
            Notify(AuditEventId.StartedAuditManagementService, parameters);
        }

        public static void NotifyStartedCollectorService(params object[] parameters)
        {
            Notify(AuditEventId.StartedCollectorService, parameters);
        }

        public static void NotifyStoppedAuditManagementService(params object[] parameters)
        {
            Notify(AuditEventId.StoppedAuditManagementService, parameters);
        }

        public static void NotifyStoppedCollectorService(params object[] parameters)
        {
            Notify(AuditEventId.StoppedCollectorService, parameters);
        }
    }
}
