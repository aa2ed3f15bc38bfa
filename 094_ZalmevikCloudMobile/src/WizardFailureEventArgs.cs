using System;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Notify event args when workflow failed: what the wizard shows on failure; a null
    /// ErrorDetails means no details button.
    /// </summary>
    public class WizardFailureEventArgs : EventArgs 
    {
        /// <summary>
        /// The error message to display to the user.
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// The details of the error (such as an exception message).
        /// If not specified, the user does not see a details button and cannot show more details.
        /// </summary>
        public string ErrorDetails { get; set; }

        /// <summary>
        /// Failure step, in user friendly term.
        /// </summary>
        public string FailurePoint;

        /// <summary>
        /// Failure log, for sending to support team.
        /// </summary>
        public string DebugMessage;
    }
}
