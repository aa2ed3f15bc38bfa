/*
 * Connects the proxy host to the Navel diagnostics library. Gaze records the tenant and proxy ids,
 * hooks the standard process counters and registers two callbacks with Navel.Gaze. EvalLint turns
 * a lint counter into one timestamped text line tagged with those ids. SampleAction writes sample
 * lines to the "Lint" log4net logger after settings-driven filtering, and Nirvana only forwards to
 * Navel.Nirvana.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Diagnostics;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;

using log4net;
using Newtonsoft.Json;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static class NavelWrapper
    {
        private const string DEFAULT_SB_NAMESPACE = null;
        private const string DEFAULT_SB_ISSUERNAME = @"owner";
        private const string DEFAULT_SB_ISSUERKEY = null;
        private const bool DEFAULT_SB_NAVEL = false;

        private const int LINTBALL_VERSION = 1;

        private static string s_name = null;

        /// <summary>
        /// These settings are read once, when the class is first used, so later setting changes
        /// have no effect; the default pattern ".*" matches any line.
        /// </summary>
        private static bool s_logToTraceWrite = CoreSettingsManager.GetSetting("Navel.LogToTraceWrite", true);
        private static bool s_logAllPerf = CoreSettingsManager.GetSetting("Navel.LogAllPerfSamples", true);
        private static bool s_applyRegexToLint = CoreSettingsManager.GetSetting("Navel.ApplyRegex", false);
        private static Regex s_regex = new Regex(CoreSettingsManager.GetSetting("Navel.Regex", ".*"), RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Example: for ballName "X" the line reads "LINT: &lt;UTC time to milliseconds&gt;
        /// [TENANT-PROXY-ProxyHost] {...}", with JSON keys B, V and L, and
        /// DefaultValueHandling.Ignore drops default-valued members; before Gaze runs, all three
        /// bracketed parts print as empty text.
        /// </summary>
        private static string EvalLint(string ballName, LintCounterItem lint)
        {
            var lintData = new Dictionary<string, object>();
            lintData["B"] = ballName;
            lintData["V"] = LINTBALL_VERSION;
            lintData["L"] = lint;
            return $"LINT: {DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss,fff")} [{s_tenantId}-{s_proxyId}-{s_name}] {JsonConvert.SerializeObject(lintData, s_serializerSettings)}";
        }

        /// <summary>
        /// A line is logged at Debug only if it passes the regex (when that filter is on), trace
        /// logging is on, and the frequency is Low or Med or LogAllPerfSamples is set; with default
        /// settings every line passes.
        /// </summary>
        private static void SampleAction(SampleType type, SampleFrequency freq, ConcurrentQueue<string> sample)
        {
            var perfline = new StringBuilder(65536);
            var traceline = new StringBuilder(65536);

            foreach (var i in sample)
            {
                if (!s_applyRegexToLint || s_regex.IsMatch(i))
                {
                    if (s_logToTraceWrite)
                    {
                        if ((freq == SampleFrequency.Low) || (freq == SampleFrequency.Med) || s_logAllPerf)
                        {
                            s_logger.Debug(i);
                        }
                    }
                }
            }
        }

        private static ILog s_logger = LogManager.GetLogger("Lint");
        private static string s_tenantId = null;
        private static string s_proxyId = null;
        private static JsonSerializerSettings s_serializerSettings = new JsonSerializerSettings() { DefaultValueHandling = DefaultValueHandling.Ignore };

        /// <summary>
        /// Both ids must be non-null; each is upper-cased and trimmed, so " ab1 " becomes "AB1",
        /// before the callbacks that read them are registered.
        /// </summary>
        public static void Gaze(string tenantId, string proxyId)
        {
            s_name = "ProxyHost";
            s_tenantId = tenantId.ToUpperInvariant().Trim();
            s_proxyId = proxyId.ToUpperInvariant().Trim();

            Navel.HookupStandardProcessCounters();
            Navel.Gaze(s_name, SampleAction, EvalLint);
        }

        public static void Nirvana()
        {
            Navel.Nirvana();
        }
    }
}
