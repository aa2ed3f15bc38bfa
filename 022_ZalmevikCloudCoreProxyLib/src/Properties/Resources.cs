namespace Zalmevik.Cloud.Core.ProxyLib.Properties
{
    /// <summary>
    /// The user-facing messages of the proxy library.
    /// </summary>
    internal static class Resources
    {
        internal static string ERROR_PROXY_INVALID
        {
            get { return "No cloud connector could be reached. Check that a cloud connector is installed, running and reachable from this machine."; }
        }

        internal static string ERROR_PROXY_SCP_NOT_FOUND
        {
            get { return "No cloud connector is registered in Active Directory (no service connection point was found)."; }
        }
    }
}
