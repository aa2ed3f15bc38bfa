/*
 * Exception raised by CodeSigningCertVerifier that carries the WinVerifyTrust result code, the
 * checked file path and the index of the failing signature. Its Message is rebuilt from the code
 * on every read: four known trust errors map to fixed text, and any other code is shown in
 * hexadecimal.
 */
using System;

namespace Zalmevik.DirectAuthorize.Common
{
    public class CodeSigningCertVerifierException : DirectAuthorizeException
    {
        #region Constructors
        /// <summary>
        /// Only these three values are stored; the path and the index are not part of Message and
        /// must be read from their properties.
        /// </summary>
        public CodeSigningCertVerifierException(UInt32 code, string path, int sigIndex)
        {
            this.ErrorCode = code;
            this.FilePath = path;
            this.SignatureIndex = sigIndex;
        }
        #endregion

        #region Public properties
        public UInt32 ErrorCode { get; private set; }
        public string FilePath { get; private set; }
        public int SignatureIndex { get; private set; }
        public override string Message { get { return GetMessage(); } }
        #endregion

        #region Private constants
        /// <summary>
        /// These are compared against the raw uint from WinVerifyTrust, so they stay in unsigned
        /// form.
        /// </summary>
        private const UInt32 TRUST_E_BAD_DIGEST = 0x80096010;
        private const UInt32 TRUST_E_NOSIGNATURE = 0x800B0100;
        private const UInt32 CERT_E_UNTRUSTEDROOT = 0x800B0109;
        private const UInt32 CERT_E_CHAINING = 0x800B010A;
        #endregion

        #region Private members
        private string GetMessage()
        {
            string errMsg = string.Empty;
            switch (this.ErrorCode)
            {
                case TRUST_E_BAD_DIGEST:
                    errMsg = "The digital signature of the object did not verify.";
                    break;
                case TRUST_E_NOSIGNATURE:
                    errMsg = "No signature was present in the subject.";
                    break;
                case CERT_E_UNTRUSTEDROOT:
                    errMsg = "A certificate chain processed correctly, but terminated in a root certificate which is not trusted by the trust provider.";
                    break;
                case CERT_E_CHAINING:
                    errMsg = "An internal certificate chaining error has occurred.";
                    break;
                default:
                    // Lowercase hex padded to eight digits; for example, code 0x1A yields "Error
                    // code: 0x0000001a".
                    errMsg = string.Format("Error code: 0x{0:x8}", this.ErrorCode);
                    break;
            }
            return errMsg;
        }
        #endregion
    }
}
