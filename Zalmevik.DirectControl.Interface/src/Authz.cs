using System;

namespace Zalmevik.DirectControl.Interface
{
    /// <summary>
    /// Directory access rights (the ADS_RIGHTS_ENUM values of activeds.h).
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
    /// Whether a permission grants or denies (ACCESS_MODE of accctrl.h).
    /// </summary>
    public enum AccessMode
    {
        Grant = 1,
        Deny = 3
    }

    /// <summary>
    /// How a permission is inherited (NO_INHERITANCE of accctrl.h: the object itself only).
    /// </summary>
    public enum InheritFlags
    {
        ThisObjectOnly = 0
    }

    /// <summary>
    /// One permission of a delegation task: the rights and the object/inherited-object types.
    /// </summary>
    public interface IPermission
    {
        AccessMask AccessMask { get; }
        Guid ObjectTypeGuid { get; }
        Guid InheritObjectTypeGuid { get; }
    }

    /// <summary>
    /// A delegation task: the permissions it grants.
    /// </summary>
    public interface ITask
    {
        IPermission[] PermissionList { get; }
    }
}
