using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Brings the zone managed local users and groups onto this computer (the WinNT provider of the
    /// local SAM) and runs the configured notification command after a sync.
    /// </summary>
    public class LocalAccountManager : IDisposable
    {
        private const int UF_ACCOUNTDISABLE = 0x0002;
        private readonly IRoleProvider m_roleProvider;
        private readonly DirectoryEntry m_computer;

        public LocalAccountManager(IRoleProvider roleProvider)
        {
            m_roleProvider = roleProvider;
            m_computer = new DirectoryEntry("WinNT://" + Environment.MachineName + ",computer");
        }

        public void Synchronize(List<ZoneLocalUser> users, List<ZoneLocalGroup> groups)
        {
            foreach (ZoneLocalUser user in users)
            {
                // Entries the zone has not finished defining are left alone.
                if (!user.IsCompleted)
                    continue;
                DirectoryEntry entry = Find(user.Name, "user");
                if (user.State == LocalObjectState.Removed)
                {
                    if (entry != null)
                    {
                        Log.Verbose("Remove zone managed local user {0}", user.Name);
                        m_computer.Children.Remove(entry);
                    }
                    continue;
                }
                if (entry == null)
                {
                    Log.Verbose("Create zone managed local user {0}", user.Name);
                    entry = m_computer.Children.Add(user.Name, "user");
                }
                using (entry)
                {
                    if (user.FullName != null) entry.Properties["FullName"].Value = user.FullName;
                    if (user.Description != null) entry.Properties["Description"].Value = user.Description;
                    int flags = entry.Properties["UserFlags"].Value == null ? 0 : (int)entry.Properties["UserFlags"].Value;
                    entry.Properties["UserFlags"].Value = user.State == LocalObjectState.Disabled ? flags | UF_ACCOUNTDISABLE : flags & ~UF_ACCOUNTDISABLE;
                    entry.CommitChanges();
                }
            }

            foreach (ZoneLocalGroup group in groups)
            {
                if (!group.IsCompleted)
                    continue;
                DirectoryEntry entry = Find(group.Name, "group");
                if (group.State == LocalObjectState.Removed)
                {
                    if (entry != null)
                    {
                        Log.Verbose("Remove zone managed local group {0}", group.Name);
                        m_computer.Children.Remove(entry);
                    }
                    continue;
                }
                if (entry == null)
                {
                    Log.Verbose("Create zone managed local group {0}", group.Name);
                    entry = m_computer.Children.Add(group.Name, "group");
                }
                using (entry)
                {
                    if (group.Description != null) entry.Properties["Description"].Value = group.Description;
                    entry.CommitChanges();
                    if (group.Members != null)
                    {
                        foreach (string member in group.Members)
                        {
                            string path = "WinNT://" + member.Replace('\\', '/');
                            if (!(bool)entry.Invoke("IsMember", path))
                                entry.Invoke("Add", path);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the notification command line of the agent settings, if one is set.
        /// </summary>
        public void InvokeNotificationCommand()
        {
            string commandLine = AgentSettings.LocalAccountNotificationCli;
            if (string.IsNullOrWhiteSpace(commandLine))
                return;
            Log.Verbose("Run local account notification command: {0}", commandLine);
            using (var process = new Process { StartInfo = new ProcessStartInfo("cmd.exe", "/c " + commandLine) { UseShellExecute = false, CreateNoWindow = true } })
            {
                process.Start();
            }
        }

        private DirectoryEntry Find(string name, string schemaClass)
        {
            try
            {
                return m_computer.Children.Find(name, schemaClass);
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return null;
            }
        }

        public void Dispose()
        {
            m_computer.Dispose();
        }
    }
}
