/*
 * Edits one mail account entry in a list of such entries. The constructor pairs each control with
 * a value key and a default through the base class's Register calls. Loading goes through
 * ParseEncodedValue, which resets the visible tab. ValidateData must pass before the entry is
 * accepted; it rejects empty or malformed fields and names already used by other entries. Changing
 * the account type enables or disables the path prefix box.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
	public partial class MailProfileDialog : PluginListItemDialog
	{
		private const string VALUE_PROFILE_NAME = "PayloadDisplayName";
		private const string VALUE_ACCOUNT_TYPE = "AccountType";
		private const string VALUE_PATH_PREFIX = "PathPrefix";
		private const string VALUE_USER_DISPLAY_NAME = "UserDisplayName";
		private const string VALUE_EMAIL_ADDRESS = "EmailAddress";
		private const string VALUE_MOVE = "PreventMove";
		private const string VALUE_APPSHEET = "PreventAppSheet";
		private const string VALUE_ADDRESS_SYNC = "disableMailRecentsSyncing";
		private const string VALUE_SMIME = "SMIMEEnabled";

		private const string VALUE_IN_SERVER = "InHost";
		private const string VALUE_IN_PORT = "InPort";
		private const string VALUE_IN_USERNAME = "InUsername";
		private const string VALUE_IN_PASSWORD = "InPassword";
		private const string VALUE_IN_AUTHENTICATION_TYPE = "InAuthenticationType";
		private const string VALUE_IN_SSL = "InSsl";

		private const string VALUE_OUT_SERVER = "OutHost";
		private const string VALUE_OUT_PORT = "OutPort";
		private const string VALUE_OUT_USERNAME = "OutUsername";
		private const string VALUE_OUT_PASSWORD = "OutPassword";
		private const string VALUE_OUT_AUTHENTICATION_TYPE = "OutAuthenticationType";
		private const string VALUE_OUT_SSL = "OutSsl";
		private const string VALUE_OUT_PASSWORD_SAME_AS_IN = "OutPasswordSameAsIn";

		public MailProfileDialog() : base()
		{
			InitializeComponent();

			// The name box feeds both the list column and the primary value, so the text shown in
			// the list is the profile name, defaulting to "Mail".
			RegisterColumn(Resources.POLICY_MAIL_COLUMN_NAME, m_name);
			RegisterPrimary(VALUE_PROFILE_NAME, m_name, "Mail");
			Register(VALUE_ACCOUNT_TYPE, m_accountType, "IMAP");
			Register(VALUE_PATH_PREFIX, m_pathPrefix, "");
			Register(VALUE_USER_DISPLAY_NAME, m_displayName, "");
			Register(VALUE_EMAIL_ADDRESS, m_emailAddr, "");
			Register(VALUE_MOVE, m_move, CheckState.Unchecked);
			Register(VALUE_APPSHEET, m_appsheet, CheckState.Unchecked);
			Register(VALUE_ADDRESS_SYNC, m_addressSync, CheckState.Unchecked);
			Register(VALUE_SMIME, m_smime, CheckState.Unchecked);

			Register(VALUE_IN_SERVER, m_inHost, "");
			// Defaults of 993 and 587 are the usual IMAP-over-SSL and mail submission ports; the
			// designer limits both port controls to 1 through 65535.
			Register(VALUE_IN_PORT, m_inPort, 993);
			Register(VALUE_IN_AUTHENTICATION_TYPE, m_inAuthenticationType, "Password");
			Register(VALUE_IN_SSL, m_inSsl, CheckState.Checked);

			Register(VALUE_OUT_SERVER, m_outHost, "");
			Register(VALUE_OUT_PORT, m_outPort, 587);
			Register(VALUE_OUT_AUTHENTICATION_TYPE, m_outAuthenticationType, "Password");
			Register(VALUE_OUT_SSL, m_outSsl, CheckState.Checked);
		}

		protected override void ParseEncodedValue(string encodedValue)
		{
			base.ParseEncodedValue(encodedValue);
			// Run after the base parse so that every load opens on the first tab, whichever tab
			// was showing before.
			m_tabControl.SelectedIndex = 0;
		}

		/// <summary>
		/// Checks run in a fixed order, and the first failure focuses the offending control, shows
		/// one error and returns false. All empty-field checks come before the format checks, so
		/// the format checks only ever see non-empty text.
		/// </summary>
		protected override bool ValidateData()
		{
			if (m_name.Text.Length == 0)
			{
				Focus(m_name);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_MAIL_VALIDATE_NAME_EMPTY);
				return false;
			}

			if (m_emailAddr.Text.Length == 0)
			{
				Focus(m_emailAddr);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_MAIL_VALIDATE_EMAIL_EMPTY);
				return false;
			}

			if (m_displayName.Text.Length == 0)
			{
				Focus(m_displayName);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_MAIL_VALIDATE_DISPLAY_EMPTY);
				return false;
			}

			if (m_inHost.Text.Length == 0)
			{
				Focus(m_inHost);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_MAIL_VALIDATE_IN_SERVER_EMPTY);
				return false;
			}

			if (m_outHost.Text.Length == 0)
			{
				Focus(m_outHost);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_MAIL_VALIDATE_OUT_SERVER_EMPTY);
				return false;
			}

			if (!string.IsNullOrEmpty(m_emailAddr.Text) && !ValidateInputFormat(m_emailAddr.Text))
			{
				Focus(m_emailAddr);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(String.Format(Resources.POLICY_ACCOUNT_VALIDATE_EMAIL_INVALID, m_emailAddr.Text));
				return false;
			}

			if (!string.IsNullOrEmpty(m_displayName.Text) && !ValidateInputFormat(m_displayName.Text))
			{
				Focus(m_displayName);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(String.Format(Resources.POLICY_ACCOUNT_VALIDATE_DISPLAYNAME_INVALID, m_displayName.Text));
				return false;
			}

			// The up-down control can show blank text if the user clears it, even though its Value
			// keeps a minimum of 1, so the text is checked rather than the value.
			if (string.IsNullOrEmpty(m_inPort.Text))
			{
				Focus(m_inPort);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_MAIL_VALIDATE_PORT_EMPTY);
				return false;
			}

			if (string.IsNullOrEmpty(m_outPort.Text))
			{
				Focus(m_outPort);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_MAIL_VALIDATE_PORT_EMPTY);
				return false;
			}

			if (!IsValidDomainNameOrIP(m_inHost.Text))
			{
				Focus(m_inHost);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_MAIL_VALIDATE_HOST_INVALID);
				return false;
			}

			if (!IsValidDomainNameOrIP(m_outHost.Text))
			{
				Focus(m_outHost);
				Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_MAIL_VALIDATE_HOST_INVALID);
				return false;
			}

			GetListItems();
			// The entry being edited is skipped, so saving an entry under its own name is allowed.
			// The comparison is case-sensitive and culture-aware, so "Work" and "work" may
			// coexist.
			foreach (var i in GetListItems().Where(i => i != ListItem))
			{
				if (string.Equals(i.Text, m_name.Text, StringComparison.CurrentCulture))
				{
					Focus(m_name);
					Zalmevik.Garratia.Windows.MessageBox.ShowError(Resources.POLICY_MAIL_VALIDATE_NAME_DUPLICATE);
					return false;
				}
			}

			return true;
		}

		private bool ValidateInputFormat(string text)
		{
			bool isWildcardOpened = false;

			foreach (var c in text)
			{
				switch (c)
				{
					case '{':
						// nested is not allowed, like {{ or {abc{
						if (isWildcardOpened)
						{
							return false;
						}
						isWildcardOpened = true;
						break;
					case '}':
						// } without an opening { is not allowed, like }abc or abc}
						if (!isWildcardOpened)
						{
							return false;
						}
						isWildcardOpened = false;
						break;
				}
			}

			// unmatched { like abc{
			return !isWildcardOpened;
		}

		private void m_accountType_SelectedIndexChanged(object sender, EventArgs e)
		{
			// Only the first list entry enables the path prefix. Any other index, including -1
			// when nothing is selected, disables it without clearing its text.
			if (m_accountType.SelectedIndex == 0)
			{
				m_pathPrefix.Enabled = true;
			}
			else
			{
				m_pathPrefix.Enabled = false;
			}
		}
	}
}
