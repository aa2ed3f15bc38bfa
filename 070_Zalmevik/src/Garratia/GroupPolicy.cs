/*
 * Wraps the userenv.dll group policy calls. One call registers a wait handle to be signaled on
 * policy changes. The other reads the machine's applied policy list for a given extension GUID,
 * walking the native linked list into managed PolicyObject instances. The native list is freed
 * after the copy is made.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;

namespace Zalmevik.Garratia
{
    public class GroupPolicy
    {
        // When notification occurs, the handle will be signaled. Must be called from elevated privilalege.
        public static void RegisterGPNotification(EventWaitHandle handle, bool machineChanges)
        {
            // DangerousGetHandle does not add a reference, so the caller must keep the
            // EventWaitHandle alive while the registration is in use. GetLastWin32Error is
            // meaningful here because the import sets SetLastError.
            if (!SafeNativeMethods.RegisterGPNotification(handle.SafeWaitHandle.DangerousGetHandle(), machineChanges))
            {
                throw new ApplicationException("Failed to register for machine GP notification: " + Marshal.GetLastWin32Error());
            }
        }

        public static List<PolicyObject> GetMachineGPOList(Guid extension)
        {
            IntPtr head = IntPtr.Zero;
            // The machine-name and user-SID pointers are passed as null, and the flag asks for the
            // machine list. The native call fills head with the first list node.
            int rc = SafeNativeMethods.GetAppliedGPOListW(
                SafeNativeMethods.GPO_LIST_FLAG_MACHINE,
                IntPtr.Zero,
                IntPtr.Zero,
                extension.ToByteArray(),
                ref head);
            // A nonzero return is a Win32 error code, reported in the exception message.
            if (rc != 0)
            {
                throw new ApplicationException(
                    String.Format("Unable to get policy list, GetAppliedGPOListW failed with: {0}", rc));
            }
            // A successful call with no list means no policy applies for that extension, which is
            // reported as its own exception type instead of an empty list.
            if (head == IntPtr.Zero)
            {
                throw new NoPoliciesApplyException();
            }
            try
            {
                return MakeGroupPolicyObjectList(head);
            }
            finally
            {
                // The native list is freed even when copying throws, for example on a malformed
                // GUID.
                SafeNativeMethods.FreeGPOListW(head);
            }
        }

        internal class SafeNativeMethods
        {
            internal const int GPO_LIST_FLAG_MACHINE = 0x0001;
            internal const int GPO_FLAG_DISABLE = 0x00000001;
            internal const int GPO_FLAG_FORCE = 0x00000002;

            [DllImport("userenv.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern int GetAppliedGPOListW(int dwFlags, IntPtr pMachineName, IntPtr pSidUser, byte[] pGuidExtension, ref IntPtr ppGPOList);

            [DllImport("userenv.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool RegisterGPNotification(IntPtr handle, bool machine);

            [DllImport("userenv.dll", CharSet = CharSet.Unicode, SetLastError = true)]
            internal static extern bool FreeGPOListW(IntPtr handle);

            /// <summary>
            /// Sequential layout mirrors the native node in field order. Strings marshal as Unicode
            /// pointers, except szGPOName, which is an inline fixed-length character array.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            internal class GPO
            {
                internal int dwOptions;
                internal int dwVersion;
                internal string lpDSPath;
                internal string lpFileSysPath;
                internal string lpDisplayName;
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 49)]
                internal string szGPOName;
                internal int GPOLink;
                internal IntPtr lParam;
                internal IntPtr pNext;
                internal IntPtr pPrev;
                internal string lpExtensions;
                internal IntPtr lParam2;
                internal string lpLink;
            }
        }

        /// <summary>
        /// Requires a non-null head. Each node is copied with PtrToStructure and followed through
        /// pNext until it is zero, so the result keeps native list order and holds at least one
        /// entry.
        /// </summary>
        private static List<PolicyObject> MakeGroupPolicyObjectList(IntPtr gpoList)
        {
            var policies = new List<PolicyObject>();
            SafeNativeMethods.GPO gpo = (SafeNativeMethods.GPO)Marshal.PtrToStructure(gpoList, typeof(SafeNativeMethods.GPO));
            policies.Add(PolicyObject.FromNativeGPO(gpo));
            while (gpo.pNext != IntPtr.Zero)
            {
                gpo = (SafeNativeMethods.GPO)Marshal.PtrToStructure(gpo.pNext, typeof(SafeNativeMethods.GPO));
                policies.Add(PolicyObject.FromNativeGPO(gpo));
            }
            return policies;
        }

        // Policy link type in Win32 API
        public enum LinkType
        {
            GPLinkUnknown = 0x00,
            GPLinkMachine = 0x01,
            GPLinkSite = 0x02, // No support for this type since we are currently running from DC.
            GPLinkDomain = 0x03,
            GPLinkOrganizationalUnit = 0x04,
        };

        public class PolicyObject
        {
            public Int32 Options;
            public Int32 Version;
            public String DSPath;
            public String FileSysPath;
            public String DisplayName;
            public Guid Guid;
            public LinkType LinkType;
            public String Extensions;
            public String Link;

            internal static PolicyObject FromNativeGPO(SafeNativeMethods.GPO gpo)
            {
                PolicyObject policy = new PolicyObject();
                policy.Options = gpo.dwOptions;
                policy.Version = gpo.dwVersion;
                policy.DSPath = gpo.lpDSPath;
                policy.FileSysPath = gpo.lpFileSysPath;
                policy.DisplayName = gpo.lpDisplayName;
                // The local policy has no GUID name, so an empty GUID stands in. Any other name
                // that is not a parsable GUID makes the Guid constructor throw.
                if (policy.DSPath == "LocalGPO")
                {
                    policy.Guid = Guid.Empty; //The Local GPO does not have a guid. It will give out a empty string
                }
                else
                {
                    policy.Guid = new Guid(gpo.szGPOName);
                }
                // The cast does not validate, so link values outside the enum are kept as bare
                // numbers.
                policy.LinkType = (LinkType)gpo.GPOLink;
                policy.Link = gpo.lpLink;
                return policy;
            }
        }

        public class NoPoliciesApplyException : Exception
        {
        }
    }
}
