/*
 * Exception helpers. One binds the runtime's private stack-trace preserving method once through
 * reflection, so callers can keep an exception's trace when it is thrown again. The other formats
 * a WebException with its status, plus the status code and response body for HTTP responses, for
 * logging.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;

namespace Zalmevik.Dravonex.Core.Exceptions
{
    public static class Extensions
    {
        private static readonly Action<Exception> s_preserveInternalException;

        static Extensions()
        {
            // If the runtime has no such non-public method, GetMethod returns null and
            // CreateDelegate throws. The type initializer then fails, and every member of this
            // class throws TypeInitializationException.
            MethodInfo preserveMethod = typeof(Exception).GetMethod("InternalPreserveStackTrace", BindingFlags.Instance | BindingFlags.NonPublic);
            // An open instance delegate: the exception passed at call time becomes the object the
            // method runs on.
            s_preserveInternalException = (Action<Exception>)Delegate.CreateDelegate(typeof(Action<Exception>), preserveMethod);
        }

        public static void PreserveStackTrace(this Exception ex)
        {
            s_preserveInternalException(ex);
        }

        public static string ToAdditionalErrorInfoString(this WebException ex)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Exception: {0}", ex);
            sb.AppendLine("Additional Error Information");
            sb.AppendFormat("Status: {0}", ex.Status);
            sb.AppendLine();

            if (ex.Response != null)
            {
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null)
                {
                    sb.AppendFormat("Status Code: {0}, Status Desc: {1}", response.StatusCode, response.StatusDescription ?? "<Unspecified>");
                    try
                    {
                        // Reading the body consumes and disposes the response stream. Any failure
                        // while reading is ignored, so the text gathered so far is still returned.
                        Stream responseStream = response.GetResponseStream();
                        if (responseStream != null)
                        {
                            using (responseStream)
                            using (StreamReader reader = new StreamReader(responseStream))
                            {
                                string body = reader.ReadToEnd();
                                sb.AppendLine();
                                sb.AppendFormat("Error Response: {0}", body);
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return sb.ToString();
        }
    }
}
