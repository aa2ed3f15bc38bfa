/*
 * Serializable data holders that describe certificate templates. Each template carries a minimum
 * key size, integer flag fields, OID name and value lists for extensions and EKUs, allowed crypto
 * providers, and renewal and validity periods. A response object pairs a template list with an
 * error code.
 */
using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    [System.Serializable]
    public class OidField
    {
        public string FriendlyName;
        public string Name;
        public string Value;

        public OidField()
        {
        }
    }

    [System.Serializable]
    public class CertificateTemplate
    {
        public string CommonName;
        public string FriendlyName;
        public int MinimumKeySize;

        public int PrivateKeyFlags;
        public int SubjectNameFlags;
        public int EnrollmentFlags;
        public int KeySpec;

        public List<OidField> Extensions;
        public List<OidField> Ekus;
        public List<string> CryptoProviders;

        public long RenewalPeriod;
        public long ValidityPeriod;

        public CertificateTemplate()
        {
        }
    }

    [System.Serializable]
    public class GetCertificateTemplateResponse
    {
        public List<CertificateTemplate> CertificateTemplates;
        public CertificateTemplateErrorCode ErrorCode;

        public override string ToString()
        {
            // A null list prints "None" instead of throwing, while an empty list prints 0, giving
            // text such as "ErrorCode: <code>, Template Count: 0".
            return string.Format("ErrorCode: {0}, Template Count: {1}", ErrorCode, (CertificateTemplates != null) ? CertificateTemplates.Count.ToString() : "None");
        }
    }
}
