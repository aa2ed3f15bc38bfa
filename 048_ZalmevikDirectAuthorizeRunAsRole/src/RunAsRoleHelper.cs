using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.RunAsRole.Common.Properties;

namespace Zalmevik.DirectAuthorize.RunAsRole.Common
{
    /// <summary>
    /// Helper which uses a dialog to prompt for elevation
    /// </summary>
    public class RunAsRoleHelper
    {
        private const char ROLE_NAME_SEPARATOR = ',';
        private const int VISTA_MAJOR_VERSION = 6;  // Windows Vista major version, see more at https://msdn.microsoft.com/en-us/library/windows/desktop/ms724832.aspx
        private const string SEPARATE_OPTION = "/separate";
        private const string EXPLORER_EXE = "explorer.exe";
        private const string CONTROL_EXE = "control.exe";
        private const string SYSTEM_ROOT = "SystemRoot";
        
        internal const int EXIT_SUCCESS = 0;
        internal const int EXIT_ERROR = -1;

        private const int ERROR_BAD_NETPATH = 53;

        #region Properties

        private string[] CommandLineArgs { get; set; }

        private bool FromConsoleApp { get; set; }

        #endregion

        #region Constructor

        public RunAsRoleHelper(string[] commandLineArgs, bool fromConsoleApp)
        {
            CommandLineArgs = commandLineArgs;
            FromConsoleApp = fromConsoleApp;
        }

        #endregion

        #region Public Method

        public int Run()
        {
            if (!NetManagement.IsDomainComputer())
            {
                Log.Error("Computer is not joined to domain");
                ShowError(Resources.ErrorComputerIsNotJoinedDomain);
                return EXIT_ERROR;
            }

            if (CommandLineArgs == null || CommandLineArgs.Length == 0)
            {
                Log.Error("No RunAsRole arguments supplied");
                ShowUsage();
                return EXIT_ERROR;
            }

            Arguments arguments = new Arguments(CommandLineArgs);

            string roleArgument = arguments["role"];
            string localRoleArgument = arguments["localrole"];
            string networkRoleArgument = arguments["networkrole"];
            string useEnv = arguments["env"];
            string with = arguments["wait"];
            string useNetDrives = arguments["netdrives"];
            string simplified = arguments["simplified"];
            string removeTimestamp = arguments["removetimestamp"];
            string dash_h = arguments["h"];

            // when usage is called we normally need to check if there's more arguments than the usage allow(usually single arg supported)        
            // to prevent confusion this should quit and show usage and exit with error code so we don't proceed with the tool flow
            // this also means adding "runasrole.exe /h" without any arguments is still supported(doesn't throw usage), although its not documented
            if (FromConsoleApp && !string.IsNullOrEmpty(dash_h) && CommandLineArgs.Count() > 1)
            {
                ShowUsage();
                return EXIT_ERROR;
            }

            // show usage and exit
            if (FromConsoleApp && !string.IsNullOrEmpty(dash_h))
            {
                ShowUsage();
                return EXIT_SUCCESS;
            }

            // /removetimestamp must be the only argument. It clears the grace-period cache and
            // exits without launching anything.
            if (FromConsoleApp && !string.IsNullOrEmpty(removeTimestamp) && CommandLineArgs.Count() > 1)
            {
                ShowUsage();
                return EXIT_ERROR;
            }
            
            if (FromConsoleApp && !string.IsNullOrEmpty(removeTimestamp))
            {
                Client.ClearRunAsRoleGracePeriodCache(true, true);
                return EXIT_SUCCESS;
            }

            if (FromConsoleApp && string.IsNullOrEmpty(roleArgument) && string.IsNullOrEmpty(localRoleArgument) && string.IsNullOrEmpty(networkRoleArgument))
            {
                ShowUsage();
                return EXIT_ERROR;
            }

            // argsCount starts at 1 for the application slot and gains 1 per option confirmed
            // below, so CommandLineArgs[argsCount - 1] is the application and the raw arguments
            // start at the next index.
            int argsCount = 1;

            #region check combination of arguments

            // For compatibility, /role is allowed to be used with /localrole and /networkrole together.
            // However, for better understanding, this is not documented.
            if (!string.IsNullOrEmpty(roleArgument))
            {
                if (!string.IsNullOrEmpty(localRoleArgument) || !string.IsNullOrEmpty(networkRoleArgument))
                {
                    ShowUsage();
                    return EXIT_ERROR;
                }
            }

            // For better understanding, at most one role argument is allowed with /role or /localrole.
            if (GetRoleArguments(roleArgument).Count > 1 || GetRoleArguments(localRoleArgument).Count > 1)
            {
                ShowUsage();
                return EXIT_ERROR;
            }

            #endregion

            // When RunAsRole is used in windows helper, /WAIT should not be supported.
            if (!string.IsNullOrEmpty(with) && !FromConsoleApp)
            {
                ShowUsage();
                return EXIT_ERROR;
            }

            int actualArgsCount = 0;

            if (!string.IsNullOrEmpty(useEnv))
            {
                actualArgsCount++;
            }

            if (!string.IsNullOrEmpty(with))
            {
                actualArgsCount++;
            }

            if (!string.IsNullOrEmpty(useNetDrives))
            {
                actualArgsCount++;
            }

            if (!string.IsNullOrEmpty(simplified))
            {
                actualArgsCount++;
            }

            if (!string.IsNullOrEmpty(roleArgument))
            {
                actualArgsCount++;
            }

            if (!string.IsNullOrEmpty(localRoleArgument))
            {
                actualArgsCount++;
            }

            if (!string.IsNullOrEmpty(networkRoleArgument))
            {
                actualArgsCount++;
            }

            // Only the first actualArgsCount entries may hold options: one slot per option that
            // was given. Every option below must appear among them, so "/wait /role:r1/z1 app.exe"
            // passes while "/role:r1/z1 app.exe /wait" fails because /wait falls outside Take(2).
            IEnumerable<string> subArgs = CommandLineArgs.Take(actualArgsCount);

            if (!string.IsNullOrEmpty(roleArgument))
            {
                if (!subArgs.Any(o => o.Equals(string.Format("/role:{0}", roleArgument), StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Error("Role must be specified in the beginning");
                    ShowUsage();
                    return EXIT_ERROR;
                }
                argsCount++;
            }

            if (!string.IsNullOrEmpty(localRoleArgument))
            {
                if (!subArgs.Any(o => o.Equals(string.Format("/localrole:{0}", localRoleArgument), StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Error("LocalRole must be specified in the beginning");
                    ShowUsage();
                    return EXIT_ERROR;
                }
                argsCount++;
            }

            if (!string.IsNullOrEmpty(networkRoleArgument))
            {
                if (!subArgs.Any(o => o.Equals(string.Format("/networkrole:{0}", networkRoleArgument), StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Error("NetworkRole must be specified in the beginning");
                    ShowUsage();
                    return EXIT_ERROR;
                }
                argsCount++;
            }

            if (!string.IsNullOrEmpty(useEnv))
            {
                if (!subArgs.Any(o => o.Equals("/env", StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Error("/env must be specified in the beginning");
                    ShowUsage();
                    return EXIT_ERROR;
                }
                argsCount++;
            }

            if (!string.IsNullOrEmpty(useNetDrives))
            {
                if (!subArgs.Any(o => o.Equals("/netdrives", StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Error("/netdrives must be specified in the beginning");
                    ShowUsage();
                    return EXIT_ERROR;
                }
                argsCount++;
            }

            if (!string.IsNullOrEmpty(simplified))
            {
                if (!subArgs.Any(o => o.Equals("/simplified", StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Error("/simplified must be specified in the beginning");
                    ShowUsage();
                    return EXIT_ERROR;
                }
                argsCount++;
            }

            if (!string.IsNullOrEmpty(with))
            {
                if (!subArgs.Any(o => o.Equals("/wait", StringComparison.OrdinalIgnoreCase)))
                {
                    Log.Error("/wait must be specified in the beginning");
                    ShowUsage();
                    return EXIT_ERROR;
                }
                argsCount++;
            }

            // No application provided
            if (CommandLineArgs.Length < argsCount)
            {
                Log.Error("No application name supplied");
                ShowUsage();
                return EXIT_ERROR;
            }

            // Note that argument shouldn't be trimmed, otherwise space on both sides will be missing,
            // like trailing space in a directory argument
            string arguments1 = string.Empty;
            if (CommandLineArgs.Length > argsCount)
            {
                // ExtractRawArguments takes argsCount + 1 while the array index is argsCount - 1,
                // so the two counting schemes are offset by two (for example, the program name
                // counts here). Keep them in step if the option counting changes.
                arguments1 = CommandLine.ExtractRawArguments(argsCount + 1);
                Log.Verbose("Raw arguments: {0}", arguments1);
            }
            else
                Log.Verbose("No arguments for the application.");

            string fullPathApplication;
            string fullPathArgument = arguments1; // we don't want to mess with the cmd.exe one
            string currentDirectory = Environment.CurrentDirectory;

            string fullPathExplorer = Path.Combine(Environment.GetEnvironmentVariable(SYSTEM_ROOT), EXPLORER_EXE);
            bool isExplorer;
            bool useCurrentToken;

            try
            {
                // This may change the application path, the arguments and the start directory. Any
                // failure (for example, the application cannot be found) ends the run with
                // EXIT_ERROR, not an exception.
                CommandLine.ExtractFullPathApplicationAndArguments(CommandLineArgs[argsCount - 1], out fullPathApplication, ref fullPathArgument, ref currentDirectory);
            }
            catch (Exception e)
            {
                ShowError(SafeFormat.Format("Error: {0}", e.Message));
                return EXIT_ERROR;
            }

            // On Win XP, explorer.exe and control.exe don't support RunAs, 
            // so show the error message and deny the command.
            if (Environment.OSVersion.Version.Major < VISTA_MAJOR_VERSION)
            {
                string controlPath = Path.Combine(Environment.SystemDirectory, CONTROL_EXE);
                if (fullPathApplication.Equals(controlPath, StringComparison.OrdinalIgnoreCase))
                {
                    ShowError(SafeFormat.Format(Resources.ErrorCommandNotSupported, fullPathApplication));
                    return EXIT_ERROR;
                }

                if (fullPathApplication.Equals(fullPathExplorer, StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(fullPathArgument))
                    {
                        ShowError(Resources.ErrorNotSupported);
                        return EXIT_ERROR;
                    }
                }
            }

            // For explorer.exe: add "/separate" to make sure the explorer process is independend from the current logon user's.
            isExplorer = !string.IsNullOrEmpty(fullPathArgument) && (fullPathArgument.IndexOf(SEPARATE_OPTION, StringComparison.InvariantCultureIgnoreCase) >= 0);
            if (fullPathApplication.Equals(fullPathExplorer, StringComparison.OrdinalIgnoreCase) && !isExplorer)
            {
                // An empty argument string becomes "/separate", while "C:\" becomes "C:\
                // /separate".
                fullPathArgument = string.IsNullOrEmpty(fullPathArgument) ? SEPARATE_OPTION : SafeFormat.Format("{0} {1}", fullPathArgument, SEPARATE_OPTION);
                isExplorer = true;
            }

            // On Vista and later, explorer.exe with /separate is started with a new token. This is
            // also why /env is refused for it below.
            useCurrentToken = true; // only apply to windows; default to true(explorer.exe is false in this case)
            if (Environment.OSVersion.Version.Major >= VISTA_MAJOR_VERSION && (fullPathApplication.Equals(fullPathExplorer, StringComparison.OrdinalIgnoreCase) && isExplorer))
            {
                useCurrentToken = false;
                // use_env is not supported with explorer.exe: because by default, explorer.exe token is not elevated (inherits from DirectAuthorize.exe, which is not an elevated process)
                // use_env will remove the /SEPARATE option. So explorer.exe will use the same token with the parent;
                // but the expectation of use_env is to make sure the token that is used for the application is the same with the Run As application.
                // Run As explorer will use the Run As token to start a new explorer process, which is impossible with use_env.
                if (!string.IsNullOrEmpty(useEnv))
                {
                    ShowError(Resources.ErrorNotSupportedWithEnv);
                    return EXIT_ERROR;
                }
            }

            // The raw arguments are kept untrimmed until here so that the explorer and XP checks
            // see them as typed. Only surrounding whitespace is removed before launch.
            fullPathArgument = string.IsNullOrEmpty(fullPathArgument) ? fullPathArgument : fullPathArgument.Trim();

            // The model is disposed after the message loop ends, so both contexts must finish with
            // it inside Application.Run.
            using (var model = new RunApplicationModel(fullPathApplication, fullPathArgument, currentDirectory, !string.IsNullOrEmpty(useEnv), useCurrentToken, !string.IsNullOrEmpty(useNetDrives)))
            {
                if (FromConsoleApp)
                {
                    // Calling run as role from CMD command or 3rd party tools.
                    // Roles are required to be specified in the beginning.
                    // Since this is used with other tools, such as IntegrationClient.exe, we want to get appropriate errors.
                    var networkRoleArguments = GetRoleArguments(networkRoleArgument);

                    RunAsRoleContext context = new RunAsRoleContext(model, roleArgument, localRoleArgument, networkRoleArguments, !string.IsNullOrEmpty(with));
                    Application.Run(context);
                    // The console path returns the code set by the context. With /wait this is the
                    // child process's exit code.
                    return context.ErrCode;
                }
                else
                {
                    Application.Run(new RunApplicationDialog(model, !string.IsNullOrEmpty(simplified)));
                    // The dialog path reports only success or failure.
                    return model.CriticalError ? EXIT_ERROR : EXIT_SUCCESS;
                }
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Splits a comma list into role arguments. A new role starts only at an item holding a
        /// slash that comes before any '='. Other items are appended to the current role with the
        /// comma restored, so "a/z1,b,c/z2" gives "a/z1,b" and "c/z2". Null or empty input gives an
        /// empty list.
        /// </summary>
        internal static List<string> GetRoleArguments(string roleArgument)
        {
            List<string> roleArguments = new List<string>();
            if (!string.IsNullOrEmpty(roleArgument))
            {
                string[] tmp = roleArgument.Split(ROLE_NAME_SEPARATOR);
                string s = string.Empty;

                foreach (string item in tmp)
                {
                    int slashIndex = item.IndexOf('/');
                    int equalIndex = item.IndexOf('=');

                    if ((slashIndex != -1 && equalIndex != -1 && slashIndex < equalIndex) || (slashIndex != -1 && equalIndex == -1))
                    {
                        // Leading and trailing commas and spaces are removed, and empty pieces
                        // such as those from ",," are dropped.
                        s = s.Trim(ROLE_NAME_SEPARATOR).Trim();

                        if (!string.IsNullOrEmpty(s))
                        {
                            roleArguments.Add(s);
                        }

                        s = item;
                    }
                    // If there's no slash before equal sign or there's no slash at all,
                    // we consider this item as partial of role argument, so merge it with the next item.
                    else if (!string.IsNullOrEmpty(s))
                    {
                        s = string.Format("{0}{1}{2}", s, ROLE_NAME_SEPARATOR, item);
                    }
                    else
                    {
                        s = item;
                    }
                }

                s = s.Trim(ROLE_NAME_SEPARATOR).Trim();

                if (!string.IsNullOrEmpty(s))
                {
                    roleArguments.Add(s);
                }
            }

            return roleArguments;
        }

        private void ShowWarning(string warn)
        {
            if (FromConsoleApp)
            {
                Log.Error("Warning in RunAsRole: {0}", warn);
                Console.Error.WriteLine(warn);
            }
            else
            {
                MessageBox.ShowWarning(warn);
            }
        }

        private void ShowError(string error)
        {
            if (FromConsoleApp)
            {
                Log.Error("Error occurred in RunAsRole: {0}", error);
                Console.Error.WriteLine(error);
            }
            else
            {
                MessageBox.ShowError(error);
            }
        }

        private void ShowUsage()
        {
            if (FromConsoleApp)
            {
                Console.Out.WriteLine(@"Usage: runasrole /option:role [/env] [/wait] [/netdrives] application [argument]
       runasrole /removetimestamp

       runasrole /h

   application    Specify the application name.
   argument       Specify optional application argument.

   options:
   /role          Specify the role to be used as both a local role and a network role, if applicable.
   /localrole     Specify the role to be used as local role.
   /networkrole   Specify the role to be used as network role. Separate multiple roles by comma.

   role           Specify the role in rolename/zonename or rolename/zone DN format.

   /env           Use the current environment variables instead of the ""Run As"" user's environment variables.
   /wait          Wait till the application ends.

   /netdrives     Map network drives.

   /removetimestamp
                  Remove the grace period on Windows authentication and MFA for the current user session.

   /h             Display usage.
Examples:
runasrole /role:role1/zone1 mmc.exe c:\windows\system32\compmgmt.msc
runasrole /localrole:role1/zone1 mmc.exe c:\windows\system32\services.msc
runasrole /localrole:role1/zone1 /networkrole:role2/zone1 mmc.exe compmgmt.msc
runasrole /networkrole:role2/zone1,role3/zone1 mmc.exe c:\windows\system32\dsa.msc
runasrole /wait /netdrives /role:role1/zone1 mmc.exe c:\windows\system32\compmgmt.msc
runasrole /removetimestamp");
            }
            else
            {
                using (UsageDialog usage = new UsageDialog())
                {
                    usage.ShowDialog();
                }
            }
        }

        #endregion
    }
}
