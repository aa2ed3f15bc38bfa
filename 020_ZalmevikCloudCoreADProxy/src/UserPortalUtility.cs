/*
 * Fetches a one-time passcode from the cloud for the Windows user authenticated on the current WCF
 * call. The redirect, site-check and OTC endpoints all use it. The call runs inside the LintBall
 * "IWA"/"GetOtc" wrapper, logs the caller's identity, and makes one ICoreService RPC through
 * ServiceCallHelper.
 */
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using static Zalmevik.Dravonex.Core.Diagnostics.Navel;
using System.ServiceModel.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.ServiceModel.Channels;
using System.Runtime.ExceptionServices;


namespace Zalmevik.Cloud.Core.ADProxy
{
    public static class UserPortalUtility
    {
        private static readonly ILog s_logger = LogManager.GetLogger("OnPremiseRestController");

        public static string GetOneTimePasscode()
        {
            return LintBall.Build("IWA").Get("GetOtc").Drop(() =>
            {
                string token = null;
                try
                {
                    s_logger.DebugFormat("Getting OTC for: {0}, authenticated to connector using {1} protocol.", ServiceSecurityContext.Current.WindowsIdentity.Name, ServiceSecurityContext.Current.WindowsIdentity.AuthenticationType);
                    // token is assigned inside the channel delegate. If ExecuteCloudRpc returns
                    // without invoking it, null is returned.
                    ServiceCallHelper.ExecuteCloudRpc<ICoreService>(channel => { token = channel.GetOneTimePassword(); });
                }
                catch (Exception ex)
                {
                    s_logger.ErrorFormat("Unable to retrieve one time password from cloud: {0}", ex);
                    // Rethrows, so callers decide the outcome: SiteCheck and GetOneTimePass turn
                    // the error into result "failure", while RedirectToCloud rethrows it too.
                    throw;
                }
                return token;

            });

        }

    }

}
