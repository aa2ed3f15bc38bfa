using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
	/// <summary>
	/// Displays zone settings troubleshooting panel.
	/// </summary>
	public partial class ZoneSettingsTroubleshootingUserControl : UserControl
	{
		Model m_model;
		TableLayoutPanel m_troubleshootingLayout;
		GroupBox m_diagnosticsGroupBox;
		ZoneDiagnosticsUserControl m_zoneDiagnosticsUserControl;
		GroupBox m_cacheGroupBox;
		AuthenticationCacheUserControl m_authenticationCacheUserControl;
		private GroupBox m_supportGroupBox;
		private CustomerSupportUserControl m_customerSupportUserCtrl;

		/// <summary>
		/// Create a ZoneSettingsTroubleshootingUserControl.
		/// </summary>
		public ZoneSettingsTroubleshootingUserControl()
		{
			InitializeComponent();
		}

		internal Model Model
		{
			get { return m_model; }
			set
			{
				m_model = value;
				// The support panel receives only the logging settings; assigning null clears it
				// there too instead of dereferencing a null model.
				m_customerSupportUserCtrl.Model	= value == null? null: value.LogModel;
			}
		}

		/// <summary>
		/// Disposes of resources held by this ZoneSettingsTroubleshootingUserControl
		/// that should be explicitly released.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer code never assigns components, so it can still be null here.
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
