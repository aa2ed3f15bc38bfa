/*
 * Holds one adapter record read from WMI; internal setters let WmiAdapters fill it through an
 * object initializer.
 */
using System;

namespace Zalmevik.DirectAuthorize.Wrapper.Network.Common
{
    internal class WmiAdapter : IWmiAdapter
    {
        public string Name { get; internal set; }
        public string Description { get; internal set; }
        public Guid Id { get; internal set; }
        public uint InterfaceIndex { get; internal set; }
        public bool IsEnabled { get; internal set; }
        public bool IsDisconnected { get; internal set; }
    }
}
