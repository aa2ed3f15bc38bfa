/*
 * Lets a user edit a reduced Exchange account entry in a plugin list, with name, host, domain,
 * user name, UPN and days of mail to sync. The constructor pairs each stored value name with its
 * control and a default, and chooses the name and host as the two list columns. ParseEncodedValue
 * records whether the incoming text was empty before base parsing runs. ValidateData applies its
 * checks only while the dialog is visible, so a hidden instance accepts whatever it holds. The
 * checks require a filled name and host, a host that IsValidExchangeServer accepts, no clash with
 * another row, and balanced, unnested braces in the user name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.GroupPolicy.UI.Plugins;
using Zalmevik.DirectControl.GroupPolicy.UI.Properties;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    using CheckBox = System.Windows.Forms.CheckBox;
    public class ExchangeTDProfileDialog : PluginListItemDialog
    {

        private const string VALUE_PROFILE_NAME = "PayloadDisplayName";
        private const string VALUE_HOST = "Host";
        private const string VALUE_UPN = "ForceUPN";
        private const string VALUE_MAIL_DAYS_SYNC = "MailNumberOfPastDaysToSync";
        private const string VALUE_DOMAIN = "AuthDomain";
        private const string VALUE_USER_NAME = "UserName";

        /// <summary>
        /// Six choices, one for each of the six resource items that InitializeComponent loads into
        /// m_mailDaysSync.
        /// </summary>
        private static readonly String[] MAIL_DAYS_SYNC_SELECTION = new[] { "0", "1", "3", "7", "14", "31" };
        private static readonly String[] DEVICE_TYPE_SELECTION = new[] { "", "A", "I"}; 

        /// <summary>
        /// Holds 0 after ParseEncodedValue gets null or empty text, and 2 after it gets anything
        /// else.
        /// </summary>
        private int m_defaultDeviceType;

        private IContainer components;
        private TextBox m_name;
        private Label label1;
        private Label label2;
        private TextBox m_host;
        private CheckBox m_upn;
        private Label label3;
        private ComboBox m_mailDaysSync;
        private Label label4;
        private TextBox m_domain;
        private Label label5;
        private TextBox m_username;

        public ExchangeTDProfileDialog()
        {
            InitializeComponent();
            RegisterColumn(Properties.Resources.POLICY_EXCHANGE_COLUMN_NAME, m_name);
            // The host is the second registered column, which is why the duplicate check below
            // reads it from SubItems[1].
            RegisterColumn(Properties.Resources.POLICY_EXCHANGE_COLUMN_HOST, m_host);
            // The identifying key
            Register(VALUE_PROFILE_NAME, m_name, "Exchange");
            // The text settings default to empty strings, and the UPN box defaults to checked.
            Register(VALUE_HOST, m_host, "");
            Register(VALUE_DOMAIN, m_domain, "");
            Register(VALUE_USER_NAME, m_username, "");
            Register(VALUE_UPN, m_upn, CheckState.Checked);
            Register(VALUE_MAIL_DAYS_SYNC, MAIL_DAYS_SYNC_SELECTION, m_mailDaysSync, 0);
        }

        /// <summary>
        /// For example, null or "" gives 0 and "x" gives 2. The flag is set before the base class
        /// parses the value.
        /// </summary>
        protected override void ParseEncodedValue(string encodedValue)
        {
            // Check if this Dialog is opened for Exchange for device trust(Encoded value is empty and no data to parse)
            m_defaultDeviceType = ( string.IsNullOrEmpty(encodedValue) ) ? 0 : 2;
            base.ParseEncodedValue(encodedValue);
        }

        protected override bool ValidateData()
        {
            // When the dialog is hidden, every check is skipped and the entry is accepted as it
            // stands.
            if ( Visible)
            {
                if (m_name.Text.Length == 0)
                {
                    Focus(m_name);
                    MessageBox.ShowError(Properties.Resources.POLICY_EXCHANGE_VALIDATE_NAME_EMPTY);
                    return false;
                }
                if (m_host.Text.Length == 0)
                {
                    Focus(m_host);
                    MessageBox.ShowError(Properties.Resources.POLICY_EXCHANGE_VALIDATE_HOST_EMPTY);
                    return false;
                }
                // This check only runs after the empty-host check, so the server check never
                // receives an empty string from here.
                if (!IsValidExchangeServer(m_host.Text))
                {
                    Focus(m_host);
                    MessageBox.ShowError(Properties.Resources.POLICY_EXCHANGE_VALIDATE_HOST_INVALID);
                    return false;
                }
                
                // Get all list items
                GetListItems();
                // Leaves out the row being edited, so an entry does not count as a duplicate of
                // itself.
                List<ListViewItem> items = GetListItems().Where(i => i != ListItem).ToList();
                foreach (var item in items)
                {
                    // The comparison is case-sensitive, so "Mail" and "mail" are different names.
                    // On a single row, a name clash is reported before a host clash.
                    if (string.Equals(item.Text, m_name.Text, StringComparison.CurrentCulture))
                    {
                        Focus(m_name);
                        MessageBox.ShowError(Properties.Resources.POLICY_EXCHANGE_VALIDATE_NAME_DUPLICATE);
                        return false;

                    }

                    // Compare host name with the text in list view on index 1
                    if (string.Equals(item.SubItems[1].Text, m_host.Text, StringComparison.CurrentCulture))
                    {
                        Focus(m_host);
                        MessageBox.ShowError(Properties.Resources.POLICY_EXCHANGE_VALIDATE_HOST_DUPLICATE);
                        return false;

                    }
                }

                // An empty user name skips the brace rules, and a rejected one is inserted into
                // the error text.
                if ( !string.IsNullOrEmpty(m_username.Text) && !ValidateUserName(m_username.Text) )
                {
                    Focus(m_username);
                    MessageBox.ShowError(string.Format(Properties.Resources.POLICY_EXCHANGE_VALIDATE_USERNAME_INVALID, m_username.Text));
                    return false;
                }
            }

            return true;
        }

        /**
         * Check the validity of specified user name according to the rules:
         *   add the following case for the autocomplete of user ID with {}
         *   a. The '{' must have matching '}'
         *   b. There cannot be nested braces  
         */
        private bool ValidateUserName(string text)
        {
            // This flag is true between a '{' and its matching '}'. A second '{' while it is set
            // is treated as nesting and refused.
            bool leftBraceFlag = false;

            // For example, "{id}x" passes, "x}" fails at the '}', and "{x" fails after the loop.
            foreach (char c in text)
            {
                if (c == '{')
                {
                    if (leftBraceFlag == true)
                    {
                        //nested brace, return invalid
                        return false;
                    }
                    else
                    {
                        leftBraceFlag = true;
                    }
                }
                else if (c == '}')
                {
                    if (leftBraceFlag != true)
                    {
                        //not find the matching '{', return invalid
                        return false;
                    }
                    else
                    {
                        leftBraceFlag = false;
                    }
                }
            }
            return !leftBraceFlag;
        }

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Standard Microsoft .NET boilerplate code")]
        protected override void Dispose( bool disposing )
        {
            // The container is released only on explicit disposal, and the base call runs either
            // way.
            if( disposing && (components != null) )
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }


        #region Microsoft Visual Studio generated code.

        /// <summary>
        /// Each control takes its text, position and size from resources while layout is suspended.
        /// Setting each child index to 0 moves the control to the front of the collection.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExchangeTDProfileDialog));
            this.m_name = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_host = new System.Windows.Forms.TextBox();
            this.m_upn = new System.Windows.Forms.CheckBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_mailDaysSync = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_domain = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_username = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // m_name
            // 
            resources.ApplyResources(this.m_name, "m_name");
            this.m_name.Name = "m_name";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // m_host
            // 
            resources.ApplyResources(this.m_host, "m_host");
            this.m_host.Name = "m_host";
            // 
            // m_upn
            // 
            resources.ApplyResources(this.m_upn, "m_upn");
            this.m_upn.Name = "m_upn";
            this.m_upn.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // m_mailDaysSync
            // 
            resources.ApplyResources(this.m_mailDaysSync, "m_mailDaysSync");
            this.m_mailDaysSync.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_mailDaysSync.FormattingEnabled = true;
            this.m_mailDaysSync.Items.AddRange(new object[] {
            resources.GetString("m_mailDaysSync.Items"),
            resources.GetString("m_mailDaysSync.Items1"),
            resources.GetString("m_mailDaysSync.Items2"),
            resources.GetString("m_mailDaysSync.Items3"),
            resources.GetString("m_mailDaysSync.Items4"),
            resources.GetString("m_mailDaysSync.Items5")});
            this.m_mailDaysSync.Name = "m_mailDaysSync";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // m_domain
            // 
            resources.ApplyResources(this.m_domain, "m_domain");
            this.m_domain.Name = "m_domain";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.Name = "label5";
            // 
            // m_username
            // 
            resources.ApplyResources(this.m_username, "m_username");
            this.m_username.Name = "m_username";
            // 
            // ExchangeTDProfileDialog
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_upn);
            this.Controls.Add(this.m_username);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.m_domain);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.m_mailDaysSync);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_name);
            this.Controls.Add(this.m_host);
            this.Name = "ExchangeTDProfileDialog";
            this.Controls.SetChildIndex(this.m_host, 0);
            this.Controls.SetChildIndex(this.m_name, 0);
            this.Controls.SetChildIndex(this.label3, 0);
            this.Controls.SetChildIndex(this.label2, 0);
            this.Controls.SetChildIndex(this.m_mailDaysSync, 0);
            this.Controls.SetChildIndex(this.label1, 0);
            this.Controls.SetChildIndex(this.label4, 0);
            this.Controls.SetChildIndex(this.m_domain, 0);
            this.Controls.SetChildIndex(this.label5, 0);
            this.Controls.SetChildIndex(this.m_username, 0);
            this.Controls.SetChildIndex(this.m_upn, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
