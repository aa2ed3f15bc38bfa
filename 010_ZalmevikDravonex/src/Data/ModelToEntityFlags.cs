using System;
using System.Collections.Concurrent;
using System.Linq;
using Zalmevik.Dravonex.Data;
using Zalmevik.Dravonex.Core;

namespace Zalmevik.Dravonex.Data
{
    // Minimize the burden of converting model properties to and from entity properties.
    [Flags()]
    public enum ModelToEntityFlags
    {
        /// <summary>
        /// Flags combine by bitwise OR, so each value must stay a distinct power of two.
        /// </summary>
        None = 0x00,
        IncludeFields = 0x01,
        IncludeProperties = 0x02,
        IncludeReadOnly = 0x04,
        IncludeNull = 0x08,
        FlattenHierarchy = 0x10
    }

}
