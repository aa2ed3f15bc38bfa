// Stand-in for the NetFwTypeLib COM interop (Windows Firewall, hnetcfg.dll / FirewallAPI.dll),
// which no registry serves: the interfaces and enums the connector uses, declared as the COM
// types they are (same GUIDs, dual interfaces in vtable order), so on Windows the objects made
// from "HNetCfg.FwPolicy2" / "HNetCfg.FWRule" cast to them.
using System.Collections;
using System.Runtime.InteropServices;

namespace NetFwTypeLib
{
    public enum NET_FW_PROFILE_TYPE2_
    {
        NET_FW_PROFILE2_DOMAIN = 1,
        NET_FW_PROFILE2_PRIVATE = 2,
        NET_FW_PROFILE2_PUBLIC = 4
    }

    public enum NET_FW_RULE_DIRECTION_
    {
        NET_FW_RULE_DIR_IN = 1,
        NET_FW_RULE_DIR_OUT = 2
    }

    public enum NET_FW_ACTION_
    {
        NET_FW_ACTION_BLOCK = 0,
        NET_FW_ACTION_ALLOW = 1
    }

    [ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwRule
    {
        string Name { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        string Description { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        string ApplicationName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        string serviceName { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        int Protocol { get; set; }
        string LocalPorts { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        string RemotePorts { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        string LocalAddresses { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        string RemoteAddresses { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        string IcmpTypesAndCodes { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        NET_FW_RULE_DIRECTION_ Direction { get; set; }
        object Interfaces { [return: MarshalAs(UnmanagedType.Struct)] get; [param: MarshalAs(UnmanagedType.Struct)] set; }
        string InterfaceTypes { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        bool Enabled { get; set; }
        string Grouping { [return: MarshalAs(UnmanagedType.BStr)] get; [param: MarshalAs(UnmanagedType.BStr)] set; }
        int Profiles { get; set; }
        bool EdgeTraversal { get; set; }
        NET_FW_ACTION_ Action { get; set; }
    }

    [ComImport, Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwRules : IEnumerable
    {
        int Count { get; }
        void Add([MarshalAs(UnmanagedType.Interface)] INetFwRule rule);
        void Remove([MarshalAs(UnmanagedType.BStr)] string name);
        [return: MarshalAs(UnmanagedType.Interface)]
        INetFwRule Item([MarshalAs(UnmanagedType.BStr)] string name);
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetFwPolicy2
    {
        int CurrentProfileTypes { get; }

        bool get_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType);
        void set_FirewallEnabled(NET_FW_PROFILE_TYPE2_ profileType, bool value);

        object ExcludedInterfaces { [return: MarshalAs(UnmanagedType.Struct)] get; [param: MarshalAs(UnmanagedType.Struct)] set; }

        // Indexed properties the connector does not read, in their vtable places.
        bool get_BlockAllInboundTraffic(NET_FW_PROFILE_TYPE2_ profileType);
        void set_BlockAllInboundTraffic(NET_FW_PROFILE_TYPE2_ profileType, bool value);
        bool get_NotificationsDisabled(NET_FW_PROFILE_TYPE2_ profileType);
        void set_NotificationsDisabled(NET_FW_PROFILE_TYPE2_ profileType, bool value);
        bool get_UnicastResponsesToMulticastBroadcastDisabled(NET_FW_PROFILE_TYPE2_ profileType);
        void set_UnicastResponsesToMulticastBroadcastDisabled(NET_FW_PROFILE_TYPE2_ profileType, bool value);

        INetFwRules Rules { [return: MarshalAs(UnmanagedType.Interface)] get; }
    }
}
