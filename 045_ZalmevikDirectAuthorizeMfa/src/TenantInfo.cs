using System;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// One cloud instance (tenant) that connectors of this forest serve: its id and URL.
    /// </summary>
    public class TenantInfo
    {
        public string Id { get; set; }
        public Uri Url { get; set; }
    }
}
