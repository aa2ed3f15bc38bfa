// Stand-in for the certificate services COM interops that 022's WindowsCertAuthorityClient uses, which
// no registry serves: CertAdmin (CERTADMINLib, certadm.dll: revoking a certificate) and the CA request
// interface of certcli.dll ("CertificateAuthority.Request"), imported under the namespace
// CertificateEnrollment that the client names. Called members only, as dispatch interfaces bound by
// name on the real COM objects, which exist on Windows alone.
using System;
using System.Runtime.InteropServices;

namespace CERTADMINLib
{
    [ComImport, Guid("34DF6950-7FB6-11D0-8817-00A0C903B83C"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICertAdmin
    {
        void RevokeCertificate([In, MarshalAs(UnmanagedType.BStr)] string strConfig, [In, MarshalAs(UnmanagedType.BStr)] string strSerialNumber,
            [In] int Reason, [In] DateTime Date);
    }

    [ComImport, Guid("37EABAF0-7FB6-11D0-8817-00A0C903B83C"), ClassInterface(ClassInterfaceType.None)]
    public class CCertAdminClass
    {
    }

    [ComImport, Guid("34DF6950-7FB6-11D0-8817-00A0C903B83C"), CoClass(typeof(CCertAdminClass))]
    public interface CCertAdmin : ICertAdmin
    {
    }
}

namespace CertificateEnrollment
{
    [ComImport, Guid("014E4840-5523-11D0-8812-00A0C903B83C"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICertRequest
    {
        int Submit([In] int Flags, [In, MarshalAs(UnmanagedType.BStr)] string strRequest,
            [In, MarshalAs(UnmanagedType.BStr)] string strAttributes, [In, MarshalAs(UnmanagedType.BStr)] string strConfig);

        int RetrievePending([In] int RequestId, [In, MarshalAs(UnmanagedType.BStr)] string strConfig);

        int GetRequestId();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetDispositionMessage();

        [return: MarshalAs(UnmanagedType.BStr)]
        string GetCertificate([In] int Flags);
    }
}
