using System;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Carries what a wizard shows on failure; a null ErrorDetails means no details button.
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
    }
}
