/*
 * Runs a target application under a role for console callers, inside a message loop kept alive by
 * a hidden form. The constructor posts DoAction to a WindowsFormsSynchronizationContext, so the
 * work runs once Application.Run starts pumping messages; afterwards the hidden form is closed and
 * the loop ends. DoAction asks the agent client for the local and network role references, stops
 * with an error if any role name matches several roles, and then requests elevation through
 * RunApplication, which prompts for credentials or a justification when the agent demands one and
 * retries. In wait mode it keeps the child's process handle so console control events can kill the
 * child, and ErrCode carries the child's exit code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using Zalmevik.DirectAuthorize.RunAsRole.Common.Properties;

namespace Zalmevik.DirectAuthorize.RunAsRole.Common
{
    public class RunAsRoleContext : ApplicationContext
    {
        /// <summary>
        /// The values match the Windows console control event codes that SetConsoleCtrlHandler
        /// delivers to the handler.
        /// </summary>
        public enum CtrlTypes
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        };

        /// <summary>
        /// This is the exit code given to the child process when OnConsoleCtrlCheck kills it.
        /// </summary>
        private const int TERMINATED_EXIT_CODE = 1;   // Arbitrary selected

        private readonly string m_roleArgument;
        private readonly string m_localRoleArgument;
        /// <summary>
        /// The constructor replaces null with an empty list, so this list is never null.
        /// </summary>
        private readonly List<string> m_networkRoleArguments;
        private readonly bool m_waitForExit;
        private readonly WindowsFormsSynchronizationContext m_context;
        /// <summary>
        /// This stays zero unless wait mode stored a child handle. OnConsoleCtrlCheck terminates
        /// only when it is nonzero, so without /wait a console event never kills the child.
        /// </summary>
        private IntPtr m_applicationHandle = IntPtr.Zero;
        /// <summary>
        /// The delegate is kept in a field so the garbage collector cannot reclaim it while native
        /// code still holds the callback passed to SetConsoleCtrlHandler.
        /// </summary>
        private HandlerRoutine m_ctrlHandler;

        public RunApplicationModel Model { get; private set; }

        /// <summary>
        /// The caller reads this after Application.Run returns. It is EXIT_ERROR on failure,
        /// EXIT_SUCCESS without wait, and the child's exit code with wait.
        /// </summary>
        public int ErrCode { get; private set; }

        // parent window is used as the owner of all possible messagebox and dialog windows
        // we need this parent to make sure it stays on top of other windows, as RunAsRole is in a different desktop from active desktop
        // otherwise, when the RunAsRole app becomes an orphan window when the parent process is exited, it will be behind the active window
        readonly Form m_parent = new Form();

        /// <summary>
        /// Returning true reports the control event as handled to Windows.
        /// </summary>
        public delegate bool HandlerRoutine(CtrlTypes CtrlType);

        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool TerminateProcess(IntPtr hProcess, uint uExitCode);

        [DllImport("Kernel32")]
        public static extern bool SetConsoleCtrlHandler(HandlerRoutine Handler, bool Add);

        public RunAsRoleContext(RunApplicationModel model, string roleArgument, string localRoleArgument, List<string> networkRoleArguments, bool waitForExit)
        {
            Model = model;
            m_roleArgument = roleArgument;
            m_localRoleArgument = localRoleArgument;
            m_networkRoleArguments = networkRoleArguments ?? Enumerable.Empty<string>().ToList();
            m_waitForExit = waitForExit;

            m_context = new WindowsFormsSynchronizationContext();

            // Posting rather than calling directly makes DoAction run inside the message loop,
            // where the credential and justification dialogs it may open can be pumped. ExitThread
            // afterwards ends the loop so Application.Run returns.
            m_context.Post((state) =>
            {
                DoAction();
                m_parent.Close();
                m_parent.Dispose();
                this.ExitThread();
            }, null);

            // Create a dummy application context form so we can attach form creation to its message loop (required for some mfa-only authentications such as oath)
            m_parent.Show();
            m_parent.StartPosition = FormStartPosition.CenterScreen;
            m_parent.Opacity = 0;   // Invisible even when showing
            m_parent.Visible = false;   // Invisible when not showing
        }

        private void DoAction()
        {
            RoleReference localRoleReference;
            try
            {
                #region Make sure exit if the helper exits and the running application is terminated

                // The handler is installed before elevation so that a Ctrl+C during the later wait
                // reaches OnConsoleCtrlCheck.
                m_ctrlHandler = new HandlerRoutine(OnConsoleCtrlCheck);
                SetConsoleCtrlHandler(m_ctrlHandler, true);

                #endregion

                List<RoleReference> localRefs = null;
                List<RoleReference> networkRefs = null;
                bool useCurrentToken;
                // This fills both reference lists and the useCurrentToken flag. The flag is later
                // passed to RunApplication and on to the credential dialog.
                Client.GetRolesForApplicationEx(Model.Application, Model.ApplicationArguments, m_roleArgument, m_localRoleArgument, m_networkRoleArguments,
                                              Desktop.GetCurrentDesktopName(), out localRefs, out networkRefs, out useCurrentToken);

                bool isSpecified = false;
                localRoleReference = null;

                // Exactly one local reference is used. Two or more mean the name is ambiguous, so
                // they are printed and flagged. Null or zero leaves localRoleReference null.
                if (localRefs != null)
                {
                    if (localRefs.Count == 1)
                    {
                        localRoleReference = localRefs[0];
                    }
                    else if (localRefs.Count > 1)
                    {
                        ListRoles(localRefs, true);
                        isSpecified = true;
                    }
                }

                // Ambiguity is checked only when there are at least two network references. The
                // names checked are the /role value when given, otherwise the /networkrole list.
                if (networkRefs != null && networkRefs.Count > 1)
                {
                    List<string> roleArguments = string.IsNullOrEmpty(m_roleArgument) ? m_networkRoleArguments : new List<string>() { m_roleArgument };
                    if (ListNetworkRoles(networkRefs, roleArguments))
                    {
                        isSpecified = true;
                    }
                }

                // Every ambiguous local or network listing is printed first, then one hint
                // follows, and the run stops before anything is elevated.
                if (isSpecified)
                {
                    Console.Error.WriteLine(Resources.SpecifyRoleInLongFormat);
                    ErrCode = RunAsRoleHelper.EXIT_ERROR;
                    return;
                }

                string stdinPipeName = null;
                string stdoutPipeName = null;
                string stderrPipeName = null;

                // Each pipe gets its own GUID name, but only in wait mode; otherwise null names
                // are passed to ElevatePrivilege.
                if (m_waitForExit)
                {
                    stdinPipeName = String.Format("Redirect_{0}", Guid.NewGuid().ToString());
                    stdoutPipeName = String.Format("Redirect_{0}", Guid.NewGuid().ToString());
                    stderrPipeName = String.Format("Redirect_{0}", Guid.NewGuid().ToString());
                }

                // Elevation is wrapped in a lambda so RunApplication can call it and, on an
                // authentication or justification demand, retry with a different agent call.
                var processInfo = RunApplication(() =>
                {
                    var applicationEntry = Client.ElevatePrivilege(Model.Application, Model.ApplicationArguments, Model.StartIn, localRoleReference,
                        networkRefs, Model.UseCurrentEnvironment, Desktop.GetCurrentDesktopName(), Process.GetCurrentProcess().Id, m_waitForExit
                        , stdinPipeName, stdoutPipeName, stderrPipeName, false, Model.MapNetworkDrives);
                    return new ProcessInfo()
                    {
                        ThreadId = applicationEntry.ThreadId,
                        ProcessId = applicationEntry.ProcessId,
                        ProcessHandle = applicationEntry.ProcessHandle
                    };
                }, useCurrentToken);

                // RunApplication returns null when the user cancels the credential prompt or does
                // not confirm the justification box.
                if (processInfo == null)
                {
                    ErrCode = RunAsRoleHelper.EXIT_ERROR;
                    return;
                }

                if (m_waitForExit)
                {
                    // The handle is stored before blocking in WaitForExit, so a control event
                    // during the wait can terminate the child.
                    m_applicationHandle = processInfo.ProcessHandle;
                    var waitApplication = new WaitApplication(processInfo.ProcessHandle, processInfo.ProcessId, processInfo.ThreadId, stdinPipeName, stdoutPipeName, stderrPipeName);
                    this.ErrCode = waitApplication.WaitForExit();
                }
                else
                {
                    this.ErrCode = RunAsRoleHelper.EXIT_SUCCESS;
                }
                return;
            }
            catch (RoleNotFoundException e)
            {
                // Role lookup failures print their message unchanged; every other exception falls
                // to the generic handler below.
                ErrCode = RunAsRoleHelper.EXIT_ERROR;
                Log.Error("Error occurred in RunAsRole: {0}", e.Message);
                Console.Error.WriteLine(e.Message);
                return;
            }
            catch (Exception e)
            {
                ErrCode = RunAsRoleHelper.EXIT_ERROR;
                // String.Format with no arguments just returns the literal text.
                string error = String.Format("A problem was encountered running the application");
                Log.Error("Error occurred in RunAsRole: {0} : {1}", error, e);
                Console.Error.WriteLine("{0}. Reason: {1}", error, e.Message);
                return;
            }
        }

        /// <summary>
        /// Nothing is printed for fewer than two references. Otherwise the header uses the first
        /// reference's short form, followed by each reference in full.
        /// </summary>
        private static void ListRoles(List<RoleReference> roleReferences, bool isLocal)
        {
            if (roleReferences != null && roleReferences.Count > 1)
            {
                Console.Error.WriteLine(Resources.MultipleRolesFound, isLocal ? Resources.Local : Resources.Network, roleReferences[0].ToShortString());
                Console.Error.WriteLine();
                foreach (var role in roleReferences)
                {
                    Console.Error.WriteLine(role.ToString());
                }
                Console.Error.WriteLine();
            }
        }

        private static bool ListNetworkRoles(List<RoleReference> roleReferences, List<string> roleArguments)
        {
            bool isSpecified = false;
            if (roleReferences != null)
            {
                // Check if any role argument is not specific enough (matches multiple roles with the same name),
                // and call ListRoles to print out multiple long-format role names.
                // Use Distinct after ToShortString to remove duplicated roles.
                foreach (string roleArgument in roleArguments)
                {
                    // Example: argument "r2/z1" matching two distinct references whose short
                    // string is "R2/Z1" gives a count of 2, so both are listed and true is
                    // returned.
                    List<RoleReference> roleRefs = roleReferences.FindAll(r => roleArgument.Equals(r.ToShortString(), StringComparison.OrdinalIgnoreCase)).Distinct().ToList();
                    if (roleRefs.Count > 1)
                    {
                        ListRoles(roleRefs, false);
                        isSpecified = true;
                    }
                }
            }

            return isSpecified;
        }

        /// <summary>
        /// Calls func and handles agent demands by recursion. An authentication failure prompts for
        /// credentials and retries with AuthenticatePrivilege on the failure's session. A
        /// justification demand shows JustBox and retries with JustifyPrivilege. So repeated
        /// demands prompt again each time, and a cancel yields null.
        /// </summary>
        private ProcessInfo RunApplication(Func<ProcessInfo> func, bool isLocalUser)
        {
            ProcessInfo processInfo = null;

            try
            {
                processInfo = func();
            }
            catch (AuthenticationFailureException afe)
            {
                try
                {
                    // The exception's numeric auth type is cast to the enum the credential dialog
                    // expects.
                    AuthenticationType type = (AuthenticationType)afe.AuthType;

                    AuthenticationPackage.EncryptedContent kerberosAuthentication = null;
                    // The package is disposed as soon as it is encrypted with the exception's
                    // EncryptProperty; only the encrypted content is carried into the retry.
                    using (AuthenticationPackage authPackage = RunAsRoleDialog.AskForCredentials(afe, type, Resources.ReauthenticateTitle, SafeFormat.Format(Resources.ReauthenticateRunAsRoleDesc, Model.Application + " " + Model.ApplicationArguments), null, isLocalUser))
                    {
                        kerberosAuthentication = AuthenticationPackage.EncryptAuthPackage(authPackage, afe.EncryptProperty);
                    }

                    return RunApplication(() =>
                    {
                        var applicationEntry = Client.AuthenticatePrivilege(afe.SessionId, kerberosAuthentication);
                        return new ProcessInfo()
                        {
                            ThreadId = applicationEntry.ThreadId,
                            ProcessId = applicationEntry.ProcessId,
                            ProcessHandle = applicationEntry.ProcessHandle
                        };
                    }, isLocalUser);
                }
                catch (TaskCanceledException) { }// User may cancel 
                catch (DirectAuthorizeException) { throw; }
                catch (ZalmevikException) { throw; }
                catch (System.ComponentModel.Win32Exception e)
                {
                    // DirectAuthorize and Zalmevik exceptions, including those from the recursive
                    // retry, pass through unchanged. A Win32 failure is wrapped with its own
                    // message, and a cancelled prompt is swallowed so processInfo stays null.
                    Log.Error("Reauthentication failed: {0}", e);
                    throw new DirectAuthorizeException(SafeFormat.Format(Resources.ErrorReauthentication, e.Message), e);
                }
                catch (Exception e)
                {
                    Log.Error("Reauthentication failed: {0}", e);
                    // Any other failure during reauthentication is logged in full and wrapped with
                    // a general message.
                    throw new DirectAuthorizeException(Resources.ErrorReauthenticationGeneral, e);
                }
            }
            catch (JustificationException)
            {
                using (var box = new JustBox(String.Format("Zalmevik {0}", Resources.ReauthenticateTitle), null))
                {
                    // Any result other than OK skips the retry and falls through to return null.
                    if (box.ShowDialog() == DialogResult.OK)
                    {
                        Justification justification = new Justification(box.Ticket, box.Reason, box.Comment);
                        return RunApplication(() =>
                        {
                            var applicationEntry = Client.JustifyPrivilege(justification);
                            return new ProcessInfo()
                            {
                                ThreadId = applicationEntry.ThreadId,
                                ProcessId = applicationEntry.ProcessId,
                                ProcessHandle = applicationEntry.ProcessHandle
                            };
                        }, isLocalUser);
                    }
                }
            }
            catch (PrivilegedSessionExpiredException)
            {
                // This becomes a DirectAuthorizeException, which DoAction's generic handler
                // reports and turns into EXIT_ERROR.
                throw new DirectAuthorizeException(Resources.ErrorPrivilegedSessionExpired);
            }

            return processInfo;
        }

        /// <summary>
        /// Each of the five listed events terminates the child, but only once a handle is stored.
        /// True is returned for every event, so for Ctrl+C and Ctrl+Break the default handler that
        /// would end this process is not run.
        /// </summary>
        private bool OnConsoleCtrlCheck(CtrlTypes ctrlType)
        {
            switch (ctrlType)
            {
                case CtrlTypes.CTRL_C_EVENT:
                case CtrlTypes.CTRL_CLOSE_EVENT:
                case CtrlTypes.CTRL_BREAK_EVENT:
                case CtrlTypes.CTRL_LOGOFF_EVENT:
                case CtrlTypes.CTRL_SHUTDOWN_EVENT:
                    if (m_applicationHandle != IntPtr.Zero)
                    {
                        Log.Verbose("Terminate the application process by console control event {0}", ctrlType);
                        if (!TerminateProcess(m_applicationHandle, TERMINATED_EXIT_CODE))
                        {
                            // If TerminateProcess fails, the Win32 error is thrown from inside the
                            // console callback.
                            throw ZalmevikException.CreateWin32Exception("Unable to terminate the application");
                        }
                    }

                    break;
            }

            return true;
        }
    }
}
