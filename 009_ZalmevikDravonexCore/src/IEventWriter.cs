using System.Collections.Generic;

namespace Zalmevik.Dravonex.Core
{
    /// <summary>
    /// Defines an interface for an event writer
    /// </summary>   
    public interface IEventWriter
    {
        /// <summary>
        /// Writes data into the event database.
        /// </summary>
        /// <param name="record">
        /// List of event dictionaries. One event dictionary per an event.
        /// This is allowed because successfully writing events in one
        /// implementation of this interface does not signify the effect of
        /// writing another event to the database. The caller may batch-up
        /// audit events before this call.
        /// </param>
        void Write(IDictionary<string, object> record);
        
        /// <summary>
        /// Writes data into the event database.
        /// </summary>
        /// <param name="record">
        /// List of event dictionaries. One event dictionary per an event.
        /// This is allowed because successfully writing events in one
        /// implementation of this interface does not signify the effect of
        /// writing another event to the database. The caller may batch-up
        /// audit events before this call.
        /// </param>
        void Write(IEnumerable<IDictionary<string, object>> record);
    }
}
