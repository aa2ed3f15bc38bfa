/*
 * Prints the authorization cache kept by the dzagent service. The data comes either live from the
 * running agent or from its cache files on disk. Main parses switches into static flags through
 * GetArgs and turns on every section when none was picked. It then hands one ConsoleWriter to
 * LiveDump or DiskDump, depending on whether /d was given. Both dumps print sections in the same
 * fixed order, and the SID data is read first because it fills the shared g_samNames table that
 * GetSamName uses to annotate SIDs in later sections. WriteCacheEntry, WriteValue and WriteError
 * format each record, dispatching on the runtime type of its value.
 */
using Cfw = Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Dump
{
    /// <summary>
    /// Holds all state as statics: the section flags and options set by GetArgs, and the SID-to-SAM
    /// table shared by both dump paths. A run therefore has a single process-wide configuration,
    /// fixed once argument parsing ends.
    /// </summary>
    internal class Program
    {
        /// <summary>
        /// Process exit codes returned by Main. SUCCESS means the chosen dump path ran, even if
        /// individual sections printed problem lines. ERROR covers bad arguments, a locked or
        /// missing cache directory, or an exception escaping a dump method.
        /// </summary>
        const int SUCCESS = 0;
        const int ERROR = 1;

        /// <summary>
        /// Section headings, printed at indent zero before each section's records. Their order in
        /// the output follows the fixed order of the section blocks in LiveDump and DiskDump, not
        /// the order of these constants.
        /// </summary>
        const string SidHeading = "SID's";
        const string NameHeading = "Names";
        const string AssigneeHeading = "Assignee Distinguished Names";
        const string LocalAssignmentsHeading = "Assignments in Zone Hierarchy";
        const string SidAssignmentsHeading = "SID Assignments";
        const string RoleDefinitionsHeading = "Role Definitions";
        const string RightsHeading = "Rights";
        const string AccessTokensHeading = "Access Token Information";
        const string ZoneHierarchyHeading = "Zone Hierarchy";
        const string RecentLogonsHeading = "Recent Logons";
        /// <summary>
        /// Field labels passed to ConsoleWriter.WriteValue. Each section feeds the labels it can
        /// print to ConsoleWriter.GetMaxLength and uses the result as its padding width, so a label
        /// newly printed in a section should also join that section's GetMaxLength call.
        /// </summary>
        const string LastLogonText = "Last Logon";

        const string ParentZoneHandleText = "Parent Zone";

        const string TenantText = "Tenant";
        const string NoAssignmentsText = "No assignments";
        const string SamNameText = "SAM Name";
        const string ShortMessageText = "Cached Negative";
        const string DetailText = "Negative Detail";
        const string HasValueText = "Has Value";
        const string AgeText = "Age";
        const string WriteLockedText = "Write Locked";
        const string SidText = "SID";
        const string ZoneHandleText = "Zone DN";
        const string SidIsGroupText = "Assignee is Group";
        const string SidIsLocalText = "Assignee is Local";
        const string StartTimeText = "Effective";
        const string EndTimeText = "Expires";
        const string RoleHandleText = "Role";
        const string CanonicalNameText = "Location";
        const string ZoneCanonicalNameText = "Zone Location";
        /// <summary>
        /// Placeholder SAM text that GetSamName returns when a SID is neither one of the fixed
        /// special SIDs, a built-in group, nor present in g_samNames.
        /// </summary>
        const string SamNotAvailableText = "SAM not Available";
        /// <summary>
        /// Shown in place of a null StartTime and a null EndTime of a role assignment,
        /// respectively.
        /// </summary>
        const string ImmediateText = "Immediate";
        const string NeverText = "Never";

        const string ScopeText = "Scope";
        const string ComputerText = "Computer";
        const string ComputerRoleText = "Computer Role";

        const string GroupUpnText = "Role Group";
        const string DescriptionText = "Description";
        const string ZoneText = "Zone";

        const string RescueRightText = "Rescue Right";

        const string RightTypeText = "Type";
        const string PriorityText = "Priority";
        const string RunAsText = "Run As";
        const string ApplicationText= "Application";
        const string PathText = "Path";
        const string ArgumentsText = "Arguments";
        const string MatchCaseText = "Match Case";
        const string PasswordRequiredText = "Require Authentication";
        const string ApplicationFilterText = "Application Filter";
        const string ApplicationSourceText = "Application Source";
        const string SessionIdText = "Session ID";
        const string GroupSidsText = "Groups";
        const string OwnerText = "Owner";
        const string PrimaryGroupText = "Primary Group";
        const string DefaultDaclText = "DACL Length";
        const string AvailableTimesText = "Available Times";
        const string PermittedLogonText = "Logon Permitted";
        const string AuditRequestedText = "Audit Requested";
        const string AuditRequiredText = "Audit Required";
        const string HasNetworkRightsText = "Has Network Rights";
        const string RoleReferenceText = "Role";
        const string AllAdAccountsText = "All Active Directory Accounts";
        const string AllLocalUsersText = "All Local Windows Accounts";
        /// <summary>
        /// RunAs text used when a right does not name a service account; the additional groups
        /// follow on indented lines with empty labels.
        /// </summary>
        const string SelfWithGroupsText = "Self with Added Groups:";
        const string RightReferenceText = "Right Name";

        const string RightsText = "Rights";
        const string AssigneeHandleText = "Assignee DN";

        /// <summary>
        /// Section switches set by GetArgs. Main turns all of them on when none was set, so running
        /// with no section switch prints every section.
        /// </summary>
        static bool g_displaySids;
        static bool g_displayNames;
        static bool g_displayAssignees;
        static bool g_displayLocalAssignments;
        static bool g_displaySidAssignments;
        static bool g_displayRoles;
        static bool g_displayRights;
        static bool g_displayAccessTokens;
        static bool g_displayZoneHierarchy;
        static bool g_displayRecentLogons;
        /// <summary>
        /// Set by /h. Main then prints usage and returns SUCCESS without dumping anything, even if
        /// other switches were given alongside it.
        /// </summary>
        static bool g_displayUsage = false;
        /// <summary>
        /// Tri-state. Null means /d was absent and the live agent cache is dumped. string.Empty
        /// means /d with no path and is replaced in Main by AgentSettings.CacheDirectory. Any other
        /// value is a directory that must already exist.
        /// </summary>
        static string g_cacheDirectory;
        /// <summary>
        /// Word-wrap width from /w. Null keeps the default of 80, and zero has already been turned
        /// into Int32.MaxValue by GetArgs.
        /// </summary>
        static int? g_screenWidth;
        /// <summary>
        /// Maps SIDs to the SAM names found in the SID data of the dump; GetSamName consults it
        /// after the special and built-in cases. Lookups use freshly built SerializableSid
        /// instances, so they depend on that type comparing and hashing by value. A later write for
        /// the same SID replaces the earlier one.
        /// </summary>
        static Dictionary<SerializableSid, SamName> g_samNames = new Dictionary<SerializableSid, SamName>();

        private static int Main(string[] args)
        {

            // Set before argument parsing, so any framework logging during the whole run uses the
            // All level.
            Cfw.Log.LoggingLevel = Cfw.LoggingLevel.All;

            // Registered before any work starts, so an exception that escapes every catch below
            // still gets printed by CurrentDomain_UnhandledException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            try
            {
                // GetArgs reports every bad switch, bad value or unknown option by throwing
                // ArgumentException, which this catch turns into usage text plus ERROR.
                GetArgs(args.ToList<string>());
            }
            catch (ArgumentException ex)
            {
                // The '?' case throws with an empty message, so only the usage text appears; other
                // argument errors print their message first.
                if (!string.IsNullOrEmpty(ex.Message))
                    Console.WriteLine(ex.Message);
                Usage();
                return ERROR;
            }

            // Usage wins over all other switches; for example, /h together with /s prints usage
            // only and dumps nothing.
            if (g_displayUsage)
            {
                Usage();
                return SUCCESS;
            }

            // No section switch means dump everything; any section switch limits output to the
            // chosen sections. For example, /s /z prints only the SID and Zone Hierarchy sections.
            if (!((g_displaySids)
                || (g_displayNames)
                || (g_displayAssignees)
                || (g_displayLocalAssignments)
                || (g_displaySidAssignments)
                || (g_displayRoles)
                || (g_displayRights)
                || (g_displayAccessTokens)
                || (g_displayZoneHierarchy)
                || (g_displayRecentLogons)))
            {
                g_displaySids = true;
                g_displayNames = true;
                g_displayAssignees = true;
                g_displayLocalAssignments = true;
                g_displaySidAssignments = true;
                g_displayRoles = true;
                g_displayRights = true;
                g_displayAccessTokens = true;
                g_displayZoneHierarchy = true;
                g_displayRecentLogons = true;
            }

            // The wrap width is the /w value, 80 when /w is absent, or Int32.MaxValue when /w=0
            // was given.
            ConsoleWriter output = new ConsoleWriter(Console.Out,
                g_screenWidth.HasValue ? g_screenWidth.Value : 80,
                3);

            // A null directory means /d was not given, so the cache is fetched from the running
            // agent through the client API.
            if (g_cacheDirectory == null)
            {
                try
                {
                    // Only exceptions that escape LiveDump reach this catch. A failed DumpCache
                    // call is reported inside LiveDump, which then returns normally, so Main still
                    // returns SUCCESS.
                    LiveDump(output);
                }
                catch (Exception ex)
                {
                    // GetException keeps only the message, so the report stays on one line before
                    // Main returns ERROR.
                    Console.WriteLine("Unable to dump cache information from dzagent: {0}", GetException(ex));
                    return ERROR;
                }
            }
            else
            {
                try
                {
                    // With a bare /d, a running agent stops the dump with ERROR because its cache
                    // files are reported locked; otherwise the default path comes from
                    // AgentSettings.
                    if (g_cacheDirectory == string.Empty)
                    {
                        if (Client.IsDzAgentRunning())
                        {
                            Console.WriteLine("dzagent currently has the cache files locked");
                            return ERROR;
                        }

                        // From here on, the default location is handled exactly like an explicit
                        // /d=path.
                        g_cacheDirectory = AgentSettings.CacheDirectory;
                    }
                    else
                    {
                        // An explicit directory must exist up front; files missing inside it are
                        // reported section by section by DiskDump.
                        if(!Directory.Exists(g_cacheDirectory))
                        {
                            Console.WriteLine("Specified cache directory doesn't exist");
                            return ERROR;
                        }
                    }

                    // Exceptions raised inside a section are caught by that section. Only failures
                    // outside the section blocks reach this catch and produce ERROR.
                    DiskDump(output, g_cacheDirectory);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Unable to dump cache information from disk: {0}",
                        GetException(ex));

                    return ERROR;
                }
            }

            return SUCCESS;
        }

        /// <summary>
        /// Parses a decimal integer and returns null instead of throwing when the text is not a
        /// number or does not fit in an Int32. For example, "abc" and "99999999999" both give null,
        /// while "120" gives 120. Negative values such as "-5" parse and pass through unchanged.
        /// </summary>
        private static int? GetIntFromStr(string str)
		{
            int? result;
            try
            {
                // Convert.ToInt32 parses with the current culture and accepts a leading sign, so
                // "+80" gives 80.
                result = Convert.ToInt32(str);
            }
            catch (FormatException)
            {
                result = null;
            }
            catch (OverflowException)
            {
                result = null;
            }

            return result;
		}

        /// <summary>
        /// Split characters passed to ConsoleWriter's splitting overloads: a comma for
        /// distinguished-name text and a slash for canonical names.
        /// </summary>
        const string SplitDn = @",";
        const string SplitCn = @"/";
        /// <summary>
        /// Text shown in place of null or empty values, and the SAM text GetSamName returns for a
        /// null SID.
        /// </summary>
        const string None = "None";

        /// <summary>
        /// Runs the GetOptLib loop until it returns -1, recording each switch in the static fields.
        /// It returns nothing and signals every bad input with ArgumentException, which Main relies
        /// on to show usage.
        /// </summary>
        private static void GetArgs(IList<string> args)
        {
            // Parse the arg list, and set the appropriate globals
            List<Option> options = new List<Option>();
            // /d takes an optional value, /w a required one, and the rest none. The switch below
            // matches on the char given with each option.
            options.Add(new Option("d", Argument.Optional, 'd'));
            options.Add(new Option("w", Argument.Required, 'w'));
            options.Add(new Option("s", Argument.No, 's'));
            options.Add(new Option("n", Argument.No, 'n'));
            options.Add(new Option("g", Argument.No, 'g'));
            options.Add(new Option("l", Argument.No, 'l'));
            options.Add(new Option("a", Argument.No, 'a'));
            options.Add(new Option("r", Argument.No, 'r'));
            options.Add(new Option("i", Argument.No, 'i'));
            options.Add(new Option("t", Argument.No, 't'));
            options.Add(new Option("z", Argument.No, 'z'));
            options.Add(new Option("u", Argument.No, 'u'));
            options.Add(new Option("h", Argument.No, 'h'));

            GetOptLib getOptLib = new GetOptLib(args, options, true);

            int option;
            string argument = null;
            // For options that take a value, the value comes back through argument; -1 ends the
            // loop.
            while ((option = getOptLib.GetOption(ref argument)) != -1)
            {
                switch (option)
                {
                    // A zero result is treated as an unrecognized option and reported with
                    // whatever text is left in argument.
                    case 0:
                        throw (new ArgumentException(String.Format("Invalid option - '{0}'\n", argument)));

                    case 's':
                        g_displaySids = true;
                        break;

                    case 'n':
                        g_displayNames = true;
                        break;

                    case 'g':
                        g_displayAssignees = true;
                        break;

                    case 'l':
                        g_displayLocalAssignments = true;
                        break;

                    case 'a':
                        g_displaySidAssignments = true;
                        break;

                    case 'r':
                        g_displayRoles = true;
                        break;

                    case 'i':
                        g_displayRights = true;
                        break;

                    case 't':
                        g_displayAccessTokens = true;
                        break;

                    case 'z':
                        g_displayZoneHierarchy = true;
                        break;

                    case 'u':
                        g_displayRecentLogons = true;
                        break;

                    // A bare /d stores string.Empty rather than null, so Main can tell "default
                    // location" apart from "no /d"; /d=path stores the path.
                    case 'd':
                        g_cacheDirectory = string.IsNullOrEmpty(argument) ? string.Empty : argument;
                        break;

                    case 'w':
                        // A missing value for /w is reported using the raw command-line token just
                        // consumed, found one position before Optind.
                        if (argument == null)
                        {
                            throw (new ArgumentException(String.Format("Invalid option - '{0}'\n", args[getOptLib.Optind - 1])));
                        }
                        
                        // Non-numeric or out-of-range widths come back null from GetIntFromStr and
                        // are rejected just below. For example, /w=120 stores 120 and /w=0 later
                        // becomes Int32.MaxValue.
                        g_screenWidth = GetIntFromStr(argument);
                        if (g_screenWidth == null)
                        {
                            throw (new ArgumentException(String.Format("Invalid screen width '{0}'", argument)));
                        }

                        // Make zero screen width mean "no word wrap"
                        if (g_screenWidth == 0)
                            g_screenWidth = Int32.MaxValue;

                        break;

                    case 'h':
                        g_displayUsage = true;
                        break;

                    // '?' throws with an empty message so Main shows usage without an extra error
                    // line.
                    case '?':
                        throw (new ArgumentException(string.Empty));
                }
            }
        }

        /// <summary>
        /// Prints the switch summary. The default width of 80 here is a separate literal from the
        /// one Main passes to ConsoleWriter, so the two must be changed together.
        /// </summary>
        private static void Usage()
        {
            Console.WriteLine("Usage: dzdump [/d [<directory-path>] ] [/w=<screen-width>]");
            Console.WriteLine("     [/s] [/n] [/g] [/l] [/a] [/r] [/i] [/t] [/z] [/u] [/h]");
            Console.WriteLine("With no arguments, dump the dzagent in-memory cache.");
            Console.WriteLine("/d      dump cache files from the default location.");
            Console.WriteLine("/d=<directory-path>     dump cache files from specified location.");
            Console.WriteLine("/w=<screen-width>       use the specified width for word-wrap rather than the");
            Console.WriteLine("                        default of {0}.  /w=0 disables word wrap.", 80);
            Console.WriteLine("/s      display SID mappings.");
            Console.WriteLine("/n      display name mappings.");
            Console.WriteLine("/g      display assignee mappings.");
            Console.WriteLine("/l      display assignments in the joined zone hierarchy.");
            Console.WriteLine("/a      display assignments for SID's.");
            Console.WriteLine("/r      display role definitions.");
            Console.WriteLine("/i      display right definitions.");
            Console.WriteLine("/t      display access token information.");
            Console.WriteLine("/z      display zone hierarchy.");
            Console.WriteLine("/u      display recent user logons.");
            Console.WriteLine("/h      display usage.");
            Console.WriteLine("        Without any specific display options, display all information.");
        }

        /// <summary>
        /// Fetches all ten cache collections from the running agent in one DumpCache call, then
        /// prints the enabled sections in fixed order. Each section sorts its list, computes a
        /// padding width from its labels and writes every entry. A failure inside a section prints
        /// a problem line and moves on to the next section. The SID list is always scanned into
        /// g_samNames before any later section prints, so SIDs elsewhere show their SAM names.
        /// </summary>
        private static void LiveDump(ConsoleWriter output)
        {
            List<CacheEntryInfo<SamName>> sids;
            List<CacheEntryInfo<SerializableSid>> names;
            List<CacheEntryInfo<Assignee>> assignees;
            List<RoleAssignmentList> localRoleAssignments;
            List<CacheEntryInfo<RoleAssignmentList>> roleAssignments;
            List<CacheEntryInfo<RoleDefinition>> roleDefinitions;
            List<CacheEntryInfo<Right>> rights;
            List<CacheEntryInfo<AccessTokenInfo>> accessTokens;
            List<Zone> zoneHierarchy;
            List<RecentLogonInfo> recentLogons;

            try
            {
                // One call supplies every collection, including those whose sections are switched
                // off. If it throws, only the error line is printed and the method returns before
                // reaching any section.
                Client.DumpCache(out sids, out names, out assignees, out localRoleAssignments,
                    out roleAssignments, out roleDefinitions, out rights,
                    out accessTokens, out zoneHierarchy, out recentLogons);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Unable to retrieve cache information from the Zalmevik Agent for Windows: {0}",
                    GetException(ex));

                return;
            }

            // Tracks whether any section has printed yet, so every section after the first is
            // preceded by exactly one blank line.
            bool first = true;

            if (g_displaySids)
            {
                output.WriteLine("{0}", SidHeading);

                try
                {
                    // Padding width for this section, derived from every label that
                    // WriteCacheEntry and WriteValue may print for a SAM name entry.
                    int maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText, SamNameText);
                    // Sort reorders the list in place by key, ignoring case, before both the
                    // printing and the collection of SAM names.
                    Sort(sids);
                    foreach (CacheEntryInfo<SamName> sid in sids)
                    {
                        // Preferentially use sids from sid cache entries
                        if (sid.HasValue && (sid.Value != null) && !string.IsNullOrEmpty(sid.Key))
                            g_samNames[new SerializableSid(sid.Key)] = sid.Value;

                        // Null split characters make WriteCacheEntry write the key on one line
                        // without comma splitting.
                        WriteCacheEntry(output, null, 1, maxPad, sid);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying SID information: {0}", GetException(ex));
                }
                // Set even when the section failed, because its heading was already printed.
                first = false;
            }
            else
            {
                // If we haven't displayed N -> S mappings, we still want the sam names for
                // any SID mappings in the file cache that are also in the live dump
                foreach (CacheEntryInfo<SamName> sid in sids)
                {
                    // Preferentially use sids from sid cache entries
                    if (sid.HasValue && (sid.Value != null) && !string.IsNullOrEmpty(sid.Key))
                        g_samNames[new SerializableSid(sid.Key)] = sid.Value;
                }
            }

            if (g_displayNames)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", NameHeading);

                try
                {
                    int maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText, SidText);
                    Sort(names);
                    foreach (CacheEntryInfo<SerializableSid> name in names)
                        WriteCacheEntry(output, null, 1, maxPad, name);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying name information: {0}", GetException(ex));
                }
                first = false;
            }

            if (g_displayAssignees)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", AssigneeHeading);

                try
                {
                    // Keys in this section are written with SplitDn, the comma split used for
                    // distinguished-name text.
                    int maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText, SidText, SidIsGroupText);
                    Sort(assignees);
                    foreach (CacheEntryInfo<Assignee> assignee in assignees)
                        WriteCacheEntry(output, SplitDn, 1, maxPad, assignee);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying assignee information: {0}", GetException(ex));
                }
                first = false;
            }

            if (g_displayLocalAssignments)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", LocalAssignmentsHeading);

                try
                {
                    // Local assignments carry no cache metadata, so the padding leaves out the Has
                    // Value, Age, Write Locked and error labels.
                    int maxPad = ConsoleWriter.GetMaxLength(ZoneHandleText, SidIsGroupText, SidIsLocalText,
                        StartTimeText, EndTimeText, RoleHandleText,
                        CanonicalNameText, ZoneCanonicalNameText);

                    // A null list leaves this section with just its heading.
                    if (localRoleAssignments != null)
                    {
                        // Groups are ordered by SID through SerializableSid.CompareTo, unlike the
                        // key-based Sort used for cache entries.
                        localRoleAssignments.Sort((RoleAssignmentList list1, RoleAssignmentList list2)
                            => { return list1.Sid.CompareTo(list2.Sid); });

                        foreach (RoleAssignmentList assignments in localRoleAssignments)
                        {
                            output.WriteLine();
                            // Each group is headed by its SID and SAM name; for example, a SID
                            // that is neither built in nor in g_samNames shows as "SID (SAM not
                            // Available)".
                            output.WriteLine(1, "{0}", GetSidAndSam(assignments.Sid));

                            // Assignments are written one by one in list order here. The disk dump
                            // instead passes the whole list, which WriteValue sorts by canonical
                            // name.
                            foreach (RoleAssignment assignment in assignments)
                                WriteValue(output, 2, maxPad, assignment);
                        }
                    }
                }
                catch (Exception ex)
                {
                    output.WriteLine("Problem displaying zone hierarchy assignments: {0}", GetException(ex));
                }
                first = false;
            }

            if (g_displaySidAssignments)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", SidAssignmentsHeading);
                try
                {
                    // Padding covers the cache metadata labels plus every RoleAssignment label,
                    // because each entry's value is a RoleAssignmentList written through
                    // WriteValue.
                    int maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText,
                        ZoneHandleText, SidIsGroupText, SidIsLocalText,
                        StartTimeText, EndTimeText, RoleHandleText,
                        CanonicalNameText, ZoneCanonicalNameText);

                    // Each RoleAssignmentList value goes through WriteValue, which sorts its
                    // assignments by canonical name or prints "No assignments" for an empty list.
                    Sort(roleAssignments);
                    foreach (CacheEntryInfo<RoleAssignmentList> assignments in roleAssignments)
                        WriteCacheEntry(output, null, 1, maxPad, assignments);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying SID assignments: {0}", GetException(ex));
                }
                first = false;
            }

            if (g_displayRoles)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", RoleDefinitionsHeading);

                try
                {
                    int maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText,
                        DescriptionText, AvailableTimesText, PermittedLogonText,
                        AuditRequestedText, AuditRequiredText, RescueRightText, CanonicalNameText,
                        HasNetworkRightsText);

                    Sort(roleDefinitions);
                    foreach (CacheEntryInfo<RoleDefinition> roleDefinition in roleDefinitions)
                        WriteCacheEntry(output, SplitDn, 1, maxPad, roleDefinition);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying role definitions: {0}", GetException(ex));
                }
                first = false;
            }

            if (g_displayRights)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", RightsHeading);

                try
                {
                    // The right labels include the application-specific ones, so the width also
                    // fits ApplicationRight entries.
                    int maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText,
                        RightTypeText, DescriptionText, PriorityText, RunAsText, CanonicalNameText,
                        PasswordRequiredText, ApplicationText, PathText, ArgumentsText, MatchCaseText,
                        ApplicationFilterText);

                    Sort(rights);
                    foreach (CacheEntryInfo<Right> right in rights)
                        WriteCacheEntry(output, SplitDn, 1, maxPad, right);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying rights: {0}", GetException(ex));
                }
                first = false;
            }

            if (g_displayAccessTokens)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", AccessTokensHeading);

                try
                {
                    int maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText,
                        SamNameText, SessionIdText, GroupSidsText, OwnerText,
                        PrimaryGroupText, DefaultDaclText);

                    Sort(accessTokens);
                    foreach (CacheEntryInfo<AccessTokenInfo> accessToken in accessTokens)
                        WriteCacheEntry(output, SplitDn, 1, maxPad, accessToken);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying access tokens: {0}", GetException(ex));
                }
                first = false;
            }

            if (g_displayZoneHierarchy)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", ZoneHierarchyHeading);

                try
                {
                    int maxPad = ConsoleWriter.GetMaxLength(DescriptionText, ZoneHandleText, ParentZoneHandleText, TenantText);
                    // Zones are printed unsorted, in the order DumpCache returned them.
                    foreach (Zone zone in zoneHierarchy)
                        WriteValue(output, 1, maxPad, zone);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying zone hierarchy: {0}", GetException(ex));
                }
                first = false;
            }

            if (g_displayRecentLogons)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", RecentLogonsHeading);

                try
                {
                    int maxPad = ConsoleWriter.GetMaxLength(SamNameText, LastLogonText);

                    // Logons are ordered by SID. This is the last section, so it does not update
                    // first.
                    recentLogons.Sort((RecentLogonInfo item1, RecentLogonInfo item2)
                        => { return item1.Sid.CompareTo(item2.Sid); });

                    foreach (RecentLogonInfo recentLogon in recentLogons)
                        WriteValue(output, 1, maxPad, recentLogon);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying recent logons: {0}", GetException(ex));
                }
            }
        }

        /// <summary>
        /// Reads each enabled section straight from its cache file under cacheDirectory and prints
        /// it in the same order as LiveDump. Each B-tree section opens its own file, walks its
        /// Keys, and for each key prints the key, the decoded value and any stored error. A missing
        /// or unreadable file fails only that section. SAM names enter g_samNames only when the SID
        /// section is enabled, so without /s, SIDs that are neither special nor built in show "SAM
        /// not Available".
        /// </summary>
        private static void DiskDump(ConsoleWriter output, string cacheDirectory)
        {
            int maxPad;

            bool first = true;

            if (g_displaySids)
            {
                output.WriteLine("{0}", SidHeading);

                try
                {
                    // Each section builds its own BTree over the named file. FileMode.Open makes a
                    // missing file throw, and the section's catch reports it.
                    SerializedBTree<SamName> sidsToSams = new SerializedBTree<SamName>(
                        new BTree(Path.Combine(cacheDirectory, FileNames.Sids), FileMode.Open, AgentSettings.CacheKeyPrefixLength));

                    // Disk entries have no Has Value, Age or Write Locked fields, so only the
                    // value and error labels set the width.
                    maxPad = ConsoleWriter.GetMaxLength(SamNameText, ShortMessageText, DetailText);
                    foreach (string key in sidsToSams.Keys)
                    {
                        SamName sam;
                        Error error;
                        // The return value is ignored and whatever sam and error come back are
                        // printed; WriteValue and WriteError both skip a null.
                        sidsToSams.TryGetValue(key, out sam, out error);
                        // SID keys are written as they are, without the SAM annotation that
                        // WriteCacheEntry adds in the live dump.
                        output.WriteLine(1, "{0}", key);
                        WriteValue(output, 2, maxPad, sam);
                        WriteError(output, 2, maxPad, error);

                        // Preferentially use sids from sid cache entries
                        if (sam != null)
                            g_samNames[new SerializableSid(key)] = sam;
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying SID information: {0}", GetException(ex));
                }

                first = false;
            }

            if (g_displayNames)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", NameHeading);

                try
                {
                    SerializedBTree<SerializableSid> namesToSids = new SerializedBTree<SerializableSid>(
                        new BTree(Path.Combine(cacheDirectory, FileNames.Names), FileMode.Open, AgentSettings.CacheKeyPrefixLength));

                    maxPad = ConsoleWriter.GetMaxLength(SidText, ShortMessageText, DetailText);
                    // Keys are the name strings and values are SerializableSid, printed under the
                    // SID label.
                    foreach (string key in namesToSids.Keys)
                    {
                        SerializableSid sid;
                        Error error;
                        namesToSids.TryGetValue(key, out sid, out error);
                        output.WriteLine(1, "{0}", key);
                        WriteValue(output, 2, maxPad, sid);
                        WriteError(output, 2, maxPad, error);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying name information: {0}", GetException(ex));
                }

                first = false;
            }

            if (g_displayAssignees)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", AssigneeHeading);

                try
                {
                    SerializedBTree<Assignee> assigneesToSids = new SerializedBTree<Assignee>(
                        new BTree(Path.Combine(cacheDirectory, FileNames.Assignees), FileMode.Open, AgentSettings.CacheKeyPrefixLength));

                    maxPad = ConsoleWriter.GetMaxLength(SidText, SidIsGroupText, ShortMessageText, DetailText);
                    foreach (string key in assigneesToSids.Keys)
                    {
                        Assignee assignee;
                        Error error;
                        assigneesToSids.TryGetValue(key, out assignee, out error);
                        output.WriteLine();
                        // Keys are written with SplitDn between blank lines, giving the same shape
                        // that WriteCacheEntry gives live entries.
                        output.WriteLine(SplitDn, 1, "{0}", key);
                        output.WriteLine();
                        WriteValue(output, 2, maxPad, assignee);
                        WriteError(output, 2, maxPad, error);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying assignee information: {0}", GetException(ex));
                }

                first = false;
            }

            if (g_displayLocalAssignments)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", LocalAssignmentsHeading);
                try
                {
                    string path = Path.Combine(cacheDirectory, FileNames.LocalRoleAssignments);
                    maxPad = ConsoleWriter.GetMaxLength(ZoneHandleText, SidIsGroupText, SidIsLocalText,
                        StartTimeText, EndTimeText, RoleHandleText,
                        CanonicalNameText, ZoneCanonicalNameText);

                    // LINQ OrderBy sorts the loaded lists by SID into a new sequence, leaving the
                    // source untouched.
                    foreach (RoleAssignmentList assignments in
                        CacheUtilities.LoadLocalRoleAssignments(path).OrderBy(assignment => assignment.Sid))
                    {
                        output.WriteLine();
                        output.WriteLine(1, "{0}", GetSidAndSam(assignments.Sid));
                        // The whole list goes to WriteValue, which sorts its assignments by
                        // canonical name and prints "No assignments" for an empty list.
                        WriteValue(output, 2, maxPad, assignments);
                    }
                }
                catch (Exception ex)
                {
                    output.WriteLine("Problem display zone hierarchy assignments: {0}", GetException(ex));
                }
                first = false;
            }

            if (g_displaySidAssignments)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", SidAssignmentsHeading);

                try
                {
                    SerializedBTree<RoleAssignmentList> sidsToAssignments = new SerializedBTree<RoleAssignmentList>(
                        new BTree(Path.Combine(cacheDirectory, FileNames.RoleAssignments), FileMode.Open, AgentSettings.CacheKeyPrefixLength));

                    maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText,
                        ZoneHandleText, SidIsGroupText, SidIsLocalText,
                        StartTimeText, EndTimeText, RoleHandleText,
                        CanonicalNameText, ZoneCanonicalNameText);

                    foreach (string key in sidsToAssignments.Keys)
                    {
                        RoleAssignmentList assignments;
                        Error error;
                        sidsToAssignments.TryGetValue(key, out assignments, out error);
                        output.WriteLine();
                        // Keys are turned into SerializableSid without a guard, so a key the
                        // constructor rejects with ArgumentException ends the whole section in its
                        // catch.
                        output.WriteLine(1, "{0}", GetSidAndSam(new SerializableSid(key)));
                        WriteValue(output, 2, maxPad, assignments);
                        WriteError(output, 2, maxPad, error);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying SID assignments: {0}", GetException(ex));
                }

                first = false;
            }

            if (g_displayRoles)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", RoleDefinitionsHeading);

                try
                {
                    SerializedBTree<RoleDefinition> namesToRoleDefinitions = new SerializedBTree<RoleDefinition>(
                        new BTree(Path.Combine(cacheDirectory, FileNames.RoleDefinitions), FileMode.Open, AgentSettings.CacheKeyPrefixLength));

                    maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText,
                        DescriptionText, AvailableTimesText, PermittedLogonText,
                        AuditRequestedText, AuditRequiredText, RescueRightText, CanonicalNameText,
                        HasNetworkRightsText);

                    foreach (string key in namesToRoleDefinitions.Keys)
                    {
                        RoleDefinition roleDefinition;
                        Error error;
                        namesToRoleDefinitions.TryGetValue(key, out roleDefinition, out error);
                        output.WriteLine();
                        output.WriteLine(SplitDn, 1, "{0}", key);
                        output.WriteLine();
                        WriteValue(output, 2, maxPad, roleDefinition);
                        WriteError(output, 2, maxPad, error);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying role definitions: {0}", GetException(ex));
                }

                first = false;
            }

            if (g_displayRights)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", RightsHeading);

                try
                {
                    SerializedBTree<Right> namesToRights = new SerializedBTree<Right>(
                        new BTree(Path.Combine(cacheDirectory, FileNames.Rights), FileMode.Open, AgentSettings.CacheKeyPrefixLength));

                    maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText,
                        RightTypeText, DescriptionText, PriorityText, RunAsText, CanonicalNameText,
                        PasswordRequiredText, ApplicationText, PathText, ArgumentsText, MatchCaseText,
                        ApplicationFilterText);

                    foreach (string key in namesToRights.Keys)
                    {
                        Right right;
                        Error error;
                        namesToRights.TryGetValue(key, out right, out error);
                        output.WriteLine();
                        output.WriteLine(SplitDn, 1, "{0}", key);
                        output.WriteLine();
                        WriteValue(output, 2, maxPad, right);
                        WriteError(output, 2, maxPad, error);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying rights: {0}", GetException(ex));
                }

                first = false;
            }

            if (g_displayAccessTokens)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", AccessTokensHeading);

                try
                {
                    SerializedBTree<AccessTokenInfo> sidsToAccessTokens = new SerializedBTree<AccessTokenInfo>(
                        new BTree(Path.Combine(cacheDirectory, FileNames.Tokens), FileMode.Open, AgentSettings.CacheKeyPrefixLength));

                    maxPad = ConsoleWriter.GetMaxLength(HasValueText, AgeText, WriteLockedText, ShortMessageText, DetailText,
                        SamNameText, SessionIdText, GroupSidsText, OwnerText,
                        PrimaryGroupText, DefaultDaclText);

                    // Access token keys are printed without SAM annotation, as in the SID section.
                    foreach (string key in sidsToAccessTokens.Keys)
                    {
                        AccessTokenInfo accessToken;
                        Error error;
                        sidsToAccessTokens.TryGetValue(key, out accessToken, out error);
                        output.WriteLine();
                        output.WriteLine(1, "{0}", key);
                        WriteValue(output, 2, maxPad, accessToken);
                        WriteError(output, 2, maxPad, error);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying access tokens: {0}", GetException(ex));
                }

                first = false;
            }

            if (g_displayZoneHierarchy)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", ZoneHierarchyHeading);
                try
                {
                    maxPad = ConsoleWriter.GetMaxLength(DescriptionText, ZoneHandleText, ParentZoneHandleText, TenantText);
                    string path = Path.Combine(cacheDirectory, FileNames.ZoneHierarchy);
                    // A null result is reported as not joined to any zone, while an empty list
                    // prints only the heading.
                    List<Zone> zoneHierarchy = CacheUtilities.LoadZoneHierarchy(path);
                    if (zoneHierarchy == null)
                    {
                        output.WriteLine(1, "Not joined to any zone");
                    }
                    else
                    {
                        foreach (Zone zone in zoneHierarchy)
                            WriteValue(output, 1, maxPad, zone);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying zone hierarchy: {0}", GetException(ex));
                }
                first = false;
            }

            if (g_displayRecentLogons)
            {
                if (!first)
                    output.WriteLine();

                output.WriteLine("{0}", RecentLogonsHeading);

                try
                {
                    maxPad = ConsoleWriter.GetMaxLength(SamNameText, LastLogonText);

                    // The recent logons store is disposed by the using block once read; entries
                    // print in the order GetRecentLogons yields them, with no sort.
                    using (RecentLogons recentLogons = new RecentLogons(Path.Combine(cacheDirectory, FileNames.RecentLogons), FileMode.Open))
                    {
                        foreach (RecentLogonInfo recentLogon in recentLogons.GetRecentLogons())
                            WriteValue(output, 1, maxPad, recentLogon);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Problem displaying recent logons: {0}", GetException(ex));
                }
            }
        }

        // Sort a cache dump list on the cache entry key, in a case insensitive way
        private static void Sort<TValue>(List<CacheEntryInfo<TValue>> list) where TValue : Serializable, new()
        {
            // Uses ordinal comparison that ignores case, so "abc" and "ABC" compare equal. Their
            // relative order afterwards is unspecified, because List.Sort is not stable.
            list.Sort((CacheEntryInfo<TValue> item1, CacheEntryInfo<TValue> item2)
                => { return String.Compare(item1.Key, item2.Key, StringComparison.OrdinalIgnoreCase); });
        }

        /// <summary>
        /// Prints one live cache entry in this order: a blank line, the key (annotated with its SAM
        /// name when the key parses as a SID), another blank line, the three metadata fields, then
        /// the value and any error. Metadata, value and error sit one indent level deeper than the
        /// key, and all of them share padLength so their labels line up.
        /// </summary>
        private static void WriteCacheEntry<T>(ConsoleWriter output, string splitChars, int indent, int padLength, CacheEntryInfo<T> cacheEntry) where T : Serializable, new()
        {
            output.WriteLine();

            SamName sam = null;
            try
            {
                // GetSamName returns a SamName for any parsed SID, including the "SAM not
                // Available" placeholder. So sam stays null only when the SerializableSid
                // constructor rejects the key.
                sam = GetSamName(new SerializableSid(cacheEntry.Key));
            }
            catch (ArgumentException)
            {
                // Keep going.  The key might not be a sid.
            }

            // For example, a SID key missing from g_samNames prints as "key (SAM not Available)",
            // while a name key that fails to parse prints alone.
            string key = sam != null
                ? SafeFormat.Format("{0} ({1})", cacheEntry.Key, sam)
                : cacheEntry.Key;

            // Null or empty splitChars writes the key as one line; otherwise the split characters
            // are handed to ConsoleWriter along with the key.
            if (string.IsNullOrEmpty(splitChars))
                output.WriteLine(indent, "{0}", key);
            else
                output.WriteLine(splitChars, indent, "{0}", key);

            output.WriteLine();

            output.WriteValue(indent + 1, padLength, HasValueText, ConsoleWriter.GetYesNo(cacheEntry.HasValue));
            // Age is passed unconverted; how it is shown is left to ConsoleWriter.WriteValue.
            output.WriteValue(indent + 1, padLength, AgeText, cacheEntry.Age);
            output.WriteValue(indent + 1, padLength, WriteLockedText, ConsoleWriter.GetYesNo(cacheEntry.WriteLocked));

            WriteValue(output, indent + 1, padLength, cacheEntry.Value);
            WriteError(output, indent + 1, padLength, cacheEntry.Error);
        }

        /// <summary>
        /// Formats one value by testing its runtime type against each supported cache type in turn.
        /// A null value prints nothing, and a value of any other type is skipped silently. Branches
        /// that print a title line (RoleAssignment, Zone, RecentLogonInfo) put their fields one
        /// level deeper than indent; the others print fields at indent itself. The
        /// RoleAssignmentList branch calls back into this method for each assignment.
        /// </summary>
        private static void WriteValue<T>(ConsoleWriter output, int indent, int padLength, T value) where T : class
        {
            // Lets callers pass values straight from TryGetValue or a cache entry without checking
            // for null first.
            if (value == null)
                return;

            if (value is SamName)
            {
                output.WriteValue(indent, padLength, SamNameText, value.ToString());
            }
            else if (value is SerializableSid)
            {
                output.WriteValue(indent, padLength, SidText, value.ToString());
            }
            else if (value is RoleAssignment)
            {
                RoleAssignment roleAssignment = value as RoleAssignment;

                // Each assignment starts with a blank line and uses its role reference as the
                // title.
                output.WriteLine();
                output.WriteLine(indent, "{0}", roleAssignment.RoleReference);
                output.WriteValue(indent + 1, padLength, AssigneeHandleText, ConsoleWriter.NoneIfNullOrEmpty(roleAssignment.AssigneeHandle), SplitDn);
                output.WriteValue(indent + 1, padLength, ScopeText, GetScope(roleAssignment));
                output.WriteValue(indent + 1, padLength, ZoneHandleText, ConsoleWriter.NoneIfNullOrEmpty(roleAssignment.ZoneHandle), SplitDn);
                output.WriteValue(indent + 1, padLength, SidIsGroupText, ConsoleWriter.GetYesNo(roleAssignment.SidIsGroup));
                output.WriteValue(indent + 1, padLength, SidIsLocalText, ConsoleWriter.GetYesNo(roleAssignment.SidIsLocal));
                // Times are converted to local time before printing. A null start means the
                // assignment applies immediately, and a null end means it never expires.
                output.WriteValue(indent + 1, padLength, StartTimeText, roleAssignment.StartTime == null ? ImmediateText : roleAssignment.StartTime.Value.ToLocalTime().ToString());
                output.WriteValue(indent + 1, padLength, EndTimeText, roleAssignment.EndTime == null ? NeverText : roleAssignment.EndTime.Value.ToLocalTime().ToString());
                output.WriteValue(indent + 1, padLength, RoleHandleText, ConsoleWriter.NoneIfNullOrEmpty(roleAssignment.RoleHandle), SplitDn);
                // Canonical names are split at slashes, while handles are split at commas.
                output.WriteValue(indent + 1, padLength, CanonicalNameText, ConsoleWriter.NoneIfNullOrEmpty(roleAssignment.CanonicalName), SplitCn);
                output.WriteValue(indent + 1, padLength, ZoneCanonicalNameText, ConsoleWriter.NoneIfNullOrEmpty(roleAssignment.ZoneCanonicalName), SplitCn);

                // ComputerRoleRoleAssignment is tested before ComputerRoleAssignment, so the test
                // order decides which extra fields a value matching both tests would get.
                if (roleAssignment is ComputerRoleRoleAssignment)
                {
                    ComputerRoleRoleAssignment computerRoleRoleAssignment = roleAssignment as ComputerRoleRoleAssignment;

                    output.WriteValue(indent + 1, padLength, ComputerRoleText, ConsoleWriter.NoneIfNullOrEmpty(computerRoleRoleAssignment.ComputerRoleName));
                    output.WriteValue(indent + 1, padLength, DescriptionText, ConsoleWriter.NoneIfNullOrEmpty(computerRoleRoleAssignment.Description));
                    output.WriteValue(indent + 1, padLength, GroupUpnText, ConsoleWriter.NoneIfNullOrEmpty(computerRoleRoleAssignment.GroupUpn));
                }
                else if (roleAssignment is ComputerRoleAssignment)
                {
                    ComputerRoleAssignment computerRoleAssignment = roleAssignment as ComputerRoleAssignment;
                    output.WriteValue(indent + 1, padLength, ComputerText, ConsoleWriter.NoneIfNullOrEmpty(computerRoleAssignment.DnsName));
                }
            }
            else if (value is Assignee)
            {
                Assignee assignee = value as Assignee;
                // A null SID shows as "None". IsGroup is passed unconverted, unlike the Yes/No
                // formatting used for the RoleAssignment flags.
                output.WriteValue(indent, padLength, SidText,
                    assignee.Sid == null ? None : assignee.Sid.ToString());
                output.WriteValue(indent, padLength, SidIsGroupText,
                    assignee.IsGroup);
            }
            else if (value is RoleAssignmentList)
            {
                RoleAssignmentList roleAssignments = value as RoleAssignmentList;
                // Sorts a copy, so the list held by the cache entry keeps its own order. Ordering
                // is by canonical name ignoring case, and under string.Compare a null canonical
                // name sorts before any other value.
                if (roleAssignments.Count > 0)
                {
                    List<RoleAssignment> sortedAssignments = new List<RoleAssignment>(roleAssignments);
                    sortedAssignments.Sort((RoleAssignment assignment1, RoleAssignment assignment2) => { return string.Compare(assignment1.CanonicalName, assignment2.CanonicalName, StringComparison.OrdinalIgnoreCase); });
                    foreach (RoleAssignment roleAssignment in sortedAssignments)
                        WriteValue(output, indent, padLength, roleAssignment);
                }
                else
                {
                    // An empty list still produces a visible line, so an entry without assignments
                    // is not left blank.
                    output.WriteLine();
                    output.WriteLine(indent, "{0}", NoAssignmentsText);
                }
            }
            else if (value is RoleDefinition)
            {
                RoleDefinition roleDefinition = value as RoleDefinition;
                output.WriteValue(indent, padLength, RoleReferenceText, roleDefinition.RoleReference);
                output.WriteValue(indent, padLength, DescriptionText, ConsoleWriter.NoneIfNullOrEmpty(roleDefinition.Description));
                // Available times and permitted logon types are formatted by dedicated
                // ConsoleWriter helpers.
                output.WriteAvailableHours(indent, padLength, AvailableTimesText, roleDefinition.AvailableTimes);
                output.WriteValue(indent, padLength, PermittedLogonText, ConsoleWriter.GetLogonType(roleDefinition.PermittedLogonTypes));
                output.WriteValue(indent, padLength, AuditRequestedText, ConsoleWriter.GetYesNo(roleDefinition.AuditRequested));
                output.WriteValue(indent, padLength, AuditRequiredText, ConsoleWriter.GetYesNo(roleDefinition.AuditRequired));
                output.WriteValue(indent, padLength, RescueRightText, ConsoleWriter.GetYesNo(roleDefinition.RescueRight));
                output.WriteValue(indent, padLength, CanonicalNameText, ConsoleWriter.NoneIfNullOrEmpty(roleDefinition.CanonicalName), SplitCn);
                output.WriteValue(indent, padLength, HasNetworkRightsText, ConsoleWriter.GetYesNo(roleDefinition.HasNetworkRights));
                List<RightReference> rightReferences = roleDefinition.RightReferences;
                // A null right list and an empty one are both shown as None under the Rights
                // label.
                if (rightReferences == null || rightReferences.Count == 0)
                {
                    output.WriteValue(indent, padLength, RightsText, None);
                }
                else
                {
                    // Only the first right carries the Rights label; later ones get an empty label
                    // so they form a column beneath it. For example, three references print as
                    // "Rights r1", followed by r2 and r3 on unlabeled lines.
                    bool first = true;
                    foreach (RightReference rightReference in rightReferences)
                    {
                        output.WriteValue(indent, padLength, first ? RightsText: string.Empty, rightReference);
                        first = false;
                    }
                }
            }
            else if (value is Right)
            {
                Right right = value as Right;
                output.WriteValue(indent, padLength, RightReferenceText, right.RightReference);
                output.WriteValue(indent, padLength, RightTypeText, GetRightType(right));
                output.WriteValue(indent, padLength, DescriptionText, ConsoleWriter.NoneIfNullOrEmpty(right.Description));
                output.WriteValue(indent, padLength, PriorityText, right.Priority);

                // A service account is shown as its SID and SAM name. Any other ElevatedAccount is
                // cast to ElevatedSelfAccount and shown as the self text, followed by each added
                // group on an unlabeled line one level deeper.
                if (right.ElevatedAccount is ElevatedServiceAccount)
                {
                    SerializableSid sid = (right.ElevatedAccount as ElevatedServiceAccount).Sid;
                    output.WriteValue(indent, padLength, RunAsText, GetSidAndSam(sid));
                }
                else
                {
                    output.WriteValue(indent, padLength, RunAsText, SelfWithGroupsText);
                    foreach (SerializableSid group in (right.ElevatedAccount as ElevatedSelfAccount).AdditionalGroups)
                        output.WriteValue(indent + 1, padLength, string.Empty, GetSidAndSam(group));
                }

                output.WriteValue(indent, padLength, CanonicalNameText, ConsoleWriter.NoneIfNullOrEmpty(right.CanonicalName), SplitCn);
                // None, Password and MultiFactor each print a single line. Any prints Password and
                // MultiFactor on two lines, the second one unlabeled. Any other AuthenticationType
                // prints no authentication line at all.
                if (right.AuthRequired == AuthenticationType.None ||
                    right.AuthRequired == AuthenticationType.Password ||
                    right.AuthRequired == AuthenticationType.MultiFactor)
                {
                    output.WriteValue(indent, padLength, PasswordRequiredText, ConsoleWriter.GetAuthType(right.AuthRequired));
                }
                else if (right.AuthRequired == AuthenticationType.Any)
                {
                    output.WriteValue(indent, padLength, PasswordRequiredText, ConsoleWriter.GetAuthType(AuthenticationType.Password));
                    output.WriteValue(indent, padLength, string.Empty, ConsoleWriter.GetAuthType(AuthenticationType.MultiFactor));
                }

                // Application rights add their application, path, arguments, match-case, filter
                // and source fields after the common ones; other right types stop here.
                if (right is ApplicationRight)
                {
                    ApplicationRight applicationRight = (ApplicationRight)right;

                    // A null application shows as "None"; Path and Arguments go through their own
                    // ConsoleWriter writers.
                    output.WriteValue(indent, padLength, ApplicationText, applicationRight.Application ?? None);
                    output.WritePath(indent, padLength, PathText, applicationRight.Path);
                    output.WriteArguments(indent, padLength, ArgumentsText, applicationRight.Arguments);
                    output.WriteValue(indent, padLength, MatchCaseText, ConsoleWriter.GetYesNo(applicationRight.MatchCase));
                    output.WriteValue(indent, padLength, ApplicationFilterText, ConsoleWriter.NoneIfNullOrEmpty(applicationRight.ApplicationFilter));
                    output.WriteValue(indent, padLength, ApplicationSourceText, ConsoleWriter.NoneIfNullOrEmpty(applicationRight.ApplicationSource));
                }
            }
            else if (value is AccessTokenInfo)
            {
                AccessTokenInfo accessToken = value as AccessTokenInfo;
                output.WriteValue(indent, padLength, SamNameText, accessToken.SamName == null ? None : accessToken.SamName.ToString());
                output.WriteValue(indent, padLength, SessionIdText, accessToken.SessionId);
                bool first = true;
                // Each group takes two lines: its SID with its SAM name, then its formatted
                // attributes one level deeper. Only the first group line carries the Groups label.
                foreach (SidAndAttributes group in accessToken.GroupSids)
                {
                    output.WriteValue(indent, padLength, first ? GroupSidsText : string.Empty, SafeFormat.Format("{0} ({1})", group.Sid, GetSamName(group.Sid)));
                    output.WriteValue(indent + 1, padLength, string.Empty, SidAndAttributes.FormatAttributes(group.Attributes));
                    first = false;
                }
                output.WriteValue(indent, padLength, OwnerText, GetSidAndSam(accessToken.Owner));
                output.WriteValue(indent, padLength, PrimaryGroupText, GetSidAndSam(accessToken.PrimaryGroup));
                // The default DACL is summarized by its length only, or "None" when it is absent.
                output.WriteValue(indent, padLength, DefaultDaclText, accessToken.DefaultDacl == null ? None : accessToken.DefaultDacl.Length.ToString());
            }
            else if (value is Zone)
            {
                Zone zone = value as Zone;
                output.WriteLine();
                output.WriteLine(indent, "{0}", zone.Name);
                output.WriteValue(indent + 1, padLength, DescriptionText, ConsoleWriter.NoneIfNullOrEmpty(zone.Description));
                output.WriteValue(indent + 1, padLength, ZoneHandleText, ConsoleWriter.NoneIfNullOrEmpty(zone.ZoneHandle));
                output.WriteValue(indent + 1, padLength, ParentZoneHandleText, ConsoleWriter.NoneIfNullOrEmpty(zone.ParentZoneHandle));
                // Tenant shows "None" when the zone has no tenant and also when the tenant id is
                // null or empty.
                output.WriteValue(indent + 1, padLength, TenantText, ConsoleWriter.NoneIfNullOrEmpty(zone.Tenant != null ? zone.Tenant.Id : null));
            }
            else if (value is RecentLogonInfo)
            {
                RecentLogonInfo recentLogon = value as RecentLogonInfo;
                output.WriteLine();
                // The logon SID is the title. A null SID prints "None", and GetSamName also
                // returns "None" as its SAM name.
                output.WriteLine(indent, "{0}", recentLogon.Sid == null ? None : recentLogon.Sid.ToString());
                output.WriteValue(indent + 1, padLength, SamNameText, GetSamName(recentLogon.Sid));
                output.WriteValue(indent + 1, padLength, LastLogonText, recentLogon.LastLogon == null ? "<none>" : recentLogon.LastLogon.Value.ToLocalTime().ToString());
            }
        }

        /// <summary>
        /// Maps a role assignment's runtime type to its Scope label. The test order matches the one
        /// in WriteValue, and any type not listed gives "unknown".
        /// </summary>
        private static string GetScope(RoleAssignment roleAssignment)
        {
            if (roleAssignment is ZoneRoleAssignment)
                return ZoneText;
            else if (roleAssignment is ComputerRoleRoleAssignment)
                return ComputerRoleText;
            else if (roleAssignment is ComputerRoleAssignment)
                return ComputerText;
            else
                return "unknown";
        }

        /// <summary>
        /// Prints a stored error after a blank line: its message under Cached Negative and its type
        /// name under Negative Detail. A null error prints nothing, so entries without an error
        /// show no error block.
        /// </summary>
        private static void WriteError(ConsoleWriter output, int indent, int padLength, Error error)
        {
            if (error != null)
            {
                output.WriteLine();
                output.WriteValue(indent, padLength, ShortMessageText, ConsoleWriter.NoneIfNullOrEmpty(error.Message));
                output.WriteValue(indent, padLength, DetailText, ConsoleWriter.NoneIfNullOrEmpty(error.TypeName));
            }
        }

        /// <summary>
        /// Names the kind of right for the Type field; types other than application, desktop and
        /// network rights give "&lt;unknown&gt;".
        /// </summary>
        private static string GetRightType(Right right)
        {
            if (right is ApplicationRight)
                return ApplicationText;
            else if (right is DesktopRight)
                return "Desktop";
            else if (right is NetworkRight)
                return "Network";
            else
                return "<unknown>";
        }

        /// <summary>
        /// Formats a SID as "SID (SAM)"; for example, a null SID, or one with a null Value, gives
        /// "None (None)".
        /// </summary>
        private static string GetSidAndSam(SerializableSid sid)
        {
            return SafeFormat.Format("{0} ({1})",
                sid == null || sid.Value == null ? None : sid.ToString(),
                GetSamName(sid));
        }

        /// <summary>
        /// Resolves a SID to a display name in priority order. A null SID or null Value gives
        /// "None". Two fixed SID strings get their own labels. Then BuiltInGroup is checked, then
        /// the names collected in g_samNames, and finally "SAM not Available" is used. Both dump
        /// paths store only non-null SamName values in g_samNames, so callers get a non-null
        /// result.
        /// </summary>
        private static SamName GetSamName(SerializableSid sid)
        {
            SamName sam;

            if (sid == null || sid.Value == null)
                sam = new SamName(None);
            else if (sid.ToString().Equals("S-1-5-37-38", StringComparison.OrdinalIgnoreCase))
                sam = new SamName(AllAdAccountsText);
            else if (sid.ToString().Equals("S-1-5-37-37", StringComparison.OrdinalIgnoreCase))
                sam = new SamName(AllLocalUsersText);
            else
            {
                string builtIn;
                if (BuiltInGroup.TryGetValue(sid.Value, out builtIn))
                    sam = new SamName(builtIn);
                else if (!g_samNames.TryGetValue(sid, out sam))
                    sam = new SamName(SamNotAvailableText);
            }

            return sam;
        }

        static object GetException(Exception ex)
        {
            // Only print exception message
            //  get rid of stack dump and friends
            return ex.Message;
        }

        /// <summary>
        /// Prints whatever reached the AppDomain handler. For an Exception, its ToString output
        /// includes the type and stack trace. The handler only reports the failure; the runtime
        /// still ends the process afterwards.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject == null)
            {
                Console.WriteLine("Caught unhandled null exception");
            }
            else
            {
                Console.WriteLine("Caught unhandled exception: {0}", e.ExceptionObject);
            }
        }
    }
}
