using System.Collections.Generic;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// The context in the Diagnostic tests framework.
    /// This is a parent class of all containers in the run.
    /// </summary>
    public class DiagnosticsRunContext
    {
        /// <summary>
        /// Called to begin a run.
        /// </summary>
        public void Start()
        {
            // Stopping first lets Start be called again without leaking contexts from the previous
            // run. Each context's Stop must tolerate being called before any Start.
            Stop();
            foreach (var context in m_collections)
            {
                context.Start();
            }
        }

        /// <summary>
        /// Called to end a run.
        /// </summary>
        public void Stop()
        {
            foreach (var context in m_collections)
            {
                context.Stop();
            }
        }

        /// <summary>
        /// Add a unique context to the run context.
        /// </summary>
        /// <typeparam name="T">The type of context.</typeparam>
        public void AddUnique<T>() where T : IDiagnosticsTestContext, new()
        {
            foreach (var context in m_collections)
            {
                if (context is T)
                    return;
            }
            m_collections.Add(new T());
        }
        /// <summary>
        /// Get a context object specified by its type.
        /// </summary>
        /// <typeparam name="T">The type of context.</typeparam>
        /// <returns>The context object</returns>
        public T Get<T>() where T : IDiagnosticsTestContext
        {
            foreach (var context in m_collections)
            {
                if (context is T)
                    return (T)context;
            }
            return default(T);
        }

        private List<IDiagnosticsTestContext> m_collections = new List<IDiagnosticsTestContext>();
    }
}
