/*
 * Turns session logons and computer role-assignment changes into audit events and writes each one
 * through the shared Broker. Each public Send method logs at debug level, then calls one of two
 * private SendEvent overloads inside a try/catch that only logs failures, so an exception while
 * sending does not reach the caller. Both overloads go through Send, which opens a fresh async
 * channel per event, lets the overload fill and write one reliable packet, and closes the channel
 * even if that fails. The two packet kinds share one field layout and differ in category, which
 * machine and user they name, and how the parameter string is built.
 */
using System;
using log4net;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Vegas.Client;
using Zalmevik.Garratia.Vegas.Common;
using Zalmevik.DirectAudit.AuditTrail;

namespace Zalmevik.Server.Audit
{
    public class AuditTrail
    {
        private static readonly ILog m_logger = LogManager.GetLogger("AuditTrail");
        private Broker m_broker;
        
        /// <summary>
        /// These strings are written verbatim into every packet, so changing them changes what is
        /// sent for every event.
        /// </summary>
        private const string EventProductName = "Zalmevik Suite";
        private const string EventCategory_DZ_Windows = "DirectAuthorize - Windows";
        private const string EventCategory_ZalmevikConfiguration = "Zalmevik Configuration";
        /// <summary>
        /// Role value sent with every remote logon success event.
        /// </summary>
        private const string PassThroughRole = "pass-through";
        /// <summary>
        /// Written as the int field after the session Guid in both packet layouts.
        /// </summary>
        private const int NoSessionId = -1;

        // Used in logging if a string is null
        private const string None = "<none>";

        /// <summary>
        /// The numeric value of each member goes out as the event id, so existing members must keep
        /// their numbers.
        /// </summary>
        private enum AuditEventId
        {
            ConsoleLogonSuccess = 1,
            ConsoleLogonFailure = 2,
            RemoteLogonSuccess = 3,
            RemoteLogonFailure = 4,
            RunAsRoleSuccess = 5,
            RunAsRoleFailure = 6,
            CreateDesktopSuccess = 7,
            CreateDesktopFailure = 8,
            NetworkAccess = 9,
            ConsoleLogonFailureV2 = 10,
            RemoteLogonFailureV2 = 11,
            RunAsRoleSuccessV2 = 12,
            RunAsRoleFailureV2 = 13,
            CreateDesktopSuccessV2 = 14,
            CreateDesktopFailureV2 = 15,
            SwitchDesktopSuccessV2 = 16,
            SwitchDesktopFailureV2 = 17,
            RunAsRoleFailureV3 = 18,
            CreateDesktopFailureV3 = 19,
            SwitchDesktopFailureV3 = 20,
            JoinToZoneSuccess = 21,
            JoinToZoneFailure = 22,
            LeaveFromZoneSuccess = 23,
            LeaveFromZoneFailure = 24,
            AddRoleSuccess = 25,
            AddRoleFailure = 26,
            AddRoleAssignmentSuccess = 27,
            AddRoleAssignmentFailure = 28,

            // DAT events 907-910 start here
            AddRoleAssignmentToComputerSuccess = 907,
            AddRoleAssignmentToComputerFailure = 908,
            DeleteRoleAssignmentFromComputerSuccess = 909,
            DeleteRoleAssignmentFromComputerFailure = 910
        }

        /// <summary>
        /// Every Send opens its channel through the broker, so a null broker is rejected here
        /// rather than on the first event.
        /// </summary>
        public AuditTrail(Broker broker)
        {
            if (broker == null)
            {
                throw new ArgumentNullException("broker");
            }

            m_broker = broker;
        }

        /// <summary>
        /// auditSessionInfo must not be null, since it is dereferenced in the debug line before the
        /// try. The event carries the pass-through role and an empty desktop Guid as its two
        /// parameters, and the same values are repeated in the error log if sending throws.
        /// </summary>
        public void SendLogonSuccess(AuditSessionInfo auditSessionInfo)
        {
            m_logger.DebugFormat("Sending logon success event for {0}", auditSessionInfo.UserName);
            AuditEventId auditEventId = AuditEventId.RemoteLogonSuccess;
            string role = PassThroughRole;
            Guid desktopGuid = Guid.Empty;
            try
            {
                SendEvent(auditEventId, auditSessionInfo.UserName, auditSessionInfo.UserSid, auditSessionInfo.SessionGuid,
                    auditSessionInfo.TargetHostname, role, desktopGuid);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat(
                    "Unable to log logon success audit trail event: (Event={0}, UserName={1}, Sid='{2}', SessionGuid={3}," +
                    " TargetMachine={4}, Role='{5}', DesktopGuid={6}): {7}",
                    auditEventId,
                    auditSessionInfo.UserName ?? None, auditSessionInfo.UserSid ?? None,
                    auditSessionInfo.SessionGuid, auditSessionInfo.TargetHostname ?? None, role, desktopGuid, ex);
            }
        }

        /// <summary>
        /// Uses the V2 failure id and passes failureReason as the only parameter; as with logon
        /// success, a null auditSessionInfo throws from the debug line, outside the catch.
        /// </summary>
        public void SendLogonFailure(AuditSessionInfo auditSessionInfo, string failureReason)
        {
            m_logger.DebugFormat("Sending logon failure event for {0}", auditSessionInfo.UserName);
            AuditEventId auditEventId = AuditEventId.RemoteLogonFailureV2;
            try
            {
                SendEvent(auditEventId, auditSessionInfo.UserName, auditSessionInfo.UserSid, auditSessionInfo.SessionGuid,
                    auditSessionInfo.TargetHostname, failureReason);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat(
                    "Unable to log logon failure audit trail event: (Event={0}, UserName={1}, Sid='{2}', SessionGuid={3}, " +
                    "TargetMachine={4}, FailureReason='{5}'): {6}", 
                    auditEventId, auditSessionInfo.UserName ?? None,
                    auditSessionInfo.UserSid ?? None, auditSessionInfo.SessionGuid, auditSessionInfo.TargetHostname ?? None,
                    failureReason, ex);
            }
        }

        /// <summary>
        /// The ToString call sits inside the try, so a null roleAssignmentInfo is logged as an
        /// error rather than thrown. The event id sent comes from roleAssignmentInfo.Success, not
        /// from which of the four role-assignment methods is called.
        /// </summary>
        public void SendAddRoleAssignmentToComputerSucceeded(RoleAssignmentInfo roleAssignmentInfo)
        {
            try
            {
                m_logger.DebugFormat("Sending 'add role assignment to computer succeeded' event for {0}", roleAssignmentInfo.ToString());

                SendEvent(roleAssignmentInfo, false, null);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Unable to log 'add role assignment to computer succeeded' event. {0}", ex);
            }
        }

        public void SendAddRoleAssignmentToComputerFailed(RoleAssignmentInfo roleAssignmentInfo, string error)
        {
            try
            {
                m_logger.DebugFormat("Sending 'add role assignment to computer failed' event for {0}. Error: {1}", roleAssignmentInfo.ToString(), Utilities.NoneIfNullOrEmpty(error));

                SendEvent(roleAssignmentInfo, false, error);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Unable to log 'add role assignment to computer failed' event. {0}", ex);
            }
        }

        public void SendDeleteRoleAssignmentFromComputerSucceeded(RoleAssignmentInfo roleAssignmentInfo)
        {
            try
            {
                m_logger.DebugFormat("Sending 'delete role assignment from computer succeeded' event for {0}", roleAssignmentInfo.ToString());

                SendEvent(roleAssignmentInfo, true, null);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Unable to log 'delete role assignment from computer succeeded' event. {0}", ex);
            }
        }

        public void SendDeleteRoleAssignmentFromComputerFailed(RoleAssignmentInfo roleAssignmentInfo, string error)
        {
            try
            {
                m_logger.DebugFormat("Sending 'delete role assignment from computer failed' event for {0}. Error: {1}", roleAssignmentInfo.ToString(), Utilities.NoneIfNullOrEmpty(error));

                SendEvent(roleAssignmentInfo, true, error);
            }
            catch (Exception ex)
            {
                m_logger.ErrorFormat("Unable to log 'delete role assignment from computer failed' event. {0}", ex);
            }
        }
        
        /// <summary>
        /// The metadata is a byte 1 followed by a fresh Guid that is also passed as the channel's
        /// log id. The finally block closes the channel whether or not the action throws, and any
        /// exception still propagates to the public method's catch.
        /// </summary>
        private void Send(Action<AsyncChannel> action)
        {
            var logId = Guid.NewGuid();
            var metadata = new MemoryWriter(true);
            metadata.Put((byte)1);
            metadata.Put(logId);
            var channel = m_broker.OpenAsyncChannel(new Guid("{9EB91FEA-BE61-45e7-A13D-0A0F8DD0D366}"), logId, metadata.ToArray());
            try
            {
                action.Invoke(channel);
            }
            finally
            {
                channel.Close();
            }
        }

        /// <summary>
        /// Builds a configuration-category event in which the assigner fills the user fields, the
        /// local machine name fills the machine field and the session Guid is empty.
        /// </summary>
        private void SendEvent(RoleAssignmentInfo roleAssignmentInfo, bool isDelete, string error)
        {
            Send(channel =>
            {
                if (roleAssignmentInfo == null)
                {
                    throw new ArgumentNullException("SendEvent.roleAssignmentInfo");
                }

                string parameters = roleAssignmentInfo.ToParametersString();

                AuditEventId auditEventId;
                // isDelete picks delete versus add and Success picks success versus failure; for
                // example isDelete=true with Success=false gives 910, isDelete=false with
                // Success=true gives 907.
                if (isDelete)
                {
                    auditEventId = roleAssignmentInfo.Success ? AuditEventId.DeleteRoleAssignmentFromComputerSuccess : AuditEventId.DeleteRoleAssignmentFromComputerFailure;
                }
                else
                {
                    auditEventId = roleAssignmentInfo.Success ? AuditEventId.AddRoleAssignmentToComputerSuccess : AuditEventId.AddRoleAssignmentToComputerFailure;
                }

                // Only failures append the error, after a comma, to the parameter string; on
                // success the error argument is not used.
                if (!roleAssignmentInfo.Success)
                {
                    error = Utilities.NoneIfNullOrEmpty(error);

                    // Backslashes are escaped first so the backslashes added before commas and
                    // semicolons are not doubled afterwards; for example the error a,b\c becomes
                    // a\,b\\c, and parameters P becomes P,a\,b\\c.
                    error = error.Replace("\\", "\\\\");
                    error = error.Replace(",", "\\,");
                    error = error.Replace(";", "\\;");

                    parameters = $"{parameters},{error}";
                }

                // Field order, shared with the session overload: byte 2, product, category, event
                // id, UTC time, machine, user, SID, Guid, session id, parameters.
                var channelPayload = channel.StartPacket(true /*reliable*/);
                channelPayload.Put((byte)2);
                channelPayload.Put(EventProductName);
                channelPayload.Put(EventCategory_ZalmevikConfiguration);
                channelPayload.Put((int)auditEventId);
                channelPayload.Put(DateTime.UtcNow);
                channelPayload.Put(Environment.MachineName);
                channelPayload.Put(roleAssignmentInfo.Assigner);
                channelPayload.Put(roleAssignmentInfo.AssignerSid ?? String.Empty);
                channelPayload.Put(Guid.Empty);
                channelPayload.Put(NoSessionId);
                channelPayload.Put(parameters);
                channel.Write(channelPayload);
            });
        }

        /// <summary>
        /// Session events use the DirectAuthorize category, write empty strings for a null machine,
        /// user or SID, and flatten the params array through AuditTrailUtil.ConvertToString;
        /// SendLogonSuccess, for example, passes the role string and the desktop Guid as two
        /// parameters.
        /// </summary>
        private void SendEvent(AuditEventId auditEventId, string userName, string sid, Guid sessionGuid, string targetMachine, params object[] parameters)
        {
            Send(channel =>
            {
                string parametersString = DirectAudit.AuditTrail.AuditTrailUtil.ConvertToString(parameters);
                var channelPayload = channel.StartPacket(true /*reliable*/);
                channelPayload.Put((byte)2);
                channelPayload.Put(EventProductName);
                channelPayload.Put(EventCategory_DZ_Windows);
                channelPayload.Put((int)auditEventId);
                channelPayload.Put(DateTime.UtcNow);
                channelPayload.Put(targetMachine ?? string.Empty);
                channelPayload.Put(userName ?? string.Empty);
                channelPayload.Put(sid ?? string.Empty);
                channelPayload.Put(sessionGuid);
                channelPayload.Put(NoSessionId);
                channelPayload.Put(parametersString);
                channel.Write(channelPayload);
            });
        }
    }
}
