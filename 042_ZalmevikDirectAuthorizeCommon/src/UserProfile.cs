/*
 * Looks up user profile folders through the machine's ProfileList registry key, treating each
 * subkey name as a SID, and builds the paths of the two registry hive files stored in a profile.
 * GetAllProfiles chains GetAllSids into Find, and the hive path helpers chain Find into the
 * Combine methods, which pass null through.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Provides utilities for accessing user data
    /// </summary>
    public static class UserProfile
    {
        const string PROFILE_LIST = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";
        const string PROFILE_CLASS_HIVE = @"AppData\Local\Microsoft\Windows\UsrClass.dat";
        const string PROFILE_NORMAL_HIVE = @"NTUSER.DAT";

        /// <summary>
        /// Find user profile in the machine 
        /// </summary>
        /// <param name="sid">SID for the user</param>
        /// <returns>
        /// User profile for the SID if exist, otherwise <see langword="null"/> is returned
        /// </returns>
        public static string Find(string sid)
        {
            string key = SafeFormat.Format(@"{0}\{1}", PROFILE_LIST, sid);
            using (RegistryKey ret = Registry.LocalMachine.OpenSubKey(key))
            {
                if (ret == null)
                {
                    return null;
                }

                // Also returns null when the value is absent or is not stored as a string.
                return ret.GetValue("ProfileImagePath") as string;
            }
        }

        /// <summary>
        /// Runs lazily: the ProfileList key is opened on first enumeration and stays open until the
        /// loop finishes or the enumerator is disposed; a missing key yields an empty sequence.
        /// </summary>
        public static IEnumerable<string> GetAllSids()
        {
            using (RegistryKey profileList = Registry.LocalMachine.OpenSubKey(PROFILE_LIST))
            {
                if (profileList == null)
                {
                    yield break;
                }
                foreach (String subKeyName in profileList.GetSubKeyNames())
                {
                    yield return subKeyName;
                }
            }
        }

        public static IEnumerable<String> GetAllProfiles()
        {
            foreach (String sid in GetAllSids())
            {
                // SIDs whose key has vanished or that lack a string ProfileImagePath are skipped
                // rather than yielded as null.
                String profilePath = Find(sid);
                if (profilePath != null)
                {
                    yield return profilePath;
                }
            }
        }

        public static string GetNormalHivePathFromSid(string sid)
        {
            return CombineNormalHivePath(Find(sid));
        }
        public static string GetClassHivePathFromSid(string sid)
        {
            return CombineClassHivePath(Find(sid));
        }

        public static string CombineNormalHivePath(string profileLocation)
        {
            // Null or empty input returns null, so an unknown SID passed through
            // GetNormalHivePathFromSid gives null instead of a bare file name.
            if (String.IsNullOrEmpty(profileLocation))
            {
                return null;
            }

            return Path.Combine(profileLocation, PROFILE_NORMAL_HIVE);
        }

        public static string CombineClassHivePath(string profileLocation)
        {
            if (String.IsNullOrEmpty(profileLocation))
            {
                return null;
            }

            return Path.Combine(profileLocation, PROFILE_CLASS_HIVE);
        }
    }
}
