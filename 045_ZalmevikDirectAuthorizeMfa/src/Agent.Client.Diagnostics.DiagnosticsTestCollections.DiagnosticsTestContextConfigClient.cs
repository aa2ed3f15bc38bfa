namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// This class inherits from IDiagnosticsTestContext.
    /// This class provides the run context for ConfigClient object.
    /// </summary>
    public class DiagnosticsTestContextConfigClient : IDiagnosticsTestContext
    {
        private ConfigClient.Context m_context; 
        
        /// <summary>
        /// Called when the run starts.
        ///</summary>
        public void Start()
        {
            m_context = new ConfigClient.Context();
        }

        /// <summary>
        /// Called when the run stops.
        /// </summary>
        public void Stop()
        {
            // The null guard makes Stop safe to call before Start or twice.
            // DiagnosticsRunContext.Start always calls Stop first.
            if (m_context == null)
                return;
            m_context.Dispose();
            m_context = null;
            // The static Context.Stop runs after the instance is disposed and only when an
            // instance existed.
            ConfigClient.Context.Stop();
        }
    }
}
