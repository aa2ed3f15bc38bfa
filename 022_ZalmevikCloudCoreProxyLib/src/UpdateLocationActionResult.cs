/*
 * Serializable authorized action result whose only payload is one string, Value.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    [Serializable]
    public class UpdateLocationActionResult : AuthorizedActionResult
    {
        public string Value { get; set; }
    }
}
