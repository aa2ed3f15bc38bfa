using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Who must pass multi-factor authentication on a zoneless computer: all domain users, or the
    /// users and groups listed (DOMAIN\name). It shows the configured accounts when loaded; the
    /// hosts save MfaUsers into AgentSettings.ZonelessMfaUsers.
    /// </summary>
    public class MfaUserList : UserControl
    {
        /// <summary>
        /// The group that stands for every user of the domain.
        /// </summary>
        public const string DomainUsersGroup = "Domain Users";

        private readonly RadioButton m_allDomainUsers = new RadioButton();
        private readonly RadioButton m_selectedUsers = new RadioButton();
        private readonly ListBox m_users = new ListBox();
        private readonly TextBox m_newUser = new TextBox();
        private readonly Button m_addButton = new Button();
        private readonly Button m_removeButton = new Button();
        private bool m_isLoading;
        private bool m_defaultAccountOption;

        public event EventHandler Changed = delegate { };

        public MfaUserList()
        {
            m_allDomainUsers.Text = "&All domain users";
            m_allDomainUsers.SetBounds(0, 0, 300, 20);
            m_selectedUsers.Text = "&Only these users and groups:";
            m_selectedUsers.SetBounds(0, 22, 300, 20);
            m_selectedUsers.Checked = true;
            m_users.SetBounds(16, 46, 280, 90);
            m_users.SelectionMode = SelectionMode.MultiExtended;
            m_newUser.SetBounds(16, 142, 200, 20);
            m_addButton.Text = "A&dd";
            m_addButton.SetBounds(222, 141, 74, 23);
            m_removeButton.Text = "&Remove";
            m_removeButton.SetBounds(302, 46, 74, 23);
            Controls.AddRange(new Control[] { m_allDomainUsers, m_selectedUsers, m_users, m_newUser, m_addButton, m_removeButton });
            Size = new Size(380, 170);

            m_allDomainUsers.CheckedChanged += (s, e) => UpdateControls();
            m_users.SelectedIndexChanged += (s, e) => UpdateControls();
            m_newUser.TextChanged += (s, e) => UpdateControls();
            m_addButton.Click += (s, e) => AddUser();
            m_removeButton.Click += (s, e) => RemoveUsers();
            UpdateControls();
        }

        /// <summary>
        /// True while the configured accounts are read; the hosts wait for it before validating.
        /// </summary>
        public bool IsLoading
        {
            get { return m_isLoading; }
            set
            {
                m_isLoading = value;
                UpdateControls();
            }
        }

        /// <summary>
        /// Whether "all domain users" is chosen when nothing is configured yet.
        /// </summary>
        public bool DefaultAccountOption
        {
            get { return m_defaultAccountOption; }
            set
            {
                m_defaultAccountOption = value;
                if (value && m_users.Items.Count == 0)
                {
                    m_allDomainUsers.Checked = true;
                }
            }
        }

        public bool AllDomainUsers
        {
            get { return m_allDomainUsers.Checked; }
        }

        /// <summary>
        /// The accounts chosen: the domain users group when all domain users are chosen.
        /// </summary>
        public IList<string> MfaUsers
        {
            get
            {
                return AllDomainUsers
                    ? new List<string> { DomainUsersGroup }
                    : m_users.Items.Cast<string>().ToList();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            IsLoading = true;
            try
            {
                var configured = AgentSettings.ZonelessMfaUsers;
                if (configured != null)
                {
                    var names = configured.ToList();
                    if (names.Count == 1 && string.Equals(names[0], DomainUsersGroup, StringComparison.OrdinalIgnoreCase))
                    {
                        m_allDomainUsers.Checked = true;
                    }
                    else
                    {
                        m_users.Items.AddRange(names.ToArray());
                    }
                }
                else if (DefaultAccountOption)
                {
                    m_allDomainUsers.Checked = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Failed to read the multi-factor authentication users: {0}", ex);
            }
            finally
            {
                IsLoading = false;
            }
        }

        private void AddUser()
        {
            string name = m_newUser.Text.Trim();
            if (name.Length == 0)
            {
                return;
            }
            if (!m_users.Items.Cast<string>().Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)))
            {
                m_users.Items.Add(name);
            }
            m_newUser.Clear();
            UpdateControls();
        }

        private void RemoveUsers()
        {
            foreach (var item in m_users.SelectedItems.Cast<string>().ToList())
            {
                m_users.Items.Remove(item);
            }
            UpdateControls();
        }

        private void UpdateControls()
        {
            bool listEnabled = !m_isLoading && !m_allDomainUsers.Checked;
            m_users.Enabled = listEnabled;
            m_newUser.Enabled = listEnabled;
            m_addButton.Enabled = listEnabled && m_newUser.Text.Trim().Length > 0;
            m_removeButton.Enabled = listEnabled && m_users.SelectedItems.Count > 0;
            Changed(this, EventArgs.Empty);
        }
    }
}
