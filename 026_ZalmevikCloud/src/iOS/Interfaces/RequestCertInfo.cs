using System;
using System.Collections.Generic;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    /// <summary>
    /// Parameters for a certificate request; MachineContext selects machine or user context.
    /// </summary>
    [Serializable]
    public class RequestCertInfo
    {
        /// <summary>
        /// Certificate Subject Alternative Name.
        /// </summary>
        public List<String> SubjectAlternativeName { get; set; }

        /// <summary>
        /// Certification subject
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Certification Authority
        /// </summary>
        public string CertificateAuthority { get; set; }

        /// <summary>
        /// Certification Template
        /// </summary>
        public string Template { get; set; }

        /// <summary>
        /// Operating Context is MACHINE, otherwise is USER domain.
        /// </summary>
        public bool MachineContext { get; set; }

        /// <summary>
        /// Alternate subject names. It is a list of strings pairs. Each item in the 
        /// list has a type enum which can be converted into a string, and a string value.
        /// </summary>
        public List<Tuple<CertAltNameType, string>> AlternateSubjectNames { get; set; }
    }
}
