/*
 * Authorized action result carrying the configured GP mode as a string.
 */
using System;
using Zalmevik.Cloud.Core.Interfaces;

namespace Zalmevik.Cloud.iOS.Interfaces
{
    [Serializable]
    public class ConfiguredGPModeResult : AuthorizedActionResult
    {
        public string GPMode{ get; set; }
    }
}
