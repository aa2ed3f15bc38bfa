using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.WinAgent.ServiceConfig.Model;
using Zalmevik.WinAgent.ServiceConfig.Properties;
using Zalmevik.WinAgent.ServiceConfig.Util;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// The ViewModel for ZonePage: the zones of the computer's forest, and joining the chosen one.
    /// </summary>
    internal class ZonePage : ViewModelBase
    {
        private BackgroundWorker m_loadWorker;
        private BackgroundWorker m_joinWorker;

        public ZonePage()
        {
            JoinCommand = new Command(c => Join());
            StartAgent = true;

            m_loadWorker = new BackgroundWorker();
            m_loadWorker.DoWork += LoadZones;
            m_loadWorker.RunWorkerCompleted += LoadCompleted;
            IsBusy = true;
            m_loadWorker.RunWorkerAsync();
        }

        public List<ZoneInfo> Items { get; private set; } = new List<ZoneInfo>();
        public ZoneInfo? SelectedItem { get; set; }
        public bool StartAgent { get; set; }
        public Command JoinCommand { get; protected set; }
        public Action<bool> CloseAction { get; set; }
        public Action LoadCompletedAction { get; set; }
        public Window Parent { get; set; }

        private bool m_isBusy;
        public bool IsBusy {
            get { return m_isBusy; }
            set {
                m_isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        private void LoadZones(object sender, DoWorkEventArgs e)
        {
            var zones = new List<ZoneInfo>();
            using (var forestProvider = new ADForestProvider())
            {
                if (forestProvider.Forest == null)
                {
                    throw new InvalidOperationException(Resources.ERROR_NOT_IN_DOMAIN);
                }
                foreach (ZoneInformation zone in AgentServiceHelper.GetHierarchicalZoneInfo(forestProvider.Forest))
                {
                    zones.Add(new ZoneInfo() { ZoneName = zone.Name, Location = zone.DistinguishedName, IsHierarchical = true, ZoneType = Resources.ZONE_HIERARCHICAL_STANDARD });
                }
            }
            e.Result = zones;
        }

        private void LoadCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsBusy = false;
            if (e.Error != null)
            {
                MessageBox.ShowError(Resources.ERROR_ZONE_NOT_VALID, e.Error);
            }
            else
            {
                Items = (List<ZoneInfo>)e.Result;
                OnPropertyChanged("Items");
            }
            if (LoadCompletedAction != null) LoadCompletedAction();
        }

        private void Join()
        {
            if (SelectedItem == null || IsBusy)
            {
                MessageBox.ShowError(Resources.ERROR_NO_ZONE);
                return;
            }
            string zone = SelectedItem.Value.Location;
            IsBusy = true;
            m_joinWorker = new BackgroundWorker();
            m_joinWorker.DoWork += (s, e) =>
            {
                ClientAudit.Load();
                try
                {
                    e.Result = new ChangeZone().JoinZone(zone, null);
                }
                finally
                {
                    ClientAudit.Unload();
                }
            };
            m_joinWorker.RunWorkerCompleted += JoinCompleted;
            m_joinWorker.RunWorkerAsync();
        }

        private void JoinCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            IsBusy = false;
            if (e.Error != null)
            {
                Log.Error("Failed to join zone: {0}", e.Error);
                MessageBox.ShowError(e.Error is InsufficientPermissionException ? Resources.JOIN_ZONE_INSUFFICIENT_PERMISSION : Resources.ERROR_VALIDATE_ZONE_FAILED, e.Error);
                return;
            }
            var result = (ChangeZoneResult)e.Result;
            if (result == ChangeZoneResult.LicenseError || result == ChangeZoneResult.NoLicense)
            {
                MessageBox.ShowError(result == ChangeZoneResult.NoLicense ? Resources.ERROR_NO_LICENSE : Resources.ERROR_LICENSE);
                return;
            }
            if (StartAgent)
            {
                Zalmevik.DirectAuthorize.Common.Service service = new Zalmevik.DirectAuthorize.Common.Service("DirectAuthorize Agent");
                if (service.Exists && service.IsStopped)
                {
                    Util.Util.RestartWithPrompt(Resources.QUESTION_RESTART_PENDING_SERVICE);
                }
            }
            if (CloseAction != null) CloseAction(true);
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            if (disposing)
            {
                if (m_loadWorker != null) m_loadWorker.Dispose();
                if (m_joinWorker != null) m_joinWorker.Dispose();
            }
        }
    }
}
