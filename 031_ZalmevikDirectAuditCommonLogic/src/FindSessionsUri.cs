using System;
using System.Web;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Parses DirectAudit uri's with the following format: cda://installation/ses_id
    /// to extract installation name and id of the uri. 
    /// </summary>
    public class FindSessionsUri
    {
        /// <summary>
        /// Count of parts required after the split: the installation name, then the session id or
        /// search part.
        /// </summary>
        private const int Length = 2;
        public const string Schema = "cda://";
        public const string Search = "search=";

        public string InstallationName { get; private set; }
        public string Aql { get; private set; }
        public string SessionID { get; private set; }

        /// <summary>
        /// FindSessionsUri constructor
        /// </summary>
        /// <param name="uri">DirectAudit uri</param>
        public FindSessionsUri(Uri uri)
        {
            // Uri.ToString gives the unescaped form, and the text is URL-decoded again below.
            InitFindSessionsUri(uri.ToString());
        }

        /// <summary>
        /// FindSessionsUri/AQL constructor
        /// </summary>
        /// <param name="uri">DirectAudit uri</param>
        private void InitFindSessionsUri(string uri)
        {
            if (string.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri", "A valid URI may not be constructed with a null or empty Uri string");
            }

            if (!uri.StartsWith(Schema, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentNullException("uri", string.Format("Expected a URI starting with {0}, not '{1}'", Schema, uri));
            }

            uri = HttpUtility.UrlDecode(uri);
            var tokens = uri.Substring(Schema.Length)
                  .Split(new[] { "/", "?" }, StringSplitOptions.RemoveEmptyEntries);

            if (tokens.Length != Length)
            {
                throw new ArgumentException(
                    string.Format("Incorrect usage. Usage: {0}installation_name/session_id or {0}installation_name?search=<search_criteria>)", Schema));
            }

            InstallationName = tokens[0];
            var tmpId = tokens[1];

            if (tmpId.StartsWith(Search, StringComparison.OrdinalIgnoreCase))
            {
                if (tmpId.Length <= Search.Length)
                {
                    throw new ArgumentException("Invalid search criteria.");
                }

                // remove embedded quotes, if present: search="abc"
                if (tmpId[Search.Length] == '"' && tmpId.EndsWith("\"") && tmpId.Length > Search.Length + 2)
                {
                    // For search="abc", the length is 12, so Substring(8, 3) gives abc. The length
                    // test keeps a bare search="" from reaching this branch.
                    Aql = tmpId.Substring(Search.Length + 1, tmpId.Length - Search.Length - 2).Trim();
                }
                else
                {
                    Aql = tmpId.Substring(Search.Length).Trim();
                }
            }
            else
            {
                try
                {
                    // The Guid is built only to check the format. SessionID keeps the text exactly
                    // as given.
                    Guid id = new Guid(tmpId);
                    SessionID = tmpId;
                }
                catch (FormatException)
                {
                    // Turns the format failure into an ArgumentException, like the usage error
                    // above.
                    throw new ArgumentException(string.Format("{0} is not a valid Session id.", tmpId));
                }
            }
        }
    }
}
