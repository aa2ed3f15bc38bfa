using System;

namespace Zalmevik.Cloud.Core.Interfaces.DirectoryServices
{
    /// <summary>
    /// Only one instance is allowed per class, and it is not inherited, so each subclass must
    /// declare its own.
    /// </summary>
    [global::System.AttributeUsage(global::System.AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class DirectoryServiceInfoAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets whether or not this service is public in class,
        /// if not public, it will not be listed in getAvailableDirectoryServices
        /// </summary>
        public bool Public { get; set; }

        /// <summary>
        /// Gets or sets the service name for this directory service.
        /// </summary>
        public string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets the service description for this directory service.
        /// </summary>
        public string ServiceDescription { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryServiceInfoAttribute"/> class.
        /// </summary>
        public DirectoryServiceInfoAttribute()
        {
        }
    }
}
