/*
 * Computes the resultant registry policy for a directory object by following the Group Policy
 * links stored in the directory. GetRsopForPath reads the object's gPLink attribute through
 * GetLinksForPath, loads the Machine or User policy file of each enabled link, and merges them
 * into one RegistryPolicy with Combine. RollupParentPolicy then climbs the distinguished name one
 * level at a time and merges parent links, subject to block inheritance and enforcement.
 * LdapGpLink objects are kept in a static cache keyed by GPO path, so their loaded policies
 * survive between calls and are reloaded only when the GPO's whenChanged time moves forward. All
 * directory access goes through GetDirectoryEntry, which tests can replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.DirectoryServices;

namespace Zalmevik.Dravonex.Core.GP
{
    public class LdapRsopProcessor
    {
        private const string GP_LINK = "gPLink";
        private const string GP_OPT = "gPOptions";

        /// <summary>
        /// This cache is shared across all calls and threads, and each access is made under a lock
        /// on the dictionary itself. Entries are never removed; one is replaced only when a link's
        /// flags change.
        /// </summary>
        private static Dictionary<string, LdapGpLink> m_gpLinkCache = new Dictionary<string, LdapGpLink>();

        [Serializable]
        public class InvalidPathException : System.Exception
        {
            private const string FormatMessage = @"Invalid path: {0}";

            public InvalidPathException() { }
            public InvalidPathException(string path) : base(string.Format(FormatMessage, path)) { }
            public InvalidPathException(string path, System.Exception innerException) : base(string.Format(FormatMessage, path), innerException) { }
            protected InvalidPathException(
                SerializationInfo info,
                StreamingContext context) : base(info, context) { }
        }

        internal static class GpIsolation
        {
            /// <summary>
            /// When set, links load the file named by ZALMEVIK_GP_FILE_NAME with
            /// ZalmevikRegistryPolicy instead of REGISTRY_POL_FILE_NAME with FileRegistryPolicy.
            /// The flag is read at each load, so changing it affects only policies loaded
            /// afterwards.
            /// </summary>
            public static bool Enabled = false;
        }

        internal class LdapGpLink
        {
            private const string ZALMEVIK_GP_FILE_NAME = "Zalmevik.gp";
            private const string REGISTRY_POL_FILE_NAME = "Registry.pol";

            private ILogger m_logger = CoreLogger.GetLogger("LdapRsopProcessor");

            /// <summary>
            /// These hold the loaded policies and the whenChanged time at which each was fetched;
            /// MinValue together with a null policy makes the first access load.
            /// </summary>
            private RegistryPolicy m_machinePolicy;
            private RegistryPolicy m_userPolicy;
            private DateTime m_machinePolicyFetched = DateTime.MinValue;
            private DateTime m_userPolicyFetched = DateTime.MinValue;

            public string Path { get; set; }
            public GpoFlags Flags { get; set; }

            [Flags]
            public enum GpoFlags
            {
                //
                // This policy is inactive for a computer that belongs to the target
                // container.
                // 
                GPO_FLAG_DISABLE   = 0x00000001,
                
                //
                // This GPO overrides GPOs in lower-precedence containers.
                //
                GPO_FLAG_FORCE     = 0x00000002,                                     
            }

            public LdapGpLink(string gpLinkString)
            {
                var splits = gpLinkString.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
                Path = splits[0].Remove(0, 1);
                var flags = splits[1].TrimEnd(new char[] { ']' });
                Flags = (GpoFlags)int.Parse(flags);
            }

            public bool Enabled => 0 == (Flags & GpoFlags.GPO_FLAG_DISABLE);                // inactive GPO doesn't apply,
            public bool Forced => 0 != (Flags & GpoFlags.GPO_FLAG_FORCE);                   // an enforced GPO overrides lower-precedence GPO containers.

            public string RegistryFilePath
            {
                get
                {
                    // Each read opens a new directory entry for the GPO and returns its
                    // gPCFileSysPath, or null when the entry or the attribute is absent.
                    using (var directoryEntry = GetDirectoryEntry(Path))
                    {
                        if (directoryEntry == null)
                        {
                            return null;
                        }
                        return !directoryEntry.Properties.Contains("gPCFileSysPath") ? null : (string)directoryEntry.Properties["gPCFileSysPath"].Value;
                    }
                }
            }

            public DateTime WhenChanged
            {
                get
                {
                    using (var directoryEntry = GetDirectoryEntry(Path))
                    {
                        if (directoryEntry == null)
                        {
                            // When the entry or whenChanged is absent, MaxValue is returned;
                            // UpdatePolicyWhenChanged then reloads on every access, because
                            // MaxValue exceeds any stored fetch time.
                            return DateTime.MaxValue;
                        }
                        return !directoryEntry.Properties.Contains("whenChanged") ? DateTime.MaxValue : (DateTime)directoryEntry.Properties["whenChanged"].Value;
                    }
                }
            }

            public string RegistryFile(RegistryPolicy.PolicyClass policyClass)
            {
                // Builds gPCFileSysPath, then Machine or User, then the file name, joined with the
                // platform separator; classes other than Machine and User give null.
                var gpFilePath = RegistryFilePath;
                var gpFileName = GpIsolation.Enabled ? ZALMEVIK_GP_FILE_NAME : REGISTRY_POL_FILE_NAME;

                switch (policyClass)
                {
                    case RegistryPolicy.PolicyClass.Machine:
                        return gpFilePath + System.IO.Path.DirectorySeparatorChar + @"Machine" + System.IO.Path.DirectorySeparatorChar + gpFileName;
                    case RegistryPolicy.PolicyClass.User:
                        return gpFilePath + System.IO.Path.DirectorySeparatorChar + @"User" + System.IO.Path.DirectorySeparatorChar + gpFileName;
                }
                return null;
            }

            private FileRegistryPolicy GetRegistryPolicy(RegistryPolicy.PolicyClass policyClass)
            {
                var regFile = RegistryFile(policyClass);
                // Constructing either type reads and parses the file immediately, so IO and format
                // errors surface here.
                return GpIsolation.Enabled ? new ZalmevikRegistryPolicy(regFile, policyClass) : new FileRegistryPolicy(regFile, policyClass);
            }

            public RegistryPolicy MachinePolicy
            {
                get
                {
                    // The fields are passed by ref so that the shared helper replaces the cached
                    // policy and fetch time for this class only.
                    UpdatePolicyWhenChanged(RegistryPolicy.PolicyClass.Machine, ref m_machinePolicy, ref m_machinePolicyFetched);
                    return m_machinePolicy;
                }
            }

            public RegistryPolicy UserPolicy
            {
                get
                {
                    UpdatePolicyWhenChanged(RegistryPolicy.PolicyClass.User, ref m_userPolicy, ref m_userPolicyFetched);
                    return m_userPolicy;
                }
            }

            private void UpdatePolicyWhenChanged(RegistryPolicy.PolicyClass policyClass, ref RegistryPolicy policy, ref DateTime policyFetched)
            {
                try
                {
                    var whenChanged = WhenChanged;
                    // A reload happens on first use, when policy is null, or when the GPO changed
                    // after the last fetch. For example, a policy fetched at time T reloads when
                    // whenChanged reads T+1, but is kept when it still reads T.
                    if (whenChanged > policyFetched || policy == null)
                    {
                        m_logger.DebugFormat("{0}Policy: Last Changed Date of GPO: {1}", policyClass.ToString(), whenChanged);
                        policy = GetRegistryPolicy(policyClass);
                        // An unknown change time is stored as MinValue, so the next access reloads
                        // again instead of treating the policy as current.
                        policyFetched = whenChanged != DateTime.MaxValue ? whenChanged : DateTime.MinValue;
                    }
                }
                catch (System.Runtime.InteropServices.COMException e)
                {
                    // Directory, missing-file and access errors are logged and swallowed, which
                    // leaves the previous policy, possibly null, in place; Combine skips a null
                    // policy, so the GPO then adds nothing.
                    m_logger.WarnFormat("COMException thrown at UpdatePolicyWhenChanged for {0}Policy: {1} GPLink Path: {2}", policyClass.ToString(), e.Message, Path);
                }
                catch (System.IO.FileNotFoundException e)
                {
                    m_logger.WarnFormat("FileNotFoundException thrown at UpdatePolicyWhenChanged for {0}Policy: {1} GPLink Path: {2}", policyClass.ToString(), e.Message, Path);
                }
                catch (UnauthorizedAccessException e)
                {
                    m_logger.WarnFormat("UnauthorizedAccessException thrown at UpdatePolicyWhenChanged for {0}Policy: {1} GPLink Path: {2}", policyClass.ToString(), e.Message, Path);
                }
                catch (Exception e)
                {
                    // Any other failure, including InvalidFileFormat or a duplicate value raised
                    // by the parser, is logged and rethrown to whoever read MachinePolicy or
                    // UserPolicy.
                    m_logger.WarnFormat("Exception thrown at UpdatePolicyWhenChanged for {0}Policy: {1}", policyClass.ToString(), e);
                    throw;
                }
            }
        }

        /// <summary>
        /// Throws InvalidPathException when no entry can be obtained. An object without gPLink, or
        /// one whose gPLink does not start with '[', yields an empty list.
        /// </summary>
        private static List<LdapGpLink> GetLinksForPath(string path)
        {
            using (var directoryEntry = GetDirectoryEntry(path))
            {
                if (directoryEntry == null)
                {
                    throw new InvalidPathException(path);
                }

                var links = new List<LdapGpLink>();

                if (directoryEntry.Properties.Contains(GP_LINK) && directoryEntry.Properties[GP_LINK].Count > 0)
                {
                    string gpLink = (string)directoryEntry.Properties[GP_LINK][0];

                    if (!gpLink.StartsWith("["))
                    {
                        return links;
                    }

                    // Splitting on ']' leaves one "[path;options" piece per link. The pieces are
                    // reversed, so the last link in the attribute is combined first and wins any
                    // conflict that does not involve enforcement.
                    string[] gpLinks = gpLink.Split(new string[] { "]" }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (string rawLink in gpLinks.Reverse<string>())
                    {
                        var newLink = new LdapGpLink(rawLink);
                        lock (m_gpLinkCache)
                        {
                            // A cached link is reused so that its loaded policies are kept. It is
                            // replaced only when its flags differ, which discards those policies
                            // and makes the new link load on its first access.
                            if (m_gpLinkCache.ContainsKey(newLink.Path))
                            {
                                if (m_gpLinkCache[newLink.Path].Flags != newLink.Flags)
                                    m_gpLinkCache[newLink.Path] = newLink;

                                links.Add(m_gpLinkCache[newLink.Path]);
                            }
                            else
                            {
                                links.Add(newLink);
                                m_gpLinkCache.Add(newLink.Path, newLink);
                            }
                        }
                    }
                }

                return links;
            }
        }

        /// <summary>
        /// Used to override DirectoryEntry for unit testing.
        /// </summary>
        public static Func<string, System.DirectoryServices.DirectoryEntry> GetDirectoryEntryFunc { get; set; }

        private static System.DirectoryServices.DirectoryEntry GetDirectoryEntry(string path)
        {
            // When the test hook is set, it fully replaces the real lookup, including any null it
            // returns.
            if (GetDirectoryEntryFunc != null)
            {
                return GetDirectoryEntryFunc(path);
            }
            // A null user name and password bind with the current security context. Secure,
            // ReadonlyServer and Sealing request an authenticated, encrypted session that may use
            // a read-only server.
            return new System.DirectoryServices.DirectoryEntry(path, null, null,
                                                          System.DirectoryServices.AuthenticationTypes.Secure |
                                                          System.DirectoryServices.AuthenticationTypes.ReadonlyServer |
                                                          System.DirectoryServices.AuthenticationTypes.Sealing);
        }

        public static RegistryPolicy GetRsopForPath(string path, RegistryPolicy.PolicyClass policyClass)
        {
            return GetRsopForPath(path, policyClass, true);
        }

        public static RegistryPolicy GetRsopForPath(string path, RegistryPolicy.PolicyClass policyClass, bool includeParents)
        {
            // The result starts empty with no class set; the class argument only chooses which
            // policy each link contributes.
            RegistryPolicy resultantPolicy = new RegistryPolicy();
            var links = GetLinksForPath(path);
            // The object's own links are combined before any parent's, so its own settings take
            // priority over inherited ones unless an inherited link is enforced.
            foreach (var link in links)
            {
                if (link.Enabled) // inactive GPO doesn't apply,
                {
                    switch (policyClass)
                    {
                        case RegistryPolicy.PolicyClass.Machine:
                            resultantPolicy.Combine(link.MachinePolicy, link.Forced); // an enforced GPO overrides lower-precedence GPO containers.
                            break;
                        case RegistryPolicy.PolicyClass.User:
                            resultantPolicy.Combine(link.UserPolicy, link.Forced);    // an enforced GPO overrides lower-precedence GPO containers.
                            break;
                    }
                }
            }

            if (includeParents)
            {
                RollupParentPolicy(path, policyClass, resultantPolicy);
            }
            return resultantPolicy;
        }

        /// <summary>
        /// Returns true only when gPOptions parses as exactly 1; a missing attribute, any other
        /// number or unparsable text leaves inheritance unblocked.
        /// </summary>
        private static bool IsBlockInheritanceOn(string path)
        {
            bool blockInheritance = false;

            using (var directoryEntry = GetDirectoryEntry(path))
            {
                if (directoryEntry == null)
                {
                    throw new InvalidPathException(path);
                }

                if (directoryEntry.Properties.Contains(GP_OPT))
                {
                    var gpOptions = directoryEntry.Properties[GP_OPT].Value.ToString();
                    int gpOptionsInt = 0;
                    if (Int32.TryParse(gpOptions, out gpOptionsInt))
                    {
                        blockInheritance = gpOptionsInt == 1;
                    }
                }
            }

            return blockInheritance;
        }

        /// <summary>
        /// Get the index of the first instances of the specified characters. Escape sequences are handled by prepending the escape character.
        /// </summary>
        /// <param name="str">The input string</param>
        /// <param name="escapeChar">Escape character</param>
        /// <param name="targetChar">The characters we are looking for</param>
        /// <returns></returns>
        private static int IndexOfWithEscape(string str, char escapeChar, char targetChar)
        {
            // The character after an escape is never matched. For example, in "OU=a\,b,DC=x" the
            // comma at index 5 follows '\' and is skipped, so 7 is returned; -1 means no unescaped
            // target exists.
            bool escaped = false;
            for (int index = 0; index < str.Length; index++)
            {
                char c = str[index];

                if (escaped)
                {
                    escaped = false;
                }
                else if (c == escapeChar)
                {
                    escaped = true;
                }
                else if (c == targetChar)
                {
                    return index;
                }
            }

            return -1;
        }

        private static void RollupParentPolicy(string path, RegistryPolicy.PolicyClass policyClass, RegistryPolicy resultantPolicy, bool? isBlockInheritance = null)
        {
            // The prefix is removed so that the DC= test and the comma search work on the bare
            // distinguished name; each recursive call adds it back.
            path = path.Replace("LDAP://", "");
            if (path.ToUpper().StartsWith("DC="))
            {
                // The walk stops at a domain component, so an object whose name starts with DC=
                // gets no parent rollup.
                return;
            }
            if (!isBlockInheritance.HasValue)
            {
                // Block inheritance is read only once, from the object where the walk starts, and
                // the same flag is carried unchanged into every recursive call for all ancestors.
                isBlockInheritance = IsBlockInheritanceOn(string.Format("LDAP://{0}", path));
            }
            // Drops the first unescaped RDN to get the parent DN. When no comma is found, there is
            // no parent and the walk stops.
            var pos = IndexOfWithEscape(path, '\\', ',');
            if (pos > 0)
            {
                // For example, "OU=A,OU=B,DC=x,DC=y" gives pos 4 and the parent "OU=B,DC=x,DC=y";
                // a pos of 0 also ends the walk.
                path = path.Substring(pos + 1);
            }
            else
            {
                return;
            }
            var links = GetLinksForPath(string.Format("LDAP://{0}", path));
            foreach (var link in links)
            {
                // With inheritance blocked, only enforced parent links apply. Otherwise every
                // enabled parent link is combined after the child's links, so it fills only values
                // that are still missing unless it is enforced.
                if (!isBlockInheritance.Value || link.Forced)
                {
                    if (link.Enabled)
                    {
                        switch (policyClass)
                        {
                            case RegistryPolicy.PolicyClass.Machine:
                                resultantPolicy.Combine(link.MachinePolicy, link.Forced);
                                break;
                            case RegistryPolicy.PolicyClass.User:
                                resultantPolicy.Combine(link.UserPolicy, link.Forced);
                                break;
                        }
                    }
                }
            }
            // Recursion continues until the parent starts with DC=, and that domain container's
            // links are still combined once before the walk ends. For OU=A,OU=B,DC=x,DC=y this
            // combines OU=B, then DC=x,DC=y, and then stops.
            if (!path.ToUpper().StartsWith("DC="))
                RollupParentPolicy(string.Format("LDAP://{0}", path), policyClass, resultantPolicy, isBlockInheritance);
        }
    }
}
