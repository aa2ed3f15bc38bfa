/*
 * Edits a ProxyServerModel's proxy address, port and credentials. The text box and port spinner
 * are two-way bound to the model, and the model's PropertyChanged events set which controls are
 * enabled or read-only and raise this control's Changed event. When the model reports group policy
 * proxy settings as enabled, address and port are locked. Confirm validates the address through
 * the model and saves the credentials, returning null on failure.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;

using Zalmevik.DirectAuthorize.Agent.Config.Properties;
using Zalmevik.DirectAuthorize.Agent.Common.Logic.Proxy;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
  public partial class ProxyServerUserControl : UserControl
  {
    private ProxyServerModel m_model;

    public ProxyServerModel Model
    {
      get { return m_model; }
      set {
        // Unhook the previous model so its changes no longer update this control.
        if (m_model != null)
        {
          m_model.PropertyChanged -= ModelPropertyChanged;
        }
        m_model = value;
        m_model.PropertyChanged += ModelPropertyChanged;
        // Both steps touch designer-created controls, which is why the constructor sets Model only
        // after InitializeComponent.
        GPProxySettingUpdate();
        UpdateBindingSource();
      }
    }

    public ProxyServerUserControl(): this(null)
    {
    }

    /// <summary>
    /// Starts with an empty handler so UpdateControls can invoke it without a null check.
    /// </summary>
    public event EventHandler Changed = delegate
    {
    };

    // UI items.
    private ProxyCred m_proxyCredDlg = null;

    public ProxyServerUserControl(ProxyServerModel model)
    {
      InitializeComponent();
      // Note, this setter should be invoked after the InitializeComponent.
      this.Model = model ?? new ProxyServerModel();
      UpdateControls();
    }

    // Store the proxy setting information about the proxy setting.
    // Return the proxy address if format is OK, or else return null.
    public string Confirm()
    {
      if (m_model == null)
        return null;

      string proxyAddress = string.Empty;
      try
      {
        // Validation errors arrive as exceptions whose message is shown as-is, with focus moved
        // back to the address box.
        proxyAddress = m_model.PathFormatTest();
      }
      catch (Exception er)
      {
        MessageBox.ShowError(er.Message);
        m_loginProxyAddress.Focus();
        return null;
      }

      try
      {
        Log.Verbose("Set proxy server: {0}", proxyAddress ?? "<none>");
        m_model.SaveUserCredentials(proxyAddress);
      }
      catch (Exception ce)
      {
        Log.Error("Saving proxy server user credential fails {0} : {1}", proxyAddress, ce);
        MessageBox.ShowError("Save Proxy server user credential fails.");
        m_loginProxyAddress.Focus();
        return null;
      }

      return proxyAddress;
    }

    #region Event handling from the model

    private void UpdateControls()
    {
      // Credentials and port become usable only once an address is entered; an empty ProxyAddress
      // disables both.
      m_proxyCredentialsButton.Enabled = m_model != null ? !string.IsNullOrEmpty(m_model.ProxyAddress): false;
      m_loginProxyPort.Enabled = m_proxyCredentialsButton.Enabled;
      Changed.Invoke(this, new EventArgs());
    }

    private void UpdateBindingSource()
    {
      m_loginProxyAddress.DataBindings.Clear();
      m_loginProxyPort.DataBindings.Clear();
      if (m_model != null)
      {
        m_bindingSource.DataSource = m_model;
        // OnPropertyChanged pushes each keystroke or spinner change into the model at once, which
        // then fires ModelPropertyChanged; the spinner limits the port to 1 to 65535.
        m_loginProxyAddress.DataBindings.Add("Text", m_bindingSource, "ProxyAddress", true, DataSourceUpdateMode.OnPropertyChanged);
        m_loginProxyPort.DataBindings.Add("Value", m_bindingSource, "ProxyPort", true, DataSourceUpdateMode.OnPropertyChanged);
      }
    }

    #endregion

    #region Callback from the model update
    void ModelPropertyChanged(object sender, PropertyChangedEventArgs evt)
    {
      if (string.Equals(evt.PropertyName, "GPProxySettingEnabled", StringComparison.OrdinalIgnoreCase))
      {
        GPProxySettingUpdate();
      }
      UpdateControls();
    }

    private void GPProxySettingUpdate()
    {
      bool isGpEnabled = m_model.GPProxySettingEnabled;
      m_loginProxyAddress.ReadOnly = isGpEnabled;
      m_loginProxyPort.ReadOnly = isGpEnabled;
      // ReadOnly alone only stops typing in the spinner; a zero increment also makes its arrow
      // buttons leave the port unchanged.
      m_loginProxyPort.Increment = isGpEnabled ? 0 : 1;
    }
    #endregion

    private void m_proxyCredentialsButton_Click(object sender, EventArgs e)
    {
      if (m_model == null)
        return;
      // The dialog is created on first use and reused afterwards.
      if (m_proxyCredDlg == null)
      {
        m_proxyCredDlg = new ProxyCred();
      }
      ProxyServerModel.UserCredentials credentials = m_model.ProxyUserCredential;
      m_proxyCredDlg.UserName = credentials.UserName;
      m_proxyCredDlg.Password = credentials.Password;
      if (m_proxyCredDlg.ShowDialog(this) == DialogResult.OK)
      {
        credentials.UserName = m_proxyCredDlg.UserName;
        credentials.Password = m_proxyCredDlg.Password;
        // Edits reach the model through this setter only when the dialog returns OK.
        m_model.ProxyUserCredential = credentials;
      }
    }
  }
}
