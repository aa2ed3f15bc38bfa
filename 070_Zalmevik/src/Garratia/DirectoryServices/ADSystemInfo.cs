using System;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// The ADSystemInfo COM class (IADsADSystemInfo), created with Type.GetTypeFromCLSID(Clsid)
    /// </summary>
    public static class ADSystemInfo
    {
        public static readonly Guid Clsid = new Guid("50B6327F-AFD1-11D2-9CB9-0000F87A369E");
    }
}
