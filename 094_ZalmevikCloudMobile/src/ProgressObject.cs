using System.ComponentModel;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Information about the wizard progress.
    /// </summary>
    public class ProgressObject
    {
        /// <summary>
        /// Initializes a new instance of the ProgressObject class.
        /// </summary>
        public ProgressObject()
        {}

        /// <summary>
        /// Deep copy constructor.
        /// </summary>
        /// <param name="source">The object to clone.</param>
        public ProgressObject(ProgressObject source)
        {
            // Every field is copied; the strings are immutable and Iteration is a value type, so
            // no state is shared with the source.
            Title = source.Title;
            Description = source.Description;
            Status = source.Status;
            // Iteration is nullable, so a copy keeps "no count" distinct from a count of zero.
            Iteration = source.Iteration;
        }

        /// <summary>
        /// Sets or retrieves the short title of the current message.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Sets or retrieves the longer description of the current message.
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// Sets or retrieves the current status message.
        /// </summary>
        public string Status { get; set; }
        /// <summary>
        /// Sets or retrieves the current iteration count
        /// </summary>
        public int? Iteration { get; set; }
    }
}
