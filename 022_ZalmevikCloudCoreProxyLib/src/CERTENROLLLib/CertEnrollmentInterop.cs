/*
 * Declares local COM interop definitions for part of the Windows certificate enrollment
 * (CertEnroll) API: PKCS#10 and PKCS#7 request interfaces, template and extension collections, and
 * the enumerations they take. Each type carries ComImport with a Guid, or TypeIdentifier with a
 * type library scope and name, so the runtime treats it as the same type as a matching definition
 * and forwards calls to the COM object. GUIDs, DispIds and enum values must match the type library
 * exactly; a wrong number breaks the call at run time, not the build. The members support building
 * a PKCS#10 request, wrapping it in a PKCS#7 request, encoding it and reading RawData.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

namespace CERTENROLLLib
{
    /// <summary>
    /// Because it derives from IX509CertificateRequest, a PKCS#10 request can be passed as the
    /// inner request to IX509CertificateRequestPkcs7V2.InitializeFromInnerRequest.
    /// </summary>
    [ComImport]
    [Guid("728AB342-217D-11DA-B2A4-000E7BBB2B09")]
    [TypeIdentifier]
    public interface IX509CertificateRequestPkcs10 : IX509CertificateRequest
    {
        /// <summary>
        /// The context chooses whether the request is built for the user or the machine; the
        /// template name ties the request to an enrollment template.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809345)]
        void InitializeFromPrivateKey([In] X509CertificateEnrollmentContext Context, [In] [MarshalAs(UnmanagedType.Interface)] CX509PrivateKey pPrivateKey, [In] [MarshalAs(UnmanagedType.BStr)] string strTemplateName);

        /// <summary>
        /// Both accessors pass the subject as a COM interface pointer, so assign a
        /// distinguished-name object, not a string.
        /// </summary>
        [DispId(1610809357)]
        CX500DistinguishedName Subject
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809357)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809357)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }

        /// <summary>
        /// Read-only: add extensions to the returned collection rather than assigning a new one.
        /// </summary>
        [DispId(1610809366)]
        CX509Extensions X509Extensions
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809366)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport]
    [Guid("728AB35B-217D-11DA-B2A4-000E7BBB2B09")]
    [TypeIdentifier]
    public interface IX509CertificateRequestPkcs10V2 : IX509CertificateRequestPkcs10
    {

        /// <summary>
        /// Leaving Encoding out treats strEncodedData as base64 without PEM header lines.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809348)]
        void InitializeDecode([In] [MarshalAs(UnmanagedType.BStr)] string strEncodedData, [In] EncodingType Encoding = EncodingType.XCN_CRYPT_STRING_BASE64);
    }

    [ComImport]
    [Guid("728AB35C-217D-11DA-B2A4-000E7BBB2B09")]
    [TypeIdentifier]
    public interface IX509CertificateRequestPkcs7V2 : IX509CertificateRequestPkcs7
    {
        /// <summary>
        /// Call after the inner request, requester name and signer certificate are set; RawData is
        /// only available once the request is encoded.
        /// </summary>
        [DispId(1610743809)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Encode();

        /// <summary>
        /// COM exposes RawData as a property taking an encoding argument, which C# can only declare
        /// as an indexer; IndexerName keeps the name RawData, and C# callers write
        /// request[encoding].
        /// </summary>
        [IndexerName("RawData")]
        [DispId(1610743832)]
        string this[[In] EncodingType Encoding = EncodingType.XCN_CRYPT_STRING_BASE64]
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743832)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1610809346)]
        void InitializeFromInnerRequest([In] [MarshalAs(UnmanagedType.Interface)] IX509CertificateRequest pInnerRequest);

        /// <summary>
        /// Names the account the request is made on behalf of, used together with
        /// SignerCertificate.
        /// </summary>
        [DispId(1610809348)]
        string RequesterName
        {
            [DispId(1610809348)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809348)]
            set;
        }

        [DispId(1610809350)]
        CSignerCertificate SignerCertificate
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809350)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610809350)]
            [param: In]
            [param: MarshalAs(UnmanagedType.Interface)]
            set;
        }
    }

    [ComImport]
    [Guid("54244A13-555A-4E22-896D-1B0E52F76406")]
    [TypeIdentifier]
    public interface IX509CertificateTemplate
    {
        /// <summary>
        /// Marshaled as a VARIANT into object; its runtime type depends on the requested property,
        /// so the caller must cast it.
        /// </summary>
        [DispId(1610743808)]
        [IndexerName("Property")]
        object this[[In] EnrollmentTemplateProperty Property]
        {
            [DispId(1610743808)]
            [return: MarshalAs(UnmanagedType.Struct)]
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
    }

    [ComImport]
    [Guid("13B79003-2181-11DA-B2A4-000E7BBB2B09")]
    [TypeIdentifier]
    [DefaultMember("ItemByIndex")]
    public interface IX509CertificateTemplates : System.Collections.IEnumerable
    {
        /// <summary>
        /// DispId -4 is the standard enumerator slot; the custom marshaler turns the COM
        /// IEnumVARIANT into an IEnumerator so foreach works, and new hides the inherited
        /// IEnumerable member.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();
    }

    [ComImport]
    [Guid("728AB30D-217D-11DA-B2A4-000E7BBB2B09")]
    [TypeIdentifier]
    public interface IX509Extension
    {
        [DispId(1610743809)]
        CObjectId ObjectId
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1610743809)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [ComImport]
    [Guid("728AB30E-217D-11DA-B2A4-000E7BBB2B09")]
    [DefaultMember("ItemByIndex")]
    [TypeIdentifier]
    public interface IX509Extensions : System.Collections.IEnumerable
    {
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new System.Collections.IEnumerator GetEnumerator();

        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall)]
        void Add([In] [MarshalAs(UnmanagedType.Interface)] CX509Extension pVal);
    }

    /// <summary>
    /// The values are powers of two meant to be OR-ed, e.g. AllowUntrustedCertificate |
    /// AllowUntrustedRoot is 6; without a Flags attribute, ToString prints such a combination as a
    /// number.
    /// </summary>
    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.InstallResponseRestrictionFlags")]
    public enum InstallResponseRestrictionFlags
    {
        AllowNone = 0,
        AllowNoOutstandingRequest = 1,
        AllowUntrustedCertificate = 2,
        AllowUntrustedRoot = 4,
    }

    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.PFXExportOptions")]
    public enum PFXExportOptions
    {
        PFXExportEEOnly = 0,
        PFXExportChainNoRoot = 1,
        PFXExportChainWithRoot = 2,
    }

    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509CertificateEnrollmentContext")]
    public enum X509CertificateEnrollmentContext
    {
        ContextUser = 1,
        ContextMachine = 2,
        ContextAdministratorForceMachine = 3,
    }

    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509EnrollmentAuthFlags")]
    public enum X509EnrollmentAuthFlags
    {
        X509AuthNone = 0,
        X509AuthAnonymous = 1,
        X509AuthKerberos = 2,
        X509AuthUsername = 4,
        X509AuthCertificate = 8,
    }

    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509EnrollmentPolicyLoadOption")]
    public enum X509EnrollmentPolicyLoadOption
    {
        LoadOptionDefault = 0,
        LoadOptionCacheOnly = 1,
        LoadOptionReload = 2,
        LoadOptionRegisterForADChanges = 4,
    }

    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509KeySpec")]
    public enum X509KeySpec
    {
        XCN_AT_NONE = 0,
        XCN_AT_KEYEXCHANGE = 1,
        XCN_AT_SIGNATURE = 2,
    }

    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509PrivateKeyUsageFlags")]
    public enum X509PrivateKeyUsageFlags
    {
        XCN_NCRYPT_ALLOW_USAGES_NONE = 0,
        XCN_NCRYPT_ALLOW_DECRYPT_FLAG = 1,
        XCN_NCRYPT_ALLOW_SIGNING_FLAG = 2,
        XCN_NCRYPT_ALLOW_KEY_AGREEMENT_FLAG = 4,
        /// <summary>
        /// Has the low 24 bits set, so it contains the decrypt, signing and key agreement bits.
        /// </summary>
        XCN_NCRYPT_ALLOW_ALL_USAGES = 16777215,
    }

    [TypeIdentifier("728ab348-217d-11da-b2a4-000e7bbb2b09", "CERTENROLLLib.X509PrivateKeyVerify")]
    public enum X509PrivateKeyVerify
    {
        VerifyNone = 0,
        VerifySilent = 1,
        VerifySmartCardNone = 2,
        VerifySmartCardSilent = 3,
        VerifyAllowUI = 4,
    }
}
