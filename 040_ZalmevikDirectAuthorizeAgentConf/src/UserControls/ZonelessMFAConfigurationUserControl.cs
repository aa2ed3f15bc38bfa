/*
 * Combines an "enable multi-factor authentication" checkbox with an MfaUserList and exposes their
 * combined state to a host. UpdateControls is the one place that sets the cursor, enables or
 * disables the list's layout and raises Changed. It runs from the constructor, from the list's
 * Changed event and from checkbox changes. OnLoad seeds the checkbox from
 * AgentSettings.ZonelessMfaEnabled. Hosts read MfaOptionChecked and IsDataValid, typically after
 * Changed fires.
 */
using System;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;

namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    /// <summary>
    /// Provides a user control for configuring a portion of zone configuration.
    /// </summary>
    public class ZonelessMFAConfigurationUserControl : UserControl
    {
        /// <summary>
        /// Get the MFA user list.
        /// </summary>
        public MfaUserList Control
        {
            get
            {
                return m_mfaUserList;
            }
        }

        /// <summary>
        /// Check whether checked the MFA option.
        /// </summary>
        public bool MfaOptionChecked
        {
            get
            {
                return m_mfaEnabled.Checked;
            }
        }

        /// <summary>
        /// Check whether data is valid.
        /// </summary>
        public bool IsDataValid
        {
            get
            {
                // Valid means not loading and one of three things: the list is disabled, all
                // domain users are chosen, or at least one user is listed. For example, an enabled
                // list with AllDomainUsers false and zero users gives false, and adding one user
                // gives true.
                return (!m_mfaUserList.IsLoading &&
                                (!m_mfaUserList.Enabled || m_mfaUserList.AllDomainUsers || m_mfaUserList.MfaUsers.Count > 0));
            }
        }

        /// <summary>
        /// Mfa option enabled.
        /// </summary>
        public bool MfaOptionEnabled
        {
            set
            {
                // Disabling the checkbox also switches the list to its default account option, and
                // enabling it switches that option off.
                m_mfaEnabled.Enabled = value;
                m_mfaUserList.DefaultAccountOption = !value;
            }
            get
            {
                return m_mfaEnabled.Enabled;
            }
        }

        /// <summary>
        /// Mfa option changed event.
        /// </summary>
        public event EventHandler Changed = delegate { };

        /// <summary>
        /// Constructor.
        /// </summary>
        public ZonelessMFAConfigurationUserControl()
        {
            InitializeComponent();
            // Subscribing before the first UpdateControls call keeps the cursor and layout in step
            // with any later loading changes in the list.
            m_mfaUserList.Changed += (obj, evt) => UpdateControls();
            // The checkbox starts unchecked, so the list layout starts disabled until OnLoad or
            // the user checks it.
            UpdateControls();
        }

        /// <summary>
        /// Show initial data in the control.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Setting Checked raises CheckedChanged only when the value actually changes. A stored
            // false therefore leaves the constructor's state as it is.
            m_mfaEnabled.Checked = AgentSettings.ZonelessMfaEnabled;
        }

        /// <summary>
        /// Update controls according to its children states.
        /// </summary>
        private void UpdateControls()
        {
            // The wait cursor shows while the list is still loading.
            this.Cursor = (m_mfaUserList.IsLoading) ? Cursors.WaitCursor : Cursors.Default;
            // Disabling the containing layout disables the list with it, so the list is locked
            // while loading or while MFA is unchecked.
            m_mfaUserListLayout.Enabled = !m_mfaUserList.IsLoading && m_mfaEnabled.Checked;
            // Changed starts as an empty delegate, so this call works even with no subscribers, as
            // in the constructor.
            Changed(this, new EventArgs());
        }

        /// <summary>
        /// Update controls according to the checkbox check status.
        /// </summary>
        private void m_mfaEnabled_CheckedChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing"> true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        /// <summary>
        /// Initialize the control for display.
        /// </summary>
        private void InitializeComponent()
        {
            m_mainLayout = new System.Windows.Forms.TableLayoutPanel();
            m_mfaEnabled = new System.Windows.Forms.CheckBox();
            m_mfaUserListLayout = new System.Windows.Forms.TableLayoutPanel();
            m_mfaUserList = new Zalmevik.DirectAuthorize.Mfa.MfaUserList();
            m_mainLayout.SuspendLayout();
            m_mfaUserListLayout.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_mainLayout
            // 
            m_mainLayout.AutoSize = true;
            m_mainLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_mainLayout.ColumnCount = 1;
            m_mainLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_mainLayout.Controls.Add(m_mfaEnabled, 0, 0);
            m_mainLayout.Controls.Add(m_mfaUserListLayout, 0, 1);
            m_mainLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            m_mainLayout.Location = new System.Drawing.Point(0, 0);
            m_mainLayout.Name = "m_mainLayout";
            m_mainLayout.RowCount = 2;
            m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_mainLayout.RowStyles.Add(new System.Windows.Forms.RowStyle());
            m_mainLayout.Size = new System.Drawing.Size(423, 267);
            m_mainLayout.TabIndex = 0;
            // 
            // m_mfaEnabled
            // 
            m_mfaEnabled.Dock = System.Windows.Forms.DockStyle.Fill;
            m_mfaEnabled.Location = new System.Drawing.Point(3, 6);
            m_mfaEnabled.Margin = new System.Windows.Forms.Padding(3, 6, 3, 6);
            m_mfaEnabled.Name = "m_mfaEnabled";
            m_mfaEnabled.Size = new System.Drawing.Size(417, 17);
            m_mfaEnabled.TabIndex = 1;
            m_mfaEnabled.Text = "&Enable multi-factor authentication";
            m_mfaEnabled.UseVisualStyleBackColor = true;
            m_mfaEnabled.CheckedChanged += new System.EventHandler(m_mfaEnabled_CheckedChanged);
            // 
            // m_mfaUserListLayout
            // 
            m_mfaUserListLayout.AutoSize = true;
            m_mfaUserListLayout.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_mfaUserListLayout.ColumnCount = 1;
            m_mfaUserListLayout.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_mfaUserListLayout.Controls.Add(m_mfaUserList, 0, 0);
            m_mfaUserListLayout.Dock = System.Windows.Forms.DockStyle.Fill;
            m_mfaUserListLayout.Location = new System.Drawing.Point(0, 29);
            m_mfaUserListLayout.Margin = new System.Windows.Forms.Padding(0);
            m_mfaUserListLayout.Name = "m_mfaUserListLayout";
            m_mfaUserListLayout.RowCount = 1;
            m_mfaUserListLayout.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            m_mfaUserListLayout.Size = new System.Drawing.Size(423, 238);
            m_mfaUserListLayout.TabIndex = 0;
            // 
            // m_mfaUserList
            // 
            m_mfaUserList.AutoSize = true;
            m_mfaUserList.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            m_mfaUserList.Dock = System.Windows.Forms.DockStyle.Fill;
            m_mfaUserList.IsLoading = false;
            m_mfaUserList.Location = new System.Drawing.Point(18, 3);
            m_mfaUserList.Margin = new System.Windows.Forms.Padding(18, 3, 3, 3);
            m_mfaUserList.Name = "m_mfaUserList";
            m_mfaUserList.Size = new System.Drawing.Size(402, 232);
            m_mfaUserList.TabIndex = 0;
            m_mfaUserList.TabStop = false;
            // 
            // ZonelessMFAConfigurationUserControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            Controls.Add(m_mainLayout);
            Name = "ZonelessMFAConfigurationUserControl";
            Size = new System.Drawing.Size(423, 267);
            m_mainLayout.ResumeLayout(false);
            m_mainLayout.PerformLayout();
            m_mfaUserListLayout.ResumeLayout(false);
            m_mfaUserListLayout.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }

        private System.Windows.Forms.TableLayoutPanel m_mainLayout;
        private System.Windows.Forms.CheckBox m_mfaEnabled;
        private MfaUserList m_mfaUserList;
        private System.Windows.Forms.TableLayoutPanel m_mfaUserListLayout;
        private System.ComponentModel.IContainer components = null;
    }
}
