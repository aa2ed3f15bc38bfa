using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using Zalmevik;
using Zalmevik.Platform.Diagnostics;
using Zalmevik.Platform.Diagnostics.Logging;
using Zalmevik.Platform.IO;
using Zalmevik.Garratia.Logger;
using System.Security.Principal;
using System.Security.Cryptography;

namespace Zalmevik.Garratia.LogService
{
    public class LogService : ServiceBase
    {
        /// <summary>
        /// Set only in OnStart, so it is null until the service has started.
        /// </summary>
        private Logger m_logger;
        private System.ComponentModel.IContainer components;

        protected virtual string LogServiceName
        {
            get { return "Zalmevik Logger"; }
        }
        protected virtual string LogRegistry
        {
            // The base service uses the common settings key. AgentLogService overrides it with its
            // own name.
            get { return ZalmevikCommonSettings.ZALMEVIK_COMMON_KEY; }
        }

        protected virtual string EventSource
        {
            get { return "Zalmevik Logger"; }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public LogService()
        {
            // InitializeComponent reads the virtual LogServiceName, so overrides run before
            // derived constructors and must not depend on derived fields.
            InitializeComponent();
        }

        /// <summary>
        /// Called when the service is started -- actually start the server
        /// </summary>
        /// <param name="args">Not used</param>
        protected override void OnStart(string[] args)
        {
            // Each start builds a new logger from the registry key and event source supplied by
            // the subclass.
            m_logger = new Logger(LogRegistry, EventSource);
            m_logger.Start();
        }

        /// <summary>
        /// Called when the service is stopped -- stop the logger
        /// </summary>
        protected override void OnStop()
        {
            // Relies on OnStart having already created m_logger.
            m_logger.Stop();
        }

        /// <summary>
        /// Releases the designer components
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

		/// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
			this.ServiceName = LogServiceName;
        }


        #endregion
    }
}
