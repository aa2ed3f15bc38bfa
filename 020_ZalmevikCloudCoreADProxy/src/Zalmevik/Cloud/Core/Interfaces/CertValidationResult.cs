using System.Runtime.Serialization;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Returns the result of the cert validation from the Proxy
    /// </summary>
    [DataContract]
    public class CertValidationResult
    {
        /// <summary>
        /// True only when the certificate chain verified on the proxy; false also covers an
        /// unverifiable chain.
        /// </summary>
        [DataMember(IsRequired = true)]
        public bool Validated { get; set; }
    }    
}
