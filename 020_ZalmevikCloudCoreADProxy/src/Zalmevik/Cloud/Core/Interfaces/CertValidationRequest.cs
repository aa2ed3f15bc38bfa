using System.Runtime.Serialization;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Used to request a certificate validation on the Proxy
    /// </summary>
    [DataContract]
    public class CertValidationRequest
    {
        /// <summary>
        /// Who is submitting for validation?
        /// </summary>
        [DataMember(IsRequired = false)]
        public string Requestor { get; set; }
        /// <summary>
        /// This is the cert to validate
        /// </summary>
        [DataMember(IsRequired = true)]
        public byte[] Cert { get; set; }
    }    
}
