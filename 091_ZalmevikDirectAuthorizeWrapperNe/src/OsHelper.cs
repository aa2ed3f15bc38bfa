using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
    /// <summary>
    /// Facts about the running Windows that decide whether the network manager can run.
    /// </summary>
    public static class OsHelper
    {
        /// <summary>
        /// A Server Core installation has no network connections UI to stand in for.
        /// </summary>
        public static bool IsServerCore()
        {
            return SystemInfo.GetInstallationState() == SystemInfo.InstallationState.ServerCore;
        }
    }
}
