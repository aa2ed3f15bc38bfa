using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin
{
    /// <summary>
    /// Win32 and shell declarations the snap-in and the ADUC property-sheet extensions use
    /// (winuser.h, dsclient.h, objidl.h, shobjidl.h).
    /// </summary>
    public static class Native
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern short RegisterClipboardFormat(string format);

        /// <summary>
        /// Header of the "DsObjectNames" clipboard block; the DSOBJECT array follows it directly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DSOBJECTNAMES
        {
            public Guid clsidNamespace;
            public uint cItems;
        }

        /// <summary>
        /// One selected object; the offsets count from the start of the DSOBJECTNAMES block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DSOBJECT
        {
            public uint dwFlags;
            public uint dwProviderFlags;
            public int offsetName;
            public int offsetClass;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FORMATETC
        {
            public ushort cfFormat;
            public IntPtr ptd;
            public uint dwAspect;
            public int lindex;
            public uint tymed;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct STGMEDIUM
        {
            public uint tymed;
            public IntPtr hGlobal;
            public IntPtr pUnkForRelease;
        }

        [ComImport, Guid("0000010E-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IDataObject
        {
            [PreserveSig] int GetData(ref FORMATETC pFormatEtc, ref STGMEDIUM pMedium);
        }

        [ComImport, Guid("000214E8-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellExtInit
        {
            void Initialize(IntPtr pidlFolder, IntPtr lpdobj, uint hKeyProgID);
        }

        [ComImport, Guid("000214E9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        public interface IShellPropSheetExt
        {
            [PreserveSig] int AddPages(IntPtr pfnAddPage, IntPtr lParam);
            void ReplacePage(uint uPageID, IntPtr pfnReplaceWith, IntPtr lParam);
        }
    }
}
