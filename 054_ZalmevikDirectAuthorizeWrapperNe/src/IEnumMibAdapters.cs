/*
 * Looks up one adapter by interface index, exposing its GUID, .NET interface type and physical
 * medium.
 */
using System.Net.NetworkInformation;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    public interface IEnumMibAdapters
    {
        IMibAdapter GetAdapter(int ifIndex);
    }

    public interface IMibAdapter
    {
        System.Guid Id { get; }
        NetworkInterfaceType Type { get; }
        PhysicalMediumType PhysicalMediumType { get; }
    }
}
