/*
 * Shows and saves the log directory and logging level for one of three services, picked by the
 * constructor argument. LoadData reads that service's level and directory into the inherited
 * LoggingLevel and LogPath properties. ApplyData runs the base apply first, then checks that both
 * settings stores allow changes before writing back. The agent keeps its own log directory store,
 * while the collector and reporting services share LogSettings.LogDirectory and differ only in
 * where the level is kept.
 */
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;

namespace Zalmevik.DirectAudit.Common.PropertyPages.Options
{
    public class ServiceLogSettingPage : LogSettingPage
    {
        public enum ServiceType
        {
            AgentService = 0,
            CollectorService,
            ReportingService
        }

        /// <summary>
        /// Set once in the constructor; every branch in LoadData and ApplyData keys on it, and a
        /// value outside the three members matches no branch.
        /// </summary>
        private ServiceType m_serviceType;
        private System.ComponentModel.IContainer components;

        public ServiceLogSettingPage(ServiceType type)
        {
            InitializeComponent();
            m_serviceType = type;            
        }

        /// <summary>
        /// Load service settings
        /// </summary>
        protected override bool LoadData()
        {
            this.WarningMessage = Resources.STRING_SERVICE_OPTIONS_WARNING_MESSAGE;
            // This fallback stays only when the service type matches no branch below, for example
            // a cast value of 3; LogPath is then left as it was.
            this.LoggingLevel = Zalmevik.Garratia.LoggingLevel.All;
            if (m_serviceType == ServiceType.AgentService)
            {
                this.LoggingLevel = AgentSettings.LoggingLevel;
                this.LogPath = AgentLogSettings.LogDirectory;
            }
            else if (m_serviceType == ServiceType.CollectorService)
            {
                this.LoggingLevel = CollectorSettings.LoggingLevel;
                this.LogPath = LogSettings.LogDirectory;
            }
            else if (m_serviceType == ServiceType.ReportingService)
            {
                this.LoggingLevel = AuditServerSettings.LoggingLevel;
                this.LogPath = LogSettings.LogDirectory;
            }
            // Always reports success; the values read above are not checked here.
            return true;
        }

        /// <summary>
        /// Save service settings
        /// </summary>
        protected override bool ApplyData()
        {
            // If the base apply fails, nothing is written and no permission warning is shown.
            bool ret = base.ApplyData();
            if (ret)
            {
                if (m_serviceType == ServiceType.AgentService)
                {
                    // Both stores must allow changes; because && short-circuits, AgentSettings is
                    // not queried once the log store refuses.
                    ret = AgentLogSettings.AllowModify && AgentSettings.AllowModify;
                }
                else if (m_serviceType == ServiceType.CollectorService)
                {
                    ret = LogSettings.AllowModify && CollectorSettings.AllowModify;
                }
                else if (m_serviceType == ServiceType.ReportingService)
                {
                    ret = LogSettings.AllowModify && AuditServerSettings.AllowModify;
                }

                if (ret)
                {
                    // Changes the static Log level of the running process before the stored values
                    // are written, so a type that matches no branch still changes it while storing
                    // nothing.
                    Zalmevik.Garratia.Log.LoggingLevel = this.LoggingLevel;

                    if (m_serviceType == ServiceType.AgentService)
                    {
                        AgentLogSettings.LogDirectory = this.LogPath;
                        AgentSettings.LoggingLevel = this.LoggingLevel;
                    }
                    else if (m_serviceType == ServiceType.CollectorService)
                    {
                        LogSettings.LogDirectory = this.LogPath;
                        CollectorSettings.LoggingLevel = this.LoggingLevel;
                    }
                    else if (m_serviceType == ServiceType.ReportingService)
                    {
                        LogSettings.LogDirectory = this.LogPath;
                        AuditServerSettings.LoggingLevel = this.LoggingLevel;
                    }
                }
                else
                {
                    // ret is false here, so after the warning the page reports the apply as
                    // failed.
                    Zalmevik.Garratia.Windows.MessageBox.ShowWarning(Resources.STRING_NO_PERMISSION_MODIFY_REGISTRY);
                }
            }
            return ret;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
