namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// This class inherits from IDiagnosticsTestContext.
    /// This class provides the current user in the run context. 
    /// </summary>
    public class DiagnosticsTestContextCurrentUser : IDiagnosticsTestContext
    {
        /// <summary>
        /// The current user.
        /// </summary>
        public ICisUser CurrentUser { get; private set; }

        /// <summary>
        /// Called when the run starts.
        ///</summary>
        public void Start()
        {
            // Get current user
            CurrentUser = DiagnosticsCheckHelper.GetDefaultUser();
        }

        /// <summary>
        /// Called when the run ends.
        /// </summary>
        public void Stop()
        {
        }
    }
}
