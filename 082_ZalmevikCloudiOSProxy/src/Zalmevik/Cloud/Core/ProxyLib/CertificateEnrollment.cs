using System;
using System.Collections.Generic;
using System.Security.Principal;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Enrolls a certificate from an enterprise CA template through CertEnroll/CertCli COM
    /// (Windows only) and returns it with its private key as a base64 PFX. With Impersonate set,
    /// the request is built and submitted as Username@Domain (Kerberos S4U).
    /// </summary>
    public class CertificateEnrollment
    {
        /// <summary>
        /// CertEnroll's AlternativeNameType values.
        /// </summary>
        public enum AlternativeNameType
        {
            Rfc822Name = 2,
            Dns = 3,
            DirectoryName = 5,
            IpAddress = 8,
            UserPrincipalName = 11
        }

        private const int ContextUser = 1;
        private const int ContextMachine = 2;
        private const int XCN_CRYPT_STRING_BASE64 = 1;
        private const int CR_IN_BASE64 = 1;
        private const int CR_OUT_BASE64 = 1;
        private const int CR_DISP_ISSUED = 3;

        public string Username { get; set; }
        public string Domain { get; set; }
        public bool Impersonate { get; set; }
        public string Subject { get; set; }
        public string CertificateAuthority { get; set; }
        public string Template { get; set; }
        public string CertPassword { get; set; }
        public bool MachineContext { get; set; }
        public List<Tuple<AlternativeNameType, string>> AlternateSubjectNames { get; set; } = new List<Tuple<AlternativeNameType, string>>();

        /// <summary>
        /// The issued certificate as a base64 PFX protected by CertPassword, or null when the CA
        /// did not issue it.
        /// </summary>
        public string CreateCertificateFromTemplate()
        {
            WindowsImpersonationContext impersonation = Impersonate
                ? new WindowsIdentity(Username + "@" + Domain).Impersonate()
                : null;
            try
            {
                int context = MachineContext ? ContextMachine : ContextUser;
                dynamic request = New("X509Enrollment.CX509CertificateRequestPkcs10");
                request.InitializeFromTemplateName(context, Template);
                if (!string.IsNullOrEmpty(Subject))
                {
                    dynamic dn = New("X509Enrollment.CX500DistinguishedName");
                    dn.Encode(Subject, 0);
                    request.Subject = dn;
                }
                if (AlternateSubjectNames.Count > 0)
                {
                    dynamic names = New("X509Enrollment.CAlternativeNames");
                    foreach (var altName in AlternateSubjectNames)
                    {
                        dynamic name = New("X509Enrollment.CAlternativeName");
                        name.InitializeFromString((int)altName.Item1, altName.Item2);
                        names.Add(name);
                    }
                    dynamic extension = New("X509Enrollment.CX509ExtensionAlternativeNames");
                    extension.InitializeEncode(names);
                    request.X509Extensions.Add(extension);
                }

                dynamic enrollment = New("X509Enrollment.CX509Enrollment");
                enrollment.InitializeFromRequest(request);
                string csr = enrollment.CreateRequest(XCN_CRYPT_STRING_BASE64);

                dynamic certRequest = New("CertificateAuthority.Request");
                int disposition = certRequest.Submit(CR_IN_BASE64, csr, string.Empty, CertificateAuthority);
                if (disposition != CR_DISP_ISSUED)
                    return null;
                string certificate = certRequest.GetCertificate(CR_OUT_BASE64);
                enrollment.InstallResponse(0, certificate, XCN_CRYPT_STRING_BASE64, CertPassword);
                return enrollment.CreatePFX(CertPassword, 0, XCN_CRYPT_STRING_BASE64);
            }
            finally
            {
                if (impersonation != null)
                    impersonation.Undo();
            }
        }

        private static dynamic New(string progId)
        {
            return Activator.CreateInstance(Type.GetTypeFromProgID(progId, true));
        }
    }
}
