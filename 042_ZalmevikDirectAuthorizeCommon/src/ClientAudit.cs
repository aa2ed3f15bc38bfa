/*
 * Reports zone join/leave and role changes as audit trail events through AuditTrailEventsLibrary.
 * Load initializes the library once and caches facts about the machine and session in static
 * fields, which every Send method reads later, so Load must run before any event is sent. Unload
 * releases the library when the number of outstanding Load calls drops to zero. Each public Send
 * method rejects a null sid, takes the current Windows identity and resolves its name with
 * GetUserName. It then passes its event-specific values, in a fixed positional order, to
 * SendEvent, which stamps the event with product, component, UTC time, host, user and session and
 * throws on a nonzero return code.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Common
{
	/// <summary>
	/// Wrapper of Audit Event API in cfw.dll.
	/// </summary>
	public static class ClientAudit
	{
		/// <summary>
		/// Process session of the caller, cached by Load and sent as a decimal string with every
		/// event; it stays 0 if Load never got past loading the library.
		/// </summary>
		private static int SessionId;
		/// <summary>
		/// Lowercased DNS name of the local host, sent as the host field of every event; null until
		/// Load has resolved it.
		/// </summary>
		private static string DnsHostName;
		/// <summary>
		/// Machine and domain names cached by Load. Only the join and leave events pass them as
		/// event parameters; role events do not include them.
		/// </summary>
		private static string ComputerName;
		private static string ComputerDomainName;

		/// <summary>
		/// Counts Load calls. Unload decrements it and unloads the library only when no other
		/// Load calls remain.
		/// </summary>
		private static int countLoaded;
		/// <summary>
		/// True from a successful library load until a successful unload. It is set before the
		/// cached values are filled, so if a lookup after it throws, the library counts as loaded
		/// while the remaining fields keep their defaults.
		/// </summary>
		private static bool IsLoaded;

        public static void Load()
        {
            // The count rises before the IsLoaded check and even when loading fails, so each Load
            // call needs exactly one matching Unload. Example: Load, Load, Unload leaves the count
            // at 1 and the library loaded; a second Unload brings it to 0 and unloads.
            countLoaded++;
            // Only the first successful call does the work; later calls just add to the count.
            if (IsLoaded)
            {
                return;
            }
            try
            {
                Log.Verbose("Initializing audit trail library");
                AuditTrailEventsLibrary.Load();
                IsLoaded = true;

                SessionId = Process.GetCurrentProcess().SessionId;
                // Resolving an empty host string yields the local machine's entry. The name is
                // lowercased once here rather than on every event.
                DnsHostName = Dns.GetHostEntry(string.Empty).HostName.ToLower();
                ComputerName = Environment.MachineName;
                ComputerDomainName = SystemInfo.GetDomainName();
            }
            catch (Exception ex)
            {
                // Load reports failure only through the log, never to its caller. If the library
                // itself failed to load, IsLoaded stays false and the next Load call tries again.
                Log.Error("Unable to load audit trail events library: {0}", ex);
            }
        }

        /// <summary>
        /// The counter is decremented but never goes below zero. The library is unloaded only
        /// when the count reaches zero and IsLoaded is true.
        /// </summary>
        public static void Unload()
        {
            if (countLoaded > 0)
            {
                countLoaded--;
            }

            // Example: the count is 2 and IsLoaded is true; the first Unload leaves 1 and returns,
            // and the second reaches 0 and unloads. With IsLoaded false, nothing is unloaded
            // whatever the count.
            if (!IsLoaded || countLoaded > 0)
            {
                return;
            }

            try
            {
                Log.Verbose("Unloading audit trail library");
                AuditTrailEventsLibrary.Unload();
                // IsLoaded is cleared only after a successful unload, so a failed unload leaves it
                // true. A later Load then just counts and returns, and the matching Unload
                // attempts the unload again.
                IsLoaded = false;
            }
            catch (Exception ex)
            {
                Log.Error("Unable to unload audit trail events library: {0}", ex);
            }
        }

        /// <summary>
        /// sid is the account the event is about; the process's current Windows identity is
        /// recorded as the actor. The trailing values are zone, zone domain, computer, computer
        /// domain, current user name, current user SID and alternateUser, and their order must
        /// match what the event expects.
        /// </summary>
        public static void SendJoinToZoneSuccess(SecurityIdentifier sid, string zoneNameOrGuid, string zoneDomainName, bool alternateUser)
        {
            // SendEvent itself would accept a null sid and fall back to the current user, but the
            // public methods require an explicit subject.
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            AuditEventId auditEventId = AuditEventId.JoinToZoneSuccess;
            // The identity is disposed at the end of this block, so user.User is read only while
            // the identity is still alive.
            using (WindowsIdentity user = WindowsIdentity.GetCurrent())
            {
                // GetUserName runs outside the try, so a failure to resolve the current user's
                // name propagates to the caller. Failures inside SendEvent are only logged.
                string currentUser = GetUserName(user.User, null);

                try
                {
                    // The current user's name and SID go in twice: once as the actor arguments
                    // SendEvent uses for the event header, and again as ordinary event parameters.
                    SendEvent(
                        auditEventId,
                        sid,
                        SessionId,
                        user.User,
                        currentUser,
                        zoneNameOrGuid,
                        zoneDomainName,
                        ComputerName,
                        ComputerDomainName,
                        currentUser,
                        user.User,
                        alternateUser);
                }
                catch (Exception ex)
                {
                    // Failures are logged with every value that was sent, and the exception is not
                    // rethrown, so the zone operation itself is unaffected by an audit failure.
                    Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}, CurrentUserSid={3}, CurrentUser={4}, Zone='{5}', ZoneDomainName={6}, ComputerName={7}, ComputerDomainName={8}, AlternateUser={9}): {10}", auditEventId, sid, SessionId, user.User, currentUser, zoneNameOrGuid, zoneDomainName, ComputerName, ComputerDomainName, alternateUser, ex);
                }
            }
        }

        /// <summary>
        /// Same layout as the join success event, with reason inserted directly after the computer
        /// domain name.
        /// </summary>
        public static void SendJoinToZoneFailure(SecurityIdentifier sid, string zoneNameOrGuid, string zoneDomainName, string reason, bool alternateUser)
        {
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            AuditEventId auditEventId = AuditEventId.JoinToZoneFailure;
            using (WindowsIdentity user = WindowsIdentity.GetCurrent())
            {
                string currentUser = GetUserName(user.User, null);

                try
                {
                    // Shifting reason to another position would change which event field each
                    // later value fills, because the values are matched by position.
                    SendEvent(
                        auditEventId, 
                        sid,
                        SessionId,
                        user.User, 
                        currentUser,
                        zoneNameOrGuid,
                        zoneDomainName,
                        ComputerName,
                        ComputerDomainName,
                        reason,
                        currentUser,
                        user.User,
                        alternateUser);
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}, CurrentUserSid={3}, CurrentUser={4}, Zone='{5}', ZoneDomainName={6}, ComputerName={7}, ComputerDomainName={8}, Reason='{9}', AlternateUser={10}): {11}", auditEventId, sid, SessionId, user.User, currentUser, zoneNameOrGuid, zoneDomainName, ComputerName, ComputerDomainName, reason, alternateUser, ex);
                }
            }
        }

        /// <summary>
        /// Mirrors the join success event field for field, differing only in the event id.
        /// </summary>
        public static void SendLeaveFromZoneSuccess(SecurityIdentifier sid, string zoneNameOrGuid, string zoneDomainName, bool alternateUser)
        {
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            AuditEventId auditEventId = AuditEventId.LeaveFromZoneSuccess;
            using (WindowsIdentity user = WindowsIdentity.GetCurrent())
            {
                string currentUser = GetUserName(user.User, null);

                try
                {
                    SendEvent(
                        auditEventId, 
                        sid,
                        SessionId,
                        user.User, 
                        currentUser,
                        zoneNameOrGuid,
                        zoneDomainName,
                        ComputerName,
                        ComputerDomainName,
                        currentUser,
                        user.User,
                        alternateUser);
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}, CurrentUserSid={3}, CurrentUser={4}, Zone='{5}', ZoneDomainName={6}, ComputerName={7}, ComputerDomainName={8}, AlternateUser={9}): {10}", auditEventId, sid, SessionId, user.User, currentUser, zoneNameOrGuid, zoneDomainName, ComputerName, ComputerDomainName, alternateUser, ex);
                }
            }
        }

        /// <summary>
        /// Mirrors the join failure event, with reason after the computer domain name.
        /// </summary>
        public static void SendLeaveFromZoneFailure(SecurityIdentifier sid, string zoneNameOrGuid, string zoneDomainName, string reason, bool alternateUser)
        {
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            AuditEventId auditEventId = AuditEventId.LeaveFromZoneFailure;
            using (WindowsIdentity user = WindowsIdentity.GetCurrent())
            {
                string currentUser = GetUserName(user.User, null);

                try
                {
                    SendEvent(
                        auditEventId,
                        sid,
                        SessionId,
                        user.User,
                        currentUser,
                        zoneNameOrGuid,
                        zoneDomainName,
                        ComputerName,
                        ComputerDomainName,
                        reason,
                        currentUser,
                        user.User,
                        alternateUser);
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}, CurrentUserSid={3}, CurrentUser={4}, Zone='{5}', ZoneDomainName={6}, ComputerName={7}, ComputerDomainName={8}, Reason='{9}', AlternateUser={10}): {11}", auditEventId, sid, SessionId, user.User, currentUser, zoneNameOrGuid, zoneDomainName, ComputerName, ComputerDomainName, reason, alternateUser, ex);
                }
            }
        }

        /// <summary>
        /// Role events carry no computer name or domain. roleName directly follows the zone domain,
        /// and then come the current user name, current user SID and alternateUser.
        /// </summary>
        public static void SendAddRoleSuccess(SecurityIdentifier sid, string zoneNameOrGuid, string zoneDomainName, string roleName, bool alternateUser)
        {
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            AuditEventId auditEventId = AuditEventId.AddRoleSuccess;
            using (WindowsIdentity user = WindowsIdentity.GetCurrent())
            {
                string currentUser = GetUserName(user.User, null);

                try
                {
                    SendEvent(
                        auditEventId, 
                        sid,
                        SessionId,
                        user.User, 
                        currentUser, 
                        zoneNameOrGuid, 
                        zoneDomainName, 
                        roleName,
                        currentUser,
                        user.User,
                        alternateUser);
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}, CurrentUserSid={3}, CurrentUser={4}, Zone='{5}', ZoneDomainName={6}, Role='{7}', AlternateUser={8}): {9}", auditEventId, sid, SessionId, user.User, currentUser, zoneNameOrGuid, zoneDomainName, roleName, alternateUser, ex);
                }
            }
        }

        /// <summary>
        /// Like the role success event, with reason placed right after roleName.
        /// </summary>
        public static void SendAddRoleFailure(SecurityIdentifier sid, string zoneNameOrGuid, string zoneDomainName, string roleName, string reason, bool alternateUser)
        {
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            AuditEventId auditEventId = AuditEventId.AddRoleFailure;
            using (WindowsIdentity user = WindowsIdentity.GetCurrent())
            {
                string currentUser = GetUserName(user.User, null);

                try
                {
                    SendEvent(
                        auditEventId,
                        sid,
                        SessionId,
                        user.User,
                        currentUser,
                        zoneNameOrGuid,
                        zoneDomainName,
                        roleName,
                        reason,
                        currentUser,
                        user.User,
                        alternateUser);
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}, CurrentUserSid={3}, CurrentUser={4}, Zone='{5}', ZoneDomainName={6}, Role='{7}', Reason='{8}', AlternateUser={9}): {10}", auditEventId, sid, SessionId, user.User, currentUser, zoneNameOrGuid, zoneDomainName, roleName, reason, alternateUser, ex);
                }
            }
        }

        /// <summary>
        /// assignee follows roleName, so an assignment event has one more parameter than the plain
        /// role event.
        /// </summary>
        public static void SendAddRoleAssignmentSuccess(SecurityIdentifier sid, string zoneNameOrGuid, string zoneDomainName, string roleName, string assignee, bool alternateUser)
        {
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            AuditEventId auditEventId = AuditEventId.AddRoleAssignmentSuccess;
            using (WindowsIdentity user = WindowsIdentity.GetCurrent())
            {
                string currentUser = GetUserName(user.User, null);

                try
                {
                    SendEvent(
                        auditEventId,
                        sid,
                        SessionId,
                        user.User,
                        currentUser,
                        zoneNameOrGuid,
                        zoneDomainName,
                        roleName,
                        assignee,
                        currentUser,
                        user.User,
                        alternateUser);
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}, CurrentUserSid={3}, CurrentUser={4}, Zone='{5}', ZoneDomainName={6}, Role='{7}', Assignee={8}, AlternateUser={9}): {10}", auditEventId, sid, SessionId, user.User, currentUser, zoneNameOrGuid, zoneDomainName, roleName, assignee, alternateUser, ex);
                }
            }
        }

        /// <summary>
        /// Carries the most parameters of these events: role, assignee and reason in that order,
        /// before the current user name, current user SID and alternateUser.
        /// </summary>
        public static void SendAddRoleAssignmentFailure(SecurityIdentifier sid, string zoneNameOrGuid, string zoneDomainName, string roleName, string assignee, string reason, bool alternateUser)
        {
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            AuditEventId auditEventId = AuditEventId.AddRoleAssignmentFailure;
            using (WindowsIdentity user = WindowsIdentity.GetCurrent())
            {
                string currentUser = GetUserName(user.User, null);

                try
                {
                    SendEvent(
                        auditEventId,
                        sid,
                        SessionId,
                        user.User,
                        currentUser,
                        zoneNameOrGuid,
                        zoneDomainName,
                        roleName,
                        assignee,
                        reason,
                        currentUser,
                        user.User,
                        alternateUser);
                }
                catch (Exception ex)
                {
                    Log.Error("Unable to log audit trail event: (Event={0}, Sid={1}, SessionId={2}, CurrentUserSid={3}, CurrentUser={4}, Zone='{5}', ZoneDomainName={6}, Role='{7}', Assignee={8}, Reason='{9}', AlternateUser={10}): {11}", auditEventId, sid, SessionId, user.User, currentUser, zoneNameOrGuid, zoneDomainName, roleName, assignee, reason, alternateUser, ex);
                }
            }
        }

        /// <summary>
        /// Every call in this class passes null for usernameFromInput, so the name comes from the
        /// SID alone.
        /// </summary>
        private static string GetUserName(SecurityIdentifier sid, string usernameFromInput)
        {
            // The SID is first turned into an account name by NameFormats.GetAccountName, and that
            // result is then passed to Audit.TranslateUserName for the form that is recorded.
            string nt4name = NameFormats.GetAccountName(sid);
            // When translation yields null, the SID's string form is used, so an audit record
            // always carries some identifier for the user.
            string result = Audit.TranslateUserName(nt4name, usernameFromInput) ?? sid.ToString();
            // Logs the SID, the intermediate account name and the final result together, so a
            // mismatch can be traced back to the step that caused it.
            Log.Verbose("{0}, {1}, {2}", sid, nt4name, result);
            return result;
        }

        /// <summary>
        /// Wrapper method to handle sending audit trail event which might be help for fake user as well.
        /// Please reference <see cref="System.Diagnostics.Eventing.EventProvider.WriteEvent(ref System.Diagnostics.Eventing.EventDescriptor,System.Guid *,int,object[])"/> parameters for usage on <paramref name="sid"/>, <paramref name="sessionId"/>, <paramref name="currentUserSid"/> and <paramref name="currentUser"/>.
        /// Check out this <a href="http://bytes.com/topic/c-sharp/answers/477692-passing-optional-parameters-call-another-method">thread</a> for how to wrap a variable parameter method.
        /// Otherwise, there will be unexpected symbols if we're trying to pass variable parameters further.
        /// </summary>
        /// <param name="auditEventId">audit trail event id<see cref="auditEventId"/></param>
        /// <param name="sid">sid which this audit event is about, could be null if it's the same as <paramref name="currentUserSid"/></param>
        /// <param name="sessionId">current session id</param>
        /// <param name="currentUserSid">sid of current user, must be not null</param>
        /// <param name="currentUser">current user name, must be not null</param>
        /// <param name="parameters">audit event parameters</param>
        private static void SendEvent(AuditEventId auditEventId, SecurityIdentifier sid, int sessionId, SecurityIdentifier currentUserSid, string currentUser, params object[] parameters)
        {
            // A null sid means the event is about the current user, so that user's SID fills the
            // subject field instead.
            SecurityIdentifier identifier = sid ?? currentUserSid;
            // A non-null sid is resolved to its own name here, so the subject's name and SID stay
            // consistent even when the subject differs from the actor.
            string username = (sid != null) ? GetUserName(sid, null) : currentUser;
            // The parameters array is forwarded as the library's variable argument list itself,
            // not wrapped as a single element. The timestamp is UTC and the host is the DNS name
            // cached by Load.
            int returnCode = AuditTrailEventsLibrary.CreateEvent(
                        "Zalmevik Suite",
                        "DirectAuthorize - Windows",
                        (int)auditEventId,
                        DateTime.UtcNow,
                        DnsHostName,
                        username,
                        identifier.ToString(),
                        sessionId.ToString(),
                        parameters);
            // A zero return code means success; any other value is turned into an exception.
            if (returnCode != 0)
            {
                // This exception is caught by the calling Send method and logged along with the
                // event's values.
                throw new Exception(SafeFormat.Format("Audit trail API return error code {0}", returnCode));
            }
        }
    }
}
