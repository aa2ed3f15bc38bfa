using System;
using System.Windows;
using Zalmevik.DirectAuthorize.Agent.Common.Logic.Proxy;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia;
using Zalmevik.WinAgent.ServiceConfig.Model;

namespace Zalmevik.WinAgent.ServiceConfig.ViewModel
{
    /// <summary>
    /// ViewModel of the first identity page: the tenant to enroll to and the web proxy; Next opens
    /// the second page (MFA users, enrollment).
    /// </summary>
    public class IdentityStep1 : ViewModelBase
    {
        public IdentityStep1(ProxyServerModel proxyServer)
        {
            ProxyServer = proxyServer;
            NextCommand = new Command(c => Next());
        }

        public ProxyServerModel ProxyServer { get; private set; }
        public Command NextCommand { get; protected set; }
        public Action<bool> CloseAction { get; set; }
        public Window Parent { get; set; }

        /// <summary>
        /// Tenant url (or tenant id) the user typed
        /// </summary>
        public string Tenant { get; set; }

        public bool ProxyEnabled { get; set; }

        /// <summary>
        /// False when group policy sets the machine proxy
        /// </summary>
        public bool CanProxyConfigure { get; private set; }

        public bool IgnoreIwaCertError { get; set; }
        public bool HasError { get; set; }

        public void LoadProxySettings()
        {
            bool gpConfigured = !string.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.WEB_PROXY_URL, string.Empty));
            string webProxyUrl = AgentSettings.WebProxyUrl;
            ProxyServer.SetProxyPath(gpConfigured, webProxyUrl);
            CanProxyConfigure = !gpConfigured;
            ProxyEnabled = !string.IsNullOrEmpty(webProxyUrl);
            OnPropertyChanged("ProxyEnabled");
        }

        private void Next()
        {
            string tenant = (Tenant ?? string.Empty).Trim();
            Uri tenantUri;
            if (!Uri.TryCreate(tenant, UriKind.Absolute, out tenantUri))
            {
                Uri.TryCreate("https://" + tenant, UriKind.Absolute, out tenantUri);
            }
            if (tenantUri == null)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowError(Zalmevik.WinAgent.ServiceConfig.Properties.Resources.ERROR_NO_CLOUD_TENANT);
                return;
            }

            var info = new IdentityInfo() { Name = tenantUri.Host, Tenant = tenantUri, TenantId = tenant };
            var step2 = new Zalmevik.WinAgent.ServiceConfig.View.IdentityStep2(this, info);
            step2.Owner = Parent;
            bool? ret;
            using (new CurrentActiveWindow(step2))
            {
                ret = step2.ShowDialog();
            }
            if (ret == true && CloseAction != null)
            {
                CloseAction(true);
            }
        }
    }
}
