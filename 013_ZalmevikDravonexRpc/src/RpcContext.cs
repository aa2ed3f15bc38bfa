/*
 * Gathers the identity and network details of the caller of the current WCF operation into one
 * object. CustomSecurityContext keeps one certificate list per managed thread, and RpcContext
 * copies that list and then adds certificates found in the WCF authorization claim sets. The
 * public constructor reads OperationContext.Current, so it must run on the thread handling the
 * call. With no operation context, only the per-thread certificates are captured. Call info,
 * arguments, method and result are plain properties carried along with the caller details.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.IdentityModel.Policy;
using System.Security.Principal;
using System.Reflection;
using System.ServiceModel;
using System.Linq;
using System;
using System.Threading;
using System.ServiceModel.Dispatcher;
using System.Security.Claims;
using System.IdentityModel.Claims;
using System.ServiceModel.Channels;
using System.Security.Permissions;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Dravonex.Rpc
{
    public class CustomSecurityContext
    {
        /// <summary>
        /// Keyed by managed thread ID, so code running on the same thread sees the same instance.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<int, CustomSecurityContext> s_contextDict = new System.Collections.Concurrent.ConcurrentDictionary<int, CustomSecurityContext>();

        public static CustomSecurityContext Current
        {
            get
            {
                // GetOrAdd returns the context already stored for this thread, or stores the new
                // one on first access.
                return s_contextDict.GetOrAdd(Thread.CurrentThread.ManagedThreadId, new CustomSecurityContext());
            }
        }

        public List<X509Certificate2> Certificates = new List<X509Certificate2>();
    }

    public class RpcContext
    {
        public List<X509Certificate2> Certificates { get; set; }
        /// <summary>
        /// Caller address and port, left null when the message has no remote endpoint property.
        /// </summary>
        public Tuple<string, int> CallerEndpoint { get; set; }
        public string Username { get; set; }
        
        public RpcInfo CallInfo { get; set; }
        public List<JsonArgument> Arguments { get; set; }
        public object Result { get; set; }
        public MethodInfo MethodInfo { get; set; }
        public string WcfIncomingOperationAction { get; set; }
        public string PrimaryIdentityName { get; set; }

        public RpcContext(RpcInfo info, List<JsonArgument> args)
            : this(OperationContext.Current)
        {
            CallInfo = info;
            Arguments = args;
        }

        private RpcContext(OperationContext context)
        {
            FromContext(context);
        }

        private void FromContext(OperationContext context)
        {
            Certificates = new List<X509Certificate2>();
            // Copied into a new list so certificates added later from the claim sets do not change
            // the per-thread list.
            Certificates.AddRange(CustomSecurityContext.Current.Certificates);

            if (context != null)
            {
                SetSecurityContextInfo(context.ServiceSecurityContext);
                SetCallerInfo(context);
            }
        }

        private void SetSecurityContextInfo(ServiceSecurityContext context)
        {
            if (context == null)
            {
                return;
            }
            Username = context.WindowsIdentity.Name;
            if(context.PrimaryIdentity != null)
            {
                PrimaryIdentityName = context.PrimaryIdentity.Name;
            }
            
            //ClientCertificate
            if (context.AuthorizationContext == null ||
                context.AuthorizationContext.ClaimSets == null ||
                context.AuthorizationContext.ClaimSets.Count == 0)
            {
                return;
            }
           
            // Only X509 claim sets contribute; other claim set kinds and sets without a
            // certificate are skipped, and the certificates found are appended after the
            // per-thread ones.
            foreach(var cert in context.AuthorizationContext.ClaimSets.OfType<X509CertificateClaimSet>()
                                                .Select(claimSet => claimSet.X509Certificate)
                                                .Where(cert => cert != null))
            {
                Certificates.Add(cert);
            }
        }

        private void SetCallerInfo(OperationContext context)
        {
            if (context.IncomingMessageHeaders != null)
            {
                WcfIncomingOperationAction = context.IncomingMessageHeaders.Action;
            }

            // Key presence is checked first so the indexer is never used on a missing property.
            if (context.IncomingMessageProperties == null ||
                !context.IncomingMessageProperties.ContainsKey(RemoteEndpointMessageProperty.Name))
            {
                return;
            }

            // The as-cast leaves CallerEndpoint null if the stored property has another type.
            RemoteEndpointMessageProperty endpointProperty = context.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
            if (endpointProperty != null)
            {
                CallerEndpoint = new Tuple<string, int>(endpointProperty.Address, endpointProperty.Port);
            }
        }
    }
}
