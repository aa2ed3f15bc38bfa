using System;
using System.Runtime.InteropServices;

namespace Zalmevik.Garratia.Windows
{
	public partial class ObjectPicker
	{
		/// <summary>
		/// The DsObjectPicker COM class (objsel.dll).
		/// </summary>
		[ComImport, Guid("17D6CCD8-3B7B-11D2-B9E0-00C04FD8DBF7")]
		private class DSObjectPicker
		{
		}

		private static class NativeMethods
		{
			[DllImport("kernel32.dll")]
			public static extern IntPtr GlobalLock(IntPtr hMem);

			[DllImport("kernel32.dll")]
			[return: MarshalAs(UnmanagedType.Bool)]
			public static extern bool GlobalUnlock(IntPtr hMem);
		}

		/// <summary>
		/// A native array of LPWSTR (DSOP_INIT_INFO.apwzAttributeNames), freed on Dispose.
		/// </summary>
		private sealed class StringArray : IDisposable
		{
			private readonly IntPtr[] m_strings;
			private IntPtr m_array;

			public StringArray(string[] strings)
			{
				m_strings = new IntPtr[strings.Length];
				m_array = Marshal.AllocHGlobal(IntPtr.Size * Math.Max(strings.Length, 1));
				for (int i = 0; i < strings.Length; i++)
				{
					m_strings[i] = Marshal.StringToHGlobalUni(strings[i]);
					Marshal.WriteIntPtr(m_array, i * IntPtr.Size, m_strings[i]);
				}
			}

			public IntPtr ToIntPtr()
			{
				return m_array;
			}

			public void Dispose()
			{
				foreach (IntPtr s in m_strings)
				{
					Marshal.FreeHGlobal(s);
				}
				if (m_array != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(m_array);
					m_array = IntPtr.Zero;
				}
			}
		}
	}

	/// <summary>
	/// DSOP_INIT_INFO.flOptions (DSOP_FLAG_*). The picker knows only the first two bits; the other
	/// names select nothing of their own.
	/// </summary>
	[Flags]
	public enum ObjectPickerOptions : uint
	{
		None = 0,
		MultiSelect = 0x00000001,
		Multiselect = MultiSelect,
		MultipleSelect = MultiSelect,
		SkipTargetComputerDCCheck = 0x00000002,
		NoServices = 0,
		IncludeHiddenObjects = 0,
		IncludeDisabledObjects = 0,
		DoNotSearchGlobalCatalog = 0,
		DoNotSearchDownlevelScopes = 0,
	}

	/// <summary>
	/// DSOP_SCOPE_INIT_INFO.flType (DSOP_SCOPE_TYPE_*).
	/// </summary>
	[Flags]
	public enum ObjectPickerScopeType : uint
	{
		TargetComputer = 0x00000001,
		Target = TargetComputer,
		UpLevelJoinedDomain = 0x00000002,
		UplevelJoinedDomain = UpLevelJoinedDomain,
		DownLevelJoinedDomain = 0x00000004,
		DownlevelJoinedDomain = DownLevelJoinedDomain,
		DownLevelDomain = DownLevelJoinedDomain,
		Downlevel = DownLevelJoinedDomain,
		EnterpriseDomain = 0x00000008,
		UplevelEnterpriseDomain = EnterpriseDomain,
		UpLevelDomainTree = EnterpriseDomain,
		UplevelBuiltInDomain = EnterpriseDomain,
		GlobalCatalog = 0x00000010,
		UserDefinedGlobalCatalog = GlobalCatalog,
		ExternalUpLevelDomain = 0x00000020,
		UplevelExternalUpInForest = ExternalUpLevelDomain,
		ExternalDownLevelDomain = 0x00000040,
		Workgroup = 0x00000080,
		UserEnteredUpLevelScope = 0x00000100,
		UserEnteredDownLevelScope = 0x00000200,
	}

	/// <summary>
	/// DSOP_SCOPE_INIT_INFO.flScope (DSOP_SCOPE_FLAG_*).
	/// </summary>
	[Flags]
	public enum ObjectPickerScopeFlag : uint
	{
		StartingScope = 0x00000001,
		WantProviderWinNT = 0x00000002,
		TargetComputer = WantProviderWinNT,
		WantProviderLdap = 0x00000004,
		WantProviderGC = 0x00000008,
		GlobalCatalog = WantProviderGC,
		WantSidPath = 0x00000010,
		WantDownlevelBuiltinPath = 0x00000020,
		DownLevel = WantDownlevelBuiltinPath,
		DefaultFilterUsers = 0x00000040,
		DefaultFilterGroups = 0x00000080,
		DefaultFilterComputers = 0x00000100,
		DefaultFilterContacts = 0x00000200,
		FilterOutInvalidFilters = 0,
	}

	/// <summary>
	/// DSOP_UPLEVEL_FILTER_FLAGS (DSOP_FILTER_*).
	/// </summary>
	[Flags]
	public enum ObjectPickerUplevelFilter : uint
	{
		None = 0,
		IncludeAdvancedView = 0x00000001,
		Users = 0x00000002,
		UpLevelUser = Users,
		UplevelUserObject = Users,
		BuiltInGroups = 0x00000004,
		WellKnownPrincipals = 0x00000008,
		UniversalGroupsDL = 0x00000010,
		UniversalGroupsSE = 0x00000020,
		GlobalGroupsDL = 0x00000040,
		GlobalGroupsSE = 0x00000080,
		DomainLocalGroupsDL = 0x00000100,
		DomainLocalGroupsSE = 0x00000200,
		Contacts = 0x00000400,
		Computers = 0x00000800,
		ComputersFilter = Computers,
		UplevelComputerObject = Computers,
		OperatingSystem = Computers,
	}

	/// <summary>
	/// DSOP_FILTER_FLAGS.flDownlevel (DSOP_DOWNLEVEL_FILTER_*).
	/// </summary>
	[Flags]
	public enum ObjectPickerDownlevelFilter : uint
	{
		None = 0,
		User = 0x80000001,
		DomainLocalGroup = 0x80000002,
		BuiltInGroup = DomainLocalGroup,
		GlobalGroup = 0x80000004,
		UniversalGroup = GlobalGroup,
		Computers = 0x80000008,
	}
}
