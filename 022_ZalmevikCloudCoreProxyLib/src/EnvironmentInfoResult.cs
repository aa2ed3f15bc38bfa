/*
 * Serializable authorized action result whose only payload is a single EnvironmentInfo value.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    [Serializable]
    public class EnvironmentInfoResult : AuthorizedActionResult
    {
        public EnvironmentInfo EnvironmentInfo { get; set; }
    }
}
