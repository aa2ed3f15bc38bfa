/*
 * Authorized action result that also carries the ActiveSync servers an action returned.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class ActiveSyncActionResult : AuthorizedActionResult
    {
        public ActiveSyncServer[] Servers { get; set; }
    }
}
