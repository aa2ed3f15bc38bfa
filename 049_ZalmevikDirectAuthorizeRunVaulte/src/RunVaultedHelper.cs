/*
 * Validates the command line of a tool that runs an application under an alternate account, then
 * launches that application. Run checks that the computer is in a domain and handles empty or help
 * arguments. It then reads an optional /account: value, resolves the application path, its
 * arguments and the working directory, and appends /separate to any explorer.exe launch. The
 * IsConsole flag given to the constructor decides whether the launch goes through a
 * RunVaultedContext or a RunApplicationDialog. It also decides whether usage and error text is
 * written to the console or shown in message boxes.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using CommandLine = Zalmevik.DirectAuthorize.Common.CommandLine;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.RunVaulted.Common
{
    /// <summary>
    /// This class represents the run vaulted functionality
    /// </summary>
    public class RunVaultedHelper
    {
        #region Properties

        /// <summary>
        /// Gets or sets the command line args.
        /// </summary>
        /// <value>
        /// The command line args.
        /// </value>
        private string[] CommandLineArgs { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="RunVaultedHelper"/> is console.
        /// </summary>
        /// <value>
        ///   <c>true</c> if console; otherwise, <c>false</c>.
        /// </value>
        private bool IsConsole { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RunVaultedHelper"/> class.
        /// </summary>
        /// <param name="commandLineArgs">The command line args.</param>
        /// <param name="isConsole">if set to <c>true</c> [is console].</param>
        public RunVaultedHelper(string[] commandLineArgs, bool isConsole)
        {
            // Both values are stored once and only read afterwards; every output helper branches
            // on IsConsole.
            CommandLineArgs = commandLineArgs;
            IsConsole = isConsole;
        }

        #endregion

        #region Constants

        /// <summary>
        /// SystemRoot plus explorer.exe forms the shell path that Run compares against, and
        /// /separate is the option it adds to that shell's arguments.
        /// </summary>
        private const string SEPARATE_OPTION = "/separate";
        private const string EXPLORER_EXE = "explorer.exe";
        private const string SYSTEM_ROOT = "SystemRoot";

        #endregion

        #region Methods

        /// <summary>
        /// Runs the helper.
        /// </summary>
        public void Run()
        {
            // The domain check runs before any argument handling, so even a help request fails on
            // a computer outside a domain.
            if (!NetManagement.IsDomainComputer())
            {
                Log.Error("Computer is not joined to domain");
                ShowError(Properties.Resources.ErrorComputerIsNotJoinedDomain);
                return;
            }

            if (CommandLineArgs == null || CommandLineArgs.Length == 0)
            {
                Log.Error("No RunAsAlternate arguments supplied");
                ShowUsage();
                return;
            }

            // "/?" must match exactly, while "/h" and "/help" are lowercased first, so "/HELP"
            // also shows usage.
            if (CommandLineArgs[0] == "/?" || CommandLineArgs[0].ToLower() == "/h" || CommandLineArgs[0].ToLower() == "/help")
            {
                //Display usage details.
                Log.Verbose("Showing help details");
                ShowUsage();
                return;
            }

            Arguments arguments = new Arguments(CommandLineArgs);

            // The indexer's null for a missing account is turned into an empty string, so the
            // Split and IsNullOrEmpty calls below never see null.
            var accountArg = arguments["account"] == null ? string.Empty : arguments["account"];
            // An empty account together with a bare "/account:" argument means the name was typed
            // after a space. For example, "/account: me@dom app.exe" splits into "/account:" and
            // "me@dom".
            if (string.IsNullOrEmpty(accountArg) && CommandLineArgs.Any(o => o.Equals(string.Format($"/account:"), StringComparison.OrdinalIgnoreCase)))
            {
                Console.WriteLine($"Remove space after /account:");
                ShowUsage();
                return;
            }

            var applicationArgs = string.Empty;
            // Starts as the process's current directory and may be replaced by the path resolution
            // below.
            var currentDircetory = Environment.CurrentDirectory;
            string applicationPath;
            try
            {
                // Splitting "a@d,b@d" on commas gives two parts, so a list of accounts, or one
                // holding a space, is rejected.
                if (accountArg.Split(',').Count() > 1 || accountArg.Split(' ').Count() > 1)
                {
                    Console.WriteLine($"Kindly specify one account only");
                    ShowUsage();
                    return;
                }

                // argumentIndex is the 1-based position of the application: 1 with no account and
                // 2 once an account argument comes first.
                var argumentIndex = 1;
                if (!string.IsNullOrEmpty(accountArg))
                {
                    // This requires the account to come from an argument written exactly as
                    // "/account:value", ignoring case. The indexing below assumes that argument
                    // takes the first slot.
                    if (!CommandLineArgs.Any(o => o.Equals(string.Format($"/account:{accountArg}"), StringComparison.OrdinalIgnoreCase)))
                    {
                        Log.Error($"account must be specified in the beginning");
                        ShowUsage();
                        return;
                    }

                    // Here argumentIndex is still 1, so a length of 1 means only the account
                    // argument was given.
                    if (CommandLineArgs.Length == argumentIndex)
                    {
                        Log.Error($"application name is missing");
                        ShowUsage();
                        return;
                    }

                    argumentIndex++;
                }

                // For "/account:me@dom notepad.exe a.txt", argumentIndex is 2, so the application
                // is element 1, "notepad.exe".
                string applicationStr = CommandLineArgs[argumentIndex - 1];
                // Raw arguments are fetched only when something follows the application; otherwise
                // applicationArgs stays empty.
                if (CommandLineArgs.Length > argumentIndex)
                {
                    applicationArgs = CommandLine.ExtractRawArguments(argumentIndex + 1);
                }

                // applicationPath is assigned through out, while the arguments and the working
                // directory may be rewritten through ref.
                CommandLine.ExtractFullPathApplicationAndArguments(applicationStr, out applicationPath, ref applicationArgs, ref currentDircetory);
            }
            catch (Exception e)
            {
                // Any exception from splitting or path resolution ends Run after logging and
                // showing the message; nothing is launched.
                Log.Error("Failed to extract the application and arguments. {0}", e.Message);
                ShowError(SafeFormat.Format(Properties.Resources.ErrorExtractApplicationAndArguments, e.Message));
                return;
            }

            //If it's the shell then make sure there's the separate option
            string explorerPath = System.IO.Path.Combine(Environment.GetEnvironmentVariable(SYSTEM_ROOT), EXPLORER_EXE);
            // The resolved path is compared with %SystemRoot%\explorer.exe, ignoring case.
            if (applicationPath.Equals(explorerPath, StringComparison.OrdinalIgnoreCase))
            {
                // The search is a case-insensitive substring match anywhere in the arguments, so
                // an existing "/SEPARATE" counts.
                bool separateFound = !string.IsNullOrEmpty(applicationArgs) && !(applicationArgs.IndexOf(SEPARATE_OPTION, StringComparison.OrdinalIgnoreCase) < 0);
                if (!separateFound)
                {
                    // For example, arguments "C:\" become "C:\ /separate", and empty arguments
                    // become just "/separate".
                    applicationArgs = string.IsNullOrEmpty(applicationArgs) ? SEPARATE_OPTION : SafeFormat.Format("{0} {1}", applicationArgs, SEPARATE_OPTION);
                }
            }

            if (IsConsole)
            {
                // Only the console path passes the account value on; the dialog is built without
                // it.
                RunVaultedContext context = new RunVaultedContext(applicationPath, applicationArgs, currentDircetory, accountArg);
                // Application.Run blocks until the context ends its message loop.
                Application.Run(context);
            }
            else
            {
                // The using block disposes the dialog once Application.Run returns after the form
                // closes.
                using (RunApplicationDialog runAppDialog = new RunApplicationDialog(applicationPath, applicationArgs, currentDircetory))
                {
                    Application.Run(runAppDialog);
                }
            }
        }

        /// <summary>
        /// Shows the usage.
        /// </summary>
        private void ShowUsage()
        {
            if (IsConsole)
            {
                // Standard console output
                Console.Out.WriteLine(GetHelpText());
            }
            else
            {
                // In windowed mode, usage is shown as an information box instead of console text.
                MessageBox.ShowInformation(GetHelpText());
            }
        }

        /// <summary>
        /// Gets the help text.
        /// </summary>
        /// <returns></returns>
        private string GetHelpText()
        {
            StringBuilder helpStr = new StringBuilder();

            // AppendFormat is called with no format arguments, so each string must contain no
            // brace characters or it would be read as a format item.
            helpStr.AppendFormat("Zalmevik RunAsAlternate Tool Parameters and Usage:\n");
            helpStr.AppendFormat("Usage: RunAsAlternate.exe [/account:accountname] application [argument]\n");
            helpStr.AppendFormat("Description: RunAsAlternate.exe is a tool that allows a user to run a particular application using the alternate account set in Zalmevik’s Privileged Access Service. Alternate accounts are typically a privileged or administrator account in Active Directory that’s associated with an owner account. To run an application using the alternate account, this system must be able to connect to one of the Zalmevik Cloud Connectors on its IWA service port.\n");
            helpStr.AppendFormat("Parameters:\n");
            helpStr.AppendFormat("   application    Specify the application to be run using the alternate account.\n");
            helpStr.AppendFormat("   [argument]     Specify optional application argument.\n");
            helpStr.AppendFormat("\n");
            helpStr.AppendFormat("   options:\n");
            helpStr.AppendFormat("   /account       Specify the alternate account to be used to run the application.\n");
            helpStr.AppendFormat("   /h             Display this help information.\n");
            helpStr.AppendFormat("Examples:\n");
            helpStr.AppendFormat("RunAsAlternate.exe /h\n");
            helpStr.AppendFormat("RunAsAlternate.exe c:\\windows\\system32\\services.msc\n");
            helpStr.AppendFormat("runasalternate /account:myaccount@domain c:\\windows\\system32\\services.msc\n");
            // The last line has no trailing newline, so the text ends without a blank line.
            helpStr.AppendFormat("runasalternate /account:myaccount@domain mmc.exe c:\\windows\\system32\\services.msc");

            return helpStr.ToString();
        }

        /// <summary>
        /// Shows the error.
        /// </summary>
        /// <param name="error">The error.</param>
        private void ShowError(string error)
        {
            if (IsConsole)
            {
                // Console errors are logged and then written to standard error, which is kept
                // separate from the usage text on standard output.
                Log.Error("Error occurred in RunAsAlternate: {0}", error);
                // Standard console error output
                Console.Error.WriteLine(error);
            }
            else
            {
                // The windowed branch only shows the message box and logs nothing here; Run has
                // already logged each error before calling this.
                MessageBox.ShowError(error);
            }
        }

        #endregion
    }
}
