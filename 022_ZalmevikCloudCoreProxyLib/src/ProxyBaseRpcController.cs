using System;
using log4net;
using System.Linq;

using Zalmevik.Dravonex.Helpers.Log4net;
using Zalmevik.Dravonex.Rpc;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// Marker put on RPC methods to skip the lifetime and argument debug logging in the base
    /// controller.
    /// </summary>
    public class SilentRpc : Attribute
    {
        public SilentRpc()
        {
        }
    }

    /// <summary>
    /// Base rpc controller object for all rpc controller types in Cloud Proxy.
    /// Ensures that proper logfiles are written for each controller type.
    /// </summary>
    public abstract class ProxyBaseRpcController : RpcController
    {
        /// <summary>
        /// Base rpc controller used for creating per-controller log files
        /// </summary>        
        protected ILog Logger = LogManager.GetLogger(@"CloudRpc");

        /// <summary>
        /// Override of RpcController.PreInvoke.
        /// Subclasses that override this method **MUST** call the base implementation.
        /// </summary>
        /// <param name="context">The rpc context</param>
        public override void PreInvoke(RpcContext context)
        {
            // Default implementation
            base.PreInvoke(context);

            // This must be called for every handler call so that the thread-specific log information is injected
            CommonAppenderHelper.InitThreadInfo();

            // Set up the conventional logger
            Logger = LogManager.GetLogger($@"{GetType().Name}:{context.MethodInfo.Name}");

            // The per-call timeout wins when it is positive; otherwise the endpoint send timeout
            // is used. When timeouts are disabled the value stays 0.
            bool opTimeoutEnabled = Settings.GetBool("op.TimeoutEnabled", true);
            int opTimeout = 0;
            if (opTimeoutEnabled)
            {
                opTimeout = context.CallInfo.OperationTimeoutSeconds > 0 ? context.CallInfo.OperationTimeoutSeconds : Settings.EndpointTimeoutSend;
            }

            // Log lifetime unless SilentRpc
            if (context.MethodInfo.GetCustomAttributes(typeof(SilentRpc), false).Length == 0)
            {
                if (opTimeoutEnabled)
                {
                    Logger.DebugFormat(@"Invoking with timeout {0}", opTimeout);
                }
                else
                {
                    Logger.DebugFormat(@"Invoking");
                }
                
                // Log arguments too
                if ((context.Arguments != null) && context.Arguments.Any()) {
                    // Argument values are logged through SecureDebugFormat, which keeps them apart
                    // from the plain debug output.
                    var args = context.Arguments.ToArray().Select(arg => $"Name: {arg.Name} Type: {arg.Type} Value: {arg.Json}");
                    string asString = string.Join("\n    ", args);
                    Logger.SecureDebugFormat(@"Arguments[{0}]: {1}", context.Arguments.Count, asString);
                }
            }

            // Create the thread-specific operation context
            ProxyOperationContext.Current.SetExpiryTimeout(opTimeoutEnabled ? opTimeout : 0);
        }

        /// <summary>
        /// Override of RpcController.PostInvoke.
        /// Subclasses that override this method **MUST** call the base implementation.
        /// </summary>
        /// <param name="context">The rpc context</param>
        public override void PostInvoke(RpcContext context)
        {
            // All handler calls must remove the thread-specific operation context upon completion
            if (context.MethodInfo.GetCustomAttributes(typeof(SilentRpc), false).Length == 0)
            {
                Logger.DebugFormat(@"Finished");
            }

            // Resets the pooled thread's context, so the next call on this thread does not inherit
            // this call's token or expiry.
            ProxyOperationContext.Current.SetExpiryTimeout(0);
        }
    }
}
