using Zalmevik.Dravonex.ServiceModel.Service;
using Zalmevik.Cloud.Core.ProxyLib;
using log4net;
using System;

namespace Zalmevik.Server.OracleDatabase
{
    /// <summary>
    /// Implements ICfw2Service interface, which is called to manage the service.
    /// </summary>
    public class OracleDatabaseProxy : ICfw2Service
    {
        /// <summary>
        /// Logger shared by all instances of the proxy.
        /// </summary>
        private static ILog m_logger = LogManager.GetLogger("OracleDatabaseProxy");

        private bool m_hasStarted;

        /// <summary>
        /// Constructor. Registers the service in the service manager.
        /// </summary>
        /// <remarks>The lifetime of a service is controlled by the ManagedServices. To create the
        ///     static instance ServiceManager needs to have been created.
        ///
        /// <para><b>Compliance:</b></para>
        ///     This function adheres to the design guidelines set out in:
        ///     <ul>
        ///     <li>ADS[Core.Error.ExceptionHandling3], Service Exception Handling</li>
        ///     </ul>
        /// </remarks>
        public OracleDatabaseProxy()
        {
            // Every construction registers this instance with a new ServiceManager object, since
            // Instance() creates one on each call.
            ServiceManager.Instance().Add(this);
        }

        /// <summary>
        /// Start the service.
        /// </summary>
        /// <param name="args">Parameter list.</param>
        /// <remarks>
        /// <para>The constructor parameter values are supplied if the service is started as a result
        /// of being in the automatic start-up mode. If the service is started manually the start parameters
        /// are used. It is assumed that whatever has started the service handles the losing of these parameters</para>
        ///
        /// <para><b>Compliance:</b></para>
        /// This function adheres to the design guidelines set out in:
        /// <ul>
        /// <li>ADS[Core.Naming.Names5], No repeats of the word "class" "interface", or "service" within their respective types.</li>
        /// </ul>
        /// </remarks>
        public void Start(string[] args)
        {
            // A second Start without an intervening Stop is logged as an error and ignored.
            if (m_hasStarted)
            {
                m_logger.Error("Skip starting OracleDatabaseProxy. Service already started");
                return;
            }

            // The service is marked started only when the manager is enabled, which includes the
            // driver check; otherwise it stays stopped and can be started again.
            if (ServiceManager.Instance().IsEnabled)
            {
                m_hasStarted = true;
                m_logger.Info("Started OracleDatabaseProxy");
            }
        }

        /// <summary>
        /// Stop the service.
        /// </summary>
        public void Stop()
        {
            // Clearing the flag lets a later Start run again.
            m_hasStarted = false;
            m_logger.Info("Stopped OracleDatabaseProxy");
        }

        /// <summary>
        /// Called when the service resumes after being paused.
        /// </summary>
        public void Continue()
        {
        }

        /// <summary>
        /// Called when the service is paused.
        /// </summary>
        public void Pause()
        {
        }

        /// <summary>
        /// Event notification that the system power status has changed. (e.g.power "suspend"
        /// power suspended event)
        /// </summary>
        /// <param name="powerEvent">The event identifier of the power status change notification.</param>
        /// <returns>Return value to signify whether or not the power status change has been successfully
        /// processed. Normally this value is not used and a <b>True</b> value should be returned
        /// </returns>
        /// <remarks>Notifies a service with <see cref="ICfw2Service.PowerEvent"/> of power source change events.</remarks>
        public bool PowerEvent(PowerChangeEvent powerEvent)
        {
            // Power events need no handling, so success is always reported.
            return true;
        }

        /// <summary>
        /// Event notification of session change events.
        /// </summary>
        /// <param name="changeEvent">Enumeration that indicates the type of change. Unhandled
        /// SessionChangeEvent types default do nothing.</param>
        /// <param name="sessionId">Session identifier of the user session.</param>
        /// <remarks>
        /// <para>Notifies a service with <see cref="ICfw2Service.SessionChange"/> of user logon and logoff
        /// events in matching user sessions.</para>
        ///
        /// <para>A service will not need to register to get session change events since this information is
        /// provided automatically via the managed service.</para>
        /// </remarks>
        public void SessionChange(SessionChangeEvent changeEvent, int sessionId)
        {
        }

        /// <summary>
        /// When the machine is shutting down the registered services are notified via this
        /// function.
        /// </summary>
        public void Shutdown()
        {
        }

        /// <summary>
        /// Provides a callback for when the host ASP.NET application state changes. Use this to start and
        /// stop your service in IIS. Use one of the pre defined web service event types found in
        /// WebEvent enumeration
        /// </summary>
        /// <param name="eventType">Web application event state</param>
        /// <param name="sender">The object(s) reference. Could be one or more objects. For example when
        /// a configuration file has been updated.</param>
        /// <param name="args">The web event arguments.</param>
        public void WebEvent(WebEvent eventType, object sender, EventArgs args)
        {
        }
    }
}
