/*
 * Wraps the Microsoft.Win32.TaskScheduler library so scheduled tasks on a given host can be read
 * and changed with the supplied account. DoTask opens a TaskService connection and finds the task
 * by path. It throws TaskNotFoundException if the task is missing, and otherwise runs a callback
 * while the connection is still open; stopping, enabling, disabling and changing credentials are
 * all such callbacks. Reading task details runs inside
 * Impersonator.PerformNetworkActionNewCredentials. GetScheduledTaskInfo copies the principal data
 * and, when the user id is blank, reads it from the task XML and turns that SID into an account
 * name with LookupAccountSid. GetScheduledTasks does this for every task and filters the results
 * by logon type flags.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml;
using Zalmevik.Dravonex.Core;
using Zalmevik.Server.Interface;
using log4net;
using Microsoft.Win32.TaskScheduler;

namespace Zalmevik.Server.ManagedClients
{
    public class WindowsScheduledTaskHelper
    {
        private static ILog m_logger = LogManager.GetLogger("WindowsScheduledTaskServiceHelper");

        /// <summary>
        /// Translates the library's logon type into this program's own enum. A logon type missing
        /// from this table leaves info.LogonType at its default value in GetScheduledTaskInfo.
        /// </summary>
        private static readonly IReadOnlyDictionary<TaskLogonType, WindowsScheduledTaskLogonType> m_logonTypeMapper = new Dictionary<TaskLogonType, WindowsScheduledTaskLogonType>()
        {
            { TaskLogonType.None, WindowsScheduledTaskLogonType.None },
            { TaskLogonType.Password, WindowsScheduledTaskLogonType.Password },
            { TaskLogonType.S4U, WindowsScheduledTaskLogonType.S4U },
            { TaskLogonType.InteractiveToken, WindowsScheduledTaskLogonType.InteractiveToken },
            { TaskLogonType.Group, WindowsScheduledTaskLogonType.Group },
            { TaskLogonType.ServiceAccount, WindowsScheduledTaskLogonType.ServiceAccount },
            { TaskLogonType.InteractiveTokenOrPassword, WindowsScheduledTaskLogonType.InteractiveTokenOrPassword }
        };

        /// <summary>
        /// The TaskService is disposed as soon as the action returns, so the callback must do all
        /// of its work with ts and task inside itself. Because T must be a class, callbacks with no
        /// result use object and return null.
        /// </summary>
        public static T DoTask<T>(string taskPath, string username, string password, string host, string domain,
            Func<TaskService, Task, T> action) where T : class
        {
            using (var ts = new TaskService(host, username, domain, password))
            {
                var task = ts.GetTask(taskPath);
                if (task == null)
                {
                    m_logger.DebugFormat("Task: {0} cannot be found", taskPath);
                    throw new TaskNotFoundException();
                }

                m_logger.DebugFormat("Begin action on task: {0}", taskPath);
                return action(ts, task);
            }
        }

        /// <summary>
        /// Calls Stop on the task. Like every DoTask caller, this surfaces TaskNotFoundException
        /// when the path does not resolve.
        /// </summary>
        public static void StopTask(string taskPath, string username, string password, string host, string domain)
        {
            m_logger.DebugFormat("Stoping task: {0}, username: {1}, host: {2}, domain: {3}", taskPath, username, host, domain);
            DoTask<object>(taskPath, username, password, host, domain, (ts, task) =>
            {
                task.Stop();
                return null;
            });
        }


        /// <summary>
        /// Shared by DisableTask and EnableTask. The logged verb comes from the same flag that is
        /// assigned to task.Enabled.
        /// </summary>
        private static void SetTaskState(string taskPath, bool enable, string username, string password, string host, string domain)
        {
            m_logger.DebugFormat("{0} task: {1}, username: {2}, host: {3}, domain: {4}", enable ? "Enable" : "Disable", taskPath, username, host, domain);
            DoTask<object>(taskPath, username, password, host, domain, (ts, task) =>
            {
                task.Enabled = enable;
                return null;
            });
        }

        public static void DisableTask(string taskPath, string username, string password, string host, string domain)
        {
            SetTaskState(taskPath, false, username, password, host, domain);
        }

        public static void EnableTask(string taskPath, string username, string password, string host, string domain)
        {
            SetTaskState(taskPath, true, username, password, host, domain);
        }

        /// <summary>
        /// The task lookup uses the TaskService credentials. Reading its details, including any SID
        /// lookup against host, then runs inside the impersonation wrapper with the same username,
        /// domain and password.
        /// </summary>
        public static WindowsScheduledTask GetScheduledTask(string taskPath, string username, string password, string host, string domain)
        {
            m_logger.DebugFormat("Getting task info: {0}, username: {1}, host: {2}, domain: {3}", taskPath, username, host, domain);
            return DoTask(taskPath, username, password, host, domain, (ts, task) =>
            {
                return Impersonator.PerformNetworkActionNewCredentials<WindowsScheduledTask>(username, domain, password, false, () =>
                {
                    return GetScheduledTaskInfo(host, task);
                });
            });
        }

        /// <summary>
        /// Re-registers the task's current definition at its own path with TaskCreation.Update,
        /// passing taskUser and taskUserPassword. It keeps the existing logon type, and passes the
        /// owner, group and DACL as SDDL, so only the run-as account changes.
        /// </summary>
        public static void SetCreds(string taskPath, string username, string password, string host, string domain, string taskUser, string taskUserPassword)
        {
            m_logger.DebugFormat("Setting credentials for task: {0}, username: {1}, host: {2}, domain: {3}, taskUser: {4}", taskPath, username, host, domain, taskUser);
            DoTask<object>(taskPath, username, password, host, domain, (ts, task) =>
            {
                TaskLogonType logonType = task.Definition.Principal.LogonType;
                ts.RootFolder.RegisterTaskDefinition(task.Path, task.Definition, TaskCreation.Update, taskUser, taskUserPassword, logonType,
                    task.GetSecurityDescriptorSddlForm(SecurityInfos.Owner | SecurityInfos.Group | SecurityInfos.DiscretionaryAcl));
                return null;
            });
        }

        /// <summary>
        /// Unlike the single-task methods, this opens its own TaskService and runs the whole
        /// enumeration inside one impersonation scope. The results list is filled inside the lambda
        /// and returned after the service is disposed.
        /// </summary>
        public static List<WindowsScheduledTask> GetScheduledTasks(string username, string password, string host, string domain, WindowsScheduledTaskLogonType types)
        {
            m_logger.DebugFormat("Getting all task info of type: {0}, username: {1}, host: {2}, domain: {3}", types, username, host, domain);

            var results = new List<WindowsScheduledTask>();
            using (var service = new TaskService(host, username, domain, password))
            {
                Impersonator.PerformNetworkActionNewCredentials(username, domain, password, false, () =>
                {
                    foreach (Task t in service.AllTasks)
                    {
                        WindowsScheduledTask info = GetScheduledTaskInfo(host, t);
                        // A null info means the read failed before the object was built, so that
                        // task is skipped. Otherwise the task is kept only if all bits of its
                        // logon type are set in types. For example, if types combines Password and
                        // S4U, a Password task passes, because types & Password equals Password.
                        if (info != null && HasFlag(types, info.LogonType))
                        {
                            results.Add(info);
                        }
                    }
                });
            }

            return results;
        }

        private static bool HasFlag(WindowsScheduledTaskLogonType value, WindowsScheduledTaskLogonType flag)
        {
            // True only when every bit of flag is also set in value.
            return (value & flag) == flag;
        }

        private static WindowsScheduledTask GetScheduledTaskInfo(string host, Task task)
        {
            WindowsScheduledTask info = null;
            string name = null;
            try
            {
                name = task.Name;
                info = new WindowsScheduledTask()
                {
                    DisplayName = name,
                    IsActive = task.IsActive,
                    IsEnabled = task.Enabled,
                    Path = task.Path
                };

                TaskPrincipal principal = task.Definition.Principal;
                info.UserId = principal.UserId;
                // Fallback for principals whose UserId is blank but whose raw task XML is present.
                // The XML may still hold a SID string under Principals/Principal/UserId.
                if (string.IsNullOrWhiteSpace(info.UserId) && !string.IsNullOrWhiteSpace(task.Xml))
                {
                    var xmlDocument = Zalmevik.Dravonex.Core.SecureXml.CreateBlankXmlDocument();
                    var namespaceManager = new XmlNamespaceManager(xmlDocument.NameTable);
                    // The task XML uses this default namespace, so the XPath below needs the "t"
                    // prefix to match anything.
                    namespaceManager.AddNamespace("t", "http://schemas.microsoft.com/windows/2004/02/mit/task");
                    xmlDocument.Load(Zalmevik.Dravonex.Core.SecureXml.GetXmlReader(task.Xml));
                    XmlNode userIdNode = xmlDocument.SelectSingleNode("/t:Task/t:Principals/t:Principal/t:UserId", namespaceManager);
                    var principalSddlForm = userIdNode?.InnerText;
                    if (!string.IsNullOrWhiteSpace(principalSddlForm))
                    {
                        // If the SID cannot be resolved, the UserId stays blank rather than being
                        // set to null.
                        info.UserId = ResolveSidToLoginName(host, principalSddlForm) ?? info.UserId;
                        m_logger.DebugFormat("Found UserID of {0} from XML {1} -> {2}", name, principalSddlForm, info.UserId);
                    }
                }

                // TryGetValue leaves info.LogonType untouched for logon types missing from the
                // mapper.
                if(m_logonTypeMapper.TryGetValue(principal.LogonType, out WindowsScheduledTaskLogonType value))
                {
                    info.LogonType = value;
                }
                
                info.PrincipalId = principal.Id;
                info.GroupId = principal.GroupId;
            }
            catch (NotV1SupportedException) //in Windows 2008 R2, some tasks don't supported, just ignore them
            {
            }
            catch (Exception ex)
            {
                // Errors are logged at debug level and swallowed, so one bad task does not stop an
                // enumeration of all tasks.
                m_logger.DebugFormat("Failed to get information of scheduled task '{0}': {1}", name, ex.Message);
            }

            // Returns info as filled so far: null if the failure came before the object was built,
            // otherwise a partly filled object.
            return info;
        }

        /// <summary>
        /// P/Invoke declaration for LookupAccountSid. SetLastError = true lets
        /// Marshal.GetLastWin32Error read the failure code afterwards.
        /// </summary>
        private static class NativeMethod
        {
            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern bool LookupAccountSid(
              string lpSystemName,
              [MarshalAs(UnmanagedType.LPArray)] byte[] Sid,
              StringBuilder lpName,
              ref int cchName,
              StringBuilder ReferencedDomainName,
              ref int cchReferencedDomainName,
              out int peUse
              );
        }

        /// <summary>
        /// Converts an SDDL SID string such as "S-1-5-18" to its binary form and asks host for the
        /// matching account. The first call uses zero-length buffers so that LookupAccountSid
        /// reports the sizes it needs in buffSize and domainSize; the second call uses buffers
        /// grown to those sizes. Returns null when the string is not a valid SID or when the lookup
        /// fails.
        /// </summary>
        private static string ResolveSidToLoginName(string host, string sddlForm)
        {
            try
            {
                var principalSecurityIdentifier = new SecurityIdentifier(sddlForm);
                var sidBytes = new byte[principalSecurityIdentifier.BinaryLength];
                principalSecurityIdentifier.GetBinaryForm(sidBytes, 0);
                // Start with no buffer.
                int buffSize = 0;
                var userName = new StringBuilder(buffSize);
                int domainSize = 0;
                var domainName = new StringBuilder(domainSize);
                bool succeeded = NativeMethod.LookupAccountSid(host, sidBytes,
                    userName, ref buffSize, domainName, ref domainSize, out int sidType);
                // Reattempt lookups if the buffers were two small. ERROR_MORE_DATA can be ignored.
                if (buffSize > 0 && domainSize >= 0)
                {
                    userName.EnsureCapacity(buffSize);
                    domainName.EnsureCapacity(domainSize);
                    succeeded = NativeMethod.LookupAccountSid(host, sidBytes,
                        userName, ref buffSize, domainName, ref domainSize, out sidType);
                }
                if (succeeded)
                {
                    // Chooses the output format. For example, an account "svc" with domain "SALES"
                    // becomes "SALES\svc". A name that already contains a backslash or "@" is
                    // returned as it is, and a blank domain returns only the account.
                    string account = userName.ToString();
                    string domain = domainName.ToString();
                    if (account.Contains(@"\"))
                    {
                        return account; // NT4 format \\domain\account
                    }
                    else if (account.Contains("@"))
                    {
                        return account; // UPN format account@domain
                    }
                    else if (string.IsNullOrWhiteSpace(domain))
                    {
                        return account; // Otherwise, it must have been a user or group in the domain of the target machine
                    }
                    else
                    {
                        return domain + @"\" + account; // Likely cross-domain sid; return NT4 format
                    }
                }

                // The error code comes from the last LookupAccountSid call: the retry if it ran,
                // otherwise the first call.
                var errorException = new Win32Exception(Marshal.GetLastWin32Error());
                m_logger.DebugFormat("Failed to resolve SID {0} from {1}: {2}", sddlForm, host, errorException.Message);
                return null;

            }
            catch (ArgumentException)
            {
                // The SecurityIdentifier constructor throws ArgumentException for a string that is
                // not a valid SID; that case also yields null.
                return null;
            }
        }
    }
}
