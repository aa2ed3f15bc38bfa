/*
 * Directory access rights as combinable bits. FullControl uses the sign bit through an unchecked
 * cast, so it is negative as an int, and GenericAll is its alias.
 */
using System;

namespace Zalmevik.Garratia.DirectoryServices
{
	[Flags]
	public enum Access
	{
		None = 0,
		WriteProperty = 0x000001,
		ReadProperty = 0x000002,
		ValidatedWrite = 0x000004,
		ResetPassword = 0x000008,
		ChangePassword = 0x000010,
		SendAs = 0x000020,
		ReceiveAs = 0x000040,
		CreateChild = 0x000080,
		Delete = 0x000100,
		DeleteChild = 0x000200,
		DeleteTree = 0x000400,
		ModifyPermission = 0x000800,
        FullControl = unchecked((int)0x80000000),
        GenericAll = FullControl
    }
}
