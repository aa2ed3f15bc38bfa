using System;
using System.Collections.Generic;

namespace Zalmevik.DirectControl.Interface
{
    /// <summary>
    /// Directory access mask bits, the same values as the ADS_RIGHTS / ActiveDirectoryRights bits.
    /// </summary>
    [Flags]
    public enum AccessMask
    {
        CreateChild = 0x1,
        DeleteChild = 0x2,
        ListChildren = 0x4,
        Self = 0x8,
        ReadProperty = 0x10,
        WriteProperty = 0x20,
        DeleteTree = 0x40,
        ListObject = 0x80,
        ExtendedRight = 0x100,
        Delete = 0x10000,
        ReadControl = 0x20000,
        WriteDacl = 0x40000,
        WriteOwner = 0x80000,
        Synchronize = 0x100000,
        GenericAll = 0x10000000,
        GenericExecute = 0x20000000,
        GenericWrite = 0x40000000,
        GenericRead = unchecked((int)0x80000000)
    }

    /// <summary>
    /// Whether a permission grants or denies.
    /// </summary>
    public enum AccessMode
    {
        Grant,
        Deny
    }

    /// <summary>
    /// Where a permission applies.
    /// </summary>
    public enum InheritFlags
    {
        ThisObjectOnly
    }

    /// <summary>
    /// One permission of a delegation task.
    /// </summary>
    public interface IPermission
    {
        AccessMask AccessMask { get; }
        Guid ObjectTypeGuid { get; }
        Guid InheritObjectTypeGuid { get; }
    }

    /// <summary>
    /// A delegation task: the permissions it needs.
    /// </summary>
    public interface ITask
    {
        IEnumerable<IPermission> PermissionList { get; }
    }
}
