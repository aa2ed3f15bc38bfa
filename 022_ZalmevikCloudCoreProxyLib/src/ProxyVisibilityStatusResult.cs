/*
 * Serializable authorized action result whose payload is one nullable ProxyCanBeFound flag.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    [Serializable]
    public class ProxyVisibilityStatusResult : AuthorizedActionResult
    {
        public bool? ProxyCanBeFound { get; set; }
    }
}
