/*
 * Declares COM security interop types and two plugin service managers. The Unmanaged enums carry
 * the native COM security constants that CoInitializeSecurity takes. ServiceManager advertises the
 * base set of RPC interfaces with the SSH, RDP and RemoteApp cloud-to-proxy interfaces removed.
 * SSHServiceManager advertises only the SSH interface, so that interface is served by it rather
 * than by ServiceManager. Both Instance methods build a new object on each call.
 */
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Zalmevik.Server
{
    internal class Unmanaged
    {
        /// <summary>
        /// The values must equal the native RPC authentication-level constants, because they are
        /// passed to CoInitializeSecurity as plain integers.
        /// </summary>
        public enum RpcAuthnLevel
        {
            Default = 0,
            None = 1,
            Connect = 2,
            Call = 3,
            Pkt = 4,
            PktIntegrity = 5,
            PktPrivacy = 6
        }

        /// <summary>
        /// The values match the native RPC impersonation-level constants that CoInitializeSecurity
        /// expects.
        /// </summary>
        public enum RpcImpLevel
        {
            Default = 0,
            Anonymous = 1,
            Identify = 2,
            Impersonate = 3,
            Delegate = 4
        }

        /// <summary>
        /// Members are single bits meant to be OR-ed together; for example, MutualAuth |
        /// StaticCloaking gives 0x21.
        /// </summary>
        [Flags]
        public enum EoAuthnCap
        {
            None = 0x00,
            MutualAuth = 0x01,
            StaticCloaking = 0x20,
            DynamicCloaking = 0x40,
            AnyAuthority = 0x80,
            MakeFullSIC = 0x100,
            Default = 0x800,
            SecureRefs = 0x02,
            AccessControl = 0x04,
            AppID = 0x08,
            Dynamic = 0x10,
            RequireFullSIC = 0x200,
            AutoImpersonate = 0x400,
            NoCustomMarshal = 0x2000,
            DisableAAA = 0x1000
        }

        /// <summary>
        /// Returns a COM HRESULT as an int, so the caller has to check it. Null pointer arguments
        /// are passed as IntPtr.Zero.
        /// </summary>
        [DllImport("ole32.dll")]
        public static extern int CoInitializeSecurity(
            IntPtr pVoid,
            int cAuthSvc,
            IntPtr asAuthSvc,
            IntPtr pReserved1,
            RpcAuthnLevel level,
            RpcImpLevel impers,
            IntPtr pAuthList,
            EoAuthnCap dwCapabilities,
            IntPtr pReserved3);
    }

    public class ServiceManager : ServiceManagerBase<ServerProxy>
    {
        /// <summary>
        /// Creates the service manager
        /// </summary>
        /// <returns></returns>
        public static ServiceManager Instance()
        {
            return new ServiceManager();
        }

        public override ICollection<string> RpcInterfaces
        {
            get
            {
                // Edits the collection that the base getter returns. Remove returns false and
                // changes nothing when a name is absent.
                ICollection<string> baseCollection = base.RpcInterfaces;
                // Remove SSH and RDP interfaces from the Server plugin.
                baseCollection.Remove("Zalmevik.Server.Interface.ISshCloudToProxy");
                baseCollection.Remove("Zalmevik.Server.Interface.IRdpCloudToProxy");
                baseCollection.Remove("Zalmevik.Server.Interface.IRdpRemoteAppCloudToProxy");

                return baseCollection;
            }
        }

        public override string Name
        {
            get
            {
                return "Zalmevik.Server";
            }
        }
    }

    public class SSHServiceManager : ServiceManagerBase
    {
        private static log4net.ILog m_logger = log4net.LogManager.GetLogger("Zalmevik.Server.SSH");

        /// <summary>
        /// This is the same string that ServiceManager strips from its interface list.
        /// </summary>
        public const string SSHSERVICE_INTERFACE_NAME = "Zalmevik.Server.Interface.ISshCloudToProxy";

        /// <summary>
        /// Creates the service manager
        /// </summary>
        /// <returns></returns>
        public static SSHServiceManager Instance()
        {
            return new SSHServiceManager();
        }

        /// <summary>
        /// Get the name for this module. Overriden from ServiceManagerBase.
        /// </summary>
        public override string Name
        {
            get { return "SSHService"; }
        }

        public override ICollection<string> RpcInterfaces
        {
            get
            {
                // Builds a new single-entry list on each get.
                return new List<string>() { SSHSERVICE_INTERFACE_NAME };
            }
        }

        public override void Start()
        {
            // The base start runs first, so the log line appears only if it returns without
            // throwing.
            base.Start();
            m_logger.Debug("SSHServiceManager Started");
        }

        public override void Stop()
        {
            base.Stop();
            m_logger.Debug("SSHServiceManager Stopped");
        }
    }
}
