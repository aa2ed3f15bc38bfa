using Zalmevik.DirectAudit.Common.Logic.Properties;
using System;

namespace Zalmevik.DirectAudit.Common.Logic.Api.DB
{
    /// <summary>
    /// Class to store method related to session.
    /// </summary>
    public class SessionHelper
    {
        /// <summary>
        /// Gets the error message from the session data integrity failure status code.
        /// </summary>
        /// <param name="status">The status code.</param>
        /// <param name="source">The source of the data integrity check failure.</param>
        /// <param name="databaseName">The database name where the data integrity check fails.</param>
        /// <returns>Returns the error message from the session data integrity failure status code.</returns>
        public static string GetSessionDataIntegrityCheckErrorMessage(int status, string source, string databaseName)
        {
            // Empty or null source and database names become "<N/A>" so the formatted messages
            // never show a blank placeholder.
            if (String.IsNullOrEmpty(source))
            {
                // Not a valid string in audit trail.
                source = "<N/A>";
            }

            if (String.IsNullOrEmpty(databaseName))
            {
                // Not a valid string in audit trail.
                databaseName = "<N/A>";
            }

            switch (status)
            {
                case (int)SessionDataIntegrityState.Warning_IntegrityCheckIsNotEnabled:
                    return String.Format(Resources.ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_IC_NOT_ENABLED, databaseName);
                case (int)SessionDataIntegrityState.Warning_SessionNotFound:
                    return String.Format(Resources.ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_SESSION_NOT_FOUND, databaseName);
                case (int)SessionDataIntegrityState.Error_FinalThumbprintIsNull:
                    return String.Format(Resources.ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_MISSING_FINAL_THUMBPRINT, databaseName);
                case (int)SessionDataIntegrityState.Error_FinalThumbprintIsNotValid:
                    return String.Format(Resources.ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_INVALID_FINAL_THUMBPRINT, databaseName);
                case (int)SessionDataIntegrityState.Error_ThumbprintIsNull:
                    return String.Format(Resources.ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_MISSING_THUMBPRINT, source, databaseName);
                case (int)SessionDataIntegrityState.Error_ThumbprintIsNotValid:
                    return String.Format(Resources.ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED_INVALID_THUMBPRINT, source, databaseName);
                case (int)SessionDataIntegrityState.Error_UnknownErrorFound:
                    // The unknown-error message takes no arguments, so source and database name
                    // are not part of it.
                    return Resources.ERROR_SESSION_DATA_INTEGRITY_CHECK_FAILED;
                // Codes -1 and 0 are treated as having no failure to report and return null rather
                // than a message.
                case -1:
                case 0:
                    return null;
                default:
                    // Any code that is not mapped above throws, so a new integrity state must be
                    // added here before it is returned.
                    throw new InvalidOperationException(string.Format("Status code {0} is not valid.", status));
            }
        }
    }
}
