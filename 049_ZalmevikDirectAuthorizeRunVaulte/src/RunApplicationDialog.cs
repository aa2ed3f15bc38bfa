/*
 * Finds the vaulted accounts for one command line and runs that command under the account the user
 * picks. On load, LoadAccounts fetches the accounts behind a ProgressForm. With exactly one
 * account it launches at once; with several it fills the list, and OK or a double-click launches
 * the selected account. Every launch reports to LaunchApplicationCompleted. On an authentication
 * failure that handler asks for credentials, encrypts them and retries through
 * AuthenticateLaunchApplication under the failed session's id. Closing the form by any path
 * removes the client's run session.
 */
using Zalmevik.Garratia;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Common.UI;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAuthorize.RunVaulted.Common
{
    public class RunApplicationDialog : Form
    {
        /// <summary>
        /// The command pieces are kept unchanged for every later launch; m_command shows them
        /// joined by one space, so "app.exe" with "/x" reads "app.exe /x".
        /// </summary>
        public RunApplicationDialog(string application, string arguments, string startIn)
        {
            InitializeComponent();

            m_application = application;
            m_arguments = arguments;
            m_startIn = startIn;
            // The desktop name is read once here and passed to every launch, including the retry
            // after a failed one.
            m_desktop = Desktop.GetCurrentDesktopName();

            m_command.Text = SafeFormat.Format("{0} {1}", application, arguments);
        }

        //
        // Private Methods
        //

        private void RunApplicationDialog_Load(object sender, EventArgs e)
        {
            // Load is wired in InitializeComponent, so the account lookup starts as soon as the
            // form loads.
            LoadAccounts();
        }

        private void LoadAccounts()
        {
            using (ProgressForm progress = new ProgressForm())
            {
                progress.StatusText = Zalmevik.DirectAuthorize.RunVaulted.Common.Properties.Resources.GetAlternateAccountsProgress;
                // The work step only stores the result in m_accounts; all reading of it and all
                // control updates happen in the completion handler.
                progress.DoWork += new DoWorkEventHandler((obj, evt) =>
                {
                    m_accounts = Client.GetVaultedAccounts(m_application, m_arguments);
                });
                progress.RunWorkerCompleted += new RunWorkerCompletedEventHandler((obj, evt) =>
                    {
                        // A lookup failure is logged and shown, and the dialog closes without
                        // offering any account.
                        if (evt.Error != null)
                        {
                            Log.Error("Failed to retrieve alternate accounts. {0}", evt.Error.Message);
                            MessageBox.ShowError(evt.Error.Message);
                            Close();
                        }
                        else if (m_accounts.Count > 1)
                        {
                            // sorting the m_accounts with UI support
                            foreach (VaultedAccount account in m_accounts)
                            {
                                AccountItem item = new AccountItem() { Account = account };
                                m_accountList.Items.Add(item);
                            }
                            // Selecting the first entry lets OK or Enter launch without the user
                            // clicking an account first.
                            m_accountList.SelectedIndex = 0;
                        }
                        else if (m_accounts.Count == 1)
                        {
                            // With one account no choice is offered. When the count is zero no
                            // branch runs, so the dialog stays open with an empty list, on which
                            // OK does nothing.
                            LaunchApplication(m_accounts[0]);
                        }
                    }
                );
                progress.ShowDialog(this);
            }
        }

        private void LaunchApplication(VaultedAccount account)
        {
            using (ProgressForm progress = new ProgressForm())
            {
                progress.StatusText = Zalmevik.DirectAuthorize.RunVaulted.Common.Properties.Resources.RunWithAlternateAccountProgress;
                progress.DoWork += new DoWorkEventHandler((sender, evt ) =>
                {
                    // Any failure here reaches LaunchApplicationCompleted through evt.Error rather
                    // than being thrown on this thread.
                    Client.RunWithVaultedAccount(m_application, m_arguments, m_startIn, m_desktop, account);
                });
                progress.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, evt ) => LaunchApplicationCompleted(evt));
                progress.ShowDialog(this);
            }
        }

        /// <summary>
        /// The retry sends the session id and encrypted credentials instead of the account. It
        /// shares the completion handler, so a second authentication failure prompts again.
        /// </summary>
        private void AuthenticateLaunchApplication(string sessionId, AuthenticationPackage.EncryptedContent kerberosAuthentication)
        {
            using (ProgressForm progress = new ProgressForm())
            {
                progress.StatusText = Zalmevik.DirectAuthorize.RunVaulted.Common.Properties.Resources.RunWithAlternateAccountProgress;
                progress.DoWork += new DoWorkEventHandler((sender, evt) =>
                {
                    Client.AuthenticateRunWithVaultedAccount(sessionId, kerberosAuthentication);
                });
                progress.RunWorkerCompleted += new RunWorkerCompletedEventHandler((sender, evt) => LaunchApplicationCompleted(evt));
                progress.ShowDialog(this);
            }
        }

        private void LaunchApplicationCompleted(RunWorkerCompletedEventArgs e)
        {
            // The dialog closes unless a branch below clears this flag.
            bool close = true;
            if (e.Error is AuthenticationFailureException)
            {
                AuthenticationFailureException ex = e.Error as AuthenticationFailureException;
                AuthenticationType authType = (AuthenticationType)ex.AuthType;
                try
                {
                    AuthenticationPackage.EncryptedContent authenticationPackage = null;
                    // The using block disposes the plain credential package as soon as it has been
                    // encrypted, so only the encrypted content is passed on.
                    using (AuthenticationPackage authPackage = RunAsRoleDialog.AskForCredentials(ex, authType,
                        Zalmevik.DirectAuthorize.RunVaulted.Common.Properties.Resources.ReauthenticateTitle,
                        SafeFormat.Format(Zalmevik.DirectAuthorize.RunVaulted.Common.Properties.Resources.ReauthenticateRunWithAlternateAccountDesc, m_command.Text), this))
                    {
                        authenticationPackage = AuthenticationPackage.EncryptAuthPackage(authPackage, ex.EncryptProperty);
                    }
                    AuthenticateLaunchApplication(ex.SessionId, authenticationPackage);
                    // ShowDialog in AuthenticateLaunchApplication is modal, so by this point the
                    // retry's own completion handler has already decided whether to close.
                    // Clearing the flag keeps this earlier call from closing the form a second
                    // time.
                    close = false;
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                }
                catch (Win32Exception win32ex)
                {
                    Log.Error("Error occurred in reauthentication: {0}", win32ex);
                    MessageBox.ShowWarning(SafeFormat.Format(Zalmevik.DirectAuthorize.RunVaulted.Common.Properties.Resources.ErrorReauthentication, win32ex.Message));
                }
                catch (Exception reauthEx)
                {
                    Log.Error("Error occurred in reauthentication: {0}", reauthEx);
                    MessageBox.ShowWarning(SafeFormat.Format(Zalmevik.DirectAuthorize.RunVaulted.Common.Properties.Resources.ErrorReauthenticationGeneral, reauthEx.Message));
                }
            }
            else if (e.Error is Win32Exception)
            {
                // A Win32Exception from the launch uses the same reauthentication message and
                // still closes the dialog.
                MessageBox.ShowWarning(SafeFormat.Format(Zalmevik.DirectAuthorize.RunVaulted.Common.Properties.Resources.ErrorReauthentication, e.Error.Message));
            }
            else if (e.Error != null)
            {
                MessageBox.ShowWarning(e.Error.Message);
                // Allow to try again
                if (m_accounts.Count > 1)
                {
                    // For other errors the dialog stays open only when the list holds more
                    // accounts, so the user can try a different one; with a single account it
                    // closes.
                    close = false;
                }
            }
            if (close)
            {
                this.Close();
            }
        }

        private void RunApplicationDialog_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Runs on every close path (cancel, error or success), so the session is removed even
            // when no launch happened.
            Client.RemoveRunWithVaultedAccountSession();
        }

        private void m_ok_Click(object sender, EventArgs e)
        {
            VaultedAccount account = null;
            // With nothing selected the click does nothing.
            if (m_accountList.SelectedItems.Count > 0)
            {
                AccountItem item = m_accountList.SelectedItems[0] as AccountItem;
                account = item.Account;
                // launch the process
                LaunchApplication(account);
            }
        }

        private void m_cancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void m_accountList_DoubleClick(object sender, EventArgs e)
        {
            // A double-click goes through the same path as OK, so both launch in the same way.
            m_ok.PerformClick();
        }

        protected override void OnHelpRequested (HelpEventArgs hevent)
        {
            HelpUtils.ShowHelp (this, "DZ-winagent-alternateaccount.html");
            // Marking the event handled keeps the default help handling from also running.
            hevent.Handled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RunApplicationDialog));
            this.m_cancel = new System.Windows.Forms.Button();
            this.m_ok = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.m_command = new Zalmevik.DirectAuthorize.Common.UI.WrapLabel();
            this.m_topPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_accountList = new System.Windows.Forms.ListBox();
            this.m_mainPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_topPanel.SuspendLayout();
            this.m_mainPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_cancel
            // 
            this.m_cancel.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.m_cancel.Cursor = System.Windows.Forms.Cursors.Default;
            this.m_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancel.Location = new System.Drawing.Point(376, 213);
            this.m_cancel.Name = "m_cancel";
            this.m_cancel.Size = new System.Drawing.Size(75, 23);
            this.m_cancel.TabIndex = 2;
            this.m_cancel.Text = "Cancel";
            this.m_cancel.UseVisualStyleBackColor = true;
            this.m_cancel.Click += new System.EventHandler(this.m_cancel_Click);
            // 
            // m_ok
            // 
            this.m_ok.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right));
            this.m_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_ok.Location = new System.Drawing.Point(295, 213);
            this.m_ok.Name = "m_ok";
            this.m_ok.Size = new System.Drawing.Size(75, 23);
            this.m_ok.TabIndex = 1;
            this.m_ok.Text = "OK";
            this.m_ok.UseVisualStyleBackColor = true;
            this.m_ok.Click += new System.EventHandler(this.m_ok_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 3);
            this.label1.Margin = new System.Windows.Forms.Padding(3);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(238, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Please select an &account to use with application:";
            // 
            // m_command
            // 
            this.m_command.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_command.Location = new System.Drawing.Point(3, 22);
            this.m_command.Margin = new System.Windows.Forms.Padding(3);
            this.m_command.MaxWidth = 403;
            this.m_command.Name = "m_command";
            this.m_command.Size = new System.Drawing.Size(53, 13);
            this.m_command.TabIndex = 1;
            this.m_command.Text = "command";
            // 
            // m_topPanel
            // 
            this.m_topPanel.AutoSize = true;
            this.m_topPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_topPanel.ColumnCount = 1;
            this.m_mainPanel.SetColumnSpan(this.m_topPanel, 3);
            this.m_topPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_topPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_topPanel.Controls.Add(this.label1, 0, 0);
            this.m_topPanel.Controls.Add(this.m_command, 0, 1);
            this.m_topPanel.Controls.Add(this.m_accountList, 0, 2);
            this.m_topPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_topPanel.Location = new System.Drawing.Point(3, 3);
            this.m_topPanel.Name = "m_topPanel";
            this.m_topPanel.RowCount = 3;
            this.m_topPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_topPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_topPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_topPanel.Size = new System.Drawing.Size(448, 204);
            this.m_topPanel.TabIndex = 0;
            // 
            // m_accountList
            // 
            this.m_accountList.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
            this.m_accountList.DisplayMember = "DisplayName";
            this.m_accountList.FormattingEnabled = true;
            this.m_accountList.HorizontalScrollbar = true;
            this.m_accountList.Location = new System.Drawing.Point(3, 41);
            this.m_accountList.Name = "m_accountList";
            this.m_accountList.Size = new System.Drawing.Size(442, 160);
            this.m_accountList.Sorted = true;
            this.m_accountList.TabIndex = 2;
            this.m_accountList.DoubleClick += new System.EventHandler(this.m_accountList_DoubleClick);
            // 
            // m_mainPanel
            // 
            this.m_mainPanel.AutoSize = true;
            this.m_mainPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_mainPanel.ColumnCount = 3;
            this.m_mainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_mainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_mainPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_mainPanel.Controls.Add(this.m_topPanel, 0, 0);
            this.m_mainPanel.Controls.Add(this.m_ok, 1, 1);
            this.m_mainPanel.Controls.Add(this.m_cancel, 2, 1);
            this.m_mainPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_mainPanel.Location = new System.Drawing.Point(9, 6);
            this.m_mainPanel.Name = "m_mainPanel";
            this.m_mainPanel.RowCount = 2;
            this.m_mainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_mainPanel.Size = new System.Drawing.Size(454, 238);
            this.m_mainPanel.TabIndex = 0;
            // 
            // RunApplicationDialog
            // 
            this.AcceptButton = this.m_ok;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.CancelButton = this.m_cancel;
            this.ClientSize = new System.Drawing.Size(472, 253);
            this.Controls.Add(this.m_mainPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RunApplicationDialog";
            this.Padding = new System.Windows.Forms.Padding(9, 6, 9, 9);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Run with Alternate Account";
            this.Load += new System.EventHandler(this.RunApplicationDialog_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.RunApplicationDialog_FormClosed);
            this.m_topPanel.ResumeLayout(false);
            this.m_topPanel.PerformLayout();
            this.m_mainPanel.ResumeLayout(false);
            this.m_mainPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Wraps an account so the list, whose DisplayMember is "DisplayName", shows Account.Name.
        /// </summary>
        private class AccountItem
        {
            public VaultedAccount Account;

            public string DisplayName
            {
                get { return Account.Name; }
            }
        }

        private string m_application;
        private string m_arguments;
        private string m_startIn;
        private string m_desktop;
        /// <summary>
        /// Filled by the lookup's work step; its count decides whether to launch at once, list the
        /// accounts, or allow another try after a failure.
        /// </summary>
        private System.Collections.Generic.List<VaultedAccount> m_accounts;
        private System.Windows.Forms.Button m_cancel;
        private System.Windows.Forms.Button m_ok;
        private System.Windows.Forms.Label label1;
        private Zalmevik.DirectAuthorize.Common.UI.WrapLabel m_command;
        private System.Windows.Forms.TableLayoutPanel m_topPanel;
        private System.Windows.Forms.ListBox m_accountList;
        private System.Windows.Forms.TableLayoutPanel m_mainPanel;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
