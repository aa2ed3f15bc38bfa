using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Zalmevik.DirectAuthorize.Common
{
	public enum RegistryAccessView
	{
		//
		// Summary:
		//     Use the default view, based on whether or not the current process
		//     is 64 bit.
		None = 0,
		//
		// Summary:
		//     Use the 64-bit registry view.
		Key64 = 1,
		//
		// Summary:
		//     Use the 32-bit registry view.
		Key32 = 2
	}

	public enum ThreadType
	{
		// Multi-Threaded
		MTA = 0,

		// Single-Threaded
		STA = 1,
	}

	/// <summary>
	/// Values 1 to 3 must match the Windows TOKEN_ELEVATION_TYPE values. No member maps to 0.
	/// </summary>
	public enum TokenElevationType
	{
		Default = 1,
		Unrestricted = 2,
		Restricted = 3
	}

	// Represents the token type currently used by the caller.
	public enum TokenType
	{
		Primary = 1,
		Impersonation = 2
	}

	public enum WallpaperPosition
	{
		/// <summary>
		/// Default WallpaperStyle and TileWallpaper settings are both 0. Default style
		/// settings center a bitmap and tile a metafile on the desktop if it is smaller than the screen;
		/// otherwise, cropping (for bitmaps) or clipping (for metafiles) occurs.
		/// </summary>
		None = 0,

		/// <summary>
		/// WallpaperStyle is 2 and TileWallpaper is 0. Setting the WallpaperStyle to 2
		/// (stretch) scales the bitmap to fit the desktop while maintaining the aspect
		/// ratio of the original bitmap.
		/// </summary>
		Stretch = 1,

		/// <summary>
		/// WallpaperStyle is 0 and TileWallpaper is 1. Tiling a bitmap effectively covers the desktop with
		/// multiple copies of the same bitmap.
		/// </summary>
		Tile = 2,

		/// <summary>
		/// WallpaperStyle is 0 and TileWallpaper is 0 The Center and Tile options are used to place a bitmap
		/// on the desktop in a variety of ways.
		/// </summary>
		Center = 3
	}

	/// <summary>
	/// Values must match the flags that IShellLink.GetPath accepts. Each is a single bit, so they
	/// can be combined.
	/// </summary>
	[Flags]
	public enum SLGP_FLAGS
	{
		SLGP_SHORTPATH = 0x1,
		SLGP_UNCPRIORITY = 0x2,
		SLGP_RAWPATH = 0x4
	}

	public static class WellKnownSid
	{
		/// <summary>
		/// Logon session SIDs extend this prefix with two more sub-authorities, so match it as a
		/// prefix.
		/// </summary>
		public const string LogonSidPrefix = "S-1-5-5";
		public const string IntegrityLevelPrefix = "S-1-16";
		/// <summary>
		/// The integrity RID 12288 is 0x3000, giving "S-1-16-12288".
		/// </summary>
		public const string HighIntegrityLevel = IntegrityLevelPrefix + "-12288";     // see SECURITY_MANDATORY_HIGH_RID
		public const string AllLocalUsers = "S-1-5-37-37";
		public const string AllAdUsers = "S-1-5-37-38";
		public const string BuiltinSidPrefix = "S-1-5-32";
	}

	/// <summary>
	/// These values are Win32 error codes and must match them exactly. They are not a sequence, so
	/// never renumber or reorder them.
	/// </summary>
	public enum WinError
	{
		NO_ERROR = 0,
		ERROR_INSUFFICIENT_BUFFER = 122,
		ERROR_INVALID_PARAMETER = 87,
		ERROR_BAD_LENGTH = 24
	}

}

namespace Interop.MSClusterLib
{
	/// <summary>
	/// Collections the cluster objects above hand out; nothing here walks them, so they carry no members.
	/// </summary>
	public interface ClusResources
	{
	}

	public interface ClusProperties
	{
	}

	public interface ClusResType
	{
	}

	/// <summary>
	/// The Guid and DispIds must match the cluster automation type library. Calls are bound by
	/// them, not by member names.
	/// </summary>
	[TypeIdentifier]
	[Guid("F2E606E4-2631-11D1-89F1-00A0C90D061E")]
	[ComImport]
	public interface ISCluster
	{
		// Opens a connection to the cluster.
		[DispId(6)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Open([In][MarshalAs(UnmanagedType.BStr)] string bstrClusterName);

		// The name of the cluster.
		[DispId(7)]
		string Name
		{
			// The name of the cluster.
			[DispId(7)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;

			// The name of the cluster.
			[DispId(7)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			set;
		}

		// Returns the Resources collection.
		[DispId(14)]
		ClusResources Resources
		{
			[DispId(14)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}
	}

	/// <summary>
	/// DefaultMember lets late-bound callers read Value without naming it.
	/// </summary>
	[TypeIdentifier]
	[Guid("F2E606FE-2631-11D1-89F1-00A0C90D061E")]
	[ComImport]
	[DefaultMember("Value")]
	public interface ISClusProperty
	{
		/// <summary>
		/// The value comes back as a VARIANT, so the boxed runtime type depends on the property.
		/// </summary>
		[DispId(0)]
		object Value
		{
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Struct)]
			get;

			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}

		[DispId(1)]
		string Name
		{
			[DispId(1)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}
	}

	/// <summary>
	/// Keep the member order and DispIds as they are, because they are bound by position and ID.
	/// </summary>
	[TypeIdentifier]
	[Guid("F2E6070A-2631-11D1-89F1-00A0C90D061E")]
	[ComImport]
	public interface ISClusResource
	{
		[DispId(2)]
		ClusProperties PrivateProperties
		{
			[DispId(2)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(29)]
		ClusResType Type
		{
			[DispId(29)]
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}
	}

}
