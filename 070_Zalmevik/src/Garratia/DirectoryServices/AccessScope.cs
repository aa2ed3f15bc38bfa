/*
 * Scope bits for how far a rule reaches. The combined members are bitwise ORs: for example, All is
 * 1|2|4 = 7, the same as Subtree, and SelfAndChildren is 3.
 */
using System;

namespace Zalmevik.Garratia.DirectoryServices
{
    [Flags]
    public enum AccessScope
    {
        None = 0,
        ThisObjectOnly = 0x000001,
        Children = 0x000002,
        DescendentsOfChildren = 0x000004,
        SelfAndChildren = ThisObjectOnly | Children,
        ChildrenAndDescendents = Children | DescendentsOfChildren,
        All = ThisObjectOnly | Children | DescendentsOfChildren,
        // Other names of the same scopes.
        ThisObject = ThisObjectOnly,
        Subtree = All
    }
}
