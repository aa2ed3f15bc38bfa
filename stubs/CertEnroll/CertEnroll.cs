// Stand-in for the CertEnroll COM interop (CERTENROLLLib, certenroll.dll), which no registry serves:
// the types that 022's WindowsCertAuthorityClient and 022's own CertEnroll declarations (built in this
// project too) name, and only the members they call. The COM objects exist on Windows alone: the
// coclasses carry CertEnroll's CLSIDs, and the interfaces declared here are dispatch interfaces, so a
// call binds by member name on the real object. Off Windows, creating one fails as COM does there.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// A primary interop assembly, so users embed the types they use (as the connector did), under CertEnroll's type library id.
[assembly: ImportedFromTypeLib("CERTENROLLLib")]
[assembly: Guid("728ab348-217d-11da-b2a4-000e7bbb2b09")]

namespace CERTENROLLLib
{
    /// <summary>
    /// 022's CertEnroll declarations, built here, carry [TypeIdentifier] as the copies a program embeds
    /// do. In the interop assembly itself they are the originals: this attribute, found first in their
    /// namespace, takes the place of the runtime's, so users of this assembly see no embedded types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Enum)]
    internal sealed class TypeIdentifierAttribute : Attribute
    {
        public TypeIdentifierAttribute()
        {
        }

        public TypeIdentifierAttribute(string scope, string identifier)
        {
        }
    }

    public enum EncodingType
    {
        XCN_CRYPT_STRING_BASE64HEADER = 0,
        XCN_CRYPT_STRING_BASE64 = 1,
        XCN_CRYPT_STRING_BASE64_ANY = 6,
        XCN_CRYPT_STRING_HEXRAW = 12,
    }

    public enum EnrollmentTemplateProperty
    {
    }

    [ComImport, Guid("728AB341-217D-11DA-B2A4-000E7BBB2B09"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IX509CertificateRequest
    {
    }

    [ComImport, Guid("728AB344-217D-11DA-B2A4-000E7BBB2B09"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IX509CertificateRequestPkcs7 : IX509CertificateRequest
    {
    }

    [ComImport, Guid("728AB350-217D-11DA-B2A4-000E7BBB2B09"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IX509Enrollment2
    {
        void InitializeFromTemplateName([In] X509CertificateEnrollmentContext Context, [In, MarshalAs(UnmanagedType.BStr)] string strTemplateName);

        [return: MarshalAs(UnmanagedType.BStr)]
        string CreateRequest([In] EncodingType Encoding);

        void InstallResponse([In] InstallResponseRestrictionFlags Restrictions, [In, MarshalAs(UnmanagedType.BStr)] string strResponse,
            [In] EncodingType Encoding, [In, MarshalAs(UnmanagedType.BStr)] string strPassword);

        [IndexerName("Certificate")]
        string this[[In] EncodingType Encoding] { [return: MarshalAs(UnmanagedType.BStr)] get; }
    }

    [ComImport, Guid("728AB33D-217D-11DA-B2A4-000E7BBB2B09"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISignerCertificate
    {
        void Initialize([In] bool MachineContext, [In] X509PrivateKeyVerify VerifyType, [In] EncodingType Encoding,
            [In, MarshalAs(UnmanagedType.BStr)] string strCertificate);
    }

    [ComImport, Guid("884E2046-217D-11DA-B2A4-000E7BBB2B09"), ClassInterface(ClassInterfaceType.None)]
    public class CX509EnrollmentClass
    {
    }

    [ComImport, Guid("728AB350-217D-11DA-B2A4-000E7BBB2B09"), CoClass(typeof(CX509EnrollmentClass))]
    public interface CX509Enrollment : IX509Enrollment2
    {
    }

    [ComImport, Guid("884E2042-217D-11DA-B2A4-000E7BBB2B09"), ClassInterface(ClassInterfaceType.None)]
    public class CX509CertificateRequestPkcs10Class
    {
    }

    [ComImport, Guid("728AB35B-217D-11DA-B2A4-000E7BBB2B09"), CoClass(typeof(CX509CertificateRequestPkcs10Class))]
    public interface CX509CertificateRequestPkcs10 : IX509CertificateRequestPkcs10V2
    {
    }

    [ComImport, Guid("884E2044-217D-11DA-B2A4-000E7BBB2B09"), ClassInterface(ClassInterfaceType.None)]
    public class CX509CertificateRequestPkcs7Class
    {
    }

    [ComImport, Guid("728AB35C-217D-11DA-B2A4-000E7BBB2B09"), CoClass(typeof(CX509CertificateRequestPkcs7Class))]
    public interface CX509CertificateRequestPkcs7 : IX509CertificateRequestPkcs7V2
    {
    }

    [ComImport, Guid("884E203D-217D-11DA-B2A4-000E7BBB2B09"), ClassInterface(ClassInterfaceType.None)]
    public class CSignerCertificateClass
    {
    }

    [ComImport, Guid("728AB33D-217D-11DA-B2A4-000E7BBB2B09"), CoClass(typeof(CSignerCertificateClass))]
    public interface CSignerCertificate : ISignerCertificate
    {
    }

    // Types that 022's declarations name as parameters and properties; nothing calls a member of them.
    [ComImport, Guid("728AB30C-217D-11DA-B2A4-000E7BBB2B09"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CX509PrivateKey
    {
    }

    [ComImport, Guid("728AB303-217D-11DA-B2A4-000E7BBB2B09"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CX500DistinguishedName
    {
    }

    [ComImport, Guid("728AB300-217D-11DA-B2A4-000E7BBB2B09"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface CObjectId
    {
    }

    [ComImport, Guid("728AB30D-217D-11DA-B2A4-000E7BBB2B09")]
    public interface CX509Extension : IX509Extension
    {
    }

    [ComImport, Guid("728AB30E-217D-11DA-B2A4-000E7BBB2B09")]
    public interface CX509Extensions : IX509Extensions
    {
    }
}
