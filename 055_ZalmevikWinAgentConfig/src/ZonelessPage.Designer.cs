namespace Zalmevik.WinAgent.Config
{
	using System;
	using System.Linq;
	using System.Windows.Forms;
	using Zalmevik.DirectAuthorize.Common;
	using Zalmevik.Garratia;
	using Zalmevik.Garratia.Windows.Wizard;
	using Zalmevik.DirectAuthorize.Mfa;

	public partial class ZonelessPage : WizardPage
	{
		private readonly ConfigModel m_model;
		private bool m_loaded = false;

		private bool m_gpEnableConfigured = false;
		private bool m_gpUsersConfigured = false;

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

		#region Windows Form Designer generated code

		private ZonelessPage()
		{
			InitializeComponent();
			UpdateControls();

			m_mfaControl.Changed += m_mfaControl_Changed;
			PageActive += ZonelessPage_PageActive;
		}

		private void ZonelessPage_PageActive(object sender, Wizard.WizardEventArgs args)
		{
			if (!m_loaded)
			{
				LoadTenant();
				CheckGPSettings();

				m_loaded = true;
			}
		}

		internal ZonelessPage(ConfigModel model)
			: this()
		{
			m_model = model;
		}

		private void LoadTenant()
		{
			ConnectorType connectorType = MfaHelper.GetConnectorType(true);
			var tenants = MfaHelper.GetTenant(connectorType, null);
			if (tenants == null || tenants.Count == 0)
			{
				Zalmevik.Garratia.Windows.MessageBox.ShowError(Zalmevik.WinAgent.Config.Properties.Resources.ERROR_NO_CLOUD_TENANT);
				m_mfaEnabled.Checked = false;
				m_mfaEnabled.Enabled = false;
			}
			else if (tenants.Count > 1)
			{
				var dlg = new CloudInstanceDialog(tenants);
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					m_model.CloudTenant = dlg.SelectedTenant.Url;
					m_mfaEnabled.Checked = true;
				}
				else
				{
					m_mfaEnabled.Checked = false;
				}
			}
			else
			{
				m_model.CloudTenant = tenants.First().Url;
				m_mfaEnabled.Checked = true;
			}
		}

		public override bool IsValid
		{
			get { return !m_mfaControl.IsLoading && (!m_mfaEnabled.Checked || m_mfaControl.AllDomainUsers || m_mfaControl.MfaUsers.Count > 0); }
		}

		private void CheckGPSettings()
		{
			m_gpEnableConfigured = !string.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(DirectAuthorize.Common.RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_MFA_ENABLED, string.Empty));
			m_gpUsersConfigured = !string.IsNullOrEmpty(RegistryReader.GetPolicyMachineString(DirectAuthorize.Common.RegistrySchema.Agent.AGENT_KEY, RegistrySchema.Agent.ZONELESS_MFA_USERS, string.Empty));
			UpdateControls();
		}

		public override void OnNext(object sender, Wizard.WizardEventArgs e)
		{
			m_model.IsZonelessMfaEnabled = m_mfaEnabled.Checked;
			// when GP config it, we cannot write to registry
			if (m_mfaEnabled.Enabled)
			{
				AgentSettings.ZonelessMfaEnabled = m_mfaEnabled.Checked;
			}
			if (m_mfaControl.Enabled && m_mfaEnabled.Checked)
			{
				AgentSettings.ZonelessMfaUsers = m_mfaControl.MfaUsers;
				CloudConfig.UpdateZonelessMfaSids();
			}
			base.OnNext(sender, e);
		}

		public void UpdateVisible()
		{
			Visible = m_model.IsDirectAuthorizeInstalled && (m_model.HasZoneError || m_model.IsNoZoneFound || m_model.IsSkipJoinZone);
		}

		private void UpdateControls()
		{
			m_mfaEnabled.Enabled = !m_gpEnableConfigured;
			m_mfaControl.Enabled = !m_gpUsersConfigured && m_mfaEnabled.Checked;
		}

		private void m_mfaEnabled_CheckedChanged(object sender, EventArgs e)
		{
			//on mfa option changed and tenat is empty, that means mfa option is shown in run as early and no tenant infor found in the registry,
			//we need to load tenant again and show mfa option select dialog if there are multiple mfa tenants
			if (m_model.CloudTenant == null)
			{
				LoadTenant();
			}

			UpdateControls();
			StateChangedHandler(m_mfaControl, new EventArgs());
		}

		private void m_mfaControl_Changed(object sender, EventArgs evt)
		{
			StateChangedHandler(m_mfaControl, new EventArgs());
		}

		private void m_userList_SelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateControls();
		}

		#endregion
	}
}
