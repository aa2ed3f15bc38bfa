using System;

namespace InstallerBootstrapperUI
{
    /// <summary>
    /// Arguments for progress message event.
    /// </summary>
    public class ProgressMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Message to be relayed.
        /// </summary>
        public string Message { get; set; }
    }
}
