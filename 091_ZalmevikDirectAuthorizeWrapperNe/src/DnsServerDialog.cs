namespace Zalmevik.DirectAuthorize.Wrapper.Network.App
{
	public class DnsServerDialog : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components = null;
		private Zalmevik.DirectAuthorize.Wrapper.Common.SortableBindingList<DnsModel> m_existedModels;
		private DnsServerDialogModel m_model;
		private string m_editedGateway;

		public DnsServerDialog(bool isIpv4, Zalmevik.DirectAuthorize.Wrapper.Common.SortableBindingList<DnsModel> existedModels, DnsModel editedGateway = null)
		{
			this.InitializeComponent();
			m_existedModels = existedModels;
			if (editedGateway != null)
				m_editedGateway = editedGateway.Dns;
			m_model = new DnsServerDialogModel(editedGateway, isIpv4);
			m_bindingSource.DataSource = m_model;
		}

		public DnsModel DnsModel
		{
			get
			{
				return DnsModel.Create(new DnsObject(m_model.Dns));
			}
		}


		private void m_btCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void m_btOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				string warningMessageIfInvalid = string.Empty;
				if (m_model.IsValid(out warningMessageIfInvalid))
				{
					var ipAddress = Wrapper.Network.App.Helpers.Helplers.ConvertToIPAddress(m_model.Dns);
					//for editing case
					if (!string.IsNullOrEmpty(m_editedGateway))
					{
						var editedIPAddress = Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers.Helplers.ConvertToIPAddress(m_editedGateway);
						foreach (var gateway in m_existedModels)
						{
							var gatewayIP = Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers.Helplers.ConvertToIPAddress(gateway.Dns);
							if (!gatewayIP.Equals(editedIPAddress) && gatewayIP.Equals(ipAddress))
							{
								Zalmevik.Garratia.Windows.MessageBox.ShowWarning(string.Format(Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties.Resources.WarningDnsAlreadyExisted, m_model.Dns));
								return;
							}
						}
					}
					//for add new case
					else
					{
						foreach (var gateway in m_existedModels)
						{
							var gatewayIP = Zalmevik.DirectAuthorize.Wrapper.Network.App.Helpers.Helplers.ConvertToIPAddress(gateway.Dns);
							if (gatewayIP.Equals(ipAddress))
							{
								Zalmevik.Garratia.Windows.MessageBox.ShowWarning(string.Format(Zalmevik.DirectAuthorize.Wrapper.Network.App.Properties.Resources.WarningDnsAlreadyExisted, m_model.Dns));
								return;
							}
						}
					}

					if (!m_model.Dns.Equals(m_editedGateway))
						this.DialogResult = System.Windows.Forms.DialogResult.OK;
					this.Close();
				}
				else
				{
					Zalmevik.Garratia.Windows.MessageBox.ShowWarning(warningMessageIfInvalid);
				}
			}
			catch (System.Exception ex)
			{
				Zalmevik.Garratia.Log.Warning(Wrapper.Network.App.Properties.Resources.WarningInvalidIPAddress, m_model.Dns, ex.Message, e);
				Zalmevik.Garratia.Windows.MessageBox.ShowWarning(ex.Message);
			}
		}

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

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_lbGateway = new System.Windows.Forms.Label();
			this.m_tbGateway = new System.Windows.Forms.TextBox();
			this.m_btCancel = new System.Windows.Forms.Button();
			this.m_btOK = new System.Windows.Forms.Button();
			this.m_bindingSource = new System.Windows.Forms.BindingSource(this.components);
			((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).BeginInit();
			this.SuspendLayout();
			//
			// m_lbGateway
			//
			this.m_lbGateway.AutoSize = true;
			this.m_lbGateway.Location = new System.Drawing.Point(12, 15);
			this.m_lbGateway.Name = "m_lbGateway";
			this.m_lbGateway.Size = new System.Drawing.Size(64, 13);
			this.m_lbGateway.TabIndex = 0;
			this.m_lbGateway.Text = "&DNS server:";
			//
			// m_tbGateway
			//
			this.m_tbGateway.Location = new System.Drawing.Point(70, 12);
			this.m_tbGateway.Name = "m_tbGateway";
			this.m_tbGateway.Size = new System.Drawing.Size(167, 20);
			this.m_tbGateway.TabIndex = 1;
			this.m_tbGateway.DataBindings.Add(new System.Windows.Forms.Binding("Text", this.m_bindingSource, "Dns", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
			//
			// m_btCancel
			//
			this.m_btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btCancel.Location = new System.Drawing.Point(162, 38);
			this.m_btCancel.Name = "m_btCancel";
			this.m_btCancel.Size = new System.Drawing.Size(75, 23);
			this.m_btCancel.TabIndex = 3;
			this.m_btCancel.Text = "Cancel";
			this.m_btCancel.UseVisualStyleBackColor = true;
			this.m_btCancel.Click += new System.EventHandler(this.m_btCancel_Click);
			//
			// m_btOK
			//
			this.m_btOK.Location = new System.Drawing.Point(81, 38);
			this.m_btOK.Name = "m_btOK";
			this.m_btOK.Size = new System.Drawing.Size(75, 23);
			this.m_btOK.TabIndex = 2;
			this.m_btOK.Text = "OK";
			this.m_btOK.UseVisualStyleBackColor = true;
			this.m_btOK.Click += new System.EventHandler(this.m_btOK_Click);
			this.m_btOK.DataBindings.Add(new System.Windows.Forms.Binding("Enabled", this.m_bindingSource, "EnableOkButton", true, System.Windows.Forms.DataSourceUpdateMode.Never));
			//
			// IPv4GatewayDialog
			//
			this.AcceptButton = this.m_btOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_btCancel;
			this.ClientSize = new System.Drawing.Size(249, 73);
			this.Controls.Add(this.m_btOK);
			this.Controls.Add(this.m_btCancel);
			this.Controls.Add(this.m_tbGateway);
			this.Controls.Add(this.m_lbGateway);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "IPv4GatewayDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "TCP/IP DNS Server";
			((System.ComponentModel.ISupportInitialize)(this.m_bindingSource)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion
		private System.Windows.Forms.Label m_lbGateway;
		private System.Windows.Forms.TextBox m_tbGateway;
		private System.Windows.Forms.Button m_btCancel;
		private System.Windows.Forms.Button m_btOK;
		private System.Windows.Forms.BindingSource m_bindingSource;
	}
}
