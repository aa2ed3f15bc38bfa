using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// All methods report failure through ErrorState in the response rather than by throwing.
    /// </summary>
    public interface IScepClient
    {
        /// <summary>
        /// Download capabilities from SCEP server.
        /// 
        /// SCEP 3.5.1 - When a capabilities response is composed of a list of features, each feature is separated by 
        /// a new line, for example: "GetNextCACert\nPOSTPKIOperation"
        /// </summary>
        /// <param name="scepServerUrl">Scep server URL</param>
        /// <returns>Returns SCEP server's capabilities.</returns>
        ScepCapabilitiesResponse DownloadCapabilities(string scepServerUrl);

        /// <summary>
        /// Download Scep server's CA/RA certificate via HTTP GET.
        /// 
        /// SCEP (2.6 Distribution of CA Certificates) - The CA or RA is required to make its public
        /// encryption and signature verification certificates (i.e. the certificate(s) of the [CA]) available to all
        /// entities that implement this specification.  It is expected that this will be accomplished using the
        /// scheme described in this section.
        /// </summary>
        /// <param name="scepServerUrl">Scep server URL</param>
        /// <returns>Returns download CA certificates.</returns>
        ScepCaCertResponse DownloadCaCerts(string scepServerUrl);

        /// <summary>
        /// Submit PKI operation request.
        /// 
        /// SCEP 3.5.2 - Public Key Infrastructure (PKI) operations are carried out
        /// using HTTP POST message.  The HTTP POST message is used to convey the
        /// PKI messages encoded as Certificate Message Syntax (CMS) (a.k.a.,
        /// PKCS#7) [RFC2315] formatted reply.In addition to the PKI messages
        /// sent as part of this transaction, additional HTTP headers are also
        /// used.
        /// </summary>
        /// <param name="scepServerUrl">Scep server URL</param>
        /// <param name="scepPayload">SCEP payload</param>
        /// <param name="usePost">Whether to use HTTP POST. If false, HTTP GET will be used.</param>
        /// <returns>Result of PKI operation request.</returns>
        ScepPkiOperationResponse SubmitPkiOperationRequest(string scepServerUrl, byte[] scepPayload, bool usePost);

        /// <summary>
        /// Fetches a challenge password.
        /// </summary>
        /// <param name="passwordUrl">Url from which the password will be retrieved. It may be an empty string if no
        /// authentication is required.</param>
        /// <param name="serverType">The type of server.</param>
        /// <param name="authMode">Defines the type of authentication used on the password URL.</param>
        /// <param name="authData">Credentials to be used for authentication. Not all authentication modes needs this,
        /// in which case this argument will be null.</param>
        /// <returns>Instance of <see cref="ScepEnrollmentPasswordResponse"/> that describes
        /// success or error and the challenge password data if successful.</returns>
        ScepEnrollmentPasswordResponse GetEnrollmentPassword(string passwordUrl, ScepServerType serverType,
            ScepPasswordUrlAuthMode authMode, DataEntity authData);
    }
}
