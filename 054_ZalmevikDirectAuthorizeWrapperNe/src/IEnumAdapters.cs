/*
 * Produces IAdapter sequences for a params list of network types, either from default sources or
 * from four caller-supplied source enumerators.
 */
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    public interface IEnumAdapters
    {
        IEnumerable<IAdapter> GetAdapters(params NetworkType[] nettypes);
        IEnumerable<IAdapter> GetAdapters(IEnumWmiAdapters wmiAdapters, IEnumMibAdapters mibAdapters,
            IEnumNetInfoAdapters netinfoAdapters, IEnumRegistryAdapters regAdapters, params NetworkType[] nettypes);
    }
}
