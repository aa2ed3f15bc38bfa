using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows
{
	/// <summary>
	/// GENERIC_MAPPING (winnt.h): the specific rights each generic right stands for.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct GenericMapping
	{
		public uint GenericRead;
		public uint GenericWrite;
		public uint GenericExecute;
		public uint GenericAll;
	}

	/// <summary>
	/// The Windows access control editor (aclui.dll EditSecurity) for an object. A derived class
	/// names the object and its rights, and reads and writes its security descriptor.
	/// </summary>
	[ComVisible(true)]
	public abstract class SecurityDialog : SecurityDialog.ISecurityInformation
	{
		[Flags]
		public enum EditingFlags : uint
		{
			SI_EDIT_PERMS = 0x00000000,
			SI_EDIT_OWNER = 0x00000001,
			SI_EDIT_AUDITS = 0x00000002,
			SI_CONTAINER = 0x00000004,
			SI_READONLY = 0x00000008,
			SI_ADVANCED = 0x00000010,
			SI_RESET = 0x00000020,
			SI_OWNER_READONLY = 0x00000040,
			SI_EDIT_PROPERTIES = 0x00000080,
			SI_OWNER_RECURSE = 0x00000100,
			SI_NO_ACL_PROTECT = 0x00000200,
			SI_NO_TREE_APPLY = 0x00000400,
			SI_PAGE_TITLE = 0x00000800,
			SI_SERVER_IS_DC = 0x00001000,
			SI_RESET_DACL_TREE = 0x00004000,
			SI_RESET_SACL_TREE = 0x00008000,
			SI_OBJECT_GUID = 0x00010000,
		}

		[Flags]
		public enum AccessFlags : uint
		{
			SI_ACCESS_SPECIFIC = 0x00010000,
			SI_ACCESS_GENERAL = 0x00020000,
			SI_ACCESS_CONTAINER = 0x00040000,
			SI_ACCESS_PROPERTY = 0x00080000,
		}

		/// <summary>
		/// One right as the editor lists it.
		/// </summary>
		public class AccessRight
		{
			public string Name;
			public AccessFlags Flags;
			public uint Mask;
		}

		#region aclui.h

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SI_OBJECT_INFO
		{
			public uint dwFlags;
			public IntPtr hInstance;
			public string pszServerName;
			public string pszObjectName;
			public string pszPageTitle;
			public Guid guidObjectType;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct SI_ACCESS
		{
			public IntPtr pguid;
			public uint mask;
			public IntPtr pszName;
			public uint dwFlags;
		}

		[ComImport, Guid("965FC360-16FF-11d0-91CB-00AA00BBB723"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
		public interface ISecurityInformation
		{
			void GetObjectInformation(out SI_OBJECT_INFO pObjectInfo);
			void GetSecurity(uint requestedInformation, out IntPtr ppSecurityDescriptor, [MarshalAs(UnmanagedType.Bool)] bool fDefault);
			void SetSecurity(uint securityInformation, IntPtr pSecurityDescriptor);
			void GetAccessRights(ref Guid pguidObjectType, uint dwFlags, out IntPtr ppAccess, out uint pcAccesses, out uint piDefaultAccess);
			void MapGeneric(ref Guid pguidObjectType, ref byte pAceFlags, ref uint pMask);
			void GetInheritTypes(out IntPtr ppInheritTypes, out uint pcInheritTypes);
			void PropertySheetPageCallback(IntPtr hwnd, uint uMsg, uint uPage);
		}

		[DllImport("aclui.dll")]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool EditSecurity(IntPtr hwndOwner, ISecurityInformation psi);

		[DllImport("advapi32.dll")]
		private static extern void MapGenericMask(ref uint accessMask, ref GenericMapping genericMapping);

		[DllImport("advapi32.dll")]
		private static extern uint GetSecurityDescriptorLength(IntPtr pSecurityDescriptor);

		[DllImport("kernel32.dll")]
		private static extern IntPtr LocalAlloc(uint uFlags, UIntPtr uBytes);

		#endregion

		private IntPtr m_access = IntPtr.Zero;

		public string ObjectName { get; set; }
		public string ServerName { get; set; }
		public EditingFlags EditingOptions { get; set; }
		public IList<AccessRight> AccessRights { get; set; }

		/// <summary>
		/// Shows the editor; changes are written through SetSecurity when the user applies them.
		/// </summary>
		public bool ShowDialog(IWin32Window owner)
		{
			return EditSecurity(owner == null ? IntPtr.Zero : owner.Handle, this);
		}

		protected abstract GenericMapping GetGenericMapping(ref Guid objectGuid, ref byte aceFlags);

		protected abstract byte[] GetSecurity(AccessControlSections accessControl, bool requireDefault);

		protected abstract void SetSecurity(IntPtr pSecurityDescriptor, uint len, AccessControlSections sections);

		/// <summary>
		/// SECURITY_INFORMATION bits (OWNER 1, GROUP 2, DACL 4, SACL 8) as AccessControlSections.
		/// </summary>
		private static AccessControlSections ToSections(uint securityInformation)
		{
			AccessControlSections sections = AccessControlSections.None;
			if ((securityInformation & 1) != 0) sections |= AccessControlSections.Owner;
			if ((securityInformation & 2) != 0) sections |= AccessControlSections.Group;
			if ((securityInformation & 4) != 0) sections |= AccessControlSections.Access;
			if ((securityInformation & 8) != 0) sections |= AccessControlSections.Audit;
			return sections;
		}

		void ISecurityInformation.GetObjectInformation(out SI_OBJECT_INFO pObjectInfo)
		{
			pObjectInfo = new SI_OBJECT_INFO();
			pObjectInfo.dwFlags = (uint)EditingOptions;
			pObjectInfo.pszServerName = ServerName;
			pObjectInfo.pszObjectName = ObjectName;
			pObjectInfo.pszPageTitle = ObjectName;
		}

		void ISecurityInformation.GetSecurity(uint requestedInformation, out IntPtr ppSecurityDescriptor, bool fDefault)
		{
			// The editor frees the descriptor with LocalFree.
			byte[] sd = GetSecurity(ToSections(requestedInformation), fDefault);
			ppSecurityDescriptor = LocalAlloc(0x40, (UIntPtr)(uint)sd.Length);
			Marshal.Copy(sd, 0, ppSecurityDescriptor, sd.Length);
		}

		void ISecurityInformation.SetSecurity(uint securityInformation, IntPtr pSecurityDescriptor)
		{
			SetSecurity(pSecurityDescriptor, GetSecurityDescriptorLength(pSecurityDescriptor), ToSections(securityInformation));
		}

		void ISecurityInformation.GetAccessRights(ref Guid pguidObjectType, uint dwFlags, out IntPtr ppAccess, out uint pcAccesses, out uint piDefaultAccess)
		{
			// The array and its strings stay allocated for the life of the dialog object, as the
			// editor keeps reading them.
			if (m_access == IntPtr.Zero)
			{
				int size = Marshal.SizeOf(typeof(SI_ACCESS));
				m_access = Marshal.AllocHGlobal(size * AccessRights.Count);
				for (int i = 0; i < AccessRights.Count; i++)
				{
					SI_ACCESS access = new SI_ACCESS();
					access.mask = AccessRights[i].Mask;
					access.pszName = Marshal.StringToHGlobalUni(AccessRights[i].Name);
					access.dwFlags = (uint)AccessRights[i].Flags;
					Marshal.StructureToPtr(access, new IntPtr(m_access.ToInt64() + i * size), false);
				}
			}
			ppAccess = m_access;
			pcAccesses = (uint)AccessRights.Count;
			piDefaultAccess = 0;
		}

		void ISecurityInformation.MapGeneric(ref Guid pguidObjectType, ref byte pAceFlags, ref uint pMask)
		{
			GenericMapping mapping = GetGenericMapping(ref pguidObjectType, ref pAceFlags);
			MapGenericMask(ref pMask, ref mapping);
		}

		void ISecurityInformation.GetInheritTypes(out IntPtr ppInheritTypes, out uint pcInheritTypes)
		{
			ppInheritTypes = IntPtr.Zero;
			pcInheritTypes = 0;
		}

		void ISecurityInformation.PropertySheetPageCallback(IntPtr hwnd, uint uMsg, uint uPage)
		{
		}
	}
}
