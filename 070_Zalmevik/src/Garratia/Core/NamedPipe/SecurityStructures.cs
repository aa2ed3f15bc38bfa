using System.Runtime.InteropServices;

namespace Zalmevik.Garratia.Core.NamedPipe
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/aa379560(v=vs.85).aspx
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_ATTRIBUTES
    {
        /// <summary>
        /// Must be set to Marshal.SizeOf of this struct before the structure is passed to native
        /// code.
        /// </summary>
        public int nLength; // Size, in bytes, of this structure. Set this value to the size of the SECURITY_ATTRIBUTES structure.
        public System.IntPtr lpSecurityDescriptor; // A pointer to a SECURITY_DESCRIPTOR structure that controls access to the object. If the value of this member is NULL, the object is assigned the default security descriptor associated with the access token of the calling process. This is not the same as granting access to everyone by assigning a NULL discretionary access control list (DACL). By default, the default DACL in the access token of a process allows access only to the user represented by the access token.
        /// <summary>
        /// With sequential layout, this bool is marshaled as a 4-byte Win32 BOOL by default.
        /// </summary>
        public bool bInheritHandle; // A Boolean value that specifies whether the returned handle is inherited when a new process is created. If this member is TRUE, the new process inherits the handle.
    }

    /// <summary>
    /// Follows the absolute layout of the native structure. The field order and types must not
    /// change, or marshaling breaks.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SECURITY_DESCRIPTOR
    {
        private byte Revision;
        private byte Sbz1;
        private ushort Control;
        private System.IntPtr Owner;
        private System.IntPtr Group;
        private System.IntPtr Sacl;
        private System.IntPtr Dacl;
    }
}
