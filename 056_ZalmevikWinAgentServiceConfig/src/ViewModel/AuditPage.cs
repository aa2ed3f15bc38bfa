using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.WinAgent.ServiceConfig.Properties;
using Zalmevik.WinAgent.ServiceConfig.Util;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// The ViewModel for AuditPage: the DirectAudit installations of the computer's forest, and
    /// connecting the audit agent to the chosen one (its agent service is restarted to take it).
    /// </summary>
    internal class AuditPage : ViewModelBase
    {
        private BackgroundWorker m_loadWorker;

        public AuditPage()
        {
            ConnectCommand = new Command(c => Connect());
            m_loadWorker = new BackgroundWorker();
            m_loadWorker.DoWork += (s, e) =>
            {
                using (var forestProvider = new ADForestProvider())
                {
                    if (forestProvider.Forest == null)
                    {
                        throw new InvalidOperationException(Resources.ERROR_NOT_IN_DOMAIN);
                    }
                    e.Result = new List<DAInstallationInformation>(AgentServiceHelper.GetDAInstallationInfo(forestProvider.Forest));
                }
            };
            m_loadWorker.RunWorkerCompleted += (s, e) =>
            {
                IsBusy = false;
                if (e.Error != null)
                {
                    MessageBox.ShowError(Resources.ERROR_INSTALLATION_LOAD_FAILED, e.Error);
                    return;
                }
                Items = (List<DAInstallationInformation>)e.Result;
                OnPropertyChanged("Items");
            };
            IsBusy = true;
            m_loadWorker.RunWorkerAsync();
        }

        public List<DAInstallationInformation> Items { get; private set; } = new List<DAInstallationInformation>();
        public DAInstallationInformation SelectedItem { get; set; }
        public Command ConnectCommand { get; protected set; }
        public Action<bool> CloseAction { get; set; }
        public Window Parent { get; set; }

        private bool m_isBusy;
        public bool IsBusy {
            get { return m_isBusy; }
            set {
                m_isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private void Connect()
        {
            if (SelectedItem == null)
            {
                MessageBox.ShowError(Resources.ERROR_NO_INSTALLATION);
                return;
            }
            try
            {
                Zalmevik.DirectAudit.Common.Logic.AgentSettings.CurrentInstallation = SelectedItem.Name;
                var service = new Zalmevik.DirectAudit.Common.Logic.Service(Zalmevik.DirectAudit.Common.Logic.AgentSettings.ServiceName);
                service.Stop();
                service.Start();
            }
            catch (Exception e)
            {
                Log.Error("Failed to connect the audit agent: {0}", e);
                MessageBox.ShowError(Resources.ERROR_VALIDATE_INSTALLATION_FAILED, e);
                return;
            }
            if (CloseAction != null) CloseAction(true);
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            if (disposing && m_loadWorker != null) m_loadWorker.Dispose();
        }
    }
}
