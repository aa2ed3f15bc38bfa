using System;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// This is the interface for different kind of Completion data.
    /// </summary>
    public interface ICompletionData:IComparable
    {
        /// <summary>
        /// This is a read-only property.
        /// Get the value used to display and match input.
        /// </summary>
        string Text { get;}

        /// <summary>
        /// This is a read/write property.
        /// Get/Set the priority to display in the list ctrl relative to other items.
        /// </summary>
        int Priority { set; get;}
    }
}
