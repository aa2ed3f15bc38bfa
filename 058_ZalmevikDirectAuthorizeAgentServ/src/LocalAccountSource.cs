/*
 * Loads a zone's local Windows user and group definitions from the directory, and reuses a cached
 * copy of either list when the directory has not changed since that copy was taken.
 * LoadLocalAccounts binds the zone's domain, opens the users container and the groups container
 * under the zone, and reads each container's last-update time from its description. It then either
 * searches that container's direct children for version-tagged objects or copies the matching
 * cached list. Each found object becomes a ZoneLocalUser or ZoneLocalGroup by parsing its
 * "keyword:value" strings. Users and groups are decided separately, so one list can come from the
 * cache while the other is reloaded.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Common;
using LocalGroupState = Zalmevik.DirectAuthorize.Agent.Common.LocalObjectState;
using LocalUserState = Zalmevik.DirectAuthorize.Agent.Common.LocalObjectState;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public class LocalAccountSource
    {
        /// <summary>
        /// The users container's path is built as the CommonName attribute, "=", this name, ",",
        /// and the zone's DN.
        /// </summary>
        private const string LOCAL_WINDOWS_USERS_CONTAINER = "LocalWindowsUsers";
        private const string LOCAL_WINDOWS_GROUP_CONTAINER = "LocalWindowsGroups";
        /// <summary>
        /// These keywords are compared case-insensitively with the text before the first colon of
        /// each stored string.
        /// </summary>
        private const string FULL_NAME_KEYWORD= "fullname";
        private const string DESCRIPTION_KEYWORD = "description";
        private const string PASSWORD_OPTION_KEYWORD = "pwdoption";
        private const string STATE_KEYWORD = "state";
        private const string MEMBER_KEYWORD = "member";
        private const string LAST_UPDATE_TIME_KEYWORD = "lastupdatetime";
        /// <summary>
        /// The search filter requires DisplayName to equal this value exactly, so child objects
        /// with any other display name are not loaded.
        /// </summary>
        private const string LOCAL_USER_VERSION = "$CimsLocalWindowsUserVersion1";
        private const string LOCAL_GROUP_VERSION = "$CimsLocalWindowsGroupVersion1";

        /// <summary>
        /// Reads a decimal Windows file time (100-ns ticks since 1601, UTC) stored under the
        /// keyword. It returns null when the keyword is absent, empty or not a valid long. A
        /// negative parsed value, or one beyond DateTime's range, makes FromFileTimeUtc throw, and
        /// that exception is not caught here.
        /// </summary>
        private static DateTime? GetDateTime(DirectoryObject directoryObject, AttributeType attrType, string keyword)
        {
            DateTime? dateTime = null;

            var timeString = GetKeywordValue(directoryObject, attrType, keyword);
            if (!String.IsNullOrEmpty(timeString))
            {
                long fileTimeUtc;
                if (long.TryParse(timeString, out fileTimeUtc))
                {
                    dateTime = DateTime.FromFileTimeUtc(fileTimeUtc);
                }
            }

            return dateTime;
        }

        /// <summary>
        /// Returns the text after the first colon of the first string whose prefix matches the
        /// keyword, so "description:a:b" yields "a:b". Strings without a colon are skipped, and
        /// null is returned when nothing matches.
        /// </summary>
        private static string GetKeywordValue(DirectoryObject directoryObject, AttributeType attrType, string keyword)
        {
            var keywords = directoryObject.Properties[attrType];
            foreach (string item in keywords)
            {
                var index = item.IndexOf(':');
                if (index >= 0)
                {
                    var itemKeyword = item.Substring(0, index);
                    if (String.Compare(itemKeyword, keyword, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        return item.Remove(0, index + 1);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Unlike GetKeywordValue, this collects every matching value in stored order. It returns
        /// null rather than an empty list when no string matches, and GetLocalGroup depends on that
        /// null.
        /// </summary>
        private static List<string> GetKeywordValueList(DirectoryObject directoryObject, AttributeType attrType, string keyword)
        {
            List<string> valueList = null;

            var keywords = directoryObject.Properties[attrType];
            foreach (string item in keywords)
            {
                var index = item.IndexOf(':');
                if (index >= 0)
                {
                    var itemKeyword = item.Substring(0, index);
                    if (String.Compare(itemKeyword, keyword, System.StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (null == valueList)
                        {
                            valueList = new List<string>();
                        }

                        valueList.Add(item.Remove(0, index + 1));
                    }
                }
            }

            return valueList;
        }

        /// <summary>
        /// Builds a user from its CommonName and keywords. State and PasswordOptions keep
        /// ZoneLocalUser's defaults when their keyword is missing or Enum.TryParse rejects it.
        /// TryParse is case-sensitive here and also accepts numeric strings.
        /// </summary>
        private static ZoneLocalUser GetLocalUser(DirectoryObject directoryObject)
        {
            ZoneLocalUser localUser = new ZoneLocalUser();

            localUser.Name = (string)directoryObject.Properties[AttributeType.CommonName];
            localUser.FullName = GetKeywordValue(directoryObject, AttributeType.Keywords, FULL_NAME_KEYWORD);
            localUser.Description = GetKeywordValue(directoryObject, AttributeType.Keywords, DESCRIPTION_KEYWORD);

            string state = GetKeywordValue(directoryObject, AttributeType.Keywords, STATE_KEYWORD);
            if (!String.IsNullOrEmpty(state))
            {
                LocalUserState stateValue;
                // LocalUserState and LocalGroupState both alias LocalObjectState, so users and
                // groups accept the same state names.
                if (Enum.TryParse(state, out stateValue))
                {
                    localUser.State = stateValue;
                }
            }

            var passwordOption = GetKeywordValue(directoryObject, AttributeType.Keywords, PASSWORD_OPTION_KEYWORD);
            if (!String.IsNullOrEmpty(passwordOption))
            {
                PasswordOption passwordOptionValue;
                if (Enum.TryParse(passwordOption, out passwordOptionValue))
                {
                    localUser.PasswordOptions = passwordOptionValue;
                }
            }

            return localUser;
        }

        /// <summary>
        /// Builds a group from its CommonName and keywords. Members stays at ZoneLocalGroup's
        /// default when no member keyword exists.
        /// </summary>
        private static ZoneLocalGroup GetLocalGroup(DirectoryObject groupObject)
        {
            ZoneLocalGroup localGroup = new ZoneLocalGroup();

            localGroup.Name = (string)groupObject.Properties[AttributeType.CommonName];
            localGroup.Description = GetKeywordValue(groupObject, AttributeType.Keywords, DESCRIPTION_KEYWORD);

            var memberList = GetKeywordValueList(groupObject, AttributeType.Keywords, MEMBER_KEYWORD);
            if (memberList != null)
            {
                var members = new List<string>();
                foreach (var item in memberList)
                {
                    // A group can store several member keywords, each holding a comma-separated
                    // list that is flattened in order. For example, "member:a,b" and "member:c"
                    // give [a, b, c]. Empty entries are dropped but spaces are kept, so "a, b"
                    // gives "a" and " b".
                    members.AddRange(item.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
                }

                localGroup.Members = members;
            }

            string state = GetKeywordValue(groupObject, AttributeType.Keywords, STATE_KEYWORD);
            if (!String.IsNullOrEmpty(state))
            {
                LocalGroupState stateValue;
                if (Enum.TryParse(state, out stateValue))
                {
                    localGroup.State = stateValue;
                }
            }

            return localGroup;
        }

        /// <summary>
        /// cachedLocalAccounts may be null. The result always carries ZoneHandle. A list stays
        /// unset when its container is missing or has no parseable last-update time. A list taken
        /// from the cache is the same instance, not a copy.
        /// </summary>
        public ZoneLocalAccounts LoadLocalAccounts(string zoneHandle, ZoneLocalAccounts cachedLocalAccounts)
        {
            Log.Verbose("Load local accounts from zone '{0}'", zoneHandle);

            var localAccounts = new ZoneLocalAccounts { ZoneHandle = zoneHandle };

            // The zone's DN comes from the handle, and its domain selects which binding the cache
            // supplies.
            var zoneDn = DistinguishedName.Get(zoneHandle);
            BindingCache.UsingDomain(zoneDn.Domain, (domain) =>
            {
                // Only the DN is requested because the zone object is used just to build the two
                // container paths.
                domain.UsingDirectoryObject(zoneDn, new[] { AttributeType.DistinguishedName }, (zone) =>
                {
                    // Load users
                    DistinguishedName userContainerDn = DistinguishedName.Get(SafeFormat.Format("{0}={1},{2}",
                        AttributeType.CommonName, LOCAL_WINDOWS_USERS_CONTAINER, zone.DN));
                    domain.UsingDirectoryObject(userContainerDn, new[] { AttributeType.DistinguishedName, AttributeType.Description },
                        (container) =>
                    {
                        // A null container means the users container was not found, and LocalUsers
                        // is then left unset.
                        if (null != container)
                        {
                            var lastUpdateTime = GetDateTime(container, AttributeType.Description, LAST_UPDATE_TIME_KEYWORD);
                            // Without a timestamp, users are neither loaded nor copied from the
                            // cache.
                            if (lastUpdateTime.HasValue)
                            {
                                // Users are reloaded when there is no cache, the cache has no
                                // time, or the directory time is strictly newer. For example, a
                                // cached 10:00 against a directory 10:00 reuses the cache, while a
                                // directory 10:05 triggers a reload.
                                if ((null == cachedLocalAccounts) ||
                                    (!cachedLocalAccounts.LocalUsersLastUpdateTime.HasValue) ||
                                    (lastUpdateTime.Value > cachedLocalAccounts.LocalUsersLastUpdateTime.Value))
                                {
                                    Log.Verbose("Load local users from local users container '{0}'", userContainerDn);

                                    // The directory's time is stored with the fresh list, and a
                                    // later call compares against it to decide whether to reuse
                                    // this result.
                                    localAccounts.LocalUsersLastUpdateTime = lastUpdateTime;
                                    localAccounts.LocalUsers = new List<ZoneLocalUser>();

                                    var localUsersFilter = SearchFilter.And(SearchFilter.IsClass(ClassType.Scp),
                                                                 SearchFilter.EqualityMatch(AttributeType.DisplayName, LOCAL_USER_VERSION));
                                    // A one-level search returns only direct children of the
                                    // container, and the using block disposes the search result
                                    // after enumeration.
                                    using (var localUsers
                                                = container.Find(SearchScope.OneLevel, localUsersFilter, true,
                                                            AttributeType.CommonName, AttributeType.DisplayName, AttributeType.Keywords))
                                    {
                                        foreach (DirectoryObject localUserObject in localUsers)
                                        {
                                            localAccounts.LocalUsers.Add(GetLocalUser(localUserObject));
                                        }
                                    }
                                }
                                else if (null != cachedLocalAccounts)
                                {
                                    Log.Verbose("Get the local users from cache");
                                    localAccounts.LocalUsersLastUpdateTime = cachedLocalAccounts.LocalUsersLastUpdateTime;
                                    // The cached time is copied together with the list so that the
                                    // next comparison still uses the time this list was read at.
                                    localAccounts.LocalUsers = cachedLocalAccounts.LocalUsers;
                                }
                            }
                        }
                    });

                    // Load groups
                    DistinguishedName groupContainerDn = DistinguishedName.Get(SafeFormat.Format("{0}={1},{2}",
                        AttributeType.CommonName, LOCAL_WINDOWS_GROUP_CONTAINER, zone.DN));
                    // Groups follow the same container, timestamp and cache rules as users, but
                    // they are decided independently.
                    domain.UsingDirectoryObject(groupContainerDn, new[] { AttributeType.DistinguishedName, AttributeType.Description },
                        (container) =>
                        {
                            if (null != container)
                            {
                                var lastUpdateTime = GetDateTime(container, AttributeType.Description, LAST_UPDATE_TIME_KEYWORD);
                                if (lastUpdateTime.HasValue)
                                {
                                    // The same strictly-newer test applies, using the groups' own
                                    // cached time.
                                    if ((null == cachedLocalAccounts) ||
                                        (!cachedLocalAccounts.LocalGroupsLastUpdateTime.HasValue) ||
                                        (lastUpdateTime.Value > cachedLocalAccounts.LocalGroupsLastUpdateTime.Value))
                                    {
                                        Log.Verbose("Load local groups from local groups container '{0}'", groupContainerDn);

                                        localAccounts.LocalGroupsLastUpdateTime = lastUpdateTime.Value;
                                        localAccounts.LocalGroups = new List<ZoneLocalGroup>();

                                        var localGroupsFilter = SearchFilter.And(SearchFilter.IsClass(ClassType.Scp),
                                                            SearchFilter.EqualityMatch(AttributeType.DisplayName, LOCAL_GROUP_VERSION));
                                        using (var localGroups
                                                    = container.Find(SearchScope.OneLevel, localGroupsFilter, true,
                                                                AttributeType.CommonName, AttributeType.DisplayName, AttributeType.Keywords))
                                        {
                                            foreach (DirectoryObject localUserObject in localGroups)
                                            {
                                                localAccounts.LocalGroups.Add(GetLocalGroup(localUserObject));
                                            }
                                        }
                                    }
                                    else if (null != cachedLocalAccounts)
                                    {
                                        Log.Verbose("Get the local groups from cache");
                                        localAccounts.LocalGroupsLastUpdateTime = cachedLocalAccounts.LocalGroupsLastUpdateTime;
                                        // The cached group list instance is shared, so changes to
                                        // it affect both the cache and the result.
                                        localAccounts.LocalGroups = cachedLocalAccounts.LocalGroups;
                                    }
                                }
                            }
                        });
                });
            });

            Log.Verbose("Complete loading local accounts from zone '{0}'", zoneHandle);

            return localAccounts;
        }
    }
}
