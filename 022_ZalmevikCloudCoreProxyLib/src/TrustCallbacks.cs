/*
 * Static registry for one trust callback per protocol version. Each Register call replaces the
 * previous callback, and each getter returns null until its callback is registered.
 */
using System;
using System.ServiceModel.Channels;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    public static class TrustCallbacks
    {
        /// <summary>
        /// V1 takes one string and V2 takes two, each producing a WCF Message.
        /// </summary>
        static private Func<string, Message> s_trustV1Callback;
        static private Func<string, string, Message> s_trustV2Callback;

        public static void RegisterTrustV1Callback(Func<string, Message> callback)
        {
            s_trustV1Callback = callback;
        }

        public static Func<string, Message> GetTrustV1Callback()
        {
            return s_trustV1Callback;
        }

        public static void RegisterTrustV2Callback(Func<string, string, Message> callback)
        {
            s_trustV2Callback = callback;
        }

        public static Func<string, string, Message> GetTrustV2Callback()
        {
            return s_trustV2Callback;
        }
    }
}
