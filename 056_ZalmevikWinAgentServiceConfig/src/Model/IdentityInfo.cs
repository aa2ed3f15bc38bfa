using System;

namespace Zalmevik.WinAgent.ServiceConfig.Model
{
    /// <summary>
    /// The tenant chosen on the first identity page, handed on to the enrollment step.
    /// </summary>
    public class IdentityInfo
    {
        public string Name { get; set; }
        public Uri Tenant { get; set; }
        public string TenantId { get; set; }
    }
}
