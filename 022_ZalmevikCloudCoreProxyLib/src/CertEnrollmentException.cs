/*
 * Carries a certificate enrollment error code with the exception, so callers can branch on
 * ErrorCode instead of parsing text. Every constructor records a code. The ones without an
 * explicit message derive the text from the code through GetErrorMessage, and the parameterless
 * one uses Failed.
 */
using System;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public class CertEnrollmentException : Exception
    {
        #region Properties
        public CertEnrollmentErrorCode ErrorCode { get; private set; }
        #endregion


        #region Constructors
        public CertEnrollmentException()
            : base(GetErrorMessage(CertEnrollmentErrorCode.Failed))
        {
            this.ErrorCode = CertEnrollmentErrorCode.Failed;
        }

        /// <summary>
        /// The caller's message is used as given and GetErrorMessage is not consulted, so the text
        /// need not agree with the code.
        /// </summary>
        public CertEnrollmentException(CertEnrollmentErrorCode enrollErrorCode, string message) : base(message)
        {
            this.ErrorCode = enrollErrorCode;
        }

        public CertEnrollmentException(CertEnrollmentErrorCode enrollErrorCode)
            : base(GetErrorMessage(enrollErrorCode))
        {
            this.ErrorCode = enrollErrorCode;
        }

        public CertEnrollmentException(CertEnrollmentErrorCode enrollErrorCode, Exception ex)
            : base(GetErrorMessage(enrollErrorCode), ex)
        {
            this.ErrorCode = enrollErrorCode;
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Maps each code to fixed text. Success yields null, which makes the base Exception fall
        /// back to its default message; any code not listed gets the same text as Failed.
        /// </summary>
        private static string GetErrorMessage(CertEnrollmentErrorCode errorCode)
        {
            switch (errorCode)
            {
                case CertEnrollmentErrorCode.CertAuthorityNotFound:
                    return "Certificate Authority could not be located.";
                case CertEnrollmentErrorCode.CertSignerInvalidOrNotFound:
                    return "Enrollment agent certificate is invalid or not found";
                case CertEnrollmentErrorCode.CertTemplateNotSet:
                    return "Certificate was not issued because certificate template was not specified";
                case CertEnrollmentErrorCode.InvalidArgument:
                    return "Some of the arguments specified were invalid";                
                case CertEnrollmentErrorCode.Failed:
                    return "Certificate enrollment operation failed.";
                case CertEnrollmentErrorCode.Success:
                    return null;
                default:
                    return "Certificate enrollment operation failed.";
            }
        }
        #endregion
    }

}
