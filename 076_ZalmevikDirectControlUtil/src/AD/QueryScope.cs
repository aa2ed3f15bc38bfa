using System;

namespace Zalmevik.DirectControl.Util.AD
{
    /// <summary>
    /// Objects an access right or an ACE reaches: the object itself, its children, their
    /// descendants.
    /// </summary>
    [Flags]
    public enum QueryScope
    {
        None = 0,
        SelfOnly = 0x1,
        ThisObjectOnly = SelfOnly,
        ChildrenOnly = 0x2,
        Subtree = 0x4,
        All = SelfOnly | ChildrenOnly | Subtree
    }
}
