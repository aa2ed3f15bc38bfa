//
// Class representing Builtin accounts.
//

using System.Collections.Generic;
using System.Security.Principal;
using Zalmevik.Garratia.Properties;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Looks up localized names for a fixed set of well-known SIDs, keyed by the SID's string form.
    /// Only the static constructor creates groups, so every instance returned is a shared table
    /// entry.
    /// </summary>
    public class SpecialGroup
    {
        // Stores SpecialSIDs and their attributes in a dictionary.
        private static Dictionary<string, SpecialGroup> g_groupsBySid = new Dictionary<string, SpecialGroup>(System.StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Display name read from Resources when the table is built, and not changed afterwards.
        /// </summary>
        private string m_name;
        /// <summary>
        /// The SID string that serves as this entry's key in the table.
        /// </summary>
        private string m_sid;

        /// <summary>
        /// Runs once, before the first use of the class. Add throws on a repeated SID, which would
        /// make the type fail to initialize, so each SID may appear only once.
        /// </summary>
        static SpecialGroup()
        {
            // Each block assigns a fresh instance to g, so every table entry is a separate object.
            SpecialGroup g = new SpecialGroup();
            g.m_name = Resources.SidNameAnonymous;
            g.m_sid = "S-1-5-7";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameAuthenticatedUser;
            g.m_sid = "S-1-5-11";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameBatch;
            g.m_sid = "S-1-5-3";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameConsoleLogon;
            g.m_sid = "S-1-2-1";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameCreatorGroup;
            g.m_sid = "S-1-3-1";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameCreatorGroupServer;
            g.m_sid = "S-1-3-3";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameCreatorOwner;
            g.m_sid = "S-1-3-0";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameCreatorOwnerServer;
            g.m_sid = "S-1-3-2";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameDialup;
            g.m_sid = "S-1-5-1";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameDigestAuthentication;
            // Multi-part SIDs such as this one are ordinary string keys, and lookup matches only
            // the whole string, so "S-1-5-64" alone is not found.
            g.m_sid = "S-1-5-64-21";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameEnterpriseControllers;
            g.m_sid = "S-1-5-9";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameInteractive;
            g.m_sid = "S-1-5-4";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameIUSR;
            g.m_sid = "S-1-5-17";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameLocal;
            g.m_sid = "S-1-2-0";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameLocalService;
            g.m_sid = "S-1-5-19";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameLocalSystem;
            g.m_sid = "S-1-5-18";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameNetwork;
            g.m_sid = "S-1-5-2";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameNetworkService;
            g.m_sid = "S-1-5-20";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameNtlmAuthentication;
            g.m_sid = "S-1-5-64-10";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameOtherOrganization;
            // Keys are matched as exact strings, so a SID that merely starts with a listed value,
            // such as one with extra sub-authorities, is not special.
            g.m_sid = "S-1-5-1000";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameOwnerRights;
            g.m_sid = "S-1-3-4";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameProxy;
            g.m_sid = "S-1-5-8";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameRemoteLogonId;
            g.m_sid = "S-1-5-14";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameRestrictedCode;
            g.m_sid = "S-1-5-12";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameSChannelAuthentication;
            g.m_sid = "S-1-5-64-14";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameSelf;
            g.m_sid = "S-1-5-10";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameService;
            g.m_sid = "S-1-5-6";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameTerminalServer;
            g.m_sid = "S-1-5-13";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameThisOrganization;
            g.m_sid = "S-1-5-15";
            g_groupsBySid.Add(g.m_sid, g);

            g = new SpecialGroup();
            g.m_name = Resources.SidNameWorld;
            g.m_sid = "S-1-1-0";
            g_groupsBySid.Add(g.m_sid, g);
        }

        /// <summary>
        /// Retrieves details of a special group given its sid.
        /// </summary>
        /// <param name="sid">The group's sid.</param>
        /// <returns>The special group, or null if the sid is not special.</returns>
        public static SpecialGroup Get(SecurityIdentifier sid)
        {
            // A null sid returns null instead of throwing.
            SpecialGroup sg = null;

            if (sid != null)
            {
                // sid.Value is the "S-1-..." string form, and the dictionary's comparer ignores
                // case; on a miss, TryGetValue leaves sg null.
                g_groupsBySid.TryGetValue(sid.Value, out sg);
            }

            return sg;
        }

        /// <summary>
        /// Checks if a SID is special or not.
        /// </summary>
        /// <param name="sid">The group's sid.</param>
        /// <returns>True if the group is special; false otherwise.</returns>
        public static bool IsSpecialSid(SecurityIdentifier sid)
        {
            // Uses the same match as Get without returning the entry; a null sid is reported as
            // not special.
            bool isSpecial = false;

            if (sid != null)
            {
                isSpecial = g_groupsBySid.ContainsKey(sid.Value);
            }

            return isSpecial;
        }

        /// <summary>
        /// Protected so outside code cannot create groups while subclasses can still call it;
        /// creating an instance adds nothing to the table.
        /// </summary>
        protected SpecialGroup()
        {
        }

        /// <summary>
        /// Gets the localized name of a special group.
        /// </summary>
        public string Name
        {
            // Returns the resource string captured when the table was built.
            get { return m_name; }
        }
    }
}
