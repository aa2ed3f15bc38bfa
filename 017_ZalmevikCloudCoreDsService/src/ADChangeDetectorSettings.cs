/*
 * Reads the AD user monitor's tunables from Settings. Each property falls back to a built-in
 * default when its key is absent, and nothing is cached, so configuration is re-read on every get.
 * ADChangeDetectorStore reads InitializationRetryWaitTime and ShouldDumpStoreOperation from here.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Cloud.Core.ProxyLib;

namespace Zalmevik.Cloud.Core.DsService
{
    internal static class ADChangeDetectorSettings
    {
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("ADChangeDetectorSettings");

        /// <summary>
        /// Defaults to 480 minutes (8 hours). A configured value is used as given, with no range
        /// check.
        /// </summary>
        public static TimeSpan SearchWindow
        {
            get
            {
                //ADDS monitor search window in minutes
                Int32 adsMonitoringSearchWindow = 480;
                int? configValue = Settings.GetInt("ADUserMonitor.SearchWindowInMinutes");
                if (configValue.HasValue)
                {
                    adsMonitoringSearchWindow = configValue.Value;
                }

                return TimeSpan.FromMinutes(adsMonitoringSearchWindow);
            }
        }

        public static TimeSpan InitializationRetryWaitTime
        {
            get
            {
                int? configValue = Settings.GetInt("ADUserMonitor.InitRetryWaitTimeInSeconds");
                // The older key userChangeInitRetryInterval is consulted only when the newer key
                // is missing.
                if (!configValue.HasValue)
                {
                    configValue = Settings.GetInt("userChangeInitRetryInterval");
                }
                int waitTimeInSeconds = configValue.HasValue ? configValue.Value : 60;

                // A negative value maps to TimeSpan.MaxValue, which
                // ADChangeDetectorStore.InitializeStore treats as "do not retry". Zero means retry
                // at once. For example, -1 gives MaxValue and 30 gives 30 seconds.
                if (waitTimeInSeconds < 0)
                {
                    return TimeSpan.MaxValue;
                }

                return TimeSpan.FromSeconds(waitTimeInSeconds);
            }
        }

        public static string[] GroupLinkTriggeringAttributes
        {
            get
            {
                string[] ret = Settings.GetStrings("ADUserMonitor.GroupRequiredAttributes");
                if (ret == null)
                {
                    ret = new string[] { "distinguishedName", "groupType" };
                }

                return ret;
            }
        }

        public static string[] UserLinkTriggeringAttributes
        {
            get
            {
                string[] ret = Settings.GetStrings("ADUserMonitor.UserRequiredAttributes");
                if (ret == null)
                {
                    ret = new string[] { "distinguishedName" };
                }

                return ret;
            }
        }
        
        /// <summary>
        /// Each configured entry has the form source|target[|recursive]. For example,
        /// "member|memberof|recursive" gives Link("member", "memberof", true). The flag is set when
        /// any token equals "recursive", including the first two.
        /// </summary>
        public static ICollection<Link> Links
        {
            get
            {
                List<Link> links = null;
                string[] customLinks = Settings.GetStrings("ADUserMonitor.Links");
                if (customLinks != null)
                {
                    // An entry with no '|' throws on tokens[1]. The exception is logged, and the
                    // whole list falls back to the defaults, not just that entry.
                    try
                    {
                        links = customLinks
                                .Select(link => link.Split('|'))
                                .Select(tokens => new Link
                                    (
                                        tokens[0],
                                        tokens[1],
                                        tokens.Contains("recursive")
                                    )
                                ).ToList();
                    }
                    catch (Exception e)
                    {
                        s_logger.WarnFormat("Exception caught and swallowed: {0}", e);
                    }
                }

                // Defaults apply both when the key is absent and when parsing threw. An empty
                // configured list still yields an empty list, not the defaults.
                if (links == null)
                {
                    links = new List<Link>();
                    links.Add(new Link("member", "memberof", true));
                    links.Add(new Link("manager", "directReports", false));
                }

                return links;
            }
        }

        public static bool ShouldDumpStoreOperation
        {
            get
            {
                return Settings.GetBool("Debug.StoreOperationDump", false);
            }
        }

    }
}
