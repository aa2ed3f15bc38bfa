/*
 * Builds WCF ServiceHost instances over NetTcpBinding, each listening on one URI with a single
 * IWcfRpc endpoint at that base address. The three factories differ in how callers are
 * authenticated: Windows SSPI, X.509 certificates, or none. Every host serves the TcpWcfHost type,
 * whose only instance method forwards each call to the shared registered endpoint, so all hosts
 * reach the same handler. The factories return the host without opening it, so the caller opens
 * and closes it.
 */
namespace Zalmevik.Dravonex.Rpc {
    using System;
    using System.IdentityModel.Selectors;
    using System.Security.Cryptography.X509Certificates;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using Zalmevik.Dravonex.Rpc;
    using Core;

    public class TcpWcfHost : IWcfRpc {
        public static ServiceHost GetSSPIServiceHost(string listenUri) {
            // Uses SSPI.
            // https://msdn.microsoft.com/en-us/library/ms731900(v=vs.110).aspx
            var binding = new NetTcpBinding();
            // Transport mode with Windows credentials makes the TCP channel authenticate the
            // caller by Windows login, so no certificates are needed.
            binding.Security.Mode = SecurityMode.Transport;
            binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Windows;
            // Size limits and reader quotas are raised to int.MaxValue so large JSON argument and
            // result strings are not rejected by the default limits.
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxDepth = int.MaxValue;
            binding.ReaderQuotas.MaxNameTableCharCount = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            // A send or receive that has not finished within three minutes fails.
            binding.ReceiveTimeout = TimeSpan.FromMinutes(3);
            binding.SendTimeout = TimeSpan.FromMinutes(3);

            // The Uri constructor throws UriFormatException if listenUri is not a valid absolute
            // URI.
            var uri = new Uri(listenUri);

            var host = new ServiceHost(typeof(TcpWcfHost), new[] { uri });
            // An empty relative address puts the endpoint directly at the base URI.
            host.AddServiceEndpoint(typeof(IWcfRpc), binding, "");
            return host;
        }
        public static ServiceHost GetCertificateSecureServiceHost(SecurityMode tcpSecurityMode, string listenUri,
            X509Certificate2 serverCert, X509CertificateValidator validator) {
            
            // Uses X.509 certificates.
            var binding = new NetTcpBinding();
            binding.Security.Mode = tcpSecurityMode;
            // TransportWithMessageCredential passes both checks, so client certificates are
            // required on the transport and in the message; Transport or Message sets only one,
            // and None sets neither.
            if (tcpSecurityMode == SecurityMode.Transport || tcpSecurityMode == SecurityMode.TransportWithMessageCredential) {
                binding.Security.Transport.ClientCredentialType = TcpClientCredentialType.Certificate;
                
            }
            if (tcpSecurityMode == SecurityMode.Message || tcpSecurityMode == SecurityMode.TransportWithMessageCredential) {
                binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
            }

            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;

            var uri = new Uri(listenUri);
            var host = new ServiceHost(typeof (TcpWcfHost), new[] {uri});
            host.Credentials.ServiceCertificate.Certificate = serverCert;
            host.AddServiceEndpoint(typeof (IWcfRpc), binding, "");
            // Client certificates are accepted or rejected by the supplied validator rather than
            // by the built-in chain checks.
            host.Credentials.ClientCertificate.Authentication.CertificateValidationMode =
                System.ServiceModel.Security.X509CertificateValidationMode.Custom;
            host.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = validator;

            // HTTP metadata is turned off and throttling limits are lifted only if those behaviors
            // already exist; neither behavior is added when absent.
            foreach (var behavior in host.Description.Behaviors) {
                if (behavior is ServiceMetadataBehavior) {
                    ((ServiceMetadataBehavior) behavior).HttpGetEnabled = false;
                }
                if (behavior is ServiceThrottlingBehavior) {
                    var throttle = (ServiceThrottlingBehavior) behavior;
                    throttle.MaxConcurrentCalls = int.MaxValue;
                    throttle.MaxConcurrentInstances = int.MaxValue;
                    throttle.MaxConcurrentSessions = int.MaxValue;
                }
            }
            return host;
        }
        public static ServiceHost GetInsecureServiceHost(string listenUri) {
            var binding = new NetTcpBinding();

            // With no security, callers are neither authenticated nor encrypted, and this binding
            // keeps the default size quotas, unlike the other two factories.
            binding.Security.Mode = SecurityMode.None;

            var uri = new Uri(listenUri);
            var host = new ServiceHost(typeof(TcpWcfHost), new[] { uri });
            host.AddServiceEndpoint(typeof(IWcfRpc), binding, "");
            foreach (var behavior in host.Description.Behaviors) {
                if (behavior is ServiceMetadataBehavior) {
                    ((ServiceMetadataBehavior)behavior).HttpGetEnabled = false;
                }
                if (behavior is ServiceThrottlingBehavior) {
                    var throttle = (ServiceThrottlingBehavior)behavior;
                    throttle.MaxConcurrentCalls = int.MaxValue;
                    throttle.MaxConcurrentInstances = int.MaxValue;
                    throttle.MaxConcurrentSessions = int.MaxValue;
                }
            }
            return host;
        }

        /// <summary>
        /// RpcHostEndpointRegistrar.Endpoint is read at call time, so whichever endpoint is
        /// registered when a request arrives handles it.
        /// </summary>
        public string ExecuteJsonMethod(string methodName, string callInfo, string args) {
            return RpcHostEndpointRegistrar.Endpoint.ExecuteJsonMethod(methodName, callInfo, args);
        }
    }
}
