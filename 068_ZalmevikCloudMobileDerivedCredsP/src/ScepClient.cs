/*
 * Exposes SCEP operations as an RPC controller that reports failures in its response objects
 * instead of throwing. Each method calls ScepClientImpl or MicrosoftNdesUtility inside a try block
 * and packs either the result or an error into a fresh response. A WebException becomes
 * TransportError with its extended error text, any other exception becomes Failed with its
 * Message, and a normal return sets Success next to the payload. The methods share no state beyond
 * the logger, so they can be called in any order.
 */
using System;
using System.Net;

using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Core.Exceptions;
using Zalmevik.Dravonex.Data;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.Interfaces;

namespace Zalmevik.Cloud.Mobile.DerivedCredsPlugin
{
    public class ScepClient : CloudOnlyRpcController, IScepClient
    {
        private static readonly log4net.ILog s_logger = log4net.LogManager.GetLogger("ScepClient");

        /// <summary>
        /// Capabilities can be null while ErrorState is Success: this happens when the server
        /// answers with a blank body. Callers must therefore check both fields.
        /// </summary>
        public ScepCapabilitiesResponse DownloadCapabilities(string scepServerUrl)
        {
            var response = new ScepCapabilitiesResponse();

            try
            {
                var caps = ScepClientImpl.DownloadCapabilities(scepServerUrl);
                response.Capabilities = caps;
                response.ErrorState = ScepClientErrorState.Success;
            }
            catch (WebException webExp)
            {
                response.ErrorState = ScepClientErrorState.TransportError;
                response.ErrorMessage = webExp.ToAdditionalErrorInfoString();

                s_logger.ErrorFormat("Getting SCEP server capabilities failed. State: {0}, Error: {1}", response.ErrorState, response.ErrorMessage);
            }
            catch (Exception ex)
            {
                response.ErrorState = ScepClientErrorState.Failed;
                response.ErrorMessage = ex.Message;

                // The log gets the whole exception, including its stack trace, while the response
                // carries only its Message.
                s_logger.ErrorFormat("Getting SCEP server capabilities failed. State: {0}, Error: {1}", response.ErrorState, ex);
            }

            return response;
        }

        /// <summary>
        /// CaCertData carries the raw response bytes, together with a CA-only, CA-and-RA or Unknown
        /// type chosen from the response content type.
        /// </summary>
        public ScepCaCertResponse DownloadCaCerts(string scepServerUrl)
        {
            var response = new ScepCaCertResponse();

            try
            {
                var caCerts = ScepClientImpl.DownloadCaCerts(scepServerUrl);
                response.CaCertData = caCerts;
                response.ErrorState = ScepClientErrorState.Success;
            }
            catch (WebException webExp)
            {
                response.ErrorState = ScepClientErrorState.TransportError;
                response.ErrorMessage = webExp.ToAdditionalErrorInfoString();

                s_logger.ErrorFormat("Downloading SCEP server certs failed. State: {0}, Error: {1}", response.ErrorState, webExp.Message);
            }
            catch (Exception ex)
            {
                response.ErrorState = ScepClientErrorState.Failed;
                response.ErrorMessage = ex.Message;

                s_logger.ErrorFormat("Downloading SCEP server certs failed. State: {0}, Error: {1}", response.ErrorState, ex);
            }
            return response;
        }

        /// <summary>
        /// Passing useHttpPost as true always ends in Failed, because ScepClientImpl throws
        /// InvalidOperationException for POST before sending anything.
        /// </summary>
        public ScepPkiOperationResponse SubmitPkiOperationRequest(string scepServerUrl, byte[] scepPayload, bool useHttpPost)
        {
            var response = new ScepPkiOperationResponse();

            try
            {
                var pkiResponse = ScepClientImpl.SubmitPkiOperationRequest(scepServerUrl, scepPayload, useHttpPost);
                response.OperationResponse = pkiResponse;
                response.ErrorState = ScepClientErrorState.Success;
            }
            catch (WebException webExp)
            {
                response.ErrorState = ScepClientErrorState.TransportError;
                response.ErrorMessage = webExp.ToAdditionalErrorInfoString();

                s_logger.ErrorFormat("Submitting PKI operation failed. State: {0}, Error: {1}", response.ErrorState, webExp.Message);
            }
            catch (Exception ex)
            {
                response.ErrorState = ScepClientErrorState.Failed;
                response.ErrorMessage = ex.Message;

                s_logger.ErrorFormat("Submitting PKI operation failed. State: {0}, Error: {1}", response.ErrorState, ex);
            }
            return response;
        }

        /// <summary>
        /// Only the Ndes server type is served. Any other type returns GetPasswordNotSupported at
        /// once, with no ErrorMessage and no network call.
        /// </summary>
        public ScepEnrollmentPasswordResponse GetEnrollmentPassword(string passwordUrl, ScepServerType serverType, ScepPasswordUrlAuthMode authMode, DataEntity authData)
        {
            var response = new ScepEnrollmentPasswordResponse();

            if (serverType != ScepServerType.Ndes)
            {
                response.ErrorState = ScepClientErrorState.GetPasswordNotSupported;

                s_logger.ErrorFormat("Getting enrollment password for {0} scep server is not supported.", serverType);
                return response;
            }

            try
            {
                // ClientCert mode, a blank page or a page without the challenge marker all throw
                // non-web exceptions here. Each ends as Failed, carrying that exception's message.
                var passwd = MicrosoftNdesUtility.GetEnrollmentPassword(passwordUrl, authMode, authData);
                response.EnrollmentPassword = passwd;
                response.ErrorState = ScepClientErrorState.Success;
            }
            catch (WebException webExp)
            {
                response.ErrorState = ScepClientErrorState.TransportError;
                response.ErrorMessage = webExp.ToAdditionalErrorInfoString();

                s_logger.ErrorFormat("Getting enrollment server password failed. State: {0}, Error: {1}", response.ErrorState, webExp.Message);
            }
            catch (Exception ex)
            {
                response.ErrorState = ScepClientErrorState.Failed;
                response.ErrorMessage = ex.Message;

                s_logger.ErrorFormat("Getting enrollment server password failed. State: {0}, Error: {1}", response.ErrorState, ex);
            }

            return response;
        }
    }
}
