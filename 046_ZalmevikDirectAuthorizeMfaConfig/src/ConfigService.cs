using System.ServiceProcess;
using System.Configuration.Install;
using System.ComponentModel;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa.Config
{
    /// <summary>
    /// Service host. Each start builds a new ConfigServer, so a stop followed by a start reopens
    /// the pipe and reloads the audit library.
    /// </summary>
    internal class ConfigService : ServiceBase
    {
        private ConfigServer m_server;

        public ConfigService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            m_server = new ConfigServer();
            m_server.Start();
        }

        protected override void OnStop()
        {
            // Relies on OnStart having assigned m_server; there is no null check here.
            m_server.Stop();
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.ServiceName = "ConfigService";
        }
        #endregion
    }

    [RunInstaller(true)]
    public partial class ServiceInstaller : Installer
    {
        /// <summary>
        /// RunInstaller(true) makes the install tooling run this installer, which registers the
        /// service and the account it runs under.
        /// </summary>
        public ServiceInstaller()
        {
            InitializeComponent();
        }
    }
}
