using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalmevik.DirectControl.Interface
{
    /// <summary>
    /// Section of a group policy object, as the group policy editor numbers them (gpedit.h
    /// GPO_SECTION_*): 0 is the root of the GPO folder, 1 the user and 2 the computer section.
    /// </summary>
    public enum GROUP_POLICY_OBJECT_SECTION_FLAGS
    {
        GPO_SECTION_ROOT = 0,
        GPO_SECTION_USER = 1,
        GPO_SECTION_MACHINE = 2
    }

    /// <summary>
    /// The group policy editor's IGPEInformation (gpedit.h), handed to extension snap-ins through
    /// their data object. Methods are in the interface's vtable order.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("8FC0B735-A0E1-11d1-A7D3-0000F87571E3")]
    public interface IGPEInformation
    {
        void GetName([MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxLength);

        void GetDisplayName([MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszName, int cchMaxLength);

        void GetRegistryKey(GROUP_POLICY_OBJECT_SECTION_FLAGS dwSection, out uint hKey);

        void GetDSPath(GROUP_POLICY_OBJECT_SECTION_FLAGS dwSection,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszPath, int cchMaxPath);

        void GetFileSysPath(int dwSection,
            [MarshalAs(UnmanagedType.LPWStr)] StringBuilder pszPath, int cchMaxPath);

        void GetOptions(out uint dwOptions);

        void GetType(out int gpoType);

        void GetHint(out int gpHint);

        void PolicyChanged(
            [MarshalAs(UnmanagedType.Bool)] bool bMachine,
            [MarshalAs(UnmanagedType.Bool)] bool bAdd,
            [MarshalAs(UnmanagedType.LPStruct)] Guid pGuidExtension,
            [MarshalAs(UnmanagedType.LPStruct)] Guid pGuidSnapin);
    }
}
