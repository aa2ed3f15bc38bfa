using System;
using System.Security.Principal;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.AuditTrail
{
    public class AuditTrailResult
    {
        public const int Success = 0;
        public const int Failed = 1;
        public AuditTrailResult()
        {
        }
    }

    public class AuditTrailEventsLibrary
    {

        /// <summary>
        /// Must run before any CreateEvent call. Until it does, AuditTrailManager.AddEvent finds no
        /// instance and every event returns AuditTrailResult.Failed.
        /// </summary>
        public static bool Load()
        {
            return AuditTrailManager.Load();
        }

        /// <summary>
        /// Returns a nonzero value if a failure occurred or zero if logging was
        /// successful.
        /// </summary>
        /// <param name="eventId">Unique numeric identifier of Audit Trail event.
        /// </param>
        /// <param name="timestap">Timestamp corresponding to when Audit Trail
        /// event occurred.</param>
        /// <param name="host">Hostname of the machine on which the event occurred.</param>
        /// <param name="user">User identifier representing the actor of the Audit Trail event.</param>
        /// <param name="userSid">The security identifier of the user logged in the node</param>
        /// <param name="session">Session identifier representing the session for the specified user</param>
        /// <param name="parameters">Array of expansion parameters associated with the
        /// specified Audit Trail event.</param>
        public static int CreateEvent(String product, String category, int eventId, DateTime timestap, string host, string user, string userSid, string session, params object[] parameters)
        {
            Log.Verbose("Received an Event product  {0},  category {1}, EventID {2},  host {3}, user {4} , userSid {5}, Session {6} ", product, category, eventId, host, user, userSid, session);
            AuditTrailEvent auditEvent = new AuditTrailEvent(product, category);
            return auditEvent.AddAuditTrailEvent(eventId, timestap, host, user, userSid, session, parameters);
        }

        /// <summary>
        /// Stamps the event with UtcNow. The null host, user, SID and session are then filled from
        /// the local machine, the current Windows identity and the current process.
        /// </summary>
        public static int CreateEvent(String product, String category, int eventId, params object[] parameters)
        {
            Log.Verbose("Received an Event. Product {0}, Category {1}, EventID {2}", product, category, eventId);
            AuditTrailEvent auditEvent = new AuditTrailEvent(product, category);
            return auditEvent.AddAuditTrailEvent(eventId, System.DateTime.UtcNow, null, null, null, null, parameters);
        }

        public static void Unload()
        {
            AuditTrailManager.Unload();
        }

        public static void NoOp()
        {

        }
    }

}
