using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Dravonex.Core;
using Zalmevik.Dravonex.Rpc;
using log4net;
using Newtonsoft.Json.Linq;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// RPC controller whose calls, other than Ping, must present the expected cloud client
    /// certificate.
    /// </summary>
    public class CloudOnlyRpcController : ProxyBaseRpcController
    {
        /// <summary>
        /// Able to set and check settings on Connector
        ///
        /// Very restrictive control as we do not want to allow others (e.g. the Bevy or other computers not
        /// part of Zalmevik Cloud can change any settings.
        /// </summary>
        /// <param name="context"></param>
        public override void Authorize(RpcContext context)
        {
            string method = context.CallInfo.MethodShortName;
       

            // Always allow ping, no matter where it comes from (firewall rules control access)
            if (method == "Ping")
            {
                return;
            }

            // Other methods require SSL cert be equal to what we know to be what the cloud uses
            if (context.Certificates.Count == 0)
            {
                throw new RpcClientCredentialValidationException();
            }

            try
            {
                BlessedClientCertValidator bcv = new BlessedClientCertValidator();
                // Only the first certificate is checked; any failure is rethrown as a credential
                // error with the cause kept as the inner exception.
                bcv.Validate(context.Certificates[0]);
            }
            catch (Exception e)
            {
                throw new RpcClientCredentialValidationException("Unable to validate client certificate", e);
            }
        }

        /// <summary>
        /// Check if 2 lists of key-value pairs are different.
        /// </summary>
        protected static bool SettingsChanged(Dictionary<string, string> a, Dictionary<string, string> b)
        {
            // Exactly one side null counts as changed; both null falls through to the reference
            // check and returns false.
            if ((a == null && b != null) || b == null && a != null)
            {
                return true;
            }

            if (object.ReferenceEquals(a, b))
            {
                return false;
            }

            // Counts are compared first, so with equal counts checking a's keys covers b as well;
            // e.g. a={x:1} and b={x:1,y:2} return true.
            if (a.Count != b.Count)
            {
                return true;
            }

            foreach (KeyValuePair<string, string> entry in a)
            {
                if (!b.ContainsKey(entry.Key))
                {
                    return true;
                }
                // Values compare as strings with ordinal, case-sensitive equality.
                if (b[entry.Key] != entry.Value)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
