/*
 * Fetches an enrollment challenge password over HTTP and cuts it out of the returned HTML page.
 * GetEnrollmentPassword calls DownloadPasswordContent first. That method sends a GET with Windows
 * credentials, a Basic header or no credentials, depending on the auth mode, and decodes the body
 * as UTF-16 text. The text then goes to ParsePassword. Failures surface as exceptions, which
 * ScepClient turns into error states.
 */
using System;
using System.Net;
using System.Text;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.Interfaces;

namespace Zalmevik.Cloud.Mobile.DerivedCredsPlugin
{
    public static class MicrosoftNdesUtility
    {
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("MicrosoftNdesUtility");


        internal static string GetEnrollmentPassword(string passwordUrl, ScepPasswordUrlAuthMode authMode, DataEntity authData)
        {
            string passwordResponse = DownloadPasswordContent(passwordUrl, authMode, authData);
            return ParsePassword(passwordResponse);
        }

        /// <summary>
        /// Extracts the text between the challenge marker and the next space. Example: for
        /// "...password is: &lt;B&gt; 9F3A21C7 &lt;/B&gt;...", startNdx moves past the marker,
        /// which ends in a space, to '9'. endNdx then finds the space before "&lt;/B&gt;", so the
        /// result is "9F3A21C7".
        /// </summary>
        private static string ParsePassword(string htmlResponse)
        {
            if (string.IsNullOrWhiteSpace(htmlResponse))
            {
                s_logger.WarnFormat("Password response from SCEP server was null or empty");
                throw new ArgumentException("Password response from SCEP server was null or empty");
            }

            //check setting to log password value
            var logPasswordInResponse = Settings.GetBool("Scep.LogEnrollmentPasswordResponse", false);

            if (logPasswordInResponse)
            {
                s_logger.DebugFormat("Password query response: {0}", htmlResponse);
            }

            var startNdx = htmlResponse.IndexOf("The enrollment challenge password is: <B> ", StringComparison.Ordinal);

            if (startNdx <= 0)
            {
                s_logger.WarnFormat("No enrollment challenge found in HTML response");
                throw new InvalidOperationException("No enrollment challenge found in HTML response");
            }

            startNdx = startNdx + "The enrollment challenge password is: <B> ".Length;
            // The search starts at the password's first character, so the marker's own trailing
            // space is never matched. When no later space exists, IndexOf gives -1 and the
            // exception below is thrown.
            var endNdx = htmlResponse.IndexOf(" ", startNdx, StringComparison.Ordinal);

            if (endNdx <= 0)
            {
                s_logger.WarnFormat("No enrollment challenge found in HTML response - end tag missing");
                throw new InvalidOperationException("No enrollment challenge found in HTML response - end tag missing");
            }

            var password = htmlResponse.Substring(startNdx, endNdx - startNdx);
            password = password.Trim();

            //check setting to log password value
            if (logPasswordInResponse)
            {
                s_logger.DebugFormat("Parsed enrollment password is {0}", password);
            }

            return password;
        }

        private static string DownloadPasswordContent(string passwordUrl, ScepPasswordUrlAuthMode authMode, DataEntity authData)
        {
            // Client-certificate mode is rejected before any request is sent, and ScepClient
            // reports it as a Failed state.
            if (authMode == ScepPasswordUrlAuthMode.ClientCert)
            {
                throw new NotSupportedException("Certificate mode is not supported");
            }

            s_logger.DebugFormat("Enrollment password URL is {0}. Auth mode is {1}", passwordUrl, authMode);

            // The lambda configures the outgoing request. Windows mode sends the process's default
            // credentials, every mode follows redirects, and only Basic mode adds a header.
            using (var passwordResponse = new HttpClient().GET(passwordUrl, (wb) =>
            {
                if (authMode == ScepPasswordUrlAuthMode.Windows)
                {
                    wb.UseDefaultCredentials = true;
                }

                wb.AllowAutoRedirect = true;

                if (authMode == ScepPasswordUrlAuthMode.Basic)
                {
                    // The Basic header value is the base64 of ASCII "user:password". For user "u"
                    // and password "p" this is "Basic dTpw".
                    Byte[] postBytes = Encoding.ASCII.GetBytes(string.Format("{0}:{1}", authData.Get(ScepPasswordUrlAuthDataFields.BasicAuthUserName), authData.Get(ScepPasswordUrlAuthDataFields.BasicAuthPassword)));
                    wb.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(postBytes));
                }
            }))
            {
                var postResponse = HttpClient.GetPostResponse(passwordResponse);
                // The body bytes are decoded as UTF-16 little-endian, so ParsePassword's ordinal
                // search runs on that decoded text.
                return Encoding.Unicode.GetString(postResponse);
            }
        }
    }
}
