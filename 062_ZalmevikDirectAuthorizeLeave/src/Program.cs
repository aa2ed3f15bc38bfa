/*
 * Removes this computer from its zone from the command line. Main parses switches into static
 * fields and checks for local administrator rights. When a user name is given, it runs the leave
 * under that user's credentials, reading the password from redirected input or a credential
 * dialog. The instance LeaveZone tries a remote leave and can fall back to a local leave after
 * asking. After a successful leave it clears Radius settings, unenrolls the agent, notifies the
 * running agent and may restart the machine. The audit library is loaded before this work and
 * unloaded on every exit path, and failures are written as audit trails.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.DirectoryServices;
using Zalmevik.Garratia.DirectoryServices.ActiveDirectory;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.Mfa;

namespace Zalmevik.DirectAuthorize.Leave
{
    /// <summary>
    /// Shares all parsed options through static fields, so GetArgs must run before Main or
    /// LeaveZone reads any of them.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Process exit codes from Main; every failure path, including bad arguments and a
        /// cancelled password dialog, returns 1.
        /// </summary>
        const int SUCCESS = 0;
        const int ERROR = 1;

        /// <summary>
        /// Option keys are the character codes of the switch letters, so the int that GetOption
        /// returns is compared directly against them in the switch of GetArgs.
        /// </summary>
        const int KEY_ASSIGNMENTS = 'a';
        const int KEY_CONTROLLER = 'c';
        const int KEY_FORCE = 'f';
        const int KEY_VERSION = 'v';
        const int Key_RESTART = 'r';
        const int Key_USER = 'u';
        const int KEY_HELP = 'h';
        const int KEY_UNKNOWN = '?';

        /// <summary>
        /// Set only by GetArgs; repeating /v, /h, /f or /a is accepted and just sets the same flag
        /// again.
        /// </summary>
        static bool g_showVersion;
        static bool g_showUsage;
        static bool g_force;
        static bool g_assignment;
        /// <summary>
        /// Null means /r was not given, which GetArgs uses to reject a second /r and LeaveZone uses
        /// to decide whether to prompt.
        /// </summary>
        static bool? g_restart = null;      // restart machine after leaving zone
        /// <summary>
        /// Preferred domain controller from /c, passed unchanged to Validate and Run; when null the
        /// audit trail connects to SystemInfo.GetDomainName() instead.
        /// </summary>
        static string g_server;

        // For alternative credentials
        static string g_user;
        /// <summary>
        /// True between ClientAudit.Load and ClientAudit.Unload, so both helpers are idempotent;
        /// LeaveZone can unload before a restart and the later unload in Main's finally then does
        /// nothing.
        /// </summary>
        static bool g_isAuditLibUnloadPending = false;

        static int Main(string[] args)
        {
            // Logging is configured before argument parsing so that parse errors are already
            // captured in the log.
            MailSlotTraceListener mailslot = new MailSlotTraceListener("dzleave", "ZALMEVIK_DIRECTAUTHORIZE_AGENT");
            Log.Listeners.Add(mailslot);
            Log.LoggingLevel = AgentSettings.LoggingLevel;

            // Domain filters are set before any ADForest instance is created, including the one
            // used for the failure audit trail.
            ADForest.IgnoredDomains = AgentSettings.IgnoredDomains;
            ADForest.AllowedDomains = AgentSettings.AllowedDomains;

            // Registered before any other work so that exceptions escaping outside the try blocks,
            // such as from ShowVersion, are still logged.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

            Log.Verbose("dzleave command line args: {0}", string.Join(" ", args));
            Console.WriteLine();

            try
            {
                // Argument errors print the reason and usage text and exit with 1 before the
                // administrator check runs.
                GetArgs(args.ToList());
            }
            catch (ArgumentException e)
            {
                Log.Error("Invalid arguments. Reason: {0}", e);
                Console.Error.WriteLine("{0}{1}", e.Message, Environment.NewLine);
                Usage();
                return ERROR;
            }

            // Version is checked before help, so '/v /h' only shows the version; neither path
            // needs administrator rights.
            if (g_showVersion)
            {
                Log.Verbose("dzleave shows version.");
                return ShowVersion() ? SUCCESS : ERROR;
            }

            if (g_showUsage)
            {
                Usage();
                return SUCCESS;
            }

            // The administrator check comes before the audit library is loaded, so a non-admin run
            // leaves no audit trail.
            if (!Validation.IsAdministrator())
            {
                Log.Warning("Not local administrator, stop dzleave.");
                Console.Error.WriteLine("You do not have local administrative privileges.{0}", Environment.NewLine);
                return ERROR;
            }

            // Declared outside the try so the finally block can dispose them, impersonation first
            // and then the privilege elevation.
            RegistryPrivilegeElevation elevation = null;
            ImpersonationContext context = null;
            try
            {
                // Loaded inside the try so the finally block unloads it on every later return or
                // exception.
                LoadAuditLib();
                // Stays null without /u, and LeaveZone then runs without an alternate user.
                SecurityIdentifier user = null;
                if (!string.IsNullOrEmpty(g_user))
                {
                    string username;
                    string userdomain;
                    try
                    {
                        ValidateUsername(g_user, out username, out userdomain);
                    }
                    catch (ArgumentException e)
                    {
                        Log.Error("Invalid username. Reason: {0}", e);
                        Console.Error.WriteLine("{0}{1}", e.Message, Environment.NewLine);
                        return ERROR;
                    }

                    // A piped password is used as is; the dialog appears only when input is not
                    // redirected at all, so an empty pipe gives an empty password instead of a
                    // prompt.
                    string password = GetRedirectedInput();
                    if (password == null)
                    {
                        Log.Verbose("User is specified, but found no password in redirected input. Prompt for password.");
                        if (!TryAskPassword(username, userdomain, out password))
                        {
                            Log.Information("User cancels the credential dialog.");
                            return ERROR;
                        }
                    }
                    else
                    {
                        Log.Verbose("User is specified, and password is found in redirected input.");
                        // Piped input has been read to its end, so the later restart prompt could
                        // not get an answer; /f or /r is therefore required, e.g. 'echo pw |
                        // dzleave /u CORP\alice /r n' passes while the same command without /r
                        // exits with 1.
                        if (!g_force && !g_restart.HasValue)
                        {
                            Log.Error("Missing restart option when password is redirected.");
                            Console.Error.WriteLine("Please specify whether a machine restart is needed.{0}", Environment.NewLine);
                            Usage();
                            return ERROR;
                        }
                    }

                    try
                    {
                        Log.Verbose("Impersonate as user: {0}, domain: {1}", username, userdomain);
                        // Elevation is taken before impersonation; the account SID is then looked
                        // up while impersonating, and a failed lookup yields null instead of
                        // throwing, so the leave goes on without an alternate user.
                        elevation = new RegistryPrivilegeElevation(RegistryPrivilegeElevation.Permission.ReadWrite);
                        context = new ImpersonationContext(username, password, userdomain);
                        user = ResolveUserSid(username, userdomain);
                    }
                    catch (Exception e)
                    {
                        // The audit trail records the user name exactly as typed after /u, not the
                        // split name and domain.
                        string msg = string.Format("Failed to impersonate as user {0}. {1}", g_user, e.Message);
                        WriteImpersonateFailureAuditTrail(msg);
                        Log.Error("Failed to impersonate. Reason: {0}", e);
                        Console.Error.WriteLine("{0}{1}", msg, Environment.NewLine);
                        return ERROR;
                    }
                }

                // LeaveZone prints and audits its own failures, so here false only becomes the
                // exit code.
                if (!LeaveZone(user))
                {
                    return ERROR;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to leave zone. Reason: {0}", e);
                Console.Error.WriteLine("{0}{1}", e.Message, Environment.NewLine);
                return ERROR;
            }
            finally
            {
                // Impersonation is undone before the privilege elevation is released, the reverse
                // of their creation order.
                if (context != null)
                {
                    context.Dispose();
                }

                if (elevation != null)
                {
                    elevation.Dispose();
                }

                // Does nothing if LeaveZone already unloaded the library before restarting.
                UnloadAuditLib();
            }

            return SUCCESS;
        }

        //
        // Show agent version by querying on-disk binary resources.
        //
        static bool ShowVersion()
        {
            // Reads the product version of dzagent.exe from the same folder as this executable;
            // only FileNotFoundException is caught, so other errors reach the unhandled-exception
            // handler because Main calls this outside a try.
            bool success = false;

            string agent = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "dzagent.exe");
            try
            {
                string v = ExtendedFileInfo.GetVersionInfo(agent).ProductVersion;

                System.Version vers;
                if (System.Version.TryParse(v, out vers))
                {
                    Console.WriteLine("{0}.{1}.{2}-{3}", vers.Major, vers.Minor, vers.Build, vers.Revision);
                }
                else
                {
                    Console.WriteLine("{0}", v);
                }

                Console.WriteLine();

                success = true;
            }
            catch (FileNotFoundException e)
            {
                Log.Error("Cannot find the agent from '{0}'. Reason: {1}",
                    agent, e);

                Console.Error.WriteLine("Cannot find the agent from '{0}'{1}",
                    agent, Environment.NewLine);
            }

            return success;
        }

        /// <summary>
        /// Guarded by the pending flag, so a second call loads nothing more.
        /// </summary>
        private static void LoadAuditLib()
        {
            if (!g_isAuditLibUnloadPending)
            {
                ClientAudit.Load();
                g_isAuditLibUnloadPending = true;
            }
        }

        private static void UnloadAuditLib()
        {
            if (g_isAuditLibUnloadPending)
            {
                ClientAudit.Unload();
                g_isAuditLibUnloadPending = false;
            }
        }

        /// <summary>
        /// Null, empty or blank means yes, which makes a bare '/r' restart; comparisons ignore
        /// case, so '/r NO' gives false and '/r maybe' throws an ArgumentException that Main
        /// reports as an invalid argument.
        /// </summary>
        private static bool ParseRestart(string arg)
        {
            bool restart;
            if (string.IsNullOrWhiteSpace(arg) ||
                arg.Equals("Y", StringComparison.OrdinalIgnoreCase) ||
                arg.Equals("Yes", StringComparison.OrdinalIgnoreCase))
            {
                restart = true;
            }
            else if (arg.Equals("N", StringComparison.OrdinalIgnoreCase) ||
                arg.Equals("No", StringComparison.OrdinalIgnoreCase))
            {
                restart = false;
            }
            else
            {
                throw new ArgumentException(string.Format("Invalid argument '{0}' for restart option", arg));
            }

            return restart;
        }

        /// <summary>
        /// Splits DOMAIN\USER at the first backslash, e.g. 'CORP\alice' gives domain 'CORP' and
        /// user 'alice'; USER@DOMAIN is kept whole as the user name with a null domain. The
        /// backslash form is tested first, so 'CORP\a@b' is split on the backslash.
        /// </summary>
        private static void ValidateUsername(string rawname, out string username, out string domain)
        {
            username = domain = null;
            if (string.IsNullOrWhiteSpace(rawname))
            {
                throw new ArgumentException("User name cannot be null or empty.");
            }

            if (rawname.Contains("\\"))
            {
                int index = rawname.IndexOf('\\');
                // Rejects a separator at the very start or end, e.g. '\alice' or 'CORP\', so
                // neither part is empty.
                if (index <= 0 || index >= rawname.Length - 1)
                {
                    throw new ArgumentException("Invalid user name.");
                }

                username = rawname.Substring(rawname.IndexOf("\\", StringComparison.Ordinal) + 1);
                domain = rawname.Substring(0, rawname.IndexOf("\\", StringComparison.Ordinal));
            }
            else if (rawname.Contains("@"))
            {
                int index = rawname.IndexOf('@');
                if (index <= 0 || index >= rawname.Length - 1)
                {
                    throw new ArgumentException("Invalid user name.");
                }

                username = rawname;
            }
            else
            {
                // A bare name such as 'alice' has no separator and is rejected here.
                throw new ArgumentException("User name should be in form USER@DOMAIN or DOMAIN\\USER.");
            }
        }

        /// <summary>
        /// Returns null only when stdin is not redirected; piped input is read completely and
        /// trimmed at both ends, so a trailing newline from echo is not part of the password.
        /// </summary>
        private static string GetRedirectedInput()
        {
            string password = null;
            if (Console.IsInputRedirected)
            {
                password = Console.In.ReadToEnd();
                password = password.Trim();
            }

            return password;
        }

        /// <summary>
        /// Returns false, with a null password, for any dialog result other than OK; Main treats
        /// that as a cancel and exits with 1.
        /// </summary>
        static bool TryAskPassword(string username, string userdomain, out string password)
        {
            bool ok = false;
            password = null;
            // A USER@DOMAIN name has a null domain and is shown as typed; a split name is put back
            // together as DOMAIN\USER.
            string qualifiedUsername = string.IsNullOrEmpty(userdomain) ? username : string.Format("{0}\\{1}", userdomain, username);

            CredentialDialog dlg = new CredentialDialog();
            dlg.UseVistaDialog = true;
            dlg.Title = string.Format("Leave zone");
            dlg.Description = string.Format("Enter password for user");
            dlg.UserName = qualifiedUsername;
            dlg.KeepUserName = true;
            if (dlg.ShowDialog(IntPtr.Zero) == System.Windows.Forms.DialogResult.OK)
            {
                password = dlg.Password;
                ok = true;
            }

            return ok;
        }

        /// <summary>
        /// Qualifies the name in the same way as TryAskPassword before the lookup; an empty result
        /// or any exception is logged and gives null, which LeaveZone treats as no alternate user.
        /// </summary>
        static SecurityIdentifier ResolveUserSid(string user, string domain)
        {
            user = string.IsNullOrEmpty(domain) ? user : string.Format("{0}\\{1}", domain, user);
            SecurityIdentifier sid = null;
            try
            {
                string sidstr = Account.LookupAccountName(null, user);
                if (!string.IsNullOrEmpty(sidstr))
                {
                    sid = new SecurityIdentifier(sidstr);
                }
            }
            catch (Exception e)
            {
                Log.Error(string.Format("Cannot lookup account sid for user {0}", user), e);
            }

            return sid;
        }

        /// <summary>
        /// Used both for impersonation failures in Main and for failed leaves in LeaveZone; msg is
        /// the text sent with the failure record.
        /// </summary>
        static void WriteImpersonateFailureAuditTrail(string msg)
        {
            WindowsIdentity ident = null;
            DirectoryObject zoneobj = null;
            try
            {
                string zonename = null;
                string zonedomain = null;
                // Tries to turn the configured zone GUID into a canonical name and domain through
                // the forest; any failure there falls back to the raw setting with domain
                // 'unknown', so the audit is still sent.
                if (!string.IsNullOrEmpty(AgentSettings.Zone))
                {
                    try
                    {
                        AdGuid zoneguid = new AdGuid(AgentSettings.Zone);
                        using (ADForest forest = ADForest.CreateInstance(g_server == null ? SystemInfo.GetDomainName() : g_server))
                        {
                            forest.Connect();
                            // The zone object outlives the using block so it is disposed in the
                            // finally block, after the forest has already been disposed.
                            zoneobj = ChangeZone.GetZoneObject(forest, zoneguid);
                            zonename = zoneobj.CanonicalName.ToString();
                            zonedomain = zoneobj.CanonicalName.Domain;
                        }
                    }
                    catch (Exception)
                    {
                        zonename = AgentSettings.Zone;
                        zonedomain = "unknown";
                    }
                }
                else
                {
                    zonename = "unknown";
                    zonedomain = "unknown";
                }

                // The failure is sent for the SID of the identity that is current when this runs.
                ident = WindowsIdentity.GetCurrent();
                ClientAudit.SendLeaveFromZoneFailure(ident.User, zonename, zonedomain, msg, false);
            }
            finally
            {
                if (ident != null)
                {
                    ident.Dispose();
                }

                if (zoneobj != null)
                {
                    zoneobj.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns true only when the zone was left and the Radius and unenroll cleanup finished;
        /// failures in agent notification or restart are only reported and do not change the
        /// result.
        /// </summary>
        static bool LeaveZone(SecurityIdentifier alternateUserSid = null)
        {
            bool success = false;

            ChangeZone zone = new ChangeZone();
            // An empty zone setting means the agent is not joined; the method then returns false
            // at once and writes no audit trail.
            zone.OldZoneGuid = !string.IsNullOrEmpty(AgentSettings.Zone) ? new AdGuid(AgentSettings.Zone) : null;
            zone.IsForceJoin = g_force;
            if (alternateUserSid != null)
            {
                zone.AlternateUser = true;
                zone.UserSid = alternateUserSid;
            }

            if (zone.OldZoneGuid == null)
            {
                Log.Error("Failed to leave zone.\nReason: Agent has not joined to any zone.");
                Console.Error.WriteLine("Failed to leave zone.\nReason: Agent has not joined to any zone.{0}", Environment.NewLine);
                return success;
            }

            // backup tenant url before removing zone since tenant url is under zone key
            string tenantUrl = AgentSettings.ConfiguredTenantUrl;
            // With /f the first attempt is already a local leave, so no validation is done and no
            // fallback question is asked.
            zone.IsLocalLeave = g_force;
            bool leftZone = false;
            bool gotoLocalLeave = false;
            bool tryLocalLeave = false;
            string error = string.Empty;
            // Runs at most twice: after a remote failure the user may answer Y, which sets
            // IsLocalLeave and repeats the attempt; a second failure takes the else branch, which
            // clears no retry flag, so the loop ends.
            do
            {
                tryLocalLeave = false;
                error = LeaveZone(zone);
                if (!string.IsNullOrEmpty(error))
                {
                    if (!zone.IsLocalLeave && !g_force)
                    {
                        Console.WriteLine(string.Format("{0}{1}", error, Environment.NewLine));
                        Console.WriteLine("You can still remove this computer from the zone but");
                        Console.WriteLine("the computer zone record will be left in the domain.");
                        Console.WriteLine("This record will continue to consume a license from your license pool.");
                        Console.WriteLine("You can use Zalmevik Access Manager to remove this record later.\n");
                        // Asks until the answer is Y or N, ignoring case; N leaves leftZone false,
                        // so the last error goes to the audit trail.
                        do
                        {
                            gotoLocalLeave = false;
                            Console.WriteLine("Do you want to local leave zone? (Y/N).");
                            string userinput = Console.ReadLine().Trim();
                            if (userinput.Equals("Y", StringComparison.OrdinalIgnoreCase))
                            {
                                zone.IsLocalLeave = true;
                                tryLocalLeave = true;
                            }
                            else if(!userinput.Equals("N", StringComparison.OrdinalIgnoreCase))
                            {
                                gotoLocalLeave = true;
                            }
                        } while (gotoLocalLeave);
                    }
                    else
                    {
                        Log.Error("Failed to leave zone. Reason: {0}", error);
                        Console.Error.WriteLine("Failed to leave zone.{1}Reason: {0}{1}", error, Environment.NewLine);
                    }
                }
                else
                {
                    leftZone = true;
                }
            } while (tryLocalLeave);

            if (leftZone)
            {
                try
                {
                    // Buffered output is flushed, then stdout is sent to a null stream so the
                    // ConfigClient calls print nothing; the finally block restores a real stdout
                    // with AutoFlush so later messages appear at once.
                    Console.Out.Flush();
                    Console.SetOut(new StreamWriter(Stream.Null));
                    ConfigClient client = null;
                    try
                    {
                        // unenroll Radius
                        client = new ConfigClient(null, null);
                        client.RemoveRadiusSettings();

                        // unenroll agent
                        if (!String.IsNullOrEmpty(tenantUrl))
                        {
                            client.Unenroll(new Uri(tenantUrl), false);
                        }
                    }
                    finally
                    {
                        // Reset the console output after command finish
                        var standardOutput = new StreamWriter(Console.OpenStandardOutput())
                        {
                            AutoFlush = true
                        };
                        Console.SetOut(standardOutput);
                    }

                    Console.WriteLine("Successfully leave zone");
                    Console.WriteLine();
                    Log.Information("Successfully leave zone");
                    success = true;
                }
                catch (Exception e)
                {
                    Log.Error("Failed to leave zone. Reason: {0}", e);
                    Console.Error.WriteLine("Failed to leave zone.{1}Reason: {0}{1}", e.Message, Environment.NewLine);
                    WriteImpersonateFailureAuditTrail(e.ToString());
                }
            }
            else
            {
                // Audits the last error from LeaveZone, including the case where the user answered
                // N to the local leave question.
                WriteImpersonateFailureAuditTrail(error);
            }

            if (success)
            {
                try
                {
                    // The agent is notified over the named pipe only when this check passes within
                    // the configured timeout; a returned error message becomes a warning, shown on
                    // the console unless /f was given.
                    if (!WindowsApi.NamedPipeDoesNotExist("DirectAuthorizeUser", AgentSettings.ConnectAgentTimeout))
                    {
                        string errmsg = Client.NotifyChangeZone(ZoneChangeType.Leave);
                        if (!string.IsNullOrEmpty(errmsg))
                        {
                            if (!g_force)
                            {
                                Console.WriteLine(errmsg);
                            }
                            Log.Warning(errmsg);
                        }
                    }
                    else
                    {
                        Log.Warning("Unable to contact the DirectAuthorize agent.");
                    }

                    // /f without /r restarts without asking, while '/f /r n' still prevents the
                    // restart.
                    if (g_force && !g_restart.HasValue)
                    {
                        Log.Verbose("Force option is specified and restart option is not, perform restart without prompt.");
                        g_restart = true;
                    }

                    bool? restart = g_restart;
                    bool consoleInputRedirected = Console.IsInputRedirected;

                    // Keep asking only when input is not redirected
                    bool askAgain;
                    // With interactive input, the question repeats until a yes or no answer; with
                    // redirected input it is asked once, and an unrecognised or missing answer
                    // means no restart. Answers are not trimmed, so ' y' is not accepted.
                    do
                    {
                        if (!restart.HasValue)
                        {
                            Console.WriteLine("You must restart your system to completely remove this service.\nEnter Yes to restart now or No if you plan to manually restart later (Y|N):");
                            String input = Console.ReadLine();
                            if (string.Equals(input, "Yes", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(input, "Y", StringComparison.OrdinalIgnoreCase))
                            {
                                restart = true;
                            }
                            else if (string.Equals(input, "No", StringComparison.OrdinalIgnoreCase) ||
                                string.Equals(input, "N", StringComparison.OrdinalIgnoreCase))
                            {
                                restart = false;
                            }
                        }

                        if (restart.HasValue && restart.Value)
                        {
                            // The audit library is released before the restart is requested, and
                            // the pending flag keeps Main's finally from unloading it again.
                            UnloadAuditLib();

                            Log.Verbose("Restart system now...");
                            Install.Restart();
                            break;
                        }

                        askAgain = !restart.HasValue && !consoleInputRedirected;
                    } while (askAgain);
                }
                catch (Exception e)
                {
                    if (!g_force)
                    {
                        Console.WriteLine("Warning: Failed to restart machine.\nReason: {0}", e.Message);
                        Console.WriteLine();
                    }

                    Log.Warning("Failed to restart machine. Reason: {0}", e);
                }
            }

            return success;
        }

        /// <summary>
        /// Returns null when the change is done, otherwise a message: permission-type exceptions
        /// name the zone, while any other exception or any non-Done result reports that the zone's
        /// domain cannot be contacted.
        /// </summary>
        static string LeaveZone(ChangeZone zone)
        {
            ChangeZoneResult result = ChangeZoneResult.Done;

            // Set on every attempt from /a; GetArgs makes sure /a never comes together with /f.
            zone.RemoveComputerOverrideAndRoleAssignment = g_assignment;
            try
            {
                // Validation runs only for a remote leave; a local leave goes straight to Run.
                if (!zone.IsLocalLeave)
                {
                    zone.Validate(false, true, null, g_server);
                }
                result = zone.Run(false, true, null, g_server);
            }
            catch (RemoveComputerRoleAssignmentException e)
            {
                // After this exception, result keeps its starting value of Done, so the method
                // returns null and the caller counts the leave as done.
                Console.Error.WriteLine(e.Message, Environment.NewLine);
            }
            catch (Exception e)
            {
                Log.Verbose("Cannot leave zone : {0}", e.Message);

                // there may be other exceptions that are not listed here.
                if (e is InsufficientPermissionException ||
                    e is AuthenticationException ||
                    e is System.UnauthorizedAccessException ||
                    e is Win32Exception)
                {
                    return SafeFormat.Format("Insufficient permission to remove computer under zone {0}.",
                        AgentSettings.ZoneCanonicalName);
                }

                result = ChangeZoneResult.Failed;
            }

            return (result == ChangeZoneResult.Done) ? null :
                SafeFormat.Format("Domain {0} cannot be contacted.", zone.OldZoneGuid.DomainName);
        }

        /// <summary>
        /// Reads options until GetOption returns Key.Done, and throws ArgumentException on the
        /// first problem, which Main turns into a usage error.
        /// </summary>
        static void GetArgs(IList<string> args)
        {
            List<Option> options = new List<Option>();
            options.Add(new Option("a", Argument.optional, KEY_ASSIGNMENTS));
            options.Add(new Option("c", Argument.optional, KEY_CONTROLLER));
            options.Add(new Option("f", Argument.none, KEY_FORCE));
            options.Add(new Option("v", Argument.none, KEY_VERSION));
            options.Add(new Option("r", Argument.optional, Key_RESTART));
            options.Add(new Option("u", Argument.optional, Key_USER));
            options.Add(new Option("h", Argument.none, KEY_HELP));

            GetOptLib optlib = new GetOptLib(args, options, true);

            int option;
            string optvalue = null;
            while ((option = optlib.GetOption(ref optvalue)) != (int)Key.Done)
            {
                switch (option)
                {
                    case (int)Key.Invalid:
                        throw new ArgumentException(string.Format("Invalid argument - '{0}'", optvalue));

                    // /a and /f exclude each other in either order: whichever of the two appears
                    // second throws.
                    case KEY_ASSIGNMENTS:
                        g_assignment = true;
                        if (g_force)
                        {
                            throw new ArgumentException("Cannot remove computer overrides and role assignments on local leave");
                        }
                        break;

                    case KEY_VERSION:
                        g_showVersion = true;
                        break;

                    case KEY_FORCE:
                        g_force = true;
                        if (g_assignment)
                        {
                            throw new ArgumentException("Cannot remove computer overrides and role assignments on local leave");
                        }
                        break;

                    case KEY_CONTROLLER:
                        // The error names the switch as typed, taken from the argument just before
                        // the current option index, e.g. '/c'.
                        if (optvalue == null)
                        {
                            throw new ArgumentException(string.Format("Missing domain controller for option '{0}'", args[optlib.Optind - 1]));
                        }
                        // A second /c is rejected only when the first one gave a non-empty value.
                        if (!string.IsNullOrEmpty(g_server))
                        {
                            throw new ArgumentException("Duplicated domain controller option");
                        }
                        g_server = optvalue.Trim();
                        break;

                    case Key_RESTART:
                        if (g_restart.HasValue)
                        {
                            throw new ArgumentException("Duplicated restart option");
                        }
                        // The value is optional for /r; null is passed on unchanged so that
                        // ParseRestart reads it as yes.
                        g_restart = ParseRestart(optvalue != null ? optvalue.Trim() : optvalue);
                        break;

                    case Key_USER:
                        if (optvalue == null)
                        {
                            throw new ArgumentException(string.Format("Missing user name for option '{0}'", args[optlib.Optind - 1]));
                        }
                        if (!string.IsNullOrEmpty(g_user))
                        {
                            throw new ArgumentException("Duplicated user option");
                        }
                        g_user = optvalue.Trim();
                        break;

                    case KEY_HELP:
                        g_showUsage = true;
                        break;

                    case KEY_UNKNOWN:
                        throw new ArgumentException(string.Format("Unrecognized option '{0}'", optvalue));
                }
            }
        }

        /// <summary>
        /// Describes the switches defined in GetArgs and the restart default from ParseRestart, and
        /// must be kept in step with both.
        /// </summary>
        static void Usage()
        {
            Console.WriteLine("Usage: dzleave [/c <domain controller>] [/u <username>] [/a|/f] [/r [y|n|yes|no]] [/v] [/h]");
            Console.WriteLine("");
            Console.WriteLine("/a      Remove the machine level overrides and role assignments.");
            Console.WriteLine("/c      Specify a preferred domain controller to connect to.");
            Console.WriteLine("/u      Specify the username to leave zone using custom credentials.");
            Console.WriteLine("        The username should be in form USER@DOMAIN or DOMAIN\\USER.");
            Console.WriteLine("        The credentials are for remote access only.");
            Console.WriteLine("        For the password, you can specify by redirected input. Otherwise,");
            Console.WriteLine("        this tool will prompt user for password.");
            Console.WriteLine("/f      Suppress any warning and questions.");
            Console.WriteLine("/r      Whether to restart machine, if required, after leaving zone without");
            Console.WriteLine("        prompt. If no restart is needed, this option is ignored.");
            Console.WriteLine("        If no argument is provided, e.g. '/r', the default is to restart");
            Console.WriteLine("        (i.e. '/r yes').");
            Console.WriteLine("/v      Show the agent version.");
            Console.WriteLine("/h      Show usage.");
            Console.WriteLine();
        }

        // for log unhandled exceptions rather than let the tool crash silently
        static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Only logs and prints the exception; a handler on this event does not keep the
            // process from ending.
            if (e.ExceptionObject == null)
            {
                Log.Error("Caught unhandled null exception");
                Console.Error.WriteLine("Caught unhandled null exception");
            }
            else
            {
                Log.Error("Caught unhandled exception: {0}", e.ExceptionObject);
                Console.Error.WriteLine("Caught unhandled exception: {0}", e.ExceptionObject);
            }
        }
    }
}
