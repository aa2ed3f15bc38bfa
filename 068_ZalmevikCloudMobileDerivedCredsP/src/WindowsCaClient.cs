/*
 * Serves Windows certificate-authority requests over RPC: submitting a certificate signing request
 * for a requestor, polling a pending request, and revoking a certificate. SubmitCsr validates the
 * request and resolves an enrollment-agent certificate thumbprint. It then hands everything to
 * WindowsCertAuthorityClient, whose (issued, value) tuple becomes either Success with a base64
 * certificate or PendingApproval with a request id. PollCsrStatus later takes that request id.
 * Every public method catches all exceptions and turns them into a state and message through
 * GetErrorStateAndMessage. The thumbprint lookup writes static fields under s_configLock, which is
 * shared by every instance.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Utilities;

using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.Interfaces;

namespace Zalmevik.Cloud.Mobile.DerivedCredsPlugin
{
    public class WindowsCaClient : CloudOnlyRpcController, IWindowsCaClient
    {
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("WindowsCaClient");

        /// <summary>
        /// Serializes writes to the two static fields below across concurrent requests on any
        /// instance.
        /// </summary>
        private static readonly object s_configLock = new object();

        // Using static variables to cache values since these values are unlikely to change too frequently and we need to cache them
        private static string s_enrollAgentThumbprint;
        /// <summary>
        /// Holds the template name behind the resolved thumbprint. It is null when the request
        /// supplied the thumbprint itself, or when the last store lookup or enrollment failed.
        /// </summary>
        private static string s_enrollAgentTemplateName;

        public WinCaCsrResponse SubmitCsr(WinCaClientCsrRequest request)
        {
            Logger.DebugFormat("WinCaClient Csr Request: {0}", request);

            var response = new WinCaCsrResponse();

            try
            {
                var certResp = ValidateAndSubmitCsr(request);

                // Item1 true means the CA issued the certificate and Item2 is its base64 text.
                // False means the request awaits approval and Item2 is the id to poll with. A
                // blank Item2 is checked by Contract.IsNotNullOrWhitespace, and any exception
                // raised there is caught below.
                if (certResp.Item1 == true)
                {
                    Contract.IsNotNullOrWhitespace(certResp.Item2, "EncodedCert");
                    response.ErrorState = WinCaClientErrorState.Success;
                    response.Base64EncodedCert = certResp.Item2;
                }
                else
                {
                    Contract.IsNotNullOrWhitespace(certResp.Item2, "RequestId");
                    response.ErrorState = WinCaClientErrorState.PendingApproval;
                    response.RequestId = certResp.Item2;
                }
            }
            catch (Exception ex)
            {
                // A null request, a validation failure and a CA error all land here. The response
                // then carries no certificate or request id, only the mapped state and message.
                Logger.ErrorFormat("SubmitCsr failed with exception {0}", ex);
                var tuple = GetErrorStateAndMessage(ex);

                response.ErrorState = tuple.Item1;
                response.ErrorMessage = tuple.Item2;
            }

            Logger.InfoFormat("SubmitCsr response: {0}", response);

            return response;
        }

        /// <summary>
        /// Checks the template name, the CSR and the requestor name in that order, so the first
        /// blank field decides the error code. A missing template reports CertTemplateNotSet, while
        /// a missing CSR or requestor ends up as InvalidArgument.
        /// </summary>
        static Tuple<bool, string> ValidateAndSubmitCsr(WinCaClientCsrRequest request)
        {
            if (string.IsNullOrWhiteSpace(request.UserCertTemplateName))
            {
                s_logger.ErrorFormat("Derived credential certificate template name not set.");
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertTemplateNotSet);
            }

            if (string.IsNullOrWhiteSpace(request.CertSigningRequest))
            {
                s_logger.ErrorFormat("Derived credential certificate CSR name not set.");
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertSigningRequestNotFound);
            }

            if (string.IsNullOrWhiteSpace(request.RequestorName))
            {
                s_logger.ErrorFormat("Requestor name is not set or invalid.");
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertRequestorInvalid);
            }

            //get the thumbprint for enrollment agent cert from the store
            // or enroll for it
            var thumbprint = GetEnrollmentAgentThumbprint(request.CertAuthorityConfig, request.EnrollmentAgentTemplateName, request.EnrollmentAgentThumbprint);

            // The argument order differs from the tuple's: the thumbprint (Item2) goes before the
            // machine-mode flag (Item1).
            return WindowsCertAuthorityClient.SubmitCsrAndGetResponse(
                request.CertSigningRequest,
                request.RequestorName,
                thumbprint.Item2,
                thumbprint.Item1,
                request.CertAuthorityConfig,
                request.UserCertTemplateName);
        }

        /// <summary>
        /// Revoked is set to true only when the CA call returns. When the call throws, ErrorState
        /// and ErrorMessage are filled instead.
        /// </summary>
        public WinCaRevokeCertResponse RevokeCertificate(WinCaClientRevokeCertRequest request)
        {
            Logger.WarnFormat("Revoking the certificate with request info {0}", request);

            var response = new WinCaRevokeCertResponse();
            try
            {
                WindowsCertAuthorityClient.RevokeCertificate(request.CertSerialNumber, request.CertAuthorityConfig);
                response.Revoked = true;
            }
            catch (Exception exp)
            {
                Logger.ErrorFormat("RevokeCertificate failed with exception {0}", exp);
                var tuple = GetErrorStateAndMessage(exp);

                response.ErrorState = tuple.Item1;
                response.ErrorMessage = tuple.Item2;
            }
            return response;
        }

        public WinCaCsrResponse PollCsrStatus(WinCaPollRequest request)
        {
            Logger.DebugFormat("Poll CSR request: {0}", request);

            var response = new WinCaCsrResponse();

            try
            {
                // Takes the request id from an earlier PendingApproval response. The tuple is read
                // as in SubmitCsr: an approved request yields Success with the certificate, and
                // one still waiting yields PendingApproval again.
                var certResp = WindowsCertAuthorityClient.PollForCsrStatus(request.CertAuthorityConfig, request.RequestId);

                if (certResp.Item1 == true)
                {
                    Contract.IsNotNullOrWhitespace(certResp.Item2, "EncodedCert");
                    response.ErrorState = WinCaClientErrorState.Success;
                    response.Base64EncodedCert = certResp.Item2;
                }
                else
                {
                    Contract.IsNotNullOrWhitespace(certResp.Item2, "RequestId");
                    response.ErrorState = WinCaClientErrorState.PendingApproval;
                    response.RequestId = certResp.Item2;
                }
            }
            catch (Exception pollEx)
            {
                Logger.ErrorFormat("PollCsrStatus failed with exception {0}", pollEx);
                var tuple = GetErrorStateAndMessage(pollEx);

                response.ErrorState = tuple.Item1;
                response.ErrorMessage = tuple.Item2;
            }

            Logger.InfoFormat("PollCsrStatus response: {0}", response);
            return response;
        }

        #region Helpers

        /// <summary>
        /// Returns the pair (machine mode, thumbprint). An explicit thumbprint in the request wins
        /// and skips the store. Otherwise the template name is required and the My store is
        /// searched for a valid certificate from that template. When none matches, a new agent
        /// certificate is enrolled from the CA named by certAuthorityConfig.
        /// </summary>
        private static Tuple<bool, string> GetEnrollmentAgentThumbprint(string certAuthorityConfig, string enrollmentAgentTemplateName, string enrollmentAgentCertThumbprint)
        {
            var winIdentity = ProcessUtils.GetCurrentProcessOwnerInfo();
            var userSid = winIdentity.Item2;

            // Machine mode is on when the process runs as NetworkService or LocalSystem. It
            // selects the LocalMachine store instead of CurrentUser and is passed on to enrollment
            // and to CSR submission.
            var bMachineMode = userSid.IsWellKnown(WellKnownSidType.NetworkServiceSid) || userSid.IsWellKnown(WellKnownSidType.LocalSystemSid);

            lock (s_configLock)
            {
                //Allow the thumbprint to be provided explicitly in the request
                //This keeps the CA gateway from looking up the certificate store
                //and helps in error scenarios.
                if (!String.IsNullOrWhiteSpace(enrollmentAgentCertThumbprint))
                {
                    s_logger.DebugFormat("Using a custom thumbprint {0} for enrollment agent.", enrollmentAgentCertThumbprint);
                    s_enrollAgentThumbprint = enrollmentAgentCertThumbprint;
                    s_enrollAgentTemplateName = null;

                    return new Tuple<bool, string>(bMachineMode, s_enrollAgentThumbprint);
                }
            }

            // This check sits outside the try below, so a missing template reports
            // CertTemplateNotSet instead of being wrapped as CertSignerInvalidOrNotFound.
            if (string.IsNullOrWhiteSpace(enrollmentAgentTemplateName))
            {
                s_logger.ErrorFormat("Enrollment agent certifcate not set.");
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertTemplateNotSet);
            }

            lock (s_configLock)
            {
                X509Store x509Store = null;

                try
                {
                    x509Store = new X509Store(StoreName.My, bMachineMode ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
                    x509Store.Open(OpenFlags.ReadOnly);

                    // With validOnly set to true, only certificates that pass validation match.
                    // When several match, the first in the collection is used.
                    var foundCollection = x509Store.Certificates.Find(X509FindType.FindByTemplateName, enrollmentAgentTemplateName, true);

                    if (foundCollection.Count > 0)
                    {
                        s_enrollAgentThumbprint = foundCollection[0].Thumbprint;
                        s_enrollAgentTemplateName = enrollmentAgentTemplateName;
                        s_logger.DebugFormat("Reusing existing agent cert with thumbprint {0}. Template: {1}. Subject: {2}, Expires: {3}, Serial: {4}.",
                            s_enrollAgentThumbprint, enrollmentAgentTemplateName, foundCollection[0].Subject, foundCollection[0].NotAfter, foundCollection[0].SerialNumber);

                        return new Tuple<bool, string>(bMachineMode, s_enrollAgentThumbprint);
                    }

                    s_logger.DebugFormat("Did not find enrollment agent certificate with template {0}. Going to request cert from CA: {1}", enrollmentAgentTemplateName, certAuthorityConfig);
                    var base64AgentCert = WindowsCertAuthorityClient.EnrollForCertUsingTemplateName(certAuthorityConfig, bMachineMode, enrollmentAgentTemplateName);

                    // Enrollment returns base64 text. Its UTF-8 bytes are loaded as a certificate
                    // to read the new thumbprint.
                    var rawCert = Encoding.UTF8.GetBytes(base64AgentCert);
                    var cert = new X509Certificate2(rawCert);

                    s_enrollAgentThumbprint = cert.Thumbprint;
                    s_enrollAgentTemplateName = enrollmentAgentTemplateName;

                    s_logger.DebugFormat("Enrollment agent cert template name is {0} and cert is {1}", s_enrollAgentTemplateName, s_enrollAgentThumbprint);
                    return new Tuple<bool, string>(bMachineMode, s_enrollAgentThumbprint);
                }
                catch (Exception exp)
                {
                    // A store or enrollment failure clears both static fields. The failure is
                    // rethrown as CertSignerInvalidOrNotFound, with the original as inner
                    // exception.
                    s_enrollAgentThumbprint = null;
                    s_enrollAgentTemplateName = null;

                    s_logger.ErrorFormat("Unable to get signer cert thumbprint. Error is {0}", exp);
                    throw new CertEnrollmentException(CertEnrollmentErrorCode.CertSignerInvalidOrNotFound, exp);
                }
                finally
                {
                    // The store is closed whether the lookup returned, enrolled or threw. The null
                    // check covers a failure in the X509Store constructor.
                    x509Store?.Close();
                }
            }
        }

        /// <summary>
        /// Exceptions that are not CertEnrollmentException map to Failed. Listed codes map to
        /// matching states, and unlisted codes stay Failed. Each code matches at most one check;
        /// for example, DerivedCredentialTemplateNameInvalid gives InvalidArgument. The exception's
        /// Message passes through unchanged.
        /// </summary>
        private static Tuple<WinCaClientErrorState, string> GetErrorStateAndMessage(Exception exception)
        {
            var errorState = WinCaClientErrorState.Failed;
            var certException = exception as CertEnrollmentException;

            if (certException == null)
            {
                return new Tuple<WinCaClientErrorState, string>(errorState, exception.Message);
            }

            if (certException.ErrorCode == CertEnrollmentErrorCode.AgentAuthenticationFailed)
            {
                errorState = WinCaClientErrorState.CaGatewayAgentAuthenticationFailed;
            }

            if (certException.ErrorCode == CertEnrollmentErrorCode.CertSignerInvalidOrNotFound)
            {
                errorState = WinCaClientErrorState.CertSignerInvalidOrNotFound;
            }

            if (certException.ErrorCode == CertEnrollmentErrorCode.CertTemplateNotSet)
            {
                errorState = WinCaClientErrorState.CertTemplateNotSet;
            }

            if (certException.ErrorCode == CertEnrollmentErrorCode.DuplicateRequest)
            {
                errorState = WinCaClientErrorState.DuplicateRequest;
            }

            if (certException.ErrorCode == CertEnrollmentErrorCode.CertRequestorInvalid ||
                certException.ErrorCode == CertEnrollmentErrorCode.CertSigningRequestNotFound ||
                certException.ErrorCode == CertEnrollmentErrorCode.DerivedCredentialTemplateNameInvalid)
            {
                errorState = WinCaClientErrorState.InvalidArgument;
            }

            return new Tuple<WinCaClientErrorState, string>(errorState, exception.Message);
        }
        #endregion Helpers
    }
}
