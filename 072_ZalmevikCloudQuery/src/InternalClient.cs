/*
 * Sends event dictionaries to the internal service by passing InternalProxyClient.ExecuteCall the
 * proxy id and a callback that calls the service channel.
 */
using System.Collections.Generic;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Query
{
    /// <summary>
    /// used to send events to internal service
    /// </summary>
    public static class InternalClient
    {
        public static void WriteEvent(IDictionary<string, object> ev, string proxyid)
        {
            // The callback's AuthorizedActionResult is not returned from this void method, so
            // callers get no outcome.
            InternalProxyClient.ExecuteCall(proxyid, (IInternalService channel) =>
            {
                channel.WriteEvent(ev);
                return new AuthorizedActionResult();
            });
        }


        public static void WriteEvents(IEnumerable<IDictionary<string, object>> events, string proxyid)
        {
            // The whole sequence goes to the channel in a single WriteEvents call.
            InternalProxyClient.ExecuteCall(proxyid, (IInternalService channel) =>
            {
                channel.WriteEvents(events);
                return new AuthorizedActionResult();
            });
        }
    }
}
