/*
 * Keeps one process-wide cloud location, Global or China, in a static field and derives Azure
 * domain suffixes from it. The Location setter matches input without regard to case, rejects any
 * other value, and rewrites the STSHOST and RELAYENV environment variables for the current process
 * only when the stored value changes. SetLocationForMachine also writes those variables at machine
 * scope. Reading Location before any write yields Global.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public class CloudLocation
    {
        public const string GLOBAL = "Global";
        public const string CHINA = "China";
        public const string CHINA_URL_KEY = ".chinacloudapp.cn";
        private static string m_location;

        public static string Location
        {
            get
            {
                // The getter writes the field itself, so a first read stores Global without
                // touching any environment variables.
                if (string.IsNullOrWhiteSpace(m_location))
                {
                    m_location = GLOBAL;
                }

                return m_location;
            }

            set
            {
                // The old value decides whether the variables are rewritten. If the field was
                // never touched (null) and "Global" is set, null differs from "Global", so the
                // variables are cleared once.
                string previous = m_location;

                if (string.IsNullOrWhiteSpace(value) || value.Equals(GLOBAL, StringComparison.InvariantCultureIgnoreCase))
                {
                    m_location = GLOBAL;
                }
                else if (value.Equals(CHINA, StringComparison.InvariantCultureIgnoreCase))
                {
                    m_location = CHINA;
                }
                else
                {
                    // This throws before the field changes, so the previous location and the
                    // environment variables stay as they were.
                    throw new ArgumentOutOfRangeException(value, string.Format("Invalid Cloud Location ({0})", value));
                }

                //  When the cloud location is changed, update our process's environment variables
                if (previous != m_location)
                {
                    SetEnvironmentVariables(EnvironmentVariableTarget.Process);
                }
            }
        }

        public static void SetLocationFromUrl(string url)
        {
            if (url.ToLower().Contains(CHINA_URL_KEY))
            {
                Location = CHINA;
                return;
            }

            Location = GLOBAL;
        }

        /// <summary>
        /// The setter runs first and may already update the process variables. The machine-scope
        /// write then happens whether or not the value changed, and an invalid location throws
        /// before anything is written at machine scope.
        /// </summary>
        public static void SetLocationForMachine(string location)
        {
            Location = location;
            SetEnvironmentVariables(EnvironmentVariableTarget.Machine);
        }

        /// <summary>
        /// Unlike the setter, this treats blank input as invalid and throws on null.
        /// </summary>
        public static bool IsValidLocation(string cloudLocation)
        {
            return cloudLocation.Equals(CHINA, StringComparison.InvariantCultureIgnoreCase)
                || cloudLocation.Equals(GLOBAL, StringComparison.InvariantCultureIgnoreCase);
        }

        public static bool IsLocationChina()
        {
            return Location.Equals(CHINA, StringComparison.InvariantCultureIgnoreCase);
        }

        public static string GetAzureGeneralCloudDomain()
        {
            return IsLocationChina() ? "chinacloudapi.cn" : "windows.net";
        }

        public static string GetAzureComputeCloudDomain()
        {
            return IsLocationChina() ? "chinacloudapp.cn" : "cloudapp.net";
        }

        private static void SetEnvironmentVariables(EnvironmentVariableTarget target)
        {
            if (IsLocationChina())
            {
                Environment.SetEnvironmentVariable("STSHOST", "accesscontrol.chinacloudapi.cn", target);
                Environment.SetEnvironmentVariable("RELAYENV", "Custom", target);
                return;
            }

            // A null value deletes each variable, so switching back to Global removes the China
            // settings rather than leaving them stale.
            Environment.SetEnvironmentVariable("STSHOST", null, target);
            Environment.SetEnvironmentVariable("RELAYENV", null, target);
        }

    }
}
