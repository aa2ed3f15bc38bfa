/*
 * Defines three enums for object changes and pending operations; only ObjectChangeType is a
 * combinable bit set.
 */
using System;
// using Esent.Isam; (ManagedEsent's ISAM layer; nothing from it is used)

namespace Zalmevik.Cloud.Core.DsService
{
    [Flags]
    enum ObjectChangeType
    {
        None = 0,
        /// <summary>
        /// Each member owns one bit, so values combine: Deleted | UserChanged gives 5.
        /// </summary>
        Deleted = (1 << 0),
        GroupChanged = (1 << 1),
        UserChanged = (1 << 2),
        NotifiablePersonChanged = (1 << 3),
    }

    enum UsnChangeType
    {
        Undefined,
        Delete,
        GroupChange,
        UserChange,
    }

    enum PendingOperationType
    {
        Undefined,
        AddOrUpdateADObject,
        RemoveAdObject,
    }
}
