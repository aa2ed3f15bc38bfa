/*
 * Lets the user pick either the current account or an entered username and password for a domain.
 * On OK, it uses DelegationHelper with those credentials to check or take over permissions on the
 * domain's Deleted Objects container. The radio button's change handler enables the entry panel to
 * match the choice. The dialog closes with OK only after validation passes and the check succeeds
 * or ownership is taken; a refusal or any exception leaves it open. Username and Password read as
 * null whenever the current-user option is selected.
 */
using System;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Mobile.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.Cloud.Mobile.View
{
    public partial class CredentialSelectionDialog : BaseForm
    {
        private readonly string m_domain;

        /// <summary>
        /// A non-empty username switches to the alternate option, which also enables the entry
        /// panel through CheckedChanged; the password is copied as given, even if empty.
        /// </summary>
        public CredentialSelectionDialog(string domain, string username, string password)
        {
            InitializeComponent();
            m_domain = domain;
            m_title.Text = String.Format(Resx.GetString(() => Resources.CREDENTIAL_REQUEST_TITLE), domain);
            if (!String.IsNullOrEmpty(username))
            {
                m_alternateUserOption.Checked = true;
                m_username.Text = username;
                m_password.Text = password;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            m_alternateUserOption.Checked = Username != null;
        }

        public string Username
        {
            get
            {
                if (!m_alternateUserOption.Checked)
                {
                    return null;
                }

                return m_username.Text;
            }
        }

        public string Password
        {
            get
            {
                if (!m_alternateUserOption.Checked)
                {
                    return null;
                }

                return m_password.Text;
            }
        }

        /// <summary>
        /// The OK button has no DialogResult of its own, so the form closes only where this handler
        /// sets OK. When the current user is selected, Username and Password are null and
        /// DelegationHelper receives nulls.
        /// </summary>
        private async void m_okButton_Click(object sender, EventArgs e)
        {
            if (ValidateUsername() && ValidatePassword())
            {
                try
                {
                    using (var helper = new DelegationHelper(m_domain, Username, Password))
                    {
                        bool canDelegate = await helper.CanReadPermissionsOfDeletedObjects();
                        if (canDelegate)
                        {
                            DialogResult = DialogResult.OK;
                        }
                        else
                        {
                            // Answering anything but Yes leaves the dialog open with no result, so
                            // the user can change credentials or cancel.
                            if (DialogResult.Yes == MessageBox.ShowQuestion(Resx.GetString(() => Resources.ASK_CHANGING_OWNER_OF_DELETED_OBJECT_CONTAINER)))
                            {
                                await helper.TakeOwnershipOfDeletedObjects();
                                DialogResult = DialogResult.OK;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures from constructing the helper or from either await land here; the
                    // dialog stays open.
                    MessageBox.ShowWarning(String.Format(Resx.GetString(() => Resources.UNABLE_TO_DELEGATE_PERMISSION_ON_DELETED_OBJECTS_CONTAINER), m_domain), ex);
                    Log.Warning("Cannot delegate permission on Deleted Objects container, Exception: {0}", ex);
                }
            }
        }

        private void m_newUserOption_CheckedChanged(object sender, EventArgs e)
        {
            m_alternateUserPanel.Enabled = m_alternateUserOption.Checked;
        }

        /// <summary>
        /// Whitespace-only text counts as empty, and with the current-user option selected this
        /// always passes; the username is checked before the password, so only one error shows at a
        /// time.
        /// </summary>
        private bool ValidateUsername()
        {
            if (m_alternateUserOption.Checked && String.IsNullOrWhiteSpace(m_username.Text))
            {
                MessageBox.ShowError(Resx.GetString(() => Resources.USERNAME_EMPTY));
                m_username.Focus();
                return false;
            }
            return true;
        }

        private bool ValidatePassword()
        {
            if (m_alternateUserOption.Checked  && String.IsNullOrWhiteSpace(m_password.Text))
            {
                MessageBox.ShowError(Resx.GetString(() => Resources.PASSWORD_EMPTY));
                m_password.Focus();
                return false;
            }
            return true;
        }
    }
}
