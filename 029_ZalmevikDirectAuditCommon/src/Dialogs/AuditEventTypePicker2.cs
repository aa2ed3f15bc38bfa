using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    /// <summary>
    /// Lets the user tick the event types (event groups) of an audit event query and returns them
    /// in EventTypes as a ';'-separated list, e.g. "Login Event;Windows Authorization".
    /// </summary>
    public class AuditEventTypePicker2 : Form
    {
        private Dictionary<string, string> m_descriptions;

        private CheckedListBox lst_eventTypes;
        private TextBox txtBox_description;
        private Button btn_OK;
        private Button btn_Cancel;

        /// <param name="eventTypes">The event types to choose from.</param>
        /// <param name="oldValue">The ';'-separated types already chosen; these start ticked.</param>
        /// <param name="descriptions">Each type's description, shown when it is selected.</param>
        public AuditEventTypePicker2(List<string> eventTypes, string oldValue, Dictionary<string, string> descriptions)
        {
            m_descriptions = descriptions;
            this.InitializeComponent();

            List<string> chosen = new List<string>();
            if (!String.IsNullOrEmpty(oldValue))
            {
                foreach (string type in oldValue.Split(';'))
                {
                    chosen.Add(type.Trim());
                }
            }

            foreach (string type in eventTypes)
            {
                lst_eventTypes.Items.Add(type, chosen.Contains(type));
            }
        }

        /// <summary>
        /// Holds the ticked types after OK, in list order; it is not set on Cancel.
        /// </summary>
        public string EventTypes { get; set; }

        private void lst_eventTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            string description = null;
            if (lst_eventTypes.SelectedItem != null && m_descriptions != null)
            {
                m_descriptions.TryGetValue(lst_eventTypes.SelectedItem.ToString(), out description);
            }
            txtBox_description.Text = description ?? String.Empty;
        }

        private void btn_OK_Click(object sender, EventArgs e)
        {
            List<string> types = new List<string>();
            foreach (object item in lst_eventTypes.CheckedItems)
            {
                types.Add(item.ToString());
            }
            EventTypes = String.Join(";", types.ToArray());
            DialogResult = DialogResult.OK;
            this.Close();
        }

        private void btn_Cancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.lst_eventTypes = new CheckedListBox();
            this.txtBox_description = new TextBox();
            this.btn_OK = new Button();
            this.btn_Cancel = new Button();
            this.SuspendLayout();
            // 
            // lst_eventTypes
            // 
            this.lst_eventTypes.CheckOnClick = true;
            this.lst_eventTypes.Location = new System.Drawing.Point(12, 12);
            this.lst_eventTypes.Name = "lst_eventTypes";
            this.lst_eventTypes.Size = new System.Drawing.Size(360, 214);
            this.lst_eventTypes.TabIndex = 0;
            this.lst_eventTypes.SelectedIndexChanged += new EventHandler(this.lst_eventTypes_SelectedIndexChanged);
            // 
            // txtBox_description
            // 
            this.txtBox_description.Location = new System.Drawing.Point(12, 232);
            this.txtBox_description.Multiline = true;
            this.txtBox_description.Name = "txtBox_description";
            this.txtBox_description.ReadOnly = true;
            this.txtBox_description.Size = new System.Drawing.Size(360, 60);
            this.txtBox_description.TabIndex = 1;
            // 
            // btn_OK
            // 
            this.btn_OK.Location = new System.Drawing.Point(216, 302);
            this.btn_OK.Name = "btn_OK";
            this.btn_OK.Size = new System.Drawing.Size(75, 23);
            this.btn_OK.TabIndex = 2;
            this.btn_OK.Text = "OK";
            this.btn_OK.UseVisualStyleBackColor = true;
            this.btn_OK.Click += new EventHandler(this.btn_OK_Click);
            // 
            // btn_Cancel
            // 
            this.btn_Cancel.DialogResult = DialogResult.Cancel;
            this.btn_Cancel.Location = new System.Drawing.Point(297, 302);
            this.btn_Cancel.Name = "btn_Cancel";
            this.btn_Cancel.Size = new System.Drawing.Size(75, 23);
            this.btn_Cancel.TabIndex = 3;
            this.btn_Cancel.Text = "Cancel";
            this.btn_Cancel.UseVisualStyleBackColor = true;
            this.btn_Cancel.Click += new EventHandler(this.btn_Cancel_Click);
            // 
            // AuditEventTypePicker2
            // 
            this.AcceptButton = this.btn_OK;
            this.CancelButton = this.btn_Cancel;
            this.ClientSize = new System.Drawing.Size(384, 337);
            this.Controls.Add(this.btn_Cancel);
            this.Controls.Add(this.btn_OK);
            this.Controls.Add(this.txtBox_description);
            this.Controls.Add(this.lst_eventTypes);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AuditEventTypePicker2";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select Event Types";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
