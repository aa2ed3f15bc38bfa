/*
 * Runs one multi-factor sign-in through a challenge provider and reduces it to pass or fail.
 * Authenticate gets a start response from the provider. A device-challenge CallResponse decides
 * the outcome at once. A ChallengeResponse is worked through one round at a time: each round gives
 * the first challenge's mechanisms to the provider and reads back an answer that may replace the
 * list, advance it, end it or fail it. One CancellationTokenSource, made in the constructor and
 * freed by Dispose, goes to every provider call.
 */
using Zalmevik.Garratia;
using static Zalmevik.DirectAuthorize.Agent.Common.RestResponses;
using Zalmevik.DirectAuthorize.Mfa.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zalmevik.DirectAuthorize.Mfa
{
    public class CloudAuthenticator : IDisposable
    {
        /// <summary>
        /// Default error message for other error raised from advanceauth/start API for service user
        /// </summary>
        public static readonly string DEFAULT_ERROR_MSG = "Authentication failed. Please try again or contact your system administrator.";

        /// <summary>
        /// Provider to provide challenges and authentication methods
        /// </summary>
        private IChallengeProvider Provider;
        /// <summary>
        /// CancellationTokenSource for all authentication
        /// </summary>
        private CancellationTokenSource Source;

        public CloudAuthenticator(IChallengeProvider provider) {
            Provider = provider;
            Source = new CancellationTokenSource();
        }

        /// <summary>
        /// Authenticate
        /// </summary>
        /// <param name="throwException">Rethrow the error instead of returning false</param>
        /// <returns>Result of authentication</returns>
        public bool Authenticate(bool throwException = false) {
            bool result;

            try {
                var authStartResponse = Provider.Initialize(Source, null);
                // A null start response counts as a cancellation. The throw lands in the
                // TaskCanceledException handler, which always rethrows, so the caller gets the
                // exception rather than false.
                if (authStartResponse == null) {
                    // It will goes to catch block where the App handles the TaskCanceledException
                    throw new TaskCanceledException();
                }

                if (authStartResponse is CallResponse) {
                    //Device challenge scenario
                    Log.Verbose("dzdoexcute reply: {0}", authStartResponse);
                    var zrcResponse = (CallResponse)authStartResponse;
                    if (!zrcResponse.Success) {
                        Log.Error("Failed to authentication: {0}", authStartResponse);
                        var zrcErrMsg = String.IsNullOrEmpty(zrcResponse.Message) ? DEFAULT_ERROR_MSG : zrcResponse.Message;
                        Provider.DisplayError(zrcErrMsg);
                    }
                    result = zrcResponse.Success;
                } else {
                    //Zalmevik advance authentication scenario
                    var challengeResponse = authStartResponse as ChallengeResponse;

                    // Any response that is not a CallResponse is read as a ChallengeResponse. A
                    // failed start skips the loop and returns false with the generic message.
                    if (challengeResponse.Success) {
                        List<Challenges> challenges = challengeResponse.Result.Challenges;
                        bool waitChallenge;
                        do {
                            // waitChallenge is set again only by a NewPackage or
                            // StartNextChallenge answer. Any other successful summary ends the
                            // loop, and the method returns true.
                            waitChallenge = false;
                            if (challenges.Count == 0) {
                                // The general handler catches this, shows the generic message, and
                                // then returns false or rethrows. StartNextChallenge also leads
                                // here when it removes the last remaining challenge.
                                throw new ZalmevikException("Challenge list is empty.");
                            } else if (challenges[0].Mechanisms.Count == 1 && challenges[0].Mechanisms[0].Name == "RESET") {

                                //The server requires a password reset.
                                //In current implement, Agent doesn't know which IDaaS user uses the device.
                                //We just log the password reset error message and fail the authentication.
                                var resetMsg = Resources.MFA_FAIL_PASSWORD_RESET;
                                // A challenge whose only mechanism is RESET cannot be finished
                                // here, so the attempt fails. The reason goes only to the log; the
                                // user sees DEFAULT_ERROR_MSG.
                                Log.Error(resetMsg);
                                Provider.DisplayError(DEFAULT_ERROR_MSG);
                                result = false;
                                goto Exit;
                            }
                            //filter out the RESET mechanism for pwdr mfa challenge
                            Provider.SetMechanism(challenges[0].Mechanisms.Where(e => e.Name != "RESET").ToList(), Source);
                            // SetMechanism has just received the first challenge's mechanisms
                            // without any RESET entry. The answer for that choice is read here,
                            // and null again means cancellation.
                            var treeViewResponse = Provider.GetAuthResponse(Source);
                            if (treeViewResponse == null) {
                                // It will goes to catch block where the App handles the TaskCanceledException
                                throw new TaskCanceledException();
                            }

                            // A device-challenge answer ends the whole loop at once, whether it
                            // succeeded or not. The goto skips the result assignment after the
                            // loop.
                            if (treeViewResponse is CallResponse) {
                                //Device Challenge
                                Log.Verbose("dzdoexcute reply: {0}", treeViewResponse);
                                var status = ((CallResponse)treeViewResponse).Success;
                                if (!status) {
                                    Log.Error("Failed to authentication: {0}", treeViewResponse);
                                    Provider.DisplayError(DEFAULT_ERROR_MSG);
                                }
                                result = status;
                                goto Exit; //This is not applicable to single outer-most For-loop, but a Do-while loop
                            }

                            // Example: with challenges [A, B], A's answer has Summary
                            // StartNextChallenge, so A is removed and the next round presents B.
                            // If B's answer has any other summary, the loop stops and the method
                            // returns true.
                            var advanceAuth = treeViewResponse as AuthenticationResponse;
                            Log.Verbose("advanceauthentication reply: {0}", advanceAuth);
                            if (advanceAuth.Success) {
                                if (advanceAuth.Result.Summary == "NewPackage") {
                                    Log.Verbose("New round of challenge is required");
                                    challenges = advanceAuth.Result.Challenges;
                                    waitChallenge = true;
                                } else if (advanceAuth.Result.Summary == "StartNextChallenge") {
                                    Log.Verbose("New round of challenge is required");
                                    challenges.RemoveAt(0);
                                    waitChallenge = true;
                                }
                            } else {
                                Log.Error("Failed to authentication: {0}", advanceAuth);
                                Provider.DisplayError(advanceAuth.Message);
                                result = false;
                                goto Exit;
                            }
                        } while (waitChallenge);

                    } else {
                        Log.Error("Failed to authentication: {0}", challengeResponse);
                        Provider.DisplayError(DEFAULT_ERROR_MSG);
                    }
                    result = challengeResponse.Success;
                }
            }
            catch (TaskCanceledException) {
                // This handler must come before the general Exception handler, because C# rejects
                // a general catch placed ahead of a more specific one. If the shared token was
                // cancelled, nothing is shown. Otherwise the cancellation is reported as a
                // timeout. It rethrows whatever throwException says.
                if (!Source.IsCancellationRequested) {
                    Log.Error("Failed to authenticate through Zalmevik Identity Platform due to timeout");
                    Provider.DisplayError(DEFAULT_ERROR_MSG);
                }
                throw;
            }
            catch (Exception e) {
                // A message starting with YubiKey.YubiKeyErrorPrefix is shown with the prefix
                // removed. Any other error shows DEFAULT_ERROR_MSG. The message is displayed
                // before the rethrow decision, so it appears in both modes.
                var mesg = e.Message.StartsWith(YubiKey.YubiKeyErrorPrefix) ? e.Message.Substring(YubiKey.YubiKeyErrorPrefix.Length) : DEFAULT_ERROR_MSG;
                Provider.DisplayError(mesg);
                if (!throwException) {
                    Log.Error("Failed to authenticate through Zalmevik Identity Platform, error = {0}", e);
                    result = false;
                    goto Exit;
                }
                throw;
            }
            Exit:
            return result;
        }

        ~CloudAuthenticator() {
            Dispose(false);
        }
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private bool m_disposed;
        /// <summary>
        /// The token source is managed, so it is freed only on an explicit Dispose and not from the
        /// finalizer. m_disposed makes repeated calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (m_disposed) {
                return;
            }
            if (disposing) {
                if (Source != null) {
                    Source.Dispose();
                }
            }
            m_disposed = true;
        }
    }
}
