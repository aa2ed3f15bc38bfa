/*
 * Serializable request carrying a certificate as raw bytes for validation.
 */
using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [Serializable]
    public class CertValidationRequest
    {
        public byte[] Cert;   
    }
}
