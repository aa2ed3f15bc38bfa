/*
 * A Windows Forms dialog that edits up to two audit-event parameters, ticket and zone, kept as a
 * string of "(name=value)" groups. The constructor parses an earlier string into the checkbox and
 * text box pairs. OK checks each non-empty value with AuditEventCriteria.ValidateParamValues
 * against the stored connection and databases, then rebuilds the string into EventParams and
 * closes with DialogResult.OK. The checkbox handlers enable or disable their text box and clear
 * it, so a value is kept only while its box is checked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic.Api;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;
using Zalmevik.Garratia.Windows;
using MessageBox = Zalmevik.Garratia.Windows.MessageBox;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    public class AddAuditEventParamDialog2 : Form
    {
        private Dictionary<string, int> m_dictParamInfo;
        private Connection m_connection;
        private Database[] m_databases;

        private const string TROUBLE_TICKET_PARAM_NAME = "ticket";
        private const string ZONE_PARAM_NAME = "zone";

        private IContainer components;
        private Label label2;
        private TextBox txtBox_ticketValue;
        private TextBox txtBox_zoneValue;
        private CheckBox cb_TroubleTicket;
        private CheckBox cb_zone;
        private Button btn_Cancel;
        private Button btn_OK;

        public AddAuditEventParamDialog2(Connection connection, Database[] databases, Dictionary<string, int> dictParamInfo, string oldValue)
        {
            m_connection = connection;
            m_databases = databases;
            m_dictParamInfo = dictParamInfo;
            this.InitializeComponent();

            if (!String.IsNullOrEmpty(oldValue))
            {

                // "(ticket=123)(zone=eu)" splits into "(ticket=123", "(zone=eu" and a trailing
                // empty piece, which the empty check skips. The leading "(" is then stripped.
                string[] parameters = oldValue.Split(')');
                foreach (string p in parameters)
                {
                    if (!String.IsNullOrEmpty(p))
                    {
                        string param = p;
                        if (p.StartsWith("("))
                        {
                            param = p.Substring(1);
                        }
                        // Only exact name=value pairs are used. A value containing "=" gives more
                        // than two parts and is skipped. Unknown names are ignored, and names
                        // match regardless of case.
                        string[] eqPair = param.Split('=');
                        if (eqPair.Length == 2)
                        {
                            if (String.Equals(eqPair[0], TROUBLE_TICKET_PARAM_NAME, StringComparison.OrdinalIgnoreCase))
                            {
                                // Checked must be set before Text. Changing Checked fires
                                // cb_TroubleTicket_CheckedChanged, which empties the box, so
                                // setting the text first would lose it.
                                cb_TroubleTicket.Checked = true;
                                txtBox_ticketValue.Enabled = true;
                                txtBox_ticketValue.Text = eqPair[1];
                            }
                            else if (String.Equals(eqPair[0], ZONE_PARAM_NAME, StringComparison.OrdinalIgnoreCase))
                            {
                                cb_zone.Checked = true;
                                txtBox_zoneValue.Enabled = true;
                                txtBox_zoneValue.Text = eqPair[1];
                            }
                        }
                    }
                }
                
            }
        }

        public string EventParams { get; set; }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            // This tests the raw text. A value of spaces alone passes here and reaches
            // ValidateParamValues as an empty string after Trim.
            if (String.IsNullOrEmpty(txtBox_zoneValue.Text) && String.IsNullOrEmpty(txtBox_ticketValue.Text))
            {
                    MessageBox.ShowError("No parameter provided specified.");
                    return;
            }

            // The output order is fixed, ticket first. Ticket "123 " and zone "eu" give
            // "(ticket=123)(zone=eu)", which the constructor parses back.
            StringBuilder sb = new StringBuilder();
            if (!String.IsNullOrEmpty(txtBox_ticketValue.Text))
            {
                // On a failed check the method returns before setting DialogResult, so the dialog
                // stays open with focus on the bad field. A failing ticket stops the zone from
                // being checked.
                if (!AuditEventCriteria.ValidateParamValues(m_connection, m_databases, TROUBLE_TICKET_PARAM_NAME, txtBox_ticketValue.Text.Trim()))
                {
                    MessageBox.ShowError("Touble ticket parameter value is not specified.");
                    txtBox_ticketValue.Focus();
                    return;
                }
                sb.Append("(");
                sb.Append(TROUBLE_TICKET_PARAM_NAME);
                sb.Append("=");
                sb.Append(txtBox_ticketValue.Text.Trim());
                sb.Append(")");
            }
            if (!String.IsNullOrEmpty(txtBox_zoneValue.Text))
            {
                if (!AuditEventCriteria.ValidateParamValues(m_connection, m_databases, ZONE_PARAM_NAME, txtBox_zoneValue.Text.Trim()))
                {
                    MessageBox.ShowError("Zone parameter value is not specified.");
                    txtBox_zoneValue.Focus();
                    return;
                }

                sb.Append("(");
                sb.Append(ZONE_PARAM_NAME);
                sb.Append("=");
                sb.Append(txtBox_zoneValue.Text.Trim());
                sb.Append(")");
            }
            // EventParams is assigned only on this path, after both values have passed.
            EventParams = sb.ToString();
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Both branches clear the text, so toggling discards typed input. Since OK reads only the
        /// text, unchecking drops the parameter from the result.
        /// </summary>
        private void cb_TroubleTicket_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_TroubleTicket.Checked)
            {
                this.txtBox_ticketValue.Enabled = true;
                this.txtBox_ticketValue.Text = String.Empty;
            }
            else
            {
                this.txtBox_ticketValue.Enabled = false;
                this.txtBox_ticketValue.Text = String.Empty;
            }
        }

        private void cb_zone_CheckedChanged(object sender, EventArgs e)
        {
            if (cb_zone.Checked)
            {
                this.txtBox_zoneValue.Enabled = true;
                this.txtBox_zoneValue.Text = String.Empty;
            }
            else
            {
                this.txtBox_zoneValue.Enabled = false;
                this.txtBox_zoneValue.Text = String.Empty;
            }
        }
        #region Help Button
        /// <summary>
        /// Pressing F1 on the dialog opens the named help page.
        /// </summary>
        private void Add_Event_Params_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
            HelpUtils.ShowHelp(this, "Audit_D_Add_Event_Params.html");
        }
        #endregion

        /// <summary>
        /// Releases the designer container along with the form's own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and text come from the form's resource file. Enter triggers the OK handler
        /// through AcceptButton, and Esc maps to btn_Cancel, whose DialogResult is Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(AddAuditEventParamDialog2));
            this.label2 = new Label();
            this.txtBox_ticketValue = new TextBox();
            this.txtBox_zoneValue = new TextBox();
            this.cb_TroubleTicket = new CheckBox();
            this.cb_zone = new CheckBox();
            this.btn_Cancel = new Button();
            this.btn_OK = new Button();
            this.SuspendLayout();
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // txtBox_ticketValue
            // 
            resources.ApplyResources(this.txtBox_ticketValue, "txtBox_ticketValue");
            this.txtBox_ticketValue.Name = "txtBox_ticketValue";
            // 
            // txtBox_zoneValue
            // 
            resources.ApplyResources(this.txtBox_zoneValue, "txtBox_zoneValue");
            this.txtBox_zoneValue.Name = "txtBox_zoneValue";
            // 
            // cb_TroubleTicket
            // 
            resources.ApplyResources(this.cb_TroubleTicket, "cb_TroubleTicket");
            this.cb_TroubleTicket.Name = "cb_TroubleTicket";
            this.cb_TroubleTicket.UseVisualStyleBackColor = true;
            this.cb_TroubleTicket.CheckedChanged += new EventHandler(this.cb_TroubleTicket_CheckedChanged);
            // 
            // cb_zone
            // 
            resources.ApplyResources(this.cb_zone, "cb_zone");
            this.cb_zone.Name = "cb_zone";
            this.cb_zone.UseVisualStyleBackColor = true;
            this.cb_zone.CheckedChanged += new EventHandler(this.cb_zone_CheckedChanged);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = DialogResult.Cancel;
            resources.ApplyResources(this.btn_Cancel, "btn_Cancel");
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new EventHandler(this.btn_Cancel_Click);
            // 
            // btn_OK
            // 
            resources.ApplyResources(this.btn_OK, "btn_OK");
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new EventHandler(this.btn_OK_Click);
            // 
            // AddAuditEventParamDialog2
            // 
            this.AcceptButton = this.btn_OK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btn_Cancel;
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.cb_zone);
            this.Controls.Add(this.cb_TroubleTicket);
            this.Controls.Add(this.txtBox_zoneValue);
            this.Controls.Add(this.txtBox_ticketValue);
            this.Controls.Add(this.label2);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddAuditEventParamDialog2";
            this.ResumeLayout(false);
            this.PerformLayout();
            this.HelpRequested += new HelpEventHandler(this.Add_Event_Params_HelpRequested);
        }
    }
}
