using System;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// Interface for service object
    /// </summary>
    public interface IServiceOption
    {
        /// <summary>
        /// Get or set resource string ID for this service
        /// </summary>
        string Id { get; set; }

        /// <summary>
        /// Get or set display name for this service (will be a resource string)
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Get or set display description for this service (will be a resource string)
        /// </summary>
        string Description { get; set; }

        /// <summary>
        /// Gets the image path of icon for the service
        /// </summary>
        string ImagePath { get; }

        /// <summary>
        /// Invoke the attached dialog if user click on it
        /// </summary>
        /// <param name="parent">Parent window</param>
        /// <returns>Nullable bool</returns>
        bool? Connect(System.Windows.Window parent);

        /// <summary>
        /// Get or set service type (e.g. cloud or domain)
        /// </summary>
        ServiceType Type { get; set; }
    }
}
