using Microsoft.Win32;
using System;
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Wrapper.Feature.Common
{
    /// <summary>
    /// Feature dependencies that are not described because Microsoft has not fixed them.
    /// </summary>
    public class FeatureDependency
    {
        /// <summary>
        /// The key combines OS major, minor, add/remove and feature name, so an entry applies only
        /// to that exact OS version and direction.
        /// </summary>
        static Dictionary<string, FeatureDependency> m_partialDependencies;

        static FeatureDependency()
        {
            // Case-insensitive so lookups match feature names regardless of casing, the same as
            // the feature tree's node dictionary.
            m_partialDependencies = new Dictionary<string, FeatureDependency>(StringComparer.OrdinalIgnoreCase);
            var rds = new FeatureDependency();
            rds.OsMajorVersion = 6;
            rds.OsMinorVersion = 1;
            rds.IsAdd = true;
            rds.Feature = "Remote-Desktop-Services";
            rds.Dependencies = new string[] { "RDS-Virtualization", "RDS-Virtualization-Core" };
            // On OS 6.1, adding Remote-Desktop-Services also needs the two RDS virtualization
            // features.
            AddPartial(rds);
        }

        private static void AddPartial(FeatureDependency dp)
        {
            string key = GetKey(dp.OsMajorVersion, dp.OsMinorVersion, dp.IsAdd, dp.Feature);
            m_partialDependencies[key] = dp;
        }

        private static string GetKey(int majorVer, int minorVer, bool isAdd, string feature)
        {
            // Newline separators keep the fields from running together. Example: 6, 1, add,
            // "Remote-Desktop-Services" gives "6\n1\nA\nRemote-Desktop-Services".
            return string.Format("{0}\n{1}\n{2}\n{3}", majorVer, minorVer, isAdd ? "A" : "R", feature);
        }

        public static string[] GetPartialDependencies(int majorVer, int minorVer, string feature, bool isAdd)
        {
            // A null return means no entry exists for this OS version, feature and direction. An
            // entry with no dependencies gives an empty array, so callers can tell the two cases
            // apart.
            string[] ret = null;
            string key = GetKey(majorVer, minorVer, isAdd, feature);
            FeatureDependency dp;
            if (m_partialDependencies.TryGetValue(key, out dp))
            {
                if (dp != null)
                {
                    ret = dp.Dependencies ?? new string[0];
                }
            }
            return ret;
        }

        public static string[] GetPartialDependencies(string feature, bool isAdd)
        {
            // Uses the version the process reports for the running OS, so the result depends on
            // the machine it runs on.
            Version v = Environment.OSVersion.Version;
            return GetPartialDependencies(v.Major, v.Minor, feature, isAdd);

        }
        private FeatureDependency() { }

        /// <summary>
        /// Major version for this definition
        /// </summary>
        public int OsMajorVersion { get; private set; }

        /// <summary>
        /// Minor version for this definition.
        /// This is necessary to allow fixed versions of each OS to be mixed with partial definitions.
        /// Thus, an upgraded version would not have to use older definitions if it was fixed.
        /// </summary>
        public int OsMinorVersion { get; private set; }

        /// <summary>
        /// IsAdd if true is definition for add features and false if definitions for remove.
        /// </summary>
        public bool IsAdd { get; private set; }

        /// <summary>
        /// Feature for which definition applies.
        /// </summary>
        public string Feature { get; private set; }

        /// <summary>
        /// New dependencies.
        /// </summary>
        public string[] Dependencies { get; private set; }
    }
}
