using System;
using System.ComponentModel;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Mfa;

namespace Zalmevik.DirectAuthorize.Agent.Common.Logic.Proxy
{
    /// <summary>
    /// The web proxy the agent reaches the cloud through: address, port, the proxy user's
    /// credentials, and whether group policy sets it (then it is read-only).
    /// </summary>
    public class ProxyServerModel : INotifyPropertyChanged
    {
        public const int DefaultPort = 80;

        public class UserCredentials
        {
            public string UserName { get; set; }
            public string Password { get; set; }
        }

        private string m_proxyAddress = string.Empty;
        private decimal m_proxyPort = DefaultPort;
        private bool m_gpProxySettingEnabled;
        private UserCredentials m_credentials = new UserCredentials { UserName = string.Empty, Password = string.Empty };
        private bool m_credentialsChanged;

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private void OnPropertyChanged(string name)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        public string ProxyAddress
        {
            get { return m_proxyAddress; }
            set
            {
                if (m_proxyAddress == value) return;
                m_proxyAddress = value ?? string.Empty;
                OnPropertyChanged("ProxyAddress");
            }
        }

        public decimal ProxyPort
        {
            get { return m_proxyPort; }
            set
            {
                if (m_proxyPort == value) return;
                m_proxyPort = value;
                OnPropertyChanged("ProxyPort");
            }
        }

        public bool GPProxySettingEnabled
        {
            get { return m_gpProxySettingEnabled; }
            set
            {
                if (m_gpProxySettingEnabled == value) return;
                m_gpProxySettingEnabled = value;
                OnPropertyChanged("GPProxySettingEnabled");
            }
        }

        public UserCredentials ProxyUserCredential
        {
            get { return new UserCredentials { UserName = m_credentials.UserName, Password = m_credentials.Password }; }
            set
            {
                m_credentials = value ?? new UserCredentials { UserName = string.Empty, Password = string.Empty };
                m_credentialsChanged = true;
                OnPropertyChanged("ProxyUserCredential");
            }
        }

        /// <summary>
        /// Shows a configured proxy URL ("http://host:port"); gpConfigured makes it read-only.
        /// </summary>
        public void SetProxyPath(bool gpConfigured, string webProxyUrl)
        {
            GPProxySettingEnabled = gpConfigured;
            if (string.IsNullOrEmpty(webProxyUrl))
            {
                ProxyAddress = string.Empty;
                ProxyPort = DefaultPort;
                return;
            }

            Uri uri;
            if (Uri.TryCreate(webProxyUrl.Contains("://") ? webProxyUrl : "http://" + webProxyUrl, UriKind.Absolute, out uri))
            {
                ProxyAddress = uri.GetLeftPart(UriPartial.Scheme) + uri.Host;
                ProxyPort = uri.Port;
            }
            else
            {
                ProxyAddress = webProxyUrl;
            }
        }

        /// <summary>
        /// Returns the proxy URL made of the address and port, or an empty string when no address
        /// is given. Throws ArgumentException when the address is no valid host.
        /// </summary>
        public string PathFormatTest()
        {
            string address = (ProxyAddress ?? string.Empty).Trim();
            if (address.Length == 0)
            {
                return string.Empty;
            }

            Uri uri;
            string withScheme = address.Contains("://") ? address : "http://" + address;
            if (!Uri.TryCreate(withScheme, UriKind.Absolute, out uri) || string.IsNullOrEmpty(uri.Host)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                || uri.AbsolutePath != "/" || Uri.CheckHostName(uri.Host) == UriHostNameType.Unknown)
            {
                throw new ArgumentException(SafeFormat.Format("The proxy server address '{0}' is not valid.", address));
            }
            if (ProxyPort < 1 || ProxyPort > 65535)
            {
                throw new ArgumentException(SafeFormat.Format("The proxy server port {0} is not valid.", ProxyPort));
            }

            return SafeFormat.Format("{0}://{1}:{2}", uri.Scheme, uri.Host, (int)ProxyPort);
        }

        /// <summary>
        /// Stores the proxy user's credentials for the given proxy URL through the MFA
        /// configuration service (an empty user name removes them). Nothing is sent unless the
        /// credentials were changed.
        /// </summary>
        public void SaveUserCredentials(string proxyAddress)
        {
            if (!m_credentialsChanged || string.IsNullOrEmpty(proxyAddress))
            {
                return;
            }

            if (string.IsNullOrEmpty(m_credentials.UserName))
            {
                ConfigClient.RemoveWebProxyCredentials(proxyAddress);
            }
            else
            {
                ConfigClient.SaveWebProxyCredentials(proxyAddress, m_credentials.UserName, m_credentials.Password);
            }
            m_credentialsChanged = false;
        }
    }
}
