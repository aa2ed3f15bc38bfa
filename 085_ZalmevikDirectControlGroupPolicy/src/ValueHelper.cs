/*
 * Static helpers that encrypt or decrypt a string through a proxy call and report the outcome both
 * by callbacks and by return value. Both methods share one shape: null or empty input goes
 * straight to the success callback without a call. Otherwise the channel result's Value is
 * captured, and a non-success code, a ZalmevikException or any other exception becomes a localized
 * error message. On error the failure callback gets the message and the method returns "". The
 * default failure callback throws ApplicationException, so callers that pass none get an exception
 * instead.
 */
using Zalmevik.Garratia;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.iOS.Interfaces;
using Zalmevik.Cloud.Mobile.ProxyClient;
using System;
using System.Windows.Forms;
using Log = Zalmevik.Garratia.Log;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    internal static class ValueHelper
    {
        /// <summary>
        /// Default failure callback: turns the message into an exception.
        /// </summary>
        private static void ThrowException(string errorMessage)
        {
            throw new ApplicationException(errorMessage);
        }

        /// <summary>
        /// Default success callback.
        /// </summary>
        private static void DoNothing(string value)
        {
        }

        public static string DecryptString(string inputValue, Control control, Action<string> successAction = null, Action<string> failedAction = null)
        {
            failedAction = failedAction ?? ThrowException;
            successAction = successAction ?? DoNothing;

            // Skips the proxy; the same value goes to the callback and is returned, so null stays
            // null.
            if (string.IsNullOrEmpty(inputValue))
            {
                successAction(inputValue);
                return inputValue;
            }

            string decrypted = "";
            string errorMessage = null;

            try
            {
                // The delegate writes decrypted and errorMessage, which the code after the try
                // reads once the call returns.
                InternalProxyClient.ExecuteCall<IiOSInternalProxy>(Settings.ProxyId, delegate (IiOSInternalProxy channel)
                {
                    EncryptActionResult result = channel.DecryptString(inputValue);
                    decrypted = result.Value;
                    // decrypted is assigned even on failure, but the error path below returns ""
                    // instead.
                    if (result.Code != AuthorizedActionResult.ResultCode.Success)
                    {
                        errorMessage = string.Format(Strings.Get("ErrorDecryptStringFailed"), result.Message);
                    }

                    return result;
                });
            }
            catch (ZalmevikException coreException)
            {
                Log.Error("Error occurred while decrypting data from UI.\nDetails: {0}", coreException);
                errorMessage = string.Format(Strings.Get("ErrorDecryptStringFailed"), coreException.Message);
            }
            catch (Exception e)
            {
                Log.Error("Error occurred while decrypting data from {0}.\nDetails: {1}", control.Name, e);
                errorMessage = string.Format(Strings.Get("ErrorDecryptStringFailed"), Strings.Get("ErrorUnknown"));
            }

            if (errorMessage != null)
            {
                // The default callback throws, so this return is reached only when the caller
                // supplied a failure callback.
                failedAction(errorMessage);
                return "";
            }

            successAction(decrypted);
            return decrypted;
        }

        /// <summary>
        /// Same flow as DecryptString, using the channel's EncryptString and the encrypt error
        /// strings.
        /// </summary>
        public static string EncryptString(string inputValue, Control control, Action<string> successAction = null, Action<string> failedAction = null)
        {
            failedAction = failedAction ?? ThrowException;
            successAction = successAction ?? DoNothing;

            if (string.IsNullOrEmpty(inputValue))
            {
                successAction(inputValue);
                return inputValue;
            }

            string encrypted = "";
            string errorMessage = null;

            try
            {
                InternalProxyClient.ExecuteCall<IiOSInternalProxy>(Settings.ProxyId, delegate (IiOSInternalProxy channel)
                {
                    EncryptActionResult result = channel.EncryptString(inputValue);
                    encrypted = result.Value;
                    if (result.Code != AuthorizedActionResult.ResultCode.Success)
                    {
                        errorMessage = string.Format(Strings.Get("ErrorEncryptStringFailed"), result.Message);
                    }

                    return result;
                });
            }
            catch (ZalmevikException coreException)
            {
                Log.Error("Error occurred while encrypting data from UI.\nDetails: {0}", coreException);
                errorMessage = string.Format(Strings.Get("ErrorEncryptStringFailed"), coreException.Message);
            }
            catch (Exception e)
            {
                Log.Error("Error occurred while encrypting data from {0}.\nDetails: {1}", control.Name, e);
                errorMessage = string.Format(Strings.Get("ErrorEncryptStringFailed"), Strings.Get("ErrorUnknown"));
            }

            if (errorMessage != null)
            {
                failedAction(errorMessage);
                return "";
            }

            successAction(encrypted);
            return encrypted;
        }
    }
}
