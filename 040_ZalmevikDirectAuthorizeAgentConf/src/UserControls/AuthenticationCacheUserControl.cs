/*
 * Lets the user refresh the agent's cached authorization data. The Refresh button calls the
 * client's cache refresh and reports success or failure in a message box, while the description
 * label's text can be replaced through a property.
 */
using System;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;

using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Config.Properties;

using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
  // Shows authentication cache information
  public partial class AuthenticationCacheUserControl : UserControl
  {
    public AuthenticationCacheUserControl()
    {
      InitializeComponent();
    }

    public string AuthenticationCacheText
    {
      set
      {
        m_cacheDescriptionLabel.Text = value;
      }

      get
      {
        return m_cacheDescriptionLabel.Text;
      }
    }

    // Refresh our authenticate cache
    private void RefreshCacheButtonClick(object sender, EventArgs e)
    {
      try
      {
        Client.Client.RefreshCache();
        // Done
        MessageBox.ShowInformation(Resources.INFORMATION_REFRESH_CACHE);
      }
      catch (Exception ex)
      {
        // Any exception from the refresh is logged in full, but the user sees only a fixed error
        // message and nothing is rethrown.
        Log.Error("Failed to refresh the cache: {0}", ex);
        MessageBox.ShowError(Resources.ERROR_REFRESH_CACHE_FAILED);
      }
    }
  }
}
