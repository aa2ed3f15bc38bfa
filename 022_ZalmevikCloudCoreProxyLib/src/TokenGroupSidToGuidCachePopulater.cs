/*
 * Warms TokenGroupSidToGuidCache at startup by querying the global catalog of every forest for
 * security groups and storing each group's SID-to-objectGuid mapping. The LDAP filter depends on
 * the groups lookup mode, and when GetSearchString returns null, nothing is queried. s_populated
 * is set only after all forests are processed or no search applies, so the work completes
 * successfully at most once.
 */
using Zalmevik.Dravonex.Core;
using log4net;
using System;
using System.Collections.Generic;
using Zalmevik.Cloud.Core.Interfaces;
using static Zalmevik.Dravonex.Core.WindowsApi.Interop;
using System.DirectoryServices.ActiveDirectory;
using System.DirectoryServices;
using System.Security.Principal;
using Zalmevik.Dravonex.Data;
using System.Linq;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    //Sid to object guid populater attempts to query GC for all the groups during startup and populate the
    //results into the cache to avoid LDAP query during enrich attributes. 
    public static class TokenGroupSidToGuidCachePopulater
    {
        private static readonly ILog s_logger = LogManager.GetLogger("TokenGroupSidToGuidCachePopulater");

        /// <summary>
        /// Stays false when the outer try fails, so a later Populate call retries the whole search.
        /// </summary>
        private static bool s_populated = false;
        public static void Populate()
        {
            if (s_populated)
            {
                //return if already populated
                return;
            }
            try
            {
                //get the search string
                string searchString = GetSearchString();
                if (searchString == null)
                {
                    //must be zone only. nothing to populate
                    s_populated = true;
                    return;
                }

                //search for type groups
                List<DataEntity> domains = ADUtility.Environment.GetForests(forestInfo => true).ToList();
                int cnt = 0;
                foreach (var domain in domains)
                {
                    var searchResults = ADHelper.GetGroupsFromGCBySearchFilter(domain, new string[] { "objectguid", "objectsid" }, searchString);
                    foreach (var sr in searchResults)
                    {
                        // Per-result failures, such as a missing attribute or an objectguid that
                        // is not 16 bytes, are logged and skipped so one bad group does not stop
                        // the rest of the forest.
                        try
                        {
                            var guidBytes = (byte[])sr.Properties["objectguid"][0];
                            var sidBytes = (byte[])sr.Properties["objectsid"][0];
                            Guid groupGuid = new Guid(guidBytes);
                            // SetObjectGuidForSid does nothing while Settings.UseTokenGroupsCache
                            // is off, so the query still runs but fills no cache.
                            TokenGroupSidToGuidCache.SetObjectGuidForSid(new SecurityIdentifier(sidBytes, 0), groupGuid);
                            cnt++;
                        }
                        catch (Exception e)
                        {
                            s_logger.ErrorFormat("Exception Occured {0}", e);
                        }
                    }

                    s_logger.DebugFormat("Populated {0} groups in forest {1}", cnt, domain.Properties["Name"]);
                }
                s_populated = true;
            }
            catch (Exception e)
            {
                s_logger.Error("Exception Occured and swollowed: {0}", e);
            }
        }

        public static string GetSearchString()
        {
            var lookupMode = ADHelper.GetGroupsLookupMode();
            string searchString = null;
            // Other lookup modes fall through and leave the result null. Example: AllZonesAdaptive
            // yields
            // (&(objectClass=group)(objectCategory=group)(|(groupType=-2147483640)(groupType=-2147483646))),
            // and AllZonesSchemaOutOfZone adds a third groupType alternative.
            if (lookupMode == GroupsLookupMode.AllZonesSchemaOutOfZone)
            {
                var grpTypeMatch = string.Format("(groupType={0})", "-2147483640") + 
                    string.Format("(groupType={0})", "-2147483646") + 
                    string.Format("(groupType={0})", "-2147483644");
                searchString = string.Format("(&{0}(|{1}))", "(objectClass=group)(objectCategory=group)", grpTypeMatch);
            }
            else if (lookupMode == GroupsLookupMode.AllZonesAdaptive)
            {
                var grpTypeMatch = string.Format("(groupType={0})", "-2147483640") + string.Format("(groupType={0})", "-2147483646");
                searchString = string.Format("(&{0}(|{1}))", "(objectClass=group)(objectCategory=group)", grpTypeMatch);
            }

            return searchString;
        }
    }
}
