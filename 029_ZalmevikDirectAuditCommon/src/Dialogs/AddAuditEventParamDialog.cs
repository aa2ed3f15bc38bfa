/*
 * Collects up to five name/value pairs for audit event parameters and joins them into one string.
 * The five name drop-downs are filled from the keys of the supplied dictionary, and ParamItem
 * pairs each drop-down with its value box by index. Picking a name in one row removes it from the
 * other rows and resets that row's value box. OK checks every row and validates each
 * semicolon-separated value. On success it stores the joined text in EventParams and closes with
 * DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    public partial class AddAuditEventParamDialog : Form
    {
        /// <summary>
        /// Holds the five rows as two parallel lists: paramNames[i] and paramValues[i] form row
        /// i+1, added in that order by the constructor.
        /// </summary>
        internal class ParamItem
        {
            internal List<ComboBox> paramNames;
            internal List<TextBox> paramValues;

            internal ParamItem()
            {
                paramNames = new List<ComboBox>();
                paramValues = new List<TextBox>();
            }
        }

        /// <summary>
        /// Parameter names are the keys; the int values are not read in this class.
        /// </summary>
        private Dictionary<string, int> m_dictParamInfo;
        private string m_definition;
        private Logic.Api.Connection m_connection;
        private Logic.Api.DB.Database[] m_databases;
        private ParamItem paramItems = new ParamItem();

        public string EventParams { get; set; }

        public AddAuditEventParamDialog(Logic.Api.Connection connection, Logic.Api.DB.Database[] databases, Dictionary<string, int> dictParamInfo, string definition)
        {
            // These fields must be set before InitializeComponent, because the designer code calls
            // LoadData, which reads m_dictParamInfo to fill each drop-down.
            m_connection = connection;
            m_databases = databases;
            m_dictParamInfo = dictParamInfo;
            m_definition = definition;

            InitializeComponent();

            paramItems.paramNames.Add(comboBox_paramName1);
            paramItems.paramValues.Add(txtBox_paramValue1);

            paramItems.paramNames.Add(comboBox_paramName2);
            paramItems.paramValues.Add(txtBox_paramValue2);

            paramItems.paramNames.Add(comboBox_paramName3);
            paramItems.paramValues.Add(txtBox_paramValue3);

            paramItems.paramNames.Add(comboBox_paramName4);
            paramItems.paramValues.Add(txtBox_paramValue4);

            paramItems.paramNames.Add(comboBox_paramName5);
            paramItems.paramValues.Add(txtBox_paramValue5);
        }

        /// <summary>
        /// Puts a blank entry first so a row can be left without a name, then adds each dictionary
        /// key.
        /// </summary>
        private void LoadData(System.Windows.Forms.ComboBox box)
        {
            box.Items.Clear();
            box.Items.Add("");
            foreach (string key in m_dictParamInfo.Keys)
            {
                box.Items.Add(key);
            }
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            StringBuilder strValues = new StringBuilder();
            // Rows with both boxes empty are skipped. A row with only one box filled shows an
            // error, focuses the empty box and leaves the dialog open.
            for (int i = 0; i < paramItems.paramNames.Count; i++)
            {
                if (!string.IsNullOrEmpty(paramItems.paramNames[i].Text) && !string.IsNullOrEmpty(paramItems.paramValues[i].Text))
                {
                    // Each piece between semicolons is trimmed and checked on its own. "80;443"
                    // validates "80" and then "443", while "80;;443" or "80;" stops on the empty
                    // piece with an error.
                    foreach (string onePvalue in paramItems.paramValues[i].Text.Split(';'))
                    {
                        if (string.IsNullOrEmpty(onePvalue.Trim()))
                        {
                            Cfw.Windows.MessageBox.ShowError("Empty parameter value is not allowed!");
                            paramItems.paramValues[i].Focus();
                            return;
                        }

                        if (!AuditEventCriteria.ValidateParamValues(m_connection, m_databases, paramItems.paramNames[i].Text, onePvalue.Trim()))
                        {
                            paramItems.paramValues[i].Focus();
                            return;
                        }
                    }
                    // The value is appended whole, not piece by piece. For example, rows "Port"/"
                    // 80;443 " and "User"/"a" give "(Port=80;443)(User=a)".
                    strValues.Append("(");
                    strValues.Append(paramItems.paramNames[i].Text.Trim());
                    strValues.Append("=");
                    strValues.Append(paramItems.paramValues[i].Text.Trim());
                    strValues.Append(")");
                }
                else if (string.IsNullOrEmpty(paramItems.paramNames[i].Text) && !string.IsNullOrEmpty(paramItems.paramValues[i].Text))
                {
                    Cfw.Windows.MessageBox.ShowError("Parameter is not selected!");
                    paramItems.paramNames[i].Focus();
                    return;
                }
                else if (!string.IsNullOrEmpty(paramItems.paramNames[i].Text) && string.IsNullOrEmpty(paramItems.paramValues[i].Text))
                {
                    Cfw.Windows.MessageBox.ShowError(String.Format("Parameter '{0}': value is not entered!", paramItems.paramNames[i].Text));
                    paramItems.paramValues[i].Focus();
                    return;                    
                }
            }

            // At least one complete row is required; otherwise a message is shown and the dialog
            // stays open.
            if (strValues.Length > 0)
            {
                EventParams = strValues.ToString();    

                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            else
            {
                MessageBox.Show("No parameter specified!");
                return;
            }
        }

        private void m_btnClose_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Takes the sender's selected name out of every other drop-down, so each name can be
        /// chosen in only one row at a time.
        /// </summary>
        private void RemoveItemInOtherComboBox(object sender, object selection)
        {
            foreach (ComboBox cb in paramItems.paramNames)
            {
                if (cb != sender)
                {
                    cb.Items.Remove(((ComboBox)sender).SelectedItem);
                }
            }
        }

        /// <summary>
        /// Finds the row by reference among the five name boxes and returns -1 if sender is not one
        /// of them.
        /// </summary>
        private int GetIndex(object sender)
        {
            for (int i = 0; i < paramItems.paramNames.Count; i++)
            {
                if (paramItems.paramNames[i] == sender)
                {
                    return i;
                }
            }
            return -1;
        }

        private void ProcessParamNameSelection(object sender)
        {
            ComboBox cb = sender as ComboBox;
            if (cb != null)
            {
                // Choosing the blank entry removes nothing from the other rows.
                if (!string.IsNullOrEmpty(cb.SelectedItem.ToString()))
                {
                    RemoveItemInOtherComboBox(sender, cb.SelectedItem);
                }

                int index = GetIndex(sender);
                if (index >= 0)
                {
                    // Any change of name clears that row's value, and the value box is enabled
                    // only while a non-blank name is chosen.
                    paramItems.paramValues[index].Text = string.Empty;
                    paramItems.paramValues[index].Enabled = !string.IsNullOrEmpty(cb.SelectedItem.ToString());
                }
            }
        }

        private void comboBox_paramName_SelectedIndexChanged(object sender, EventArgs e)
        {
            ProcessParamNameSelection(sender);
        }
    }
}
