using System;
using System.Linq;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// A class to hold the string representation of a URI pointing to a Zalmevik DirectAudit session.  As it
    /// is possible to store references to sessions from other DirectAudit installations, this class forms those
    /// identifiers.
    /// </summary>
    public class SessionUri
    {
        /// <summary>
        /// Prefix that every parsed string must start with, and that ToString always writes first.
        /// </summary>
        public const string Schema = "rep://";

        public string InstallationName { get; private set; }
        public Guid SessionGuid { get; private set; }

        /// <summary>
        /// Construct a new SessionUri with the given installation name and session Guid
        /// </summary>
        /// <param name="installationName">The DirectAudit installation name</param>
        /// <param name="sessionGuid">The session Guid</param>
        public SessionUri(string installationName, Guid sessionGuid)
        {
            // Both parts are checked here, so an object built this way always has a non-empty name
            // and a non-empty Guid.
            if (string.IsNullOrEmpty(installationName))
            {
                throw new ArgumentException("A SessionUri may not be constructed with a null " +
                    "or empty Installation name", "installationName");
            }

            if (sessionGuid == Guid.Empty)
            {
                throw new ArgumentException("A SessionUri may not be constructed with an empty " + 
                    "Session Guid", "sessionGuid");
            }

            this.InstallationName = installationName;
            this.SessionGuid = sessionGuid;
        }

        /// <summary>
        /// Construct a new SessionUri with the given Uri
        /// </summary>
        /// <param name="uri">The Uri object handle</param>
        public SessionUri(Uri uri)
        {
            ProcessUri(uri.ToString());
        }

        /// <summary>
        /// Fill in the class' properities with the given input string
        /// </summary>
        /// <param name="uriString">The uri string to process</param>
        private void ProcessUri(string uriString)
        {
            //
            // E.g. "rep://installationName/sessionGuid"
            //

            if (string.IsNullOrEmpty(uriString))
            {
                throw new ArgumentException("A SessionUri may not be constructed with a null or" +
                    " empty Uri string", "uriString");
            }

            if (!uriString.StartsWith(Schema, StringComparison.Ordinal))
            {
                throw new ArgumentException(string.Format("Expected a SessionUri starting with {0}, not '{1}'",
                    Schema, uriString), "uriString");
            }

            string[] components = uriString.Substring(Schema.Length).Split('/');

            if (components.Length == 2 && !string.IsNullOrEmpty(components[0]))
            {
                // The name is URL-decoded here because ToString escapes it, so "My%20Site" reads
                // back as "My Site".
                this.InstallationName = System.Web.HttpUtility.UrlDecode(components[0]);
                try
                {
                    // A FormatException from a bad Guid is swallowed so that the code falls
                    // through to the single error below, which quotes the whole input.
                    this.SessionGuid = new Guid(components[1]);
                    return;
                }catch(System.FormatException)
                { }

            }

            //
            // If we got here, either the uri uri was too short and we couldn't
            // split it in two parts, or we got a empty/null installation name or session Guid
            //
            throw new ArgumentException(string.Format("Expected a SessionUri in the form {0}" +
                "<InstallationName>/<SessionGuid>, not '{1}'", Schema, uriString), "uriString");
        }

        /// <summary>
        /// Convert the class' values to the appropriate string representation.
        /// </summary>
        /// <returns>The Uri string</returns>
        public override string ToString()
        {
            // The name is escaped so a slash in it cannot add a third part. "D" writes the Guid as
            // 32 hex digits with hyphens, which the Guid constructor in ProcessUri parses back.
            return string.Format("{0}{1}/{2:D}", Schema, Uri.EscapeDataString(InstallationName), SessionGuid);
        }
    }
}
