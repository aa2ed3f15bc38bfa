using System;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// The connected identity services platform (cloud tenant) in the main page's list.
    /// </summary>
    class IdentityService : ServiceControlBase
    {
        public override string ImagePath { get { return "Images/cloud.jpg"; } }
        public override string Name { get { return IdentityServiceName; } }
        public override string Description { get { return IdentityServiceDescConnected; } }
        public override ServiceType Type { get { return ServiceType.Identity; } }

        /// <summary>
        /// A zone-joined machine takes its tenant from the zone, so it is not disconnected here.
        /// </summary>
        public bool IsZoneControlled { get; set; }
        public bool IsRadiusMfa { get; set; }
        public override bool IsGPControlled { get { return false; } }
        public override bool AllowDisconnect { get { return !IsZoneControlled; } }

        public static bool IsConnected()
        {
            return Zalmevik.DirectAuthorize.Common.AgentSettings.IdentityPlatformEnabled;
        }
    }
}
