using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using CERTADMINLib;
using CERTENROLLLib;
using CertificateEnrollment;
using log4net;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Enrollment client library using WindowsCertificateAuthority API
    /// </summary>
    public static class WindowsCertAuthorityClient
    {
        private static readonly ILog s_logger = LogManager.GetLogger("WindowsCertAuthorityClient");

        /// <summary>
        /// Submit the client provided CSR to publicly known root authority which signs outgoing certificate with
        /// processed cs
        /// </summary>
        /// <param name="csr">Certificate signing request</param>
        /// <param name="requestorName">Desired name for the cert</param>
        /// <param name="requestAgentThumbprint">SHA1 of X509 cert used for signing CMC request</param>
        /// <param name="raUsesMachineCtx">Whether the RA certificate is located in machine context</param>
        /// <param name="caConfig">The CA name and computer that contains the CA from the 
        /// CertificateAuthority Tool (certsrv, certtmpl and certutil). If null, the CA associated with
        /// this connector is used</param>
        /// <param name="certTemplateName">Certificate tempalte name</param>
        /// <returns>Returns Tuple of Tuple(bool certIssued, string data) where data is the issuedCert if certIssued
        ///  true. Otherwise, data is request Id to lookup CSR later</returns>
        public static Tuple<bool, string> SubmitCsrAndGetResponse(string csr, string requestorName, string requestAgentThumbprint,
                                                                bool raUsesMachineCtx, string caConfig, string certTemplateName)
        {
            // A blank or whitespace caConfig falls back to the connector's CA before validation,
            // so the later check only fails when that lookup also comes back blank.
            if (string.IsNullOrWhiteSpace(caConfig))
            {
                caConfig = GetCertificateAuthorityConfig();
            }

            // Argument checks run after the CA lookup, so a missing CSR is reported only once the
            // default CA has been resolved.
            ThrowIfStrIsNullOrWhiteSpace(csr, nameof(csr));
            ThrowIfStrIsNullOrWhiteSpace(requestorName, nameof(requestorName));

            if (string.IsNullOrWhiteSpace(requestAgentThumbprint))
            {
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertSignerInvalidOrNotFound);
            }

            if (string.IsNullOrWhiteSpace(caConfig))
            {
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertAuthorityNotFound);
            }

            if (string.IsNullOrWhiteSpace(certTemplateName))
            {
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertTemplateNotSet);
            }

            // Every failure during submission, including a CertEnrollmentException with a more
            // specific code, is rewrapped here as CertEnrollmentErrorCode.Failed with the original
            // as inner exception.
            try
            {
                return SubmitCsrAndGetResponsePrivate(csr, requestorName, requestAgentThumbprint, raUsesMachineCtx, caConfig, certTemplateName);
            }
            catch (Exception e)
            {
                s_logger.ErrorFormat("Encountered exception when submitting CSR. Error is {0}", e);
                throw new CertEnrollmentException(CertEnrollmentErrorCode.Failed, e);
            }
        }

        /// <summary>
        /// Submits a certificate enroll request using CEnroll. Look at 
        /// https://docs.microsoft.com/en-us/windows/win32/api/certenroll/
        /// for more information.
        /// </summary>
        public static string EnrollForCertUsingTemplateName(string caConfig, bool machineContext, string templateName)
        {
            // The 32-character "N" form ties the .csr, .p7b and .cer files of one enrollment
            // together on disk and in the log.
            string ctxId = Guid.NewGuid().ToString("N");

            if (string.IsNullOrWhiteSpace(caConfig))
            {
                caConfig = GetCertificateAuthorityConfig();
            }

            if (string.IsNullOrWhiteSpace(caConfig))
            {
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertAuthorityNotFound);
            }

            s_logger.DebugFormat("Initializing cert enrollment request with ctxId {0}. CA: {1}, Machine context: {2}, Template: {3}",
                ctxId, caConfig, machineContext, templateName);

            var requestInfo = (IX509Enrollment2)new CX509Enrollment();
            X509CertificateEnrollmentContext enrollDefaults =
                machineContext ? X509CertificateEnrollmentContext.ContextMachine :
                X509CertificateEnrollmentContext.ContextUser;

            // The template is resolved in the user or machine context chosen above, and that same
            // context receives the installed response.
            requestInfo.InitializeFromTemplateName(enrollDefaults, templateName);

            var csr = requestInfo.CreateRequest(EncodingType.XCN_CRYPT_STRING_BASE64HEADER);
            CertRequestLogHelper.SaveItemToDisk($"{ctxId}.csr", csr);

            s_logger.DebugFormat("Submitting request to CA {0}", caConfig);
            var requestCertificate = (ICertRequest)Activator.CreateInstance(Type.GetTypeFromProgID("CertificateAuthority.Request"));
            // Input encoding CR_IN_BASE64HEADER matches the XCN_CRYPT_STRING_BASE64HEADER output
            // of CreateRequest, and no attribute string is passed, so the template comes only from
            // the request itself.
            int reqDisp = requestCertificate.Submit(
                (int)CertEncoding.CR_IN_BASE64HEADER, csr, null, caConfig);

            // Unlike the CMC path, only CR_DISP_ISSUED counts as success here; pending or
            // out-of-band issuance throws.
            if (reqDisp != (int)RequestDisposition.CR_DISP_ISSUED)
            {
                var err = $"Submitting CSR to CA {caConfig} failed. Disposition code returned from CA is {(RequestDisposition)reqDisp}";
                s_logger.ErrorFormat(err);
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertIssuingFailed, err);
            }

            s_logger.DebugFormat("Certificate was issued by CA {0}. Getting certificate", caConfig);
            // CR_OUT_BASE64 | CR_OUT_CHAIN is 0x1 | 0x100 = 0x101, a base64 PKCS#7 carrying the
            // issued certificate with its chain.
            var certificate = requestCertificate.GetCertificate((int)CertEncoding.CR_OUT_BASE64 | (int)CertExportOptions.CR_OUT_CHAIN);
            CertRequestLogHelper.SaveItemToDisk($"{ctxId}.p7b", certificate);

            s_logger.DebugFormat("Installing the certificate response");
            // AllowUntrustedRoot lets the response install even when the chain's root is not
            // trusted on this machine.
            requestInfo.InstallResponse(
                InstallResponseRestrictionFlags.AllowUntrustedRoot,
                certificate,
                EncodingType.XCN_CRYPT_STRING_BASE64_ANY,
                null
            );

            // Save the certificate for debug/analysis
            s_logger.DebugFormat("Saving the certificate");
            // The enrollment object's default indexer yields the installed certificate, not the
            // request, after InstallResponse.
            string cert = requestInfo[EncodingType.XCN_CRYPT_STRING_BASE64HEADER];
            CertRequestLogHelper.SaveItemToDisk($"{ctxId}.cer", cert);
            return cert;
        }

        #region Helper methods

        /// <summary>
        /// Wraps the client's PKCS#10 in a PKCS#7/CMC request signed by the enrollment agent, so
        /// the CA issues on behalf of requestorName.
        /// </summary>
        private static Tuple<bool, string> SubmitCsrAndGetResponsePrivate(string csr, string requestorName, string requestAgentThumbprint,
                                                                          bool raUsesMachineCtx, string caConfig, string certTemplateName)
        {
            // A Guid/ctxId for this request so that we can correlate different log items across threads
            string ctxId = Guid.NewGuid().ToString("N");

            s_logger.DebugFormat("Going to submit CSR with info: ctxId:{0}, requestoName:{1}, requestAgentThumbprint:{2}, caConfig:{3}, certTemplateName:{4}",
                                 ctxId, requestorName, requestAgentThumbprint, caConfig, certTemplateName);

            // Log the client csr
            CertRequestLogHelper.SaveItemToDisk($"{ctxId}.csr", csr);

            s_logger.DebugFormat("Loading CSR into Pkcs10 object...");

            // Decode the client provided csr and encode it into the CMC enrollment Cs
            var pkcs10 = new CX509CertificateRequestPkcs10();
            // BASE64_ANY accepts the CSR with or without PEM header lines.
            pkcs10.InitializeDecode(csr, EncodingType.XCN_CRYPT_STRING_BASE64_ANY);

            s_logger.DebugFormat("Initializing CMC request from pkcs10 - private key signed CSR");
            var pkcs7 = new CX509CertificateRequestPkcs7();
            pkcs7.InitializeFromInnerRequest(pkcs10);
            // RequesterName must be set before Encode, since it becomes part of the signed CMC
            // content.
            pkcs7.RequesterName = requestorName;
            
            s_logger.DebugFormat("Assigning signer certificate to CSR with thumbprint {0}. Uses machine context: {1}", 
                requestAgentThumbprint, raUsesMachineCtx);
            var signer = new CSignerCertificate();
            // The thumbprint is a hex string, hence XCN_CRYPT_STRING_HEXRAW; raUsesMachineCtx
            // picks the machine or user store that holds the agent certificate.
            signer.Initialize(raUsesMachineCtx, X509PrivateKeyVerify.VerifyNone, EncodingType.XCN_CRYPT_STRING_HEXRAW, requestAgentThumbprint);
            pkcs7.SignerCertificate = signer;

            s_logger.DebugFormat("Signing the PKCS7/CMC");
            // Encode signs with the agent key; the base64 form can only be read afterwards.
            pkcs7.Encode();
            var cmcCsr = pkcs7[EncodingType.XCN_CRYPT_STRING_BASE64HEADER];

            CertRequestLogHelper.SaveItemToDisk($"{ctxId}.pkcs7_csr", cmcCsr);

            // Submit and return the response (certIssued or reqId)
            s_logger.DebugFormat("Assigning cert template {0} and submitting to CA {1}", certTemplateName, caConfig);
            // Passed as a request attribute, for example "CertificateTemplate:UserAgent"; a name
            // containing a line break would add further attributes.
            string properties = string.Format("CertificateTemplate:{0}", certTemplateName);

            var requestCertificate = (ICertRequest)Activator.CreateInstance(Type.GetTypeFromProgID("CertificateAuthority.Request"));
            // Flags 0 is CR_IN_BASE64HEADER, matching the header form read from the PKCS#7 above.
            int dispositionStatus = requestCertificate.Submit(0, cmcCsr, properties, caConfig);

            return ProcessSubmitOrQueryResponse(ctxId, caConfig, requestCertificate, dispositionStatus);
        }

        /// <summary>
        /// Poll CA for specified RequestId to check whether CSR has been signed and approved
        /// or not.
        /// </summary>
        /// <param name="caConfig">The CA name and computer that contains the CA from the 
        /// CertificateAuthority Tool (certsrv, certtmpl and certutil). If null, default will be used</param>
        /// <returns>Returns Tuple of Tuple(bool certIssued, string data) where data is the issuedCert if certIssued
        ///  true. Otherwise, data is request Id to lookup CSR later</returns>
        public static Tuple<bool, string> PollForCsrStatus(string caConfig, string requestId)
        {
            ThrowIfStrIsNullOrWhiteSpace(requestId, nameof(requestId));

            if (string.IsNullOrWhiteSpace(caConfig))
            {
                caConfig = GetCertificateAuthorityConfig();
            }

            if (string.IsNullOrWhiteSpace(caConfig))
            {
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertAuthorityNotFound);
            }

            // Throws FormatException or OverflowException for a non-numeric or out-of-range id;
            // this method does not wrap them.
            int dwRequestId = int.Parse(requestId, NumberFormatInfo.InvariantInfo);

            s_logger.DebugFormat("Checking CSR status for request id {0} with CA {1}", requestId, caConfig);
            var requestCertificate = (ICertRequest)Activator.CreateInstance(Type.GetTypeFromProgID("CertificateAuthority.Request"));
            int dispositionStatus = requestCertificate.RetrievePending(dwRequestId, caConfig);

            // Process the submit/lookup response
            return ProcessSubmitOrQueryResponse(null, caConfig, requestCertificate, dispositionStatus);
        }

        /// <summary>
        /// Maps a CA disposition to (true, chain) when issued, (false, request id) when pending,
        /// and throws otherwise; callers keep the request id to poll later.
        /// </summary>
        private static Tuple<bool, string> ProcessSubmitOrQueryResponse(string ctxId, string caConfig, ICertRequest certRequest, int dispositionStatus)
        {

            if (dispositionStatus == (int)RequestDisposition.CR_DISP_ISSUED ||
                dispositionStatus == (int)RequestDisposition.CR_DISP_ISSUED_OUT_OF_BAND)
            {
                int reqId = certRequest.GetRequestId();
                s_logger.DebugFormat("Certificate was issued by CA {0}.  Request Id: {1}. Disposition status: {2}",
                    caConfig, reqId, (RequestDisposition)dispositionStatus);
                var certificate = certRequest.GetCertificate((int)CertEncoding.CR_OUT_BASE64 | (int)CertExportOptions.CR_OUT_CHAIN);

                CertRequestLogHelper.SaveItemToDisk($"{ctxId}.p7b", certificate);

                return Tuple.Create(true, certificate);
            }
            else if (dispositionStatus == (int)RequestDisposition.CR_DISP_UNDER_SUBMISSION)
            {
                int reqId = certRequest.GetRequestId();
                s_logger.DebugFormat("Certificate requested was accepted by CA {0}. Request Id: {1}. Needs additional approvals. Disposition status: {2}",
                    caConfig, reqId, (RequestDisposition)dispositionStatus);
                // The request id is returned as invariant digits so that PollForCsrStatus can
                // parse it back.
                return Tuple.Create(false, reqId.ToString(CultureInfo.InvariantCulture));
            }

            // GetDispositionMessage is read from the same ICertRequest, so it describes this
            // submit or retrieval.
            var err = $"Submitting request to CA {caConfig} failed. Disposition code returned from CA is {(RequestDisposition)dispositionStatus}. " +
                        $"Disposition message {certRequest.GetDispositionMessage()}";
            s_logger.ErrorFormat(err);
            throw new CertEnrollmentException(CertEnrollmentErrorCode.CertIssuingFailed, err);
        }

        /// <summary>
        /// Revokes cert API via WindowsCaClient
        /// </summary>
        /// <param name="serialNumber">Serial number of cert to revoke</param>
        /// <param name="caConfig">The CA name and computer that contains the CA from the 
        /// CertificateAuthority Tool (certsrv, certtmpl and certutil). If null, default will be used</param>
        public static void RevokeCertificate(string serialNumber, string caConfig)
        {
            ThrowIfStrIsNullOrWhiteSpace(serialNumber, nameof(serialNumber));

            if (string.IsNullOrWhiteSpace(caConfig))
            {
                caConfig = GetCertificateAuthorityConfig();
            }

            if (string.IsNullOrWhiteSpace(caConfig))
            {
                throw new CertEnrollmentException(CertEnrollmentErrorCode.CertAuthorityNotFound);
            }

            s_logger.WarnFormat("Revoking user certifcate with serial number {0}. Server: {1}", serialNumber, caConfig);

            var certAdmin = new CCertAdmin();
            // CERTIFICATE_HOLD is the one revocation reason that can later be undone; the
            // revocation time is set five minutes back.
            certAdmin.RevokeCertificate(caConfig, serialNumber, (int)CertRevocationReason.CRL_REASON_CERTIFICATE_HOLD, 
                DateTime.UtcNow.AddMinutes(-5));
        }

        /// <summary>
        /// Callers treat a null or whitespace result as CertAuthorityNotFound.
        /// </summary>
        private static string GetCertificateAuthorityConfig()
        {
            // Always use the CA associated with this connector
            return Certificate.GetCertificateAuthority();
        }

        private static void ThrowIfStrIsNullOrWhiteSpace(string arg, string argName)
        {
            if (string.IsNullOrWhiteSpace(arg))
            {
                s_logger.ErrorFormat("{0} cannot be null or empty string", argName);
                throw new ArgumentException($"{argName} cannot be null or empty string");
            }
        }

        #endregion
        #region Enums

        /// <summary>
        /// Values mirror the native CC_* flags; UIPICKCONFIGSKIPLOCALCA is 0x1 | 0x4 = 0x5.
        /// </summary>
        private enum CertAuthoritySearchConfig
        {
            CC_DEFAULTCONFIG = 0,
            CC_UIPICKCONFIG = 0x1,
            CC_FIRSTCONFIG = 0x2,
            CC_LOCALACTIVECONFIG = 0x4,
            CC_LOCALCONFIG = 0x3,
            CC_UIPICKCONFIGSKIPLOCALCA = CC_UIPICKCONFIG | CC_LOCALACTIVECONFIG
        }

        // Reference: https://docs.microsoft.com/en-us/windows/win32/api/certcli/ne-certcli-encodingtype
        private enum CertEncoding
        {
            /// <summary>
            /// Input and output flags share values, so CR_IN_BASE64HEADER and CR_OUT_BASE64HEADER
            /// are both 0.
            /// </summary>
            CR_IN_BASE64HEADER      = 0x00000000,
            CR_IN_BASE64            = 0x00000001,
            CR_IN_BINARY            = 0x00000002,
            CR_IN_ENCODEANY         = 0x000000ff,
            CR_OUT_BASE64HEADER     = 0,
            CR_OUT_BASE64           = 0x00000001,
            CR_OUT_BINARY           = 0x00000002
        }

        // Reference : https://docs.microsoft.com/en-us/windows/win32/api/certadm/ne-certadm-certadmin_revokecertificate_revocationreason
        private enum CertRevocationReason
        {
            CRL_REASON_UNSPECIFIED          =  0,
            CRL_REASON_KEY_COMPROMISE       =  0x1,
            CRL_REASON_CA_COMPROMISE        =  0x2,
            CRL_REASON_AFFILIATION_CHANGED  =  0x3,
            CRL_REASON_SUPERSEDED           =  0x4,
            CRL_REASON_CESSATION_OF_OPERATION = 0x5,
            CRL_REASON_CERTIFICATE_HOLD       = 0x6,
        }

        private enum RequestDisposition
        {
            /// <summary>
            /// Members count up from 0, so CR_DISP_ISSUED is 3 and CR_DISP_UNDER_SUBMISSION is 5,
            /// which must match the values the CA returns.
            /// </summary>
            CR_DISP_INCOMPLETE = 0,
            CR_DISP_ERROR,
            CR_DISP_DENIED,
            CR_DISP_ISSUED,
            CR_DISP_ISSUED_OUT_OF_BAND,
            CR_DISP_UNDER_SUBMISSION,
            CR_DISP_REVOKED,
            CCP_DISP_INVALID_SERIALNBR,
            CCP_DISP_CONFIG,
            CCP_DISP_DB_FAILED
        }


        /// <summary>
        /// Defines options for exporting the certificates. For more info, see CertExport method
        /// documentation.
        /// </summary>
        [Flags]
        private enum CertExportOptions
        {
            /// <summary>
            /// These bits are ORed with a CertEncoding output value when a certificate is fetched.
            /// </summary>
            CR_OUT_CHAIN = 0x000000100,
            CR_OUT_CRLS = 0x000000200
        }

        #endregion
    }


    /// <summary>
    /// Defines the file store that contains request and reply from the certsrv server.
    /// </summary>
    internal static class CertRequestLogHelper
    {
        /// <summary>
        /// Sort of logging specifically for cert requests. These have been found to be important for informing decisions about 
        /// support issues and need to be saved. For some problems, disk is the only place that those cert log bits are saved.
        /// 
        /// The folder contains files corresponding to csr request and resp.
        /// </summary>
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("CertRequestLogHelper");

        // Invariant name of the store directory
        internal static readonly string CertReqsFolderName = "CertReqs";

        /// <summary>
        /// Created once, when the type is first used; a failure here surfaces as
        /// TypeInitializationException on every later save.
        /// </summary>
        private static readonly DirectoryInfo s_storeDirectory = CreateStoreDirectory();

        static CertRequestLogHelper()
        {
            s_logger.DebugFormat("Cert requests folder is {0}", s_storeDirectory.FullName);
        }

        /// <summary>
        /// Create the cert requests folder next to the executing assembly
        /// See the doc for the class for its responsibility
        /// </summary>
        /// <returns>Returns the cert store</returns>
        private static DirectoryInfo CreateStoreDirectory()
        {
            var assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var certStorePath = Path.Combine(assemblyLocation, CertReqsFolderName);

            // Only Administrators and LocalSystem get entries, both inherited by subfolders and
            // files; the saved requests and certificates fall under this ACL.
            FileSystemAccessRule allowUserRead = new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow);
            FileSystemAccessRule allowServerRead = new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
                FileSystemRights.FullControl,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow);

            DirectorySecurity storeSecurity = new DirectorySecurity();
            storeSecurity.AddAccessRule(allowUserRead);
            storeSecurity.AddAccessRule(allowServerRead);

            // The security descriptor applies only when the folder is newly created; an existing
            // folder keeps its ACL.
            return Directory.CreateDirectory(certStorePath, storeSecurity);
        }

        internal static void SaveItemToDisk(string fileName, string contents)
        {
            // The file name comes from callers, a GUID plus extension, and a repeated name
            // overwrites the earlier file.
            var fullFileName = Path.Combine(s_storeDirectory.FullName, fileName);

            s_logger.DebugFormat("Saving response at {0}", fullFileName);
            // The content is written in full each time, never appended.
            File.WriteAllText(fullFileName, contents);
        }
    }
}
