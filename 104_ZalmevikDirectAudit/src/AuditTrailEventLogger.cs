using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.NativeCode;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit
{
    /// <summary>
    /// Writes logon and logoff events to the audit trail events library for a session, through one
    /// shared instance.
    /// </summary>
    class AuditTrailEventLogger
    {
        /// <summary>
        /// AuditTrailEventLogger is a singleton 
        /// </summary>
        static AuditTrailEventLogger m_AuditTrailEventLogger;
        /// <summary>
        /// Constructor
        /// </summary>
        private AuditTrailEventLogger()
        {
            // If Load throws, the exception reaches the first GetAuditTrailEventLogger caller and
            // the instance stays null, so the next call tries again.
            AuditTrailEventsLibrary.Load();
        }

        /// <summary>
        /// GetInstance
        /// </summary>
        /// <returns></returns>
        public static AuditTrailEventLogger GetAuditTrailEventLogger()
        {
            if (m_AuditTrailEventLogger == null)
            {
                m_AuditTrailEventLogger = new AuditTrailEventLogger();
            }
            return m_AuditTrailEventLogger;
        }

        /// <summary>
        /// Log logon event
        /// </summary>
        public void LogLogonEvent(int sessionId)
        {
            try
            {
                // Don't log audit trail event if the DirectAuditStagingAPI.dll exists.
                // The product "Audit trail for Windows" should be used if DirectAuditStagingAPI.dll exists.
                if (Wdad.DZWinInstalled())
                {
                    return;
                }

                // Logon carries no extra parameters; the empty list becomes an empty array in
                // CreateEvent.
                List<string> pList = new List<string>();
                Logevent(sessionId, AuditTrailConsts.LogonEventID, pList);
            }
            catch (Exception e)
            {
                // Any failure, including resolving the session's identity, is logged and swallowed
                // so the caller carries on.
                Log.Error("Failed to log Event " + (e.Message));

            }
        }

        /// <summary>
        /// Log event .. really a private function
        /// </summary>
        /// <param name="sessionId"></param>
        /// <param name="eventID"></param>
        /// <param name="pList"></param>
        public void Logevent(int sessionId, int eventID, List<string> pList)
        {
            // Taken before the DNS lookup and identity resolution, so slow lookups do not shift
            // the event time; it is UTC.
            DateTime dtTime = DateTime.UtcNow;

            // Get hostname
            String hostName = System.Environment.MachineName;
            try
            {
                // DNS gives the fully qualified name, lowercased; on failure the unmodified
                // MachineName is kept.
                hostName = System.Net.Dns.GetHostEntry(string.Empty).HostName.ToLower();
            }
            catch (Exception e)
            {
                Log.Verbose("Failed to resolve {0} using DNS. {1}", hostName, e.Message);
            }

            // Get user's sid
            String userName;
            String userSid;
            // The identity is disposed at the end of this block, so everything needed from it is
            // read inside.
            using (WindowsIdentity wi = TsAPI.GetWindowsIdentity((uint)sessionId))
            {
                userSid = wi.User.ToString();
                Log.Verbose("user's sid: {0}", userSid);

                if (ZalmevikClientHelper.IsCJoined)
                {
                    // CJoined computer
                    // Get the user's UPN if possible
                    userName = ZalmevikClientHelper.TryGetCloudUserUPN(wi.Name);
                }
                else
                {
                    // Not CJoined computer
                    userName = null;
                }
                // Reached both when not CJoined and when the UPN lookup returned null or empty.
                if (string.IsNullOrEmpty(userName))
                {
                    // If failed to get user's UPN, fallback to get user's SAM name.
                    userName = Helper.GetUserName(wi.User);
                }
                Log.Verbose("username: {0}", userName);
            }

            // The session number is sent as its decimal string.
            AuditTrailEventsLibrary.CreateEvent(AuditTrailConsts.ProductName, AuditTrailConsts.CategoryName,
                eventID, dtTime, hostName, userName, userSid, sessionId.ToString(), pList.ToArray());

            Log.Verbose("Logon audit trail event sent");


        }// Logevent

        /// <summary>
        /// Log logoff event
        /// </summary>
        /// <param name="user">user sid</param>
        public void LogLogoffEvent(int sessionId, SecurityIdentifier user)
        {
            // This overload takes the SID from the caller, skips the Wdad.DZWinInstalled check and
            // the UPN lookup, and sends no parameter array.
            if (user == null)
            {
                throw new ArgumentNullException("LogLogoffEvent.user");
            }

            // Get hostname
            string hostName = System.Environment.MachineName;
            try
            {
                hostName = System.Net.Dns.GetHostEntry(string.Empty).HostName.ToLower();
            }
            catch (Exception e)
            {
                Log.Verbose("Failed to resolve {0} using DNS. {1}", hostName, e.Message);
            }

            // Get user's sid
            string userSid = user.ToString();
            Log.Verbose("user's sid: {0}", userSid);

            // Get user name
            string userName = Helper.GetUserName(user);
            Log.Verbose("username: {0}", userName);
            
            // Create event
            AuditTrailEventsLibrary.CreateEvent(AuditTrailConsts.ProductName, AuditTrailConsts.CategoryName,
                AuditTrailConsts.LogOffEventID, DateTime.UtcNow, hostName, userName, userSid, sessionId.ToString());
            Log.Verbose("Logoff audit trail event sent");
        }
        public void LogLogoffEvent(int sessionId)
        {
            // Unlike LogLogonEvent, exceptions from Logevent reach the caller here.
            if (Wdad.DZWinInstalled())
                return;

            List<string> pList = new List<string>();  // empty list
            Logevent(sessionId, AuditTrailConsts.LogOffEventID, pList);
            Log.Verbose("Logoff event is logged");
        }


        /// <summary>
        /// Log audit trail constants
        /// </summary>
        internal class AuditTrailConsts
        {
            public const string ProductName = "Zalmevik Suite";
            public const string CategoryName = "DirectAudit - Windows";
            /// <summary>
            /// Product, category and parameters are the same for both events, so these IDs are all
            /// that tell logon from logoff.
            /// </summary>
            public const int LogonEventID = 1;
            public const int LogOffEventID = 2;
        }
    }
}
