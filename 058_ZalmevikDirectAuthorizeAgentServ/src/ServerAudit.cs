/*
 * Builds audit trail records for the agent's logon, elevation, desktop, MFA, password, unlock and
 * local-account actions, and relays session and desktop state to wdad. The public Send methods
 * pick a fixed event id and an ordered parameter list, then call a SendEvent overload or
 * SendMfaEvent. Those two resolve the user name through the role provider, stamp the UTC time, the
 * lowercased host name and the session id, and turn a non-zero library result into an exception.
 * The Send methods catch that exception and log it as an error, so a failed write is logged rather
 * than returned. Where a Send method requires a SID, a null one throws ArgumentNullException
 * before the try. The wdad methods first check that a zone is joined and wdad is running; the
 * notify methods then queue their call on the thread pool, while the query methods call wdad
 * directly and fall back to false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.ServiceProcess;
using System.Threading;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.DirectAudit.AuditTrail.Common;
using Zalmevik.DirectAudit.Common.Dz;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Session.Common;
using Zalmevik.DirectAuthorize.Agent.Service.Properties;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public static class ServerAudit
    {
        /// <summary>
        /// Session id recorded for events that have no interactive session, such as network access,
        /// PowerShell remoting and logon failures; SendEvent writes it as the string "-1".
        /// </summary>
        private const int NoSessionId = -1;
        /// <summary>
        /// Timeout passed to every wdad notification and query below that accepts one; the
        /// configured, initializing and running checks take none.
        /// </summary>
        private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Resolved once, when the class is first used: Dns.GetHostEntry with an empty name looks
        /// up the local machine, and the lowercased host name is stamped on every audit record. If
        /// that lookup throws, the type initializer fails and later uses of the class throw
        /// TypeInitializationException.
        /// </summary>
        private static string DnsHostName = Dns.GetHostEntry(string.Empty).HostName.ToLower();
        /// <summary>
        /// Reference point for GetCurrentUnixTimestampMillis; it is declared with Kind Utc so that
        /// subtracting it from DateTime.UtcNow compares like with like.
        /// </summary>
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Pushes the per-session audit state to wdad without blocking the caller. The zone and
        /// availability checks run now, on the calling thread; only the wdad call itself is queued.
        /// Nothing is sent when the machine has no zone or wdad is not running, and no result or
        /// error is returned to the caller.
        /// </summary>
        public static void UpdateAuditState(List<SessionAuditInfo> auditState)
        {
            //If the system is joined to the Zalmevik zone and Audit is configured
            if (IsjoinedZone() && IsAuditingAvailable())
            {
                // The queued lambda captures the caller's list reference, so changes made to the
                // list after this method returns can be seen by the worker. Thread-pool items may
                // run in any order, so two quick updates are not guaranteed to reach wdad in the
                // order they were called.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    // This catch is required because an unhandled exception on a thread-pool
                    // thread ends the whole process; wdad failures are therefore only logged at
                    // verbose level.
                    try
                    {
                        Log.Verbose("Updating wdad with audit state {0}", auditState.ListToString());
                        WdadClient.UpdateAuditState(auditState, ConnectTimeout);
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Unable to inform wdad of audit state changes: {0}", e);
                    }
                });
            }
        }

        /// <summary>
        /// Tells wdad about a session's desktop switch before it happens, using the same
        /// check-then-queue pattern as UpdateAuditState; the caller does not wait for wdad to
        /// receive it.
        /// </summary>
        public static void DesktopSwitch(int sessionId, string desktopName, Guid desktopGuid)
        {
            //If the system is joined to the Zalmevik zone and Audit is configured
            if (IsjoinedZone() && IsAuditingAvailable())
            {
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        Log.Verbose("Informing wdad of impending desktop switch for session {0}, desktop '{1}', desktop GUID {2}", sessionId, desktopName, desktopGuid);
                        WdadClient.SwitchDesktop(sessionId, desktopName, desktopGuid, ConnectTimeout);
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Unable to inform wdad of desktop switch: {0}", e.ToString());
                    }
                });
            }
        }

        /// <summary>
        /// Forwards a session's audit notification (user SID string, desktop name and desktop GUID)
        /// to wdad on a pool thread; it is skipped without any message when no zone is joined or
        /// wdad is not running.
        /// </summary>
        public static void SendAuditNotification(int sessionId, string userSid, string desktopName, Guid desktopGuid)
        {
            //If the system is joined to the Zalmevik zone and Audit is configured
            if (IsjoinedZone() && IsAuditingAvailable())
            {
                // The captured arguments are ints, strings and a GUID, so the worker sends exactly
                // the values the caller passed.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        Log.Verbose("Updating wdad with audit notification for session {0}, userSid '{1}', desktop '{2}', desktop GUID {3}", sessionId, userSid, desktopName, desktopGuid);
                        WdadClient.SendAuditNotification(sessionId, userSid, desktopName, desktopGuid, ConnectTimeout);
                    }
                    catch (Exception e)
                    {
                        Log.Verbose("Unable to inform wdad of audit notification: {0}", e.ToString());
                    }
                });
            }
        }

        /// <summary>
        /// Asks wdad, synchronously, whether Group Policy overrides auditing for the session and
        /// whether the session is audited by policy. Unlike the notify methods above, this blocks
        /// the calling thread for the duration of the wdad call.
        /// </summary>
        public static void GetGpAuditInfo(int sessionId, out bool isGpOverrideAudit, out bool isGpAudited)
        {
            // Both outputs start false so that every path, including no zone, wdad not running or
            // a thrown exception, leaves them assigned; false and false is the answer callers get
            // whenever wdad cannot be asked.
            isGpOverrideAudit = false;
            isGpAudited = false;

            //If the system is joined to the Zalmevik zone and Audit is configured
            if (IsjoinedZone() && IsAuditingAvailable())
            {
                try
                {
                    WdadClient.GetGpAuditInfo(sessionId, ConnectTimeout, out isGpOverrideAudit, out isGpAudited);
                }
                catch (Exception e)
                {
                    // Logged only at verbose level, so to callers a failed query looks the same as
                    // "not overridden, not audited".
                    Log.Verbose("Unable to asking wdad for gp audit info: {0}", e);
                }
            }
        }

        /// <summary>
        /// Reports whether wdad is configured and turns any exception from the check into false.
        /// The result is logged at verbose level on every call, not only when the check fails.
        /// </summary>
        public static bool IsAuditingConfigured()
        {
            bool fConfigured = false;

            try
            {
                fConfigured = WdadClient.IsWdadConfigured();
            }
            catch (Exception e)
            {
                // Only the exception message is written here, not the stack trace.
                Log.Verbose("Unable to determine whether auditing is configured: {0}", e.Message);
            }

            Log.Verbose("Get whether auditing is configured: {0}", fConfigured);

            return fConfigured;
        }

        /// <summary>
        /// Same pattern for wdad's initializing state: the result is true only when the check
        /// succeeds and reports it. Errors give false and are logged without the stack trace.
        /// </summary>
        public static bool IsAuditingInitializing()
        {
            bool fInitializing = false;

            try
            {
                fInitializing = WdadClient.IsWdadInitializing();
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to determine whether it is initializing auditing: {0}", e.Message);
            }

            return fInitializing;
        }

        /// <summary>
        /// Serves as the "wdad is running" half of every gate in this class. Nothing is cached, so
        /// each notification or query triggers a fresh running check.
        /// </summary>
        public static bool IsAuditingAvailable()
        {
            bool fAvailable = false;
            try
            {
                fAvailable = WdadClient.IsWdadRunning();
                // Produces "Auditing is available" or "Auditing is not available" by inserting
                // either nothing or " not" after "is".
                Log.Verbose("Auditing is{0} available", fAvailable ? string.Empty : " not");
            }
            catch (Exception e)
            {
                Log.Verbose("Unable to determine whether auditing is available: {0}", e.Message);
            }
            return fAvailable;
        }

        /// <summary>
        /// A machine counts as zone-joined when the agent's current zone canonical name is neither
        /// null nor empty. Each gate evaluates this first, and &amp;&amp; short-circuits, so an
        /// unjoined machine never contacts wdad.
        /// </summary>
        private static bool IsjoinedZone()
        {
            return !string.IsNullOrEmpty(AgentSettings.CurrentZoneCanonicalName);
        }

        /// <summary>
        /// Returns milliseconds since 1970-01-01 UTC. The cast truncates toward zero: a time 1.5009
        /// seconds after the epoch has TotalMilliseconds 1500.9 and returns 1500.
        /// </summary>
        public static long GetCurrentUnixTimestampMillis()
        {
            DateTime dt = DateTime.UtcNow;
            return (long)((dt - UnixEpoch).TotalMilliseconds);
        }

        /// <summary>
        /// Loads an event definition from the XML file at the given path. A null path, or any
        /// failure while deserializing, gives null instead of an exception, so callers must handle
        /// null.
        /// </summary>
        public static AuditEventDefinition GetAuditEventDefinition(string filename)
        {
            try
            {
                if (filename != null)
                {
                    return Serializer.DeserializeFromXML<AuditEventDefinition>(filename);
                }
            }
            catch (Exception) { } /* Ignore Error */
            return null;
        }

        /// <summary>
        /// Looks up an event name by id, and only within the Zalmevik suite category of each
        /// product. The first match wins. When no event matches, the result is null.
        /// </summary>
        private static string GetEventName(AuditEventDefinition auditEvents, int eventID)
        {
            // Products, then categories, then events are walked in their stored order, and the
            // method returns from the innermost loop at the first id match; otherwise control
            // falls through to null.
            foreach (AuditEventDefinitionProduct product in auditEvents.Products)
            {
                foreach (AuditEventDefinitionCategory category in product.Categories)
                {
                    if (category.CategoryID == AuditEventDefinitionCategoryIDEnum.AUDIT_CATEGORY_ZALMEVIK_SUITE)
                    {
                        foreach (AuditEventDefinitionEvent events in category.EventIDs)
                        {
                            if (events.EventID == eventID)
                            {
                                return events.EventName;
                            }
                        }
                    }
                }
            }
            return null;
        }

        //Returns the DA Session ID 
        public static string GetDASessionID(int sessionID)
        {
            //Fetch all active session strings in "<Session_ID>:<DA_Session_ID>" format
            string[] activeSessionsInfo = AgentSettings.CurrentActiveSessions;
            // A null list means no session data is available; it gives "N/A", the same result as
            // finding no match.
            if (activeSessionsInfo != null)
            {
                //To check for Session_ID
                string sessID = sessionID.ToString() + ":";
                // Matching uses the exact prefix "<id>:" with ordinal comparison, so session 3
                // matches "3:abc" but not "13:abc" or "30:abc", and the first matching entry wins.
                // The value is the text after the last colon: "3:abc" yields "abc", and an entry
                // with extra colons such as "3:a:b" yields "b".
                foreach (string s in activeSessionsInfo)
                {
                    if (s.StartsWith(sessID, StringComparison.Ordinal))
                        return s.Split(':').Last();
                }
            }
            // Sessions missing from the active session list return the literal text "N/A" rather
            // than null or an empty string.
            return ("N/A");
        }

        #region logging functions

        /// <summary>
        /// Routes a logon success to the console or RDP writer by testing flags on the logon type.
        /// Console is tested first, so a value carrying both flags is audited only as a console
        /// logon, and a value carrying neither flag writes nothing. rdpSourceHost is forwarded only
        /// on the RDP path.
        /// </summary>
        public static void SendLogonSuccess(IRoleProvider provider, SecurityIdentifier sid, int sessionId, RoleReference roleReference, Guid desktopGuid, LogonType logonType, bool mfaRequired, AuditEventDefinition auditEventDefinition, string rdpSourceHost = null)
        {
            if ((LogonType.Console & logonType) == LogonType.Console)
                SendConsoleLogonSuccess(provider, sid, sessionId, roleReference, desktopGuid, mfaRequired, auditEventDefinition);
            else if ((LogonType.RemoteDesktopProtocol & logonType) == LogonType.RemoteDesktopProtocol)
                SendRemoteLogonSuccess(provider, sid, sessionId, roleReference, desktopGuid, mfaRequired, auditEventDefinition, rdpSourceHost);
        }

        /// <summary>
        /// Same routing for logon failures: the console check wins when both flags are set, and
        /// other logon types are not audited here. Failures also carry the name the user typed,
        /// which SendEvent records when the SID equals AgentCore.NullSid.
        /// </summary>
        public static void SendLogonFailure(IRoleProvider provider, SecurityIdentifier userIdentifier, string userName, LogonType logonType, string reason, bool mfaRequired, AuditEventDefinition auditEventDefinition, string rdpSourceHost = null)
        {
            if ((LogonType.Console & logonType) == LogonType.Console)
                SendConsoleLogonFailure(provider, userIdentifier, userName, reason, mfaRequired, auditEventDefinition);
            else if ((LogonType.RemoteDesktopProtocol & logonType) == LogonType.RemoteDesktopProtocol)
                SendRemoteLogonFailure(provider, userIdentifier, userName, reason, mfaRequired, auditEventDefinition, rdpSourceHost);
        }

        public static void SendConsoleLogonSuccess(IRoleProvider provider, SecurityIdentifier sid, int sessionId, RoleReference roleReference, Guid desktopGuid, bool mfaRequired, AuditEventDefinition auditEventDefinition)
        {
            if (sid == null) throw new ArgumentNullException("sid");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_CONSOLE_LOGON_SUCCESS;
            try
            {
                // The entity value joins AgentSettings.Domain and the machine name with a single
                // backslash, so domain CORP on host WS01 gives "CORP\WS01". Most writers below
                // build the entity the same way.
                SendEvent(provider, auditEventId,
                            sid,
                            sessionId,
                            roleReference == null ? "<none>" : roleReference.ToShortString(),
                            desktopGuid,
                            AgentSettings.Domain + "\\" + Environment.MachineName,
                            mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}, Role='{3}', DesktopGuid={4}): {5}",
                            auditEventId, sid, sessionId, roleReference, desktopGuid, e);
            }
        }

        /// <summary>
        /// Console logon failure: no session exists yet, so NoSessionId is recorded. The typed user
        /// name goes through the SendEvent overload that can use it in place of a SID lookup. The
        /// parameters are the reason, the entity name and the MFA flag.
        /// </summary>
        public static void SendConsoleLogonFailure(IRoleProvider provider, SecurityIdentifier userIdentifier, string userName, string reason, bool mfaRequired, AuditEventDefinition auditEventDefinition)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_CONSOLE_LOGON_FAIL;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, userName, NoSessionId, reason, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, Reason='{2}'): {3}",
                            auditEventId, userIdentifier, reason, e);
            }
        }

        /// <summary>
        /// RDP logon success, with the same parameter layout as the console writer; the two records
        /// differ in event id.
        /// </summary>
        public static void SendRemoteLogonSuccess(IRoleProvider provider, SecurityIdentifier sid, int sessionId, RoleReference roleReference, Guid desktopGuid, bool mfaRequired, AuditEventDefinition auditEventDefinition, string rdpSourceHost = null)
        {

            if (sid == null)
                throw new ArgumentNullException("sid");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_RDP_LOGON_SUCCESS;
            try
            {
                SendEvent(provider, auditEventId,
                            sid,
                            sessionId,
                            roleReference == null ? "<none>" : roleReference.ToShortString(),
                            desktopGuid,
                            AgentSettings.Domain + "\\" + Environment.MachineName,
                            mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}, Role='{3}', DesktopGuid={4}): {5}",
                            auditEventId, sid, sessionId, roleReference == null ? "<none>" : roleReference.ToShortString(), desktopGuid, e);
            }
        }

        /// <summary>
        /// RDP logon failure, laid out like the console failure but with the RDP failure event id.
        /// </summary>
        public static void SendRemoteLogonFailure(IRoleProvider provider, SecurityIdentifier userIdentifier, string userName, string reason, bool mfaRequired, AuditEventDefinition auditEventDefinition, string rdpSource)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_RDP_LOGON_FAIL;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, userName, NoSessionId, reason, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, Reason='{2}'): {3}",
                            auditEventId, userIdentifier, reason, e);
            }
        }

        /// <summary>
        /// PowerShell remoting logon success. This uses the overload without a user-name field, so
        /// userName is written as a parameter ("&lt;unknown&gt;" when empty) and the record's user
        /// field always comes from the SID lookup. An empty role is replaced through
        /// Utilities.NoneIfNullOrEmpty.
        /// </summary>
        public static void SendPsRemoteLogonSuccess(IRoleProvider provider, SecurityIdentifier sid, string userName, string roleName)
        {
            if (sid == null)
                throw new ArgumentNullException("sid");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_POWERSHELL_LOGON_SUCCESS;

            try
            {
                SendEvent(provider, auditEventId,
                            sid,
                            NoSessionId,
                            string.IsNullOrEmpty(userName) ? "<unknown>" : userName,
                            Utilities.NoneIfNullOrEmpty(roleName));
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}', UserName='{2}', Role='{3}'): {4}",
                            auditEventId, sid, Utilities.NoneIfNullOrEmpty(userName), Utilities.NoneIfNullOrEmpty(roleName), e);
            }
        }

        /// <summary>
        /// PowerShell remoting logon failure, with the same shape as the success event and the
        /// reason in place of the role.
        /// </summary>
        public static void SendPsRemoteLogonFailure(IRoleProvider provider, SecurityIdentifier userIdentifier, string userName, string reason)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_POWERSHELL_LOGON_FAIL;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, NoSessionId,
                            string.IsNullOrEmpty(userName) ? "<unknown>" : userName,
                            Utilities.NoneIfNullOrEmpty(reason));
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, UserName='{2}', Reason='{3}'): {4}",
                            auditEventId, userIdentifier, Utilities.NoneIfNullOrEmpty(userName), Utilities.NoneIfNullOrEmpty(reason), e);
            }
        }

        /// <summary>
        /// Records a PowerShell remote command or script run. The SID is passed as the record's
        /// subject and again as the first parameter. It is followed by the user name, the
        /// authentication mechanism, the URL and the command, each passed through
        /// NoneIfNullOrEmpty, and then the script flag.
        /// </summary>
        public static void SendPsRemoteCommandExecution(IRoleProvider provider, SecurityIdentifier userIdentifier, string userName, string authMech, string httpUrl, string command, bool isScript)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_POWERSHELL_SCRIPT_EXECUTION;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, NoSessionId, userIdentifier, Utilities.NoneIfNullOrEmpty(userName), Utilities.NoneIfNullOrEmpty(authMech), Utilities.NoneIfNullOrEmpty(httpUrl), Utilities.NoneIfNullOrEmpty(command), isScript);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, UserSid={1}', UserName='{2}',  AuthMech='{3}',  HttpUrl='{4}', Command='{5}', IsScript='{6}'): {7}",
                            auditEventId, userIdentifier, Utilities.NoneIfNullOrEmpty(userName), Utilities.NoneIfNullOrEmpty(authMech), Utilities.NoneIfNullOrEmpty(httpUrl), Utilities.NoneIfNullOrEmpty(command), isScript, e);
            }
        }

        /// <summary>
        /// Writes a run-as-role success and then, when a justification was supplied, a separate
        /// justification event. Parameters in order: local role (RoleSelf when null), effective
        /// SID, comma-joined extra group SIDs, logon GUID, desktop GUID, command, password-prompted
        /// as text, desktop name, network role names, entity name and MFA flag.
        /// </summary>
        public static void SendRunAsRoleSuccess(IRoleProvider provider, SecurityIdentifier userIdentifier, int sessionId, string command, ElevatedAccount effectiveAccount, RoleReference localRole, IEnumerable<RoleReference> networkRoles, Guid logonGuid, Guid desktopGuid, string desktopName, bool passwordPrompted, bool mfaRequired, Justification justification, AuditEventDefinition auditEventDefinition)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_RUNAS_SUCCESS;

            try
            {
                // An empty network role list is recorded as a one-element array holding RoleSelf,
                // not as an empty array. GetEffectiveSid and GetEffectiveGroupSids throw for
                // account types they do not handle; that exception is caught below like a write
                // failure, and no event is written.
                SendEvent(provider, auditEventId, userIdentifier, sessionId,
                            localRole == null ? Resources.RoleSelf : localRole.ToShortString(),
                            GetEffectiveSid(userIdentifier, effectiveAccount),
                            GetEffectiveGroupSids(effectiveAccount),
                            logonGuid,
                            desktopGuid,
                            command,
                            passwordPrompted.ToString(),
                            desktopName,
                            networkRoles.Any() ? networkRoles.Select(role => role.ToShortString()).ToArray() : new[] { Resources.RoleSelf }, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, LocalRole={3}, EffectiveAccount={4}, LogonGuid={5}, DesktopGuid={6}, Command='{7}', PasswordPrompted={8}, DesktopName='{9}', NetworkRoles={10} Entity Name: {11}, Mfa Required: {12} ){13}",
                            auditEventId, userIdentifier, sessionId, localRole == null ? "<none>" : localRole.ToShortString(), effectiveAccount, logonGuid, desktopGuid, command, passwordPrompted, Utilities.NoneIfNullOrEmpty(desktopName), networkRoles.Select(role => role.ToShortString()).ToArray().ListToString(), AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired, e);
            }

            // The justification event is sent even if the run-as event above failed to write. It
            // carries the same SID and session as the run-as event, so both records name the same
            // user and session.
            if (justification != null)
            {
                SendTicketEntered(provider, userIdentifier, sessionId,
                                  justification.Ticket,
                                  Justification.GetReasonDisString(justification.Reason),
                                  justification.Comment);
            }
        }

        /// <summary>
        /// Handles run-as under an alternate user. When no alternate user is given, or it equals
        /// the caller's SID, this falls back to the plain run-as success event. Otherwise it writes
        /// the alternate-user event with the same parameters as SendRunAsRoleSuccess, plus the
        /// alternate user's account name and SID string at the end.
        /// </summary>
        public static void SendRunAsRoleAlternateUserSuccess(IRoleProvider provider, SecurityIdentifier userIdentifier, int sessionId, string command, SecurityIdentifier alternateUser, ElevatedAccount effectiveAccount, RoleReference localRole, IEnumerable<RoleReference> networkRoles, Guid logonGuid, Guid desktopGuid, string desktopName, bool passwordPrompted, bool mfaRequired, Justification justification, AuditEventDefinition auditEventDefinition)
        {
            // SecurityIdentifier overloads ==, so this compares SID values rather than references.
            // On the fallback path the null check on userIdentifier happens inside
            // SendRunAsRoleSuccess.
            if (alternateUser == null || alternateUser == userIdentifier)
            {
                SendRunAsRoleSuccess(provider, userIdentifier, sessionId, command, effectiveAccount, localRole, networkRoles, logonGuid, desktopGuid, desktopName, passwordPrompted, mfaRequired, justification, auditEventDefinition);
            }
            else
            {
                if (userIdentifier == null)
                    throw new ArgumentNullException("userIdentifier");

                AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_RUNAS_ALTERNATE_USER_SUCCESS;

                // Declared outside the try so the catch block can still report the name when the
                // lookup succeeded but the write failed.
                SamName alternateUserSamName = null;

                try
                {
                    // GetSamName returns null instead of throwing when the provider is null or the
                    // lookup fails; in that case an empty string is recorded as the alternate user
                    // name.
                    alternateUserSamName = GetSamName(provider, alternateUser);

                    SendEvent(provider, auditEventId, userIdentifier, sessionId,
                                localRole == null ? Resources.RoleSelf : localRole.ToShortString(),
                                GetEffectiveSid(userIdentifier, effectiveAccount),
                                GetEffectiveGroupSids(effectiveAccount),
                                logonGuid,
                                desktopGuid,
                                command,
                                passwordPrompted.ToString(),
                                desktopName,
                                networkRoles.Any() ? networkRoles.Select(role => role.ToShortString()).ToArray() : new[] { Resources.RoleSelf }, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired,
                                alternateUserSamName != null ? alternateUserSamName.ToString() : "",
                                alternateUser.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, LocalRole={3}, EffectiveAccount={4}, LogonGuid={5}, DesktopGuid={6}, Command='{7}', PasswordPrompted={8}, DesktopName='{9}', NetworkRoles={10} Entity Name: {11}, Mfa Required: {12}, AlternateUserName:'{13}', AlternateUserSid:'{14}'): {15}",
                                auditEventId, userIdentifier, sessionId, localRole == null ? "<none>" : localRole.ToShortString(), effectiveAccount, logonGuid, desktopGuid, command, passwordPrompted, Utilities.NoneIfNullOrEmpty(desktopName), networkRoles.Select(role => role.ToShortString()).ToArray().ListToString(), AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired, alternateUserSamName != null ? alternateUserSamName.ToString() : "", alternateUser.ToString(), e);
                }

                // Only the alternate-user branch reaches this. The fallback branch sends its own
                // justification event through SendRunAsRoleSuccess, so the ticket is recorded once
                // either way.
                if (justification != null)
                {
                    SendTicketEntered(provider, userIdentifier, sessionId,
                                      justification.Ticket,
                                      Justification.GetReasonDisString(justification.Reason),
                                      justification.Comment);
                }
            }
        }

        /// <summary>
        /// Run-as failure. The parameter order differs from the success event: local role, desktop
        /// GUID, command, reason, desktop name, network roles, the password-prompted flag as a
        /// bool, entity name and MFA flag. No effective account or logon GUID is recorded, and no
        /// justification event follows.
        /// </summary>
        public static void SendRunAsRoleFailure(IRoleProvider provider, SecurityIdentifier userIdentifier, int sessionId, string command, string reason, RoleReference localRole, IEnumerable<RoleReference> networkRoles, Guid desktopGuid, string desktopName, bool passwordPrompted, bool mfaRequired, AuditEventDefinition auditEventDefinition)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_RUNAS_FAIL;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, sessionId,
                            localRole == null ? Resources.RoleSelf : localRole.ToShortString(),
                            desktopGuid,
                            command,
                            reason,
                            desktopName,
                            networkRoles.Any() ? networkRoles.Select(role => role.ToShortString()).ToArray() : new[] { Resources.RoleSelf },
                            passwordPrompted, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, LocalRole='{3}', DesktopGuid={4}, Command='{5}', Reason={6}, DesktopName='{7}', NetworkRoles={8}, PasswordPrompted={9}, Entity Name: {10}, Mfa Required: {11}): {12}",
                            auditEventId, userIdentifier, sessionId, localRole == null ? "<none>" : localRole.ToShortString(), desktopGuid, command, Utilities.NoneIfNullOrEmpty(reason), Utilities.NoneIfNullOrEmpty(desktopName), networkRoles.Select(role => role.ToShortString()).ToArray().ListToString(), passwordPrompted, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired, e);
            }
        }

        /// <summary>
        /// Alternate-user counterpart of SendRunAsRoleFailure. It falls back in the same way when
        /// the alternate user is null or equal to the caller, and otherwise appends the alternate
        /// user's name and SID after the MFA flag.
        /// </summary>
        public static void SendRunAsRoleAlternateUserFailure(IRoleProvider provider, SecurityIdentifier userIdentifier, int sessionId, string command, string reason, SecurityIdentifier alternateUser, RoleReference localRole, IEnumerable<RoleReference> networkRoles, Guid desktopGuid, string desktopName, bool passwordPrompted, bool mfaRequired, AuditEventDefinition auditEventDefinition)
        {
            // The same value comparison as in the success path decides between the plain failure
            // event and the alternate-user failure event.
            if (alternateUser == null || alternateUser == userIdentifier)
            {
                SendRunAsRoleFailure(provider, userIdentifier, sessionId, command, reason, localRole, networkRoles, desktopGuid, desktopName, passwordPrompted, mfaRequired, auditEventDefinition);
            }
            else
            {
                if (userIdentifier == null)
                    throw new ArgumentNullException("userIdentifier");

                AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_RUNAS_ALTERNATE_USER_FAIL;
                SamName alternateUserSamName = null;

                try
                {
                    alternateUserSamName = GetSamName(provider, alternateUser);

                    SendEvent(provider, auditEventId, userIdentifier, sessionId,
                                localRole == null ? Resources.RoleSelf : localRole.ToShortString(),
                                desktopGuid,
                                command,
                                reason,
                                desktopName,
                                networkRoles.Any() ? networkRoles.Select(role => role.ToShortString()).ToArray() : new[] { Resources.RoleSelf },
                                passwordPrompted, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired,
                                alternateUserSamName != null ? alternateUserSamName.ToString() : "",
                                alternateUser.ToString());
                }
                catch (Exception e)
                {
                    Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, LocalRole='{3}', DesktopGuid={4}, Command='{5}', Reason={6}, DesktopName='{7}', NetworkRoles='{8}', PasswordPrompted={9}, Entity Name: {10}, Mfa Required: {11}, AlternateUserName:'{12}', AlternateUserSid:'{13}'): {14}",
                                auditEventId, userIdentifier, sessionId, localRole == null ? "<none>" : localRole.ToShortString(), desktopGuid, command, Utilities.NoneIfNullOrEmpty(reason), Utilities.NoneIfNullOrEmpty(desktopName), networkRoles.Select(role => role.ToShortString()).ToArray().ListToString(), passwordPrompted, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired, alternateUserSamName != null ? alternateUserSamName.ToString() : "", alternateUser.ToString(), e);
                }
            }
        }

        /// <summary>
        /// Desktop creation success, followed by a justification event when one is given. The
        /// layout matches the run-as success event without the command: local role, effective SID,
        /// extra groups, logon GUID, desktop GUID, password-prompted text, desktop name, network
        /// roles, entity and MFA flag.
        /// </summary>
        public static void SendCreateDesktopSuccess(IRoleProvider provider, SecurityIdentifier userIdentifier, int sessionId, RoleReference localRole, ElevatedAccount effectiveAccount, Guid logonGuid, Guid desktopGuid, bool passwordPrompted, string desktopName, IEnumerable<RoleReference> networkRoles, bool mfaRequired, AuditEventDefinition auditEventDefinition, Justification justification)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");


            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_DESKTOP_CREATE_SUCCESS;
            try
            {
                SendEvent(provider, auditEventId, userIdentifier, sessionId,
                            localRole == null ? Resources.RoleSelf : localRole.ToShortString(),
                            GetEffectiveSid(userIdentifier, effectiveAccount),
                            GetEffectiveGroupSids(effectiveAccount),
                            logonGuid,
                            desktopGuid,
                            passwordPrompted.ToString(),
                            desktopName,
                            networkRoles.Any() ? networkRoles.Select(role => role.ToShortString()).ToArray() : new[] { Resources.RoleSelf }, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Role={3}, EffectiveAccount={4}, LogonGuid={5}, DesktopGuid={6}, PasswordPrompted={7}, DesktopName='{8}', NetworkRoles={9}): {10}",
                            auditEventId, userIdentifier, sessionId, localRole == null ? "<none>" : localRole.ToShortString(), effectiveAccount,
                            logonGuid, desktopGuid, passwordPrompted, Utilities.NoneIfNullOrEmpty(desktopName), networkRoles.Select(role => role.ToShortString()).ToArray().ListToString(), e);
            }

            if (justification != null)
            {
                SendTicketEntered(provider, userIdentifier, sessionId,
                                  justification.Ticket,
                                  Justification.GetReasonDisString(justification.Reason),
                                  justification.Comment);
            }
        }

        /// <summary>
        /// Desktop creation failure: local role, reason, network roles (RoleSelf when the list is
        /// empty), password-prompted flag, entity and MFA flag. No desktop name or GUID is
        /// recorded.
        /// </summary>
        public static void SendCreateDesktopFailure(IRoleProvider provider, SecurityIdentifier userIdentifier, int sessionId, RoleReference localRole, string reason, IEnumerable<RoleReference> networkRoles, bool passwordPrompted, bool mfaRequired, AuditEventDefinition auditEventDefinition)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_DESKTOP_CREATE_FAIL;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, sessionId,
                            localRole == null ? Resources.RoleSelf : localRole.ToShortString(),
                            reason,
                            networkRoles.Any() ? networkRoles.Select(role => role.ToShortString()).ToArray() : new[] { Resources.RoleSelf },
                            passwordPrompted, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, LocalRole='{3}', Reason={4}, NetworkRoles={5}, PasswordPrompted={6}): {7}",
                            auditEventId, userIdentifier, sessionId, localRole == null ? "<none>" : localRole.ToShortString(), reason, networkRoles.Select(role => role.ToShortString()).ToArray().ListToString(), passwordPrompted, e);
            }
        }

        public static void SendNetworkAccess(IRoleProvider provider, SecurityIdentifier userIdentifier, RoleReference roleReference, ElevatedAccount effectiveAccount, Guid logonGuid, bool mfaRequired, AuditEventDefinition auditEventDefinition)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_NETWORK_ACCESS_SUCCESS;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, NoSessionId,
                            roleReference == null ? "<none>" : roleReference.ToShortString(),
                            GetEffectiveSid(userIdentifier, effectiveAccount),
                            GetEffectiveGroupSids(effectiveAccount),
                            logonGuid, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, Role={2}, EffectiveAccount={3}, LogonGuid={4}): {5}",
                            auditEventId, userIdentifier, roleReference == null ? "<none>" : roleReference.ToShortString(), effectiveAccount, logonGuid, e);
            }
        }

        /// <summary>
        /// Desktop switch success: desktop name, desktop GUID, password-prompted text, local role
        /// and network roles, followed by the entity and MFA flag.
        /// </summary>
        public static void SendSwitchDesktopSuccess(IRoleProvider provider, SecurityIdentifier userIdentifier, int sessionId, string desktopName, Guid desktopGuid, bool passwordPrompted, RoleReference localRole, IEnumerable<RoleReference> networkRoles, bool mfaRequired, AuditEventDefinition auditEventDefinition)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_SWITCH_DESKTOP_SUCCESS;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, sessionId, desktopName, desktopGuid, passwordPrompted.ToString(), localRole == null ? Resources.RoleSelf : localRole.ToShortString(), networkRoles.Any() ? networkRoles.Select(role => role.ToShortString()).ToArray() : new[] { Resources.RoleSelf }, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, DesktopName={3}, DesktopGuid={4}, PasswordPrompted='{5}',localRole={6},networkRoles={7}): {8}",
                            auditEventId, userIdentifier, sessionId, desktopName, desktopGuid, passwordPrompted, localRole == null ? "<none>" : localRole.ToShortString(), networkRoles.Select(role => role.ToShortString()).ToArray().ListToString(), e);
            }
        }

        /// <summary>
        /// Desktop switch failure records the desktop name, the reason and the password-prompted
        /// flag as a bool, with no role data.
        /// </summary>
        public static void SendSwitchDesktopFailure(IRoleProvider provider, SecurityIdentifier userIdentifier, int sessionId, string desktopName, string reason, bool passwordPrompted, bool mfaRequired, AuditEventDefinition auditEventDefinition)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");

            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_SWITCH_DESKTOP_FAIL;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, sessionId, desktopName, reason, passwordPrompted, AgentSettings.Domain + "\\" + Environment.MachineName, mfaRequired);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, DesktopName={3}, Reason='{4}', PasswordPrompted={5}): {6}",
                            auditEventId, userIdentifier, sessionId, desktopName, reason, passwordPrompted, e);
            }
        }

        public static void SendWindowsAuthenticationSkipped(IRoleProvider provider, int sessionId, SecurityIdentifier userIdentifier, string reason)
        {
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_DZAGENT_WINDOWS_AUTHENTICATION_SKIPPED;
            string exeName = "dzagent";
            try
            {
                SendEvent(provider, auditEventId, userIdentifier,
                            sessionId,
                            exeName,
                            reason);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, service={1}, reason={2}): {3}",
                            auditEventId, exeName, reason, e);
            }
        }

        /// <summary>
        /// A run with a vaulted account succeeded: the command, alternate account, tenant and
        /// password-prompted flag are written as given.
        /// </summary>
        public static void SendRunWithVaultedAccountSuccess(IRoleProvider provider, SecurityIdentifier userIdentifier, int sessionId, string command,
            string alternateAccount, string tenant, bool passwordPrompted)
        {
            if(userIdentifier==null)
                throw new ArgumentNullException("userIdentifier");
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_RUNWITH_VAULTEDACCOUNT_SUCCESS;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, sessionId,
                    command, alternateAccount, tenant, passwordPrompted);
            }
            catch(Exception e)
            {
                Log.Error(
                    "Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Command='{3}', AlternateAccount='{4}', Tenant='{5}', PasswordPrompted={6}): {7}",
                    auditEventId, userIdentifier, sessionId, command, alternateAccount, tenant, passwordPrompted, e);
            }
        }

        /// <summary>
        /// Failure counterpart: an empty account or tenant is replaced through NoneIfNullOrEmpty
        /// before writing, while the reason is written as given.
        /// </summary>
        public static void SendRunWithVaultedAccountFailure(IRoleProvider provider, SecurityIdentifier userIdentifier, int sessionId, string command,
            string alternateAccount, string tenant, string reason, bool passwordPrompted)
        {
            if (userIdentifier == null)
                throw new ArgumentNullException("userIdentifier");
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_RUNWITH_VAULTEDACCOUNT_FAIL;

            try
            {
                SendEvent(provider, auditEventId, userIdentifier, sessionId,
                    command, Utilities.NoneIfNullOrEmpty(alternateAccount), Utilities.NoneIfNullOrEmpty(tenant), reason,passwordPrompted);
            }
            catch (Exception e)
            {
                Log.Error(
                    "Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Command='{3}', AlternateAccount='{4}', Tenant='{5}', Reason={6}, PasswordPrompted={7}): {8}",
                    auditEventId, userIdentifier, sessionId, command, Utilities.NoneIfNullOrEmpty(alternateAccount), Utilities.NoneIfNullOrEmpty(tenant), Utilities.NoneIfNullOrEmpty(reason), passwordPrompted, e);
            }
        }

        /// <summary>
        /// Writes an MFA success. Without analytics data it is a challenge success that carries
        /// only the service name and the joined mechanism list. With analytics data it becomes an
        /// MFA audit success whose positional parameters also carry a mechanism count, the result
        /// "SUCCESS", the source host, the account name, the entity name and type, the product
        /// label, the device type, the role and the command.
        /// </summary>
        public static void SendMfaChallengeSuccess(IRoleProvider provider, int sessionId, SamName samName, SecurityIdentifier userIdentifier, AnalyticsData analyticsData, List<string> mfaMechanisms)
        {
            var auditEventId = analyticsData == null ? AuditEventId.AUDIT_EVENT_DZAGENT_MFA_CHALLENGE_SUCCESS : AuditEventId.AUDIT_EVENT_DZAGENT_MFA_AUDIT_SUCCESS;
            var count = 0;
            string readableChallenge = string.Empty;
            // For mechanisms ["A", "B"] this gives a count of 2 and the text "A, B"; a null list
            // leaves a count of 0 and an empty string.
            if (mfaMechanisms != null)
            {
                count = mfaMechanisms.Count();
                readableChallenge =
                    mfaMechanisms == null ? string.Empty : string.Format("{0}", string.Join(", ", mfaMechanisms));
            }
            string exeName = "dzagent";
            try
            {
                // The account name is looked up only when the caller did not supply one. The
                // result, which can be null, decides the user field in SendMfaEvent and is
                // repeated as a parameter in the audit form.
                samName = samName ?? GetSamName(provider, userIdentifier);

                if (auditEventId == AuditEventId.AUDIT_EVENT_DZAGENT_MFA_CHALLENGE_SUCCESS)
                {
                    SendMfaEvent(provider, auditEventId, samName, userIdentifier, sessionId,
                        exeName, readableChallenge);
                }
                else
                {
                    // These values are passed positionally. Compared with the failure form there
                    // is no reason slot, so each later value sits one position earlier; an empty
                    // role or command is recorded as "N/A".
                    SendMfaEvent(provider, auditEventId, samName, userIdentifier, sessionId,
                        exeName,
                        "None",
                        count.ToString(),
                        readableChallenge,
                        "SUCCESS",
                        analyticsData.source_host,
                        samName != null ? samName.ToString() : "",
                        analyticsData.entity_name,
                        analyticsData.entity_type,
                        "DirectAuthorize - Windows",
                        analyticsData.device_type,
                        string.IsNullOrEmpty(analyticsData.role_name) ? "N/A" : analyticsData.role_name,
                        string.IsNullOrEmpty(analyticsData.command) ? "N/A" : analyticsData.command);
                }
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Service={3}, Challenge={4}): {5}",
                    auditEventId, userIdentifier, sessionId, exeName, readableChallenge, e);
            }
        }

        /// <summary>
        /// MFA failure, mirroring SendMfaChallengeSuccess. A null or empty reason is first replaced
        /// by CloudAuthenticator.DEFAULT_ERROR_MSG, so every failure record carries reason text.
        /// Analytics data switches the event to the MFA audit failure form, which inserts the
        /// reason after the service name and reports the result as "FAIL".
        /// </summary>
        public static void SendMfaChallengeFailure(IRoleProvider provider, int sessionId, SamName samName, SecurityIdentifier userIdentifier, string reason, List<string> mfaMechanisms = null, AnalyticsData analyticsData = null)
        {
            reason = string.IsNullOrEmpty(reason) ? CloudAuthenticator.DEFAULT_ERROR_MSG : reason;
            var auditEventId = analyticsData == null ? AuditEventId.AUDIT_EVENT_DZAGENT_MFA_CHALLENGE_FAILURE : AuditEventId.AUDIT_EVENT_DZAGENT_MFA_AUDIT_FAILURE;
            var count = 0;
            var readableChallenge = string.Empty;
            if (mfaMechanisms != null)
            {
                count = mfaMechanisms.Count();
                readableChallenge =
                    mfaMechanisms == null ? string.Empty : string.Format("{0}", string.Join(", ", mfaMechanisms));
            }
            string exeName = "dzagent";
            try
            {
                samName = samName ?? GetSamName(provider, userIdentifier);

                if (auditEventId == AuditEventId.AUDIT_EVENT_DZAGENT_MFA_CHALLENGE_FAILURE)
                {
                    // Challenge form: service name, mechanism list, then the reason.
                    SendMfaEvent(provider, auditEventId, samName, userIdentifier, sessionId,
                        exeName, readableChallenge, reason);
                }
                else
                {
                    SendMfaEvent(provider, auditEventId, samName, userIdentifier, sessionId,
                        exeName, reason,
                        "None",
                        count.ToString(),
                        readableChallenge,
                        "FAIL",
                        analyticsData.source_host,
                        samName != null ? samName.ToString() : "",
                        analyticsData.entity_name,
                        analyticsData.entity_type,
                        "DirectAuthorize - Windows",
                        analyticsData.device_type,
                        string.IsNullOrEmpty(analyticsData.role_name) ? "N/A" : analyticsData.role_name,
                        string.IsNullOrEmpty(analyticsData.command) ? "N/A" : analyticsData.command);
                }
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Service={3}, Challenge={4}, Reason={5}): {6}",
                    auditEventId, userIdentifier, sessionId, exeName, readableChallenge, reason, e);
            }
        }

        /// <summary>
        /// Generic MFA writer for callers that choose their own event id and parameter list; this
        /// method only adds the account-name lookup and the error logging.
        /// </summary>
        public static void SendAlternativeMfaEvent(IRoleProvider provider, AuditEventId auditEventId, int sessionId, SamName samName, SecurityIdentifier userIdentifier, object[] parameters)
        {
            try
            {
                samName = samName ?? GetSamName(provider, userIdentifier);

                SendMfaEvent(provider, auditEventId, samName, userIdentifier, sessionId, parameters);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Parameters={3}): {4}",
                    auditEventId, userIdentifier, sessionId, string.Join(",", parameters), e);
            }

        }

        public static void SendMfaOffline(IRoleProvider provider, int sessionId, SecurityIdentifier userIdentifier, string reason, string optionalUsername = null)
        {
            reason = string.IsNullOrEmpty(reason) ? CloudAuthenticator.DEFAULT_ERROR_MSG : reason;
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_DZAGENT_MFA_OFFLINE;
            string exeName = "dzagent";

            try
            {
                SamName samName = null;
                if (optionalUsername != null)
                {
                    samName = new SamName(optionalUsername);
                }
                if (userIdentifier != null)
                {
                    samName = GetSamName(provider, userIdentifier);
                }

                SendMfaEvent(provider, auditEventId, samName, userIdentifier, sessionId,
                    exeName, reason);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Service={3}, Reason={4}): {5}",
                    auditEventId, userIdentifier, sessionId, exeName, reason, e);
            }
        }

        /// <summary>
        /// MFA configuration was skipped; the reason is defaulted, and the provider lookup runs
        /// only when samname is null.
        /// </summary>
        public static void SendMfaSkipped(IRoleProvider provider, int sessionId, SamName samname, SecurityIdentifier userIdentifier, string reason)
        {
            reason = string.IsNullOrEmpty(reason) ? CloudAuthenticator.DEFAULT_ERROR_MSG : reason;
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_DZAGENT_MFA_CONFIGURATION_SKIPPED;
            string exeName = "dzagent";
            try
            {
                SendMfaEvent(provider, auditEventId, samname ?? GetSamName(provider, userIdentifier), userIdentifier, sessionId,
                    exeName, reason);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Service={3}, Reason={4}): {5}",
                    auditEventId, userIdentifier, sessionId, exeName, reason, e);
            }
        }

        /// <summary>
        /// Offline MFA setup success. The account name is always looked up from the SID and is also
        /// written as the first parameter ("" when the lookup fails), followed by the configuration
        /// type and the device type.
        /// </summary>
        public static void SendMfaSetupOfflineSuccess(IRoleProvider provider, int sessionId, SecurityIdentifier userIdentifier, string configurationType, string deviceType)
        {
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_DZAGENT_MFA_OFFLINE_SETUP_SUCCESS;
            SamName samName = null;
            try
            {
                samName = GetSamName(provider, userIdentifier);

                SendMfaEvent(provider, auditEventId, samName, userIdentifier, sessionId,
                             samName != null ? samName.ToString() : "",
                             configurationType,
                             deviceType);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, SamName='{3}', ConfigurationType='{4}', DeviceType='{5}') : {6}",
                          auditEventId, userIdentifier, sessionId, samName != null ? samName.ToString() : "", Utilities.NoneIfNullOrEmpty(configurationType), Utilities.NoneIfNullOrEmpty(deviceType), e);
            }
        }

        /// <summary>
        /// Offline setup failure, the same as the success form with the reason placed first.
        /// </summary>
        public static void SendMfaSetupOfflineFailure(IRoleProvider provider, int sessionId, SecurityIdentifier userIdentifier, string reason, string configurationType, string deviceType)
        {
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_DZAGENT_MFA_OFFLINE_SETUP_FAILURE;
            SamName samName = null;
            try
            {
                samName = GetSamName(provider, userIdentifier);
                SendMfaEvent(provider, auditEventId, samName, userIdentifier, sessionId,
                             reason,
                             samName != null ? samName.ToString() : "",
                             configurationType,
                             deviceType);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Reason='{3}', SamName='{4}', ConfigurationType='{5}', DeviceType='{6}') : {7}",
                          auditEventId, userIdentifier, sessionId, Utilities.NoneIfNullOrEmpty(reason), samName != null ? samName.ToString() : "", Utilities.NoneIfNullOrEmpty(configurationType), Utilities.NoneIfNullOrEmpty(deviceType), e);
            }
        }

        public static void SendPasswordResetSuccessEvent(IRoleProvider provider, SecurityIdentifier sid, int sessionId, string username)
        {
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_PASSWORD_RESET_SUCCESS;

            try
            {
                SendEvent(provider, auditEventId, sid, sessionId, username);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Username={3}: {4}",
                            auditEventId, sid, sessionId, username, e);
            }
        }

        /// <summary>
        /// Reset failure: the reason follows the user name.
        /// </summary>
        public static void SendPasswordResetFailureEvent(IRoleProvider provider, SecurityIdentifier sid, int sessionId, string username, string reason)
        {
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_PASSWORD_RESET_FAILURE;
            try
            {
                SendEvent(provider, auditEventId, sid, sessionId, username, reason);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Username={3}, Reason={4}:  {5}",
                            auditEventId, sid, sessionId, username, reason, e);
            }
        }

        /// <summary>
        /// Account unlock success, with the same shape as the password reset events and the unlock
        /// event id.
        /// </summary>
        public static void SendAccountUnlockSuccessEvent(IRoleProvider provider, SecurityIdentifier sid, int sessionId, string username)
        {
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_ACCOUNT_UNLOCK_SUCCESS;

            try
            {
                SendEvent(provider, auditEventId, sid, sessionId, username);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Username={3}: {4}",
                            auditEventId, sid, sessionId, username, e);
            }
        }

        /// <summary>
        /// Unlock failure: the user name, then the reason.
        /// </summary>
        public static void SendAccountUnlockFailureEvent(IRoleProvider provider, SecurityIdentifier sid, int sessionId, string username, string reason)
        {
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_ACCOUNT_UNLOCK_FAILURE;
            try
            {
                SendEvent(provider, auditEventId, sid, sessionId, username, reason);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Username={3}, Reason={4}:  {5}",
                            auditEventId, sid, sessionId, username, reason, e);
            }
        }

        /// <summary>
        /// Writes the justification entered for an elevation. An empty ticket or comment becomes
        /// "N/A", while the reason is written as given. The run-as and desktop creation success
        /// writers call this after their main event.
        /// </summary>
        public static void SendTicketEntered(IRoleProvider provider, SecurityIdentifier sid, int sessionId, string ticket, string reason, string comment)
        {
            AuditEventId auditEventId = AuditEventId.AUDIT_EVENT_JUSTIFICATION_ENTERED;
            try
            {
                SendEvent(provider, auditEventId, sid, sessionId, string.IsNullOrEmpty(ticket) ? "N/A" : ticket, reason, string.IsNullOrEmpty(comment) ? "N/A" : comment);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, User={1}, SessionId={2}, Ticket={3}, Reason={4}, Comment={5}:  {6}",
                            auditEventId, sid, sessionId, ticket, reason, comment, e);
            }
        }

        /// <summary>
        /// Shared writer for local account and group management events. The subject is the identity
        /// of the running process, not a user supplied by the caller, and the session is the
        /// process's own session id. Events go to the "Local Account Management" category, and the
        /// caller's values, such as a name and, for failures, a reason, become the parameters.
        /// </summary>
        static void SendLocalAccountManagementEvent(IRoleProvider provider, AuditEventId auditEventId, params object[] parameters)
        {
            SecurityIdentifier sid;
            // The identity is disposed as soon as its user SID has been read; only the SID is
            // kept.
            using (WindowsIdentity id = WindowsIdentity.GetCurrent())
            {
                sid = id.User;
            }
            Process process = Process.GetCurrentProcess();

            int sessionId = process.SessionId;
            try
            {
                // userName is passed as null, so SendEvent always resolves the name from the
                // process SID.
                SendEvent(provider, "Local Account Management", auditEventId, sid, null, sessionId, parameters);
            }
            catch (Exception e)
            {
                Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}): {3}",
                          auditEventId, sid, sessionId, e);
            }
        }

        /// <summary>
        /// The wrappers below differ only in event id and in the values they pass: a name, a name
        /// and a reason, a reason alone, or nothing.
        /// </summary>
        public static void SendAddEnabledLocalUserSuccessEvent(IRoleProvider provider, string localuser)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_ADD_ENABLED_LOCAL_USER_SUCCESS, localuser);
        }

        public static void SendAddDisabledLocalUserSuccessEvent(IRoleProvider provider, string localuser)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_ADD_DISABLED_LOCAL_USER_SUCCESS, localuser);
        }

        public static void SendAddLocalUserFailureEvent(IRoleProvider provider, string localuser, string reason)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_ADD_LOCAL_USER_FAIL, localuser, reason);
        }

        public static void SendRemoveLocalUserSuccessEvent(IRoleProvider provider, string localuser)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_REMOVE_LOCAL_USER_SUCCESS, localuser);
        }

        public static void SendRemoveLocalUserFailureEvent(IRoleProvider provider, string localuser, string reason)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_REMOVE_LOCAL_USER_FAIL, localuser, reason);
        }

        public static void SendEnableLocalUserSuccessEvent(IRoleProvider provider, string localuser)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_ENABLE_LOCAL_USER_SUCCESS, localuser);
        }

        public static void SendEnableLocalUserFailureEvent(IRoleProvider provider, string localuser, string reason)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_ENABLE_LOCAL_USER_FAIL, localuser, reason);
        }

        public static void SendDisableLocalUserSuccessEvent(IRoleProvider provider, string localuser)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_DISABLE_LOCAL_USER_SUCCESS, localuser);
        }

        public static void SendDisableLocalUserFailureEvent(IRoleProvider provider, string localuser, string reason)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_DISABLE_LOCAL_USER_FAIL, localuser, reason);
        }

        public static void SendModifyLocalUserSuccessEvent(IRoleProvider provider, string localuser)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_MODIFY_LOCAL_USER_SUCCESS, localuser);
        }

        public static void SendModifyLocalUserFailureEvent(IRoleProvider provider, string localuser, string reason)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_MODIFY_LOCAL_USER_FAIL, localuser, reason);
        }

        public static void SendAddLocalGroupSuccessEvent(IRoleProvider provider, string localgroup)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_ADD_LOCAL_GROUP_SUCCESS, localgroup);
        }

        public static void SendAddLocalGroupFailureEvent(IRoleProvider provider, string localgroup, string reason)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_ADD_LOCAL_GROUP_FAIL, localgroup, reason);
        }

        public static void SendRemoveLocalGroupSuccessEvent(IRoleProvider provider, string localgroup)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_REMOVE_LOCAL_GROUP_SUCCESS, localgroup);
        }

        public static void SendRemoveLocalGroupFailureEvent(IRoleProvider provider, string localgroup, string reason)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_REMOVE_LOCAL_GROUP_FAIL, localgroup, reason);
        }

        public static void SendModifyLocalGroupSuccessEvent(IRoleProvider provider, string localgroup)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_MODIFY_LOCAL_GROUP_SUCCESS, localgroup);
        }

        public static void SendModifyLocalGroupFailureEvent(IRoleProvider provider, string localgroup, string reason)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_MODIFY_LOCAL_GROUP_FAIL, localgroup, reason);
        }

        /// <summary>
        /// The manage-local-accounts success carries no parameters, so the record holds only the
        /// process identity, the session and the event id.
        /// </summary>
        public static void SendManageLocalAccountsSuccessEvent(IRoleProvider provider)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_MANAGE_LOCAL_ACCOUNTS_SUCCESS);
        }

        public static void SendManageLocalAccountsFailureEvent(IRoleProvider provider, string reason)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_MANAGE_LOCAL_ACCOUNTS_FAIL, reason);
        }
        /// <summary>
        /// Notification command events use the same local-account path and category, with the
        /// command line or the failure reason as their only parameter.
        /// </summary>
        public static void SendInvokeNotificationCommandSuccessEvent(IRoleProvider provider, string commandLine)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_INVOKE_NOTIFICATION_COMMAND_SUCCESS, commandLine);
        }

        public static void SendInvokeNotificationCommandFailureEvent(IRoleProvider provider, string reason)
        {
            SendLocalAccountManagementEvent(provider, AuditEventId.AUDIT_EVENT_INVOKE_NOTIFICATION_COMMAND_FAIL, reason);
        }
        #endregion

        #region private utility functions
        /// <summary>
        /// Resolves a SID to an account name through the role provider. A null provider, or any
        /// exception from the lookup, gives null and is logged at verbose level, so callers fall
        /// back to the SID text.
        /// </summary>
        private static SamName GetSamName(IRoleProvider provider, SecurityIdentifier sid)
        {
            if (provider != null)
            {
                try
                {
                    return provider.LookupAccountSid(sid);
                }
                catch (Exception e)
                {
                    Log.Verbose("Unable to get the samName for {0}: {1}", sid, e);
                }
            }
            return null;
        }

        private static void SendMfaEvent(IRoleProvider provider, AuditEventId auditEventId, SamName samName, SecurityIdentifier sid, int sessionId, params object[] parameters)
        {
            var username = "<none>";

            if (samName != null)
            {
                username = Audit.TranslateUserName(samName.ToString(),
                    AgentSettings.ForceToEnterExplicitUPN
                        ? provider.GetExplicitUpn(sid)
                        : null);
            }
            else if (sid != null)
            {
                username = sid.ToString();
            }

            // The arguments are the product "Zalmevik Suite", the category, the numeric event id,
            // the UTC send time, the cached host name, the user, the SID text, the session id as
            // text and the caller's parameters.
            var eventId = AuditTrailEventsLibrary.CreateEvent("Zalmevik Suite",
                    "MFA",
                    (int)auditEventId,
                    DateTime.UtcNow,
                    DnsHostName,
                    username,
                    sid == null ? "<none>" : sid.ToString(),
                    sessionId.ToString(),
                    parameters);

            // A zero return means the library accepted the record; any other code is included in
            // the exception message.
            if (eventId != 0)
                throw new Exception(SafeFormat.Format("Audit trail API return error code {0}", eventId));
        }

        /// <summary>
        /// Overload for writers that know a typed user name; it fixes the category to
        /// "DirectAuthorize - Windows".
        /// </summary>
        private static void SendEvent(IRoleProvider provider, AuditEventId auditEventId, SecurityIdentifier sid, string userName, int sessionId, params object[] parameters)
        {
            SendEvent(provider, "DirectAuthorize - Windows", auditEventId, sid, userName, sessionId, parameters);
        }

        /// <summary>
        /// Overload without a user name; passing null means SendEvent always derives the user from
        /// the SID.
        /// </summary>
        private static void SendEvent(IRoleProvider provider, AuditEventId auditEventId, SecurityIdentifier sid, int sessionId, params object[] parameters)
        {
            SendEvent(provider, "DirectAuthorize - Windows", auditEventId, sid, null, sessionId, parameters);
        }

        /// <summary>
        /// Core writer for non-MFA events. The user field takes the explicit name only when the SID
        /// is null or AgentCore.NullSid and the name has non-whitespace text. Otherwise the name
        /// comes from the provider lookup, as in SendMfaEvent, and any name the caller supplied is
        /// discarded.
        /// </summary>
        private static void SendEvent(IRoleProvider provider, string eventCategory, AuditEventId auditEventId, SecurityIdentifier sid, string userName, int sessionId, params object[] parameters)
        {
            // For example, a logon failure with AgentCore.NullSid and the typed name "user1"
            // records "user1", while the same call with a real SID records the looked-up account
            // name instead.
            if ((sid == null || sid == AgentCore.NullSid) && !string.IsNullOrWhiteSpace(userName))
            {
                Log.Trace("SendEvent sid is null. Using explicit username {0}", userName);
            }
            else
            {
                SamName samName = GetSamName(provider, sid);
                // Reset before the lookup so that a caller-supplied name, such as one made only of
                // whitespace, is never written on this path.
                userName = "<none>";
                if (samName != null)
                {
                    // TranslateUserName receives the account name and, only when the explicit-UPN
                    // setting is on, the provider's UPN for the SID; otherwise it receives null.
                    userName = Audit.TranslateUserName(samName.ToString(),
                    AgentSettings.ForceToEnterExplicitUPN
                        ? provider.GetExplicitUpn(sid)
                        : null);
                }
                else if (sid != null)
                {
                    userName = sid.ToString();
                }
            }


            var eventId = AuditTrailEventsLibrary.CreateEvent("Zalmevik Suite",
                    eventCategory,
                    (int)auditEventId,
                    DateTime.UtcNow,
                    DnsHostName,
                    userName,
                    sid == null ? "<none>" : sid.ToString(),
                    sessionId.ToString(),
                    parameters);

            if (eventId != 0)
                throw new Exception(SafeFormat.Format("Audit trail API return error code {0}", eventId));
        }

        /// <summary>
        /// Chooses the SID the elevated process runs as: the user's own SID for a self account, or
        /// the service account's SID for a service account. Any other type throws, and a null
        /// account also throws when its type is read; the Send writers catch either exception and
        /// log it.
        /// </summary>
        private static string GetEffectiveSid(SecurityIdentifier sid, ElevatedAccount effectiveAccount)
        {
            if (effectiveAccount is ElevatedSelfAccount)
            {
                return sid.ToString();
            }
            else if (effectiveAccount is ElevatedServiceAccount)
            {
                return ((ElevatedServiceAccount)effectiveAccount).Sid.ToString();
            }
            else
            {
                throw new Exception(SafeFormat.Format("Unexpected effective account type: {0}", effectiveAccount.GetType()));
            }
        }

        /// <summary>
        /// Joins the extra group SIDs added to a self elevation into one comma-separated string:
        /// two groups give "sidA,sidB", and none gives an empty string. Service accounts always
        /// give an empty string, and other types throw as in GetEffectiveSid.
        /// </summary>
        private static string GetEffectiveGroupSids(ElevatedAccount effectiveAccount)
        {
            if (effectiveAccount is ElevatedSelfAccount)
            {
                var additionalGroups = new List<string>();

                foreach (SerializableSid additionalGroup in ((ElevatedSelfAccount)effectiveAccount).AdditionalGroups)
                {
                    // Each stored SerializableSid is converted to a SecurityIdentifier so that its
                    // standard S-1-... string form is written.
                    var addGroupSid = (SecurityIdentifier)additionalGroup;
                    additionalGroups.Add(addGroupSid.ToString());
                }
                return string.Join(",", additionalGroups.ToArray());
            }
            else if (effectiveAccount is ElevatedServiceAccount)
            {
                return string.Empty;
            }
            else
            {
                throw new Exception(SafeFormat.Format("Unexpected effective account type: {0}", effectiveAccount.GetType()));
            }
        }
        #endregion
    }
}
