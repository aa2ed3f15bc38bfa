/*
 * Builds the case-insensitive set of directory attribute names to watch for user changes. It
 * merges three configured sources: the monitored attributes, the additional attributes and the
 * mobile trigger attributes. The first source must be present, or the call logs a warning and
 * throws instead of returning a partial set. Each source's contents are logged at debug level
 * before they are merged.
 */
using System;
using System.Collections.Generic;
using log4net;
using System.DirectoryServices.Protocols;
using System.Security.Principal;
using Microsoft.CSharp.RuntimeBinder;
using System.Collections.Concurrent;
using System.Linq;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Extensions;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static class ADUserMonitorAttributeFilterHelper
    {
        private static readonly ILog s_logger = LogManager.GetLogger("ADUserMonitorAttributeFilterHelper");
        private const string GP_UPDATE_TRIGGER_ATTRIBUTES = "gpUpdateTriggerAttributes";
        private static readonly string[] GP_UPDATE_TRIGGER_ATTRIBUTES_DEFAULT = { "mail", "userPrincipalName" };

        public static HashSet<string> GetAllAttributeFilters()
        {
            // OrdinalIgnoreCase makes names that differ only in case count once, so "Mail" and
            // "mail" from two sources leave a single entry.
            var attributes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var userMonitorAttributes = Settings.UserMonitorAttributes;
            // Null and empty are treated alike, so callers get the exception rather than an empty
            // or partial filter set.
            if (userMonitorAttributes == null || userMonitorAttributes.Length <= 0)
            {
                string message =
                    @"Settings.UserMonitorAttributes have not been propagated from the cloud?! Will bail.";
                s_logger.WarnFormat(message);
                throw new ADUserMonitorAttributeFilterNotReadyException(message);
            }

            var attUserMonitorAttributes = new HashSet<string>(userMonitorAttributes, StringComparer.OrdinalIgnoreCase);
            s_logger.DebugFormat(@"Attributes from userMonitorAttributes. count={0}: {1}",
                attUserMonitorAttributes.Count, attUserMonitorAttributes.DumpToString());
            attributes.UnionWith(attUserMonitorAttributes);

            var attUserMonitorAdditionalAttributes = new HashSet<string>(Settings.UserMonitorAdditionalAttributes, StringComparer.OrdinalIgnoreCase);
            s_logger.DebugFormat(@"Attributes from userMonitorAdditionalAttributes. count={0}: {1}",
                attUserMonitorAdditionalAttributes.Count, attUserMonitorAdditionalAttributes.DumpToString());
            attributes.UnionWith(attUserMonitorAdditionalAttributes);

            // The mobile trigger attributes come from GetMobileAttributeFilters, so this union and
            // any direct caller of that method see the same list.
            var attMobileAttributes = new HashSet<string>(GetMobileAttributeFilters(), StringComparer.OrdinalIgnoreCase);
            s_logger.DebugFormat(@"Attributes from mobileAttributes. count={0}: {1}",
                attMobileAttributes.Count, attMobileAttributes.DumpToString());
            attributes.UnionWith(attMobileAttributes);

            s_logger.DebugFormat(@"All attribute filters, count={0}: {1}", attributes.Count, attributes.DumpToString());

            return attributes;
        }

        public static string[] GetMobileAttributeFilters()
        {
            // Reads the list stored under the gpUpdateTriggerAttributes key, passing mail and
            // userPrincipalName as the fallback argument.
            return Settings.GetStrings(GP_UPDATE_TRIGGER_ATTRIBUTES, GP_UPDATE_TRIGGER_ATTRIBUTES_DEFAULT);
        }
    }
}
