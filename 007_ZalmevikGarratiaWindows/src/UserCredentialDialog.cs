using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows
{
	/// <summary>
	/// Asks for the user name and password to connect to a forest.
	/// </summary>
	public class UserCredentialDialog : BaseForm
	{
		private readonly Label m_forestLabel = new Label();
		private readonly TextBox m_username = new TextBox();
		private readonly TextBox m_password = new TextBox();
		private readonly Button m_okButton = new Button();
		private readonly Button m_cancelButton = new Button();

		public UserCredentialDialog()
		{
			Label userLabel = new Label { Text = "&User name:", Location = new Point(12, 44), Size = new Size(90, 20) };
			Label passwordLabel = new Label { Text = "&Password:", Location = new Point(12, 74), Size = new Size(90, 20) };
			m_forestLabel.Location = new Point(12, 12);
			m_forestLabel.Size = new Size(320, 20);
			m_username.Name = "m_username";
			m_username.Location = new Point(104, 42);
			m_username.Size = new Size(228, 20);
			m_password.Name = "m_password";
			m_password.Location = new Point(104, 72);
			m_password.Size = new Size(228, 20);
			m_password.UseSystemPasswordChar = true;
			m_okButton.Name = "m_okButton";
			m_okButton.Text = "OK";
			m_okButton.Location = new Point(176, 108);
			m_okButton.DialogResult = DialogResult.OK;
			m_cancelButton.Name = "m_cancelButton";
			m_cancelButton.Text = "Cancel";
			m_cancelButton.Location = new Point(257, 108);
			m_cancelButton.DialogResult = DialogResult.Cancel;

			Text = "Connect";
			ClientSize = new Size(344, 143);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterParent;
			AcceptButton = m_okButton;
			CancelButton = m_cancelButton;
			Controls.AddRange(new Control[] { m_forestLabel, userLabel, m_username, passwordLabel, m_password, m_okButton, m_cancelButton });
		}

		/// <summary>
		/// The forest the credentials are for, shown above the fields.
		/// </summary>
		public string Forest
		{
			get { return m_forestLabel.Tag as string; }
			set
			{
				m_forestLabel.Tag = value;
				m_forestLabel.Text = String.Format("Enter the credentials to connect to {0}.", value);
			}
		}

		public string Username
		{
			get { return m_username.Text; }
			set { m_username.Text = value; }
		}

		public string Password
		{
			get { return m_password.Text; }
		}
	}
}
