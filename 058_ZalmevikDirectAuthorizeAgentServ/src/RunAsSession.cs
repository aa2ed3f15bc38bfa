/*
 * Holds the parameters of one elevation session (application, desktop or switch-desktop), the
 * caller's token, and the roles the caller may use. Each StoreValues overload copies fields from
 * its request type and then validates them in UpdateAndSanityCheck. The two desktop-related
 * overloads also clear any role selection. AllowedLocalRole and AllowedNetworklRoles check a
 * requested selection against LocalRoles and NetworkRoles, which are assigned from outside through
 * their public setters. The UserToken setter keeps its own token copy and derives IsLocalUser from
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Linq;
using System.ServiceProcess;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using System.Security.Principal;
using System.Security.AccessControl;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Security;
using Zalmevik.DirectAuthorize.Agent.Service.Properties;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.DirectAuthorize.Mdm;
using Zalmevik.Garratia.DirectoryServices;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    public class RunAsSession : IDisposable
    {
        /// <summary>
        /// Marker removed from CommandList; the leading space is part of the match.
        /// </summary>
        private const string NO_RUNAS_ROLE_ARGUMENT = @" /norunasrole";
        private AccessToken m_userToken;
        private bool m_disposed;

        public enum Type
        {
            Application,
            Desktop,
            SwitchDesktop
        }

        public RoleReference SelectedLocalRole { get; private set; }

        public List<RoleReference> SelectedNetworkRoles { get; private set; }

        public string Application { get; private set; }

        public string Arguments { get; private set; }

        public string StartIn { get; private set; }

        public string DesktopName { get; private set; }

        public List<string> EnvironmentVariables { get; private set; }

        public string CommandList { get; private set; }

        public bool UseRestrictedToken { get; private set; }

        public bool MapNetworkDrives { get; private set; }

        public bool IsLocalUser { get; private set; }

        public List<RoleReference> LocalRoles { get; set; }

        public List<RoleReference> NetworkRoles { get; set; }

        public AuthenticationType Authenticated { get; set; }

        public int ParentProcessId { get; set; }

        public bool WaitForExit { get; set; }

        public string StdinPipe { get; set; }

        public string StdoutPipe { get; set; }

        public string StderrPipe { get; set; }

        public Right BestRight { get; set; }

        public bool NeedVerifyCert { get; set; }

        public SecurityIdentifier CurrentUserSid { get; set; }

        public AuthenticationType AuthType { get; set; }

        public Justification Justification { get; set; }

        public Type SessionType { get; set; }

        public AccessToken UserToken
        {
            get { return m_userToken; }
            // Replacing the token disposes the previous copy; assigning null leaves no token and
            // sets IsLocalUser to false.
            set
            {
                if (m_userToken != null)
                {
                    m_userToken.Dispose();
                    m_userToken = null;
                }
                if (value != null)
                {
                    // Builds a separate AccessToken from the given identity, so this session owns
                    // and later disposes its own instance.
                    m_userToken = new AccessToken(value.WindowsIdentity);
                }
                IsLocalUser = m_userToken != null ? Account.IsSidLocalAccount(m_userToken.WindowsIdentity.User) : false;
            }
        }

        public bool IsNoRoles
        {
            // True only when both role lists are null or empty.
            get { return (LocalRoles == null || LocalRoles.Count == 0) && (NetworkRoles == null || NetworkRoles.Count == 0); }
        }

        ~RunAsSession()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
                return;
            if (disposing)
            {
                if (m_userToken != null)
                {
                    m_userToken.Dispose();
                    m_userToken = null;
                }
            }
            m_disposed = true;
        }

        /// <summary>
        /// Disposes every item but leaves the collection itself unchanged.
        /// </summary>
        public static void CollectionDispose(IEnumerable<RunAsSession> collection)
        {
            foreach (var item in collection)
                item.Dispose();
        }

        public void StoreValues(StartPrivilegeElevationRequest request)
        {
            SessionType = GetSessionType(request.Type);

            Application = request.Application;
            Arguments = request.Arguments;
            DesktopName = request.DesktopName;

            // These requests carry no role choice, so any earlier selection and authentication
            // type are reset.
            AuthType = 0;
            SelectedLocalRole = null;
            SelectedNetworkRoles = null;

            // A desktop name is required only for application sessions here; Desktop sessions skip
            // that check.
            UpdateAndSanityCheck(SessionType == Type.Application);
        }

        public void StoreValues(StartSwitchDesktopRequest request)
        {
            SessionType = Type.SwitchDesktop;

            DesktopName = request.DesktopName;

            AuthType = 0;
            SelectedLocalRole = null;
            SelectedNetworkRoles = null;

            UpdateAndSanityCheck(true);
        }

        /// <summary>
        /// SessionType is not set by this overload, so validation uses its current value, which is
        /// Application for a new object.
        /// </summary>
        public void StoreValues(ElevatePrivilegeRequest request)
        {
            Application = request.Application;
            Arguments = request.Arguments;
            StartIn = request.StartIn;
            EnvironmentVariables = request.EnvironmentVariables;
            DesktopName = request.DesktopName;
            ParentProcessId = request.ParentProcessId;
            WaitForExit = request.WaitForExit;
            StdinPipe = request.StdinPipeName;
            StdoutPipe = request.StdoutPipeName;
            StderrPipe = request.StderrPipeName;
            UseRestrictedToken = request.UseRestrictedToken;
            MapNetworkDrives = request.MapNetworkDrives;

            SelectedLocalRole = request.RoleReference;
            SelectedNetworkRoles = request.NetworkRoleReferences;

            UpdateAndSanityCheck(true);
        }

        private void UpdateAndSanityCheck(bool requireDesktop)
        {
            if (SessionType == Type.Application)
            {
                if (string.IsNullOrEmpty(Application))
                    throw new ArgumentException("The application may not be null or empty", "Application");

                // For example, Application "cmd.exe" with Arguments "/c dir /norunasrole" produces
                // "cmd.exe /c dir /norunasrole", and the marker step then turns it into "cmd.exe
                // /c dir".
                CommandList = Application;
                if (!AgentSettings.HideAnalyticsCmdArguments && !string.IsNullOrEmpty(Arguments))
                    CommandList += " " + Arguments;

                if (CommandList.IndexOf(NO_RUNAS_ROLE_ARGUMENT) >= 0)
                    CommandList = CommandList.Replace(NO_RUNAS_ROLE_ARGUMENT, string.Empty, StringComparison.OrdinalIgnoreCase);
            }

            // Throws ArgumentException naming DesktopName when a required desktop is missing.
            if (requireDesktop && string.IsNullOrEmpty(DesktopName))
                throw new ArgumentException("The desktop name may not be null or empty", "DesktopName");
        }

        /// <summary>
        /// No selection is allowed. A selection may match an entry in either list, so a network
        /// role is also accepted as the local role.
        /// </summary>
        public bool AllowedLocalRole(RoleReference selected)
        {
            if (selected == null)
                return true;
            if (LocalRoles == null && NetworkRoles == null)
                return false;

            IEnumerable<RoleReference> list;
            list = LocalRoles;
            foreach (var item in list ?? Enumerable.Empty<RoleReference>())
                if (selected.Equals(item)) return true;

            list = NetworkRoles;
            foreach (var item in list ?? Enumerable.Empty<RoleReference>())
                if (selected.Equals(item)) return true;

            return false;
        }

        /// <summary>
        /// A null or empty selection is allowed; otherwise each selected entry must equal some
        /// NetworkRoles item, and a null entry fails.
        /// </summary>
        public bool AllowedNetworklRoles(List<RoleReference> selected)
        {
            if (selected == null || selected.Count == 0)
                return true;
            if (NetworkRoles == null)
                return false;

            foreach (var select in selected)
            {
                var allowed = false;
                foreach (var item in NetworkRoles)
                {
                    if (select != null && select.Equals(item))
                    {
                        allowed = true;
                        break;
                    }
                }

                if (!allowed)
                    return false;
            }

            return true;
        }

        private Type GetSessionType(PrivilegeType type)
        {
            switch (type)
            {
                case PrivilegeType.Application:
                    return Type.Application;
                case PrivilegeType.Desktop:
                    return Type.Desktop;
                // Any other value, including unknown ones, falls back to an application session.
                default:
                    return Type.Application;
            }
        }

        /// <summary>
        /// Compares the two sequences as multisets: each item of src1 removes one equal item from a
        /// copy of src2. For example, [a,a,b] against [a,b,b] fails because the second a finds no
        /// match.
        /// </summary>
        private static bool Equals<T>(IEnumerable<T> src1, IEnumerable<T> src2)
        {
            var items = src2.ToList();
            if (items.Count != src1.Count()) return false;

            foreach (var item in src1)
            {
                var i = items.FindIndex(x => item.Equals(x));
                if (i < 0) return false;
                items.RemoveAt(i);
            }

            return !items.Any();
        }
    }
}
