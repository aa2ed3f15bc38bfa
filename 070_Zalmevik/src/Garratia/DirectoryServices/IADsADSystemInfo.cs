using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Interface for ADSystemInfo COM customized interface.  Class is not defined in .Net, so,
    /// this interface was extracted from the type library.
    /// See http://msdn.microsoft.com/en-us/library/windows/desktop/aa772121(v=vs.85).aspx.
    /// ADsSystemInfo is defined in ntdsapi.h
    /// </summary>
    [ComImport,
    Guid("5BB11929-AFD1-11D2-9CB9-0000F87A369E"),
    System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
    public interface IADsADSystemInfo
    {
        string ComputerName { get; }

        string DomainDnsName { get; }

        string DomainShortName { get; }

        string ForestDnsName { get; }

        bool IsNativeMode { get; }

        string PdcRoleOwner { get; }

        string SchemaRoleOwner { get; }

        string SiteName { get; }

        string UserName { get; }

        string GetAnyDCName();

        string GetDCSiteName(string szServer);

        object GetTrees();

        void RefreshSchemaCache();
    }
}
