// Stand-in for Microsoft.Web.Administration (ServerManager, ApplicationPool(Collection),
// ApplicationPoolProcessModel, ObjectState, ProcessModelIdentityType): the application pools
// section of a (remote) IIS, read and changed through IIS's COM admin manager
// (Microsoft.ApplicationHost.WritableAdminManager), which is what the real library wraps.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4
    }

    public sealed class ServerManager : IDisposable
    {
        private const string AdminManagerProgId = "Microsoft.ApplicationHost.WritableAdminManager";
        private const string AppHostPath = "MACHINE/WEBROOT/APPHOST";
        private const string ApplicationPoolsSection = "system.applicationHost/applicationPools";

        private dynamic m_adminManager;

        private ServerManager(object adminManager)
        {
            m_adminManager = adminManager;
            m_adminManager.CommitPath = AppHostPath;
        }

        /// <summary>
        /// Connects to IIS's admin manager on the host (DCOM).
        /// </summary>
        public static ServerManager OpenRemote(string serverName)
        {
            Type type = Type.GetTypeFromProgID(AdminManagerProgId, serverName, true);
            return new ServerManager(Activator.CreateInstance(type));
        }

        public ApplicationPoolCollection ApplicationPools
        {
            get
            {
                dynamic section = m_adminManager.GetAdminSection(ApplicationPoolsSection, AppHostPath);
                return new ApplicationPoolCollection(section.Collection);
            }
        }

        public void CommitChanges()
        {
            m_adminManager.CommitChanges();
        }

        public void Dispose()
        {
            if (m_adminManager != null && Marshal.IsComObject(m_adminManager))
                Marshal.ReleaseComObject(m_adminManager);
            m_adminManager = null;
        }
    }

    public sealed class ApplicationPoolCollection : IEnumerable<ApplicationPool>
    {
        private readonly dynamic m_collection;

        internal ApplicationPoolCollection(object collection)
        {
            m_collection = collection;
        }

        public IEnumerator<ApplicationPool> GetEnumerator()
        {
            int count = m_collection.Count;
            for (int i = 0; i < count; i++)
                yield return new ApplicationPool(m_collection.Item(i));
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public sealed class ApplicationPool
    {
        private readonly dynamic m_element;

        internal ApplicationPool(object element)
        {
            m_element = element;
            ProcessModel = new ApplicationPoolProcessModel(m_element.ChildElements.Item("processModel"));
        }

        public string Name => (string)m_element.GetPropertyByName("name").Value;

        /// <summary>
        /// The pool's run-time state, from the worker process manager on the host.
        /// </summary>
        public ObjectState State
        {
            get
            {
                try
                {
                    return (ObjectState)Convert.ToInt32(m_element.GetPropertyByName("state").Value);
                }
                catch (COMException)
                {
                    return ObjectState.Unknown;
                }
            }
        }

        public ApplicationPoolProcessModel ProcessModel { get; }

        public ObjectState Start() => Execute("Start");

        public ObjectState Stop() => Execute("Stop");

        private ObjectState Execute(string method)
        {
            dynamic instance = m_element.Methods.Item(method).CreateInstance();
            instance.Execute();
            return State;
        }
    }

    public sealed class ApplicationPoolProcessModel
    {
        private readonly dynamic m_element;

        internal ApplicationPoolProcessModel(object element)
        {
            m_element = element;
        }

        public ProcessModelIdentityType IdentityType
        {
            get => (ProcessModelIdentityType)Convert.ToInt32(m_element.GetPropertyByName("identityType").Value);
            set => m_element.GetPropertyByName("identityType").Value = (int)value;
        }

        public string UserName
        {
            get => (string)m_element.GetPropertyByName("userName").Value;
            set => m_element.GetPropertyByName("userName").Value = value;
        }

        public string Password
        {
            get => (string)m_element.GetPropertyByName("password").Value;
            set => m_element.GetPropertyByName("password").Value = value;
        }
    }
}
