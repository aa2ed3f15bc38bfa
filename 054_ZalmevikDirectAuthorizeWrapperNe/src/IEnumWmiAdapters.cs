/*
 * Enumerates WMI-sourced adapters with name, description, GUID, interface index, and enabled and
 * disconnected flags.
 */
using System;
using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    public interface IEnumWmiAdapters
    {
        IEnumerable<IWmiAdapter> GetAdapters();
    }

    public interface IWmiAdapter
    {
        string Name { get; }
        string Description { get; }
        Guid Id { get; }
        uint InterfaceIndex { get; }
        bool IsEnabled { get; }
        bool IsDisconnected { get; }
    }
}
