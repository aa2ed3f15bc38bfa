namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    using System.Collections.Generic;

    /// <summary>
    /// Get adapter by filtering network interface type in the IEnumAdapters interface
    /// </summary>
    public class Adapters : IEnumAdapters
    {
        /// <summary>
        /// Get the matching adapter wrappers based on the interface type
        /// </summary>
        /// <param name="wmiAdapters">WMI IP-enabled network adapters wrappers</param>
        /// <param name="mibAdapters">IP Helper API Win32_NetworkAdapters wrappers</param>
        /// <param name="netinfoAdapters">Net API network adapter wrappers</param>
        /// <param name="regAdapters">registry network adapter wrappers</param>
        /// <param name="nettypes">interface type</param>
        /// <returns>adapter collection</returns>
        public IEnumerable<IAdapter> GetAdapters(IEnumWmiAdapters wmiAdapters, IEnumMibAdapters mibAdapters, IEnumNetInfoAdapters netinfoAdapters, IEnumRegistryAdapters regAdapters, params NetworkType[] nettypes)
        {
            // Every adapter source is passed straight through to the static Adapter.GetAdapters,
            // so this class adds no filtering or caching of its own. The supplied sources replace
            // the system's defaults.
            return Adapter.GetAdapters(wmiAdapters, mibAdapters, netinfoAdapters, regAdapters, nettypes);
        }

        /// <summary>
        /// Get the valid adapter wrappers
        /// </summary>
        /// <param name="nettypes">interface types</param>
        /// <returns>valid adapter collection</returns>
        public IEnumerable<IAdapter> GetAdapters(params NetworkType[] nettypes)
        {
            // The overload with no sources lets Adapter.GetAdapters use the system's default
            // sources. The nettypes array passes through unchanged, including when it is empty.
            return Adapter.GetAdapters(nettypes);
        }
    }
}
