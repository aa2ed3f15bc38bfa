/*
 * Authorized action result that adds a single string Value.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class UpdateLocationActionResult : AuthorizedActionResult
    {
       public string Value { get; set; }
    }
}
