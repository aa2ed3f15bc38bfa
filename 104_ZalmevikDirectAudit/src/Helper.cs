using System;
using System.Collections.Generic;
using System.Security.Principal;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.NativeCode;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit
{
    public class Helper
    {
        /// <summary>
        /// Both are computed once at type initialization; a DNS failure here surfaces as
        /// TypeInitializationException on first use of Helper.
        /// </summary>
        private static string DnsHostName = System.Net.Dns.GetHostEntry(string.Empty).HostName.ToLower();
        private static string ComputerName = System.Environment.MachineName;

        /// <summary>
        /// Resolution order: direct NT4-to-UPN translation, then a UPN built from the SAM name,
        /// then the NT4 account name if anything throws, and the SID string when no account name
        /// exists.
        /// </summary>
        public static string GetUserName(SecurityIdentifier sid)
        {
            string result = null;

            string account = NameFormats.GetAccountName(sid);
            if (!string.IsNullOrEmpty(account))
            {
                try
                {
                    string upn = NameFormats.TranslateName(account, NameFormats.ExtendedNameFormat.NT4,
                        NameFormats.ExtendedNameFormat.UserPrincipal);
                    if (!string.IsNullOrEmpty(upn))
                    {
                        result = upn;
                    }
                    else
                    {
                        // Fall back to building a UPN from computer FQDN and SAM domain - not perfect, but
                        // better than nothing.  If the SAM domain is an Active Directory domain then we can
                        // get the true UPN, for built-in aliases like BUILTIN and NT SERVICE, the SamName's
                        // ToUpn method will fall back to using the computer's DNS name.
                        SamName samName = new SamName(account);
                        if (samName.Domain == null || samName.Domain.Equals(ComputerName, StringComparison.OrdinalIgnoreCase))
                        {
                            result = SafeFormat.Format("{0}@{1}", samName.User, Helper.DnsHostName);
                        }
                        else
                        {
                            Log.Verbose("Missing UPN for SAM name: {0}", samName);
                            // A null or empty result leads to the implicit UPN attempt, whose
                            // result is returned even if empty.
                            result = samName.ToUpn(sid);
                            if (string.IsNullOrEmpty(result))
                            {
                                Log.Verbose("Trying to get name from other forests  : {0}", samName);
                                result = samName.ToImplicitUpn(sid);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This should only be used if ToUpn throws, either because SamName couldn't parse the
                    // name or the DirectoryServices API failed to translate it even though NativeIdentity
                    // was able to retrieve it (unlikely?).
                    Log.Error("Failed to translate account name to upn: {0}", ex);
                    // Returns the NT4-style account name as found.
                    result = account;
                }
            }
            else
            {
                result = sid.ToString();
            }
            return result;
        }
        /// <summary>
        /// Gets the names and guids of all desktops for a session
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static Dictionary<Guid, DesktopInfo> GetDesktopInfo(int session, bool? auditOverride = null)
        {
            // Always returned: empty when the query fails, possibly partial if it fails part-way.
            Dictionary<Guid, DesktopInfo> desktopList = new Dictionary<Guid, DesktopInfo>();
            try
            {
                Log.Verbose("Finding Desktop list for session {0}", session);
                foreach (var sessionAuditInfo in Zalmevik.DirectAuthorize.Agent.Client.Client.GetAuditState(Wdad.GetPipeTimeoutValue()))
                {
                    if (sessionAuditInfo.SessionId == session)
                    {
                        foreach (var desktopAuditInfo in sessionAuditInfo.DesktopAuditInfoList)
                        {
                            DesktopInfo info = new DesktopInfo(desktopAuditInfo.DesktopGuid, desktopAuditInfo.DesktopName);
                            // A non-null auditOverride replaces all three audit flags alike.
                            info.SessionAlwaysAuditStatus = auditOverride.HasValue ? auditOverride.Value : sessionAuditInfo.AlwaysAudit;
                            info.DeskTopAlwaysAuditStatus = auditOverride.HasValue ? auditOverride.Value : desktopAuditInfo.AlwaysAudit;
                            info.DeskTopAuditNowStatus = auditOverride.HasValue ? auditOverride.Value : desktopAuditInfo.AuditNow;
                            info.SamName = sessionAuditInfo.SamName.ToString();
                            // A desktop GUID seen twice keeps the later entry.
                            desktopList[desktopAuditInfo.DesktopGuid] = info;
                        }
                    }
                }
                Log.Verbose("There are {0} desktops in session {1} ", desktopList.Keys.Count, session);
            }
            catch (Exception e)
            {
                Log.Verbose("Error getting AuditState from Dzagent, {0}", e.Message);
            }

            return desktopList;
        }
    }
}
