/*
 * Shows a list of script errors and, when exactly one error is selected, the script code it came
 * from with the caret set at the error's line and column. A caller builds the dialog with a
 * message, calls AddError for each error and AddCode for each block of code, then shows it. Each
 * error row carries a CodeInfo tag that ShowCode looks up in the code table. The details panel is
 * placed below the initial client area, which is 107 pixels high, so it stays out of view until
 * the Details button grows the form. m_curCodeId records which code text is loaded, so moving
 * between errors in the same code does not reload the text box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.Garratia.Windows;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.UI
{
    internal class ScriptErrorDialog : BaseForm
    {
        public ScriptErrorDialog(string message)
        {
            InitializeComponent();
            labDesc.Text = message;
            // -1 means no code is loaded yet, so the first error shown always loads its text.
            m_curCodeId = -1;
            m_codeTable = new Dictionary<int, string>();
        }

        internal void AddError(string error, string description, int codeId, int line, int column)
        {
            // Row numbers start at 1: with two rows present, the next error is numbered "3".
            int items = lstViewError.Items.Count + 1;
            ListViewItem item = lstViewError.Items.Add(new ListViewItem(new[] { items.ToString(), error, description, line.ToString(), column.ToString() }));
            item.ToolTipText = description;
            // The tag is the only link from a row to its code; ShowCode reads it back.
            item.Tag = new CodeInfo(codeId, line, column);
        }

        internal void AddCode(int codeId, string code)
        {
            // The first code registered for an id is kept, and later calls with the same id are
            // ignored.
            if (!m_codeTable.ContainsKey(codeId))
            {
                m_codeTable.Add(codeId, code);
            }
        }

        private void ShowCode()
        {
            // Acts only on a single selection; clicking empty space or selecting several rows
            // clears m_showCode.
            if (lstViewError.SelectedItems.Count == 1)
            {
                m_showCode = true;
                CodeInfo ci = (CodeInfo)lstViewError.SelectedItems[0].Tag;
                if (!m_codeTable.ContainsKey(ci.CodeId))
                {
                    // An error whose code id was never passed to AddCode has no code to show.
                    txtCodes.Text = string.Empty;
                    m_curCodeId = -1;
                    m_showCode = false;
                    return;
                }
                // The text is replaced only when the code id changes, so the text box keeps its
                // content when the user moves between errors in the same code.
                if (m_curCodeId != ci.CodeId)
                {
                    txtCodes.Text = m_codeTable[ci.CodeId];
                    m_curCodeId = ci.CodeId;
                }
                int pos = txtCodes.GetFirstCharIndexFromLine(ci.Line - 1);
                pos += ci.Column;
                txtCodes.SelectionStart = pos;
                // Focus moves to the text box so the caret and the scroll position are visible.
                txtCodes.Focus();
                txtCodes.ScrollToCaret();
            }
            else
            {
                m_showCode = false;
            }
        }

        private void lstViewError_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.ShowCode();
        }

        private void lstViewError_DoubleClick(object sender, EventArgs e)
        {
            this.ShowCode();
        }

        private void lstViewError_Click(object sender, EventArgs e)
        {
            this.ShowCode();
        }

        private void lstViewError_GotFocus(object sender, EventArgs e)
        {
            // While code is shown, focus returning to the list is passed straight to the code
            // view.
            if (m_showCode)
            {
                txtCodes.Focus();
            }
        }

        private void bnDetails_Click(object sender, EventArgs e)
        {
            m_showDetails = !m_showDetails;
            if (m_showDetails)
            {
                // Grows the form by the panel's height (369 in the designer), which reveals the
                // panel below the main area; the else branch shrinks it by the same amount.
                this.Size = new System.Drawing.Size(this.Size.Width, this.Size.Height + panelDetails.Height);
                if (txtCodes.Text.Length == 0)
                {
                    // Selecting the first row raises SelectedIndexChanged, which calls ShowCode,
                    // so code is visible as soon as the details open.
                    lstViewError.Items[0].Selected = true;
                }
            }
            else
            {
                this.Size = new System.Drawing.Size(this.Size.Width, this.Size.Height - panelDetails.Height);
            }
        }

        // Make designer happy
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ScriptErrorDialog));
            this.bnDetails = new System.Windows.Forms.Button();
            this.bnClose = new System.Windows.Forms.Button();
            this.labDesc = new System.Windows.Forms.Label();
            this.panelMain = new System.Windows.Forms.Panel();
            this.pictureBox = new System.Windows.Forms.PictureBox();
            this.panelDetails = new System.Windows.Forms.Panel();
            this.lstViewError = new System.Windows.Forms.ListView();
            this.chNum = new System.Windows.Forms.ColumnHeader();
            this.chErr = new System.Windows.Forms.ColumnHeader();
            this.chDesc = new System.Windows.Forms.ColumnHeader();
            this.chLine = new System.Windows.Forms.ColumnHeader();
            this.chColumn = new System.Windows.Forms.ColumnHeader();
            this.txtCodes = new System.Windows.Forms.TextBox();
            this.panelMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).BeginInit();
            this.panelDetails.SuspendLayout();
            this.SuspendLayout();
            // 
            // bnDetails
            // 
            this.bnDetails.Location = new System.Drawing.Point(245, 69);
            this.bnDetails.Name = "bnDetails";
            this.bnDetails.Size = new System.Drawing.Size(75, 23);
            this.bnDetails.TabIndex = 1;
            this.bnDetails.Text = "&Details";
            this.bnDetails.UseVisualStyleBackColor = true;
            this.bnDetails.Click += new System.EventHandler(this.bnDetails_Click);
            // 
            // bnClose
            // 
            this.bnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.bnClose.Location = new System.Drawing.Point(326, 69);
            this.bnClose.Name = "bnClose";
            this.bnClose.Size = new System.Drawing.Size(75, 23);
            this.bnClose.TabIndex = 2;
            this.bnClose.Text = "&Close";
            this.bnClose.UseVisualStyleBackColor = true;
            // 
            // labDesc
            // 
            this.labDesc.Location = new System.Drawing.Point(59, 12);
            this.labDesc.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.labDesc.Name = "labDesc";
            this.labDesc.Size = new System.Drawing.Size(342, 51);
            this.labDesc.TabIndex = 0;
            // 
            // panelMain
            // 
            this.panelMain.Controls.Add(this.pictureBox);
            this.panelMain.Controls.Add(this.bnDetails);
            this.panelMain.Controls.Add(this.bnClose);
            this.panelMain.Controls.Add(this.labDesc);
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Padding = new System.Windows.Forms.Padding(12);
            this.panelMain.Size = new System.Drawing.Size(416, 108);
            this.panelMain.TabIndex = 0;
            // 
            // pictureBox
            // 
            this.pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox.Image")));
            this.pictureBox.Location = new System.Drawing.Point(15, 12);
            this.pictureBox.Name = "pictureBox";
            this.pictureBox.Size = new System.Drawing.Size(32, 32);
            this.pictureBox.TabIndex = 3;
            this.pictureBox.TabStop = false;
            // 
            // panelDetails
            // 
            this.panelDetails.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.panelDetails.Controls.Add(this.lstViewError);
            this.panelDetails.Controls.Add(this.txtCodes);
            this.panelDetails.Location = new System.Drawing.Point(0, 108);
            this.panelDetails.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.panelDetails.Name = "panelDetails";
            this.panelDetails.Size = new System.Drawing.Size(418, 369);
            this.panelDetails.TabIndex = 1;
            // 
            // lstViewError
            // 
            this.lstViewError.BackColor = System.Drawing.SystemColors.Control;
            this.lstViewError.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chNum,
            this.chErr,
            this.chDesc,
            this.chLine,
            this.chColumn});
            this.lstViewError.FullRowSelect = true;
            this.lstViewError.HideSelection = false;
            this.lstViewError.Location = new System.Drawing.Point(12, 0);
            this.lstViewError.Margin = new System.Windows.Forms.Padding(3, 3, 3, 0);
            this.lstViewError.Name = "lstViewError";
            this.lstViewError.ShowItemToolTips = true;
            this.lstViewError.Size = new System.Drawing.Size(387, 122);
            this.lstViewError.TabIndex = 0;
            this.lstViewError.UseCompatibleStateImageBehavior = false;
            this.lstViewError.View = System.Windows.Forms.View.Details;
            this.lstViewError.DoubleClick += new System.EventHandler(this.lstViewError_DoubleClick);
            this.lstViewError.SelectedIndexChanged += new System.EventHandler(this.lstViewError_SelectedIndexChanged);
            this.lstViewError.GotFocus += new System.EventHandler(this.lstViewError_GotFocus);
            this.lstViewError.Click += new System.EventHandler(this.lstViewError_Click);
            // 
            // chNum
            // 
            this.chNum.Text = "";
            this.chNum.Width = 20;
            // 
            // chErr
            // 
            this.chErr.Text = "Error Code";
            this.chErr.Width = 65;
            // 
            // chDesc
            // 
            this.chDesc.Text = "Description";
            this.chDesc.Width = 225;
            // 
            // chLine
            // 
            this.chLine.Text = "Line";
            this.chLine.Width = 35;
            // 
            // chColumn
            // 
            this.chColumn.Text = "Col";
            this.chColumn.Width = 35;
            // 
            // txtCodes
            // 
            this.txtCodes.BackColor = System.Drawing.SystemColors.Control;
            this.txtCodes.Location = new System.Drawing.Point(12, 122);
            this.txtCodes.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.txtCodes.Multiline = true;
            this.txtCodes.Name = "txtCodes";
            this.txtCodes.ReadOnly = true;
            this.txtCodes.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtCodes.Size = new System.Drawing.Size(387, 229);
            this.txtCodes.TabIndex = 1;
            this.txtCodes.WordWrap = false;
            // 
            // ScriptErrorDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.bnClose;
            this.ClientSize = new System.Drawing.Size(417, 107);
            this.Controls.Add(this.panelDetails);
            this.Controls.Add(this.panelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "ScriptErrorDialog";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Script Error";
            this.panelMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox)).EndInit();
            this.panelDetails.ResumeLayout(false);
            this.panelDetails.PerformLayout();
            this.ResumeLayout(false);

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Identifies an error's code block and its 1-based line and column.
        /// </summary>
        struct CodeInfo
        {
            public int CodeId;
            public int Column;
            public int Line;

            public CodeInfo(int codeId, int line, int column)
            {
                this.CodeId = codeId;
                this.Column = column;
                this.Line = line;
            }
        }

        private Dictionary<int, string> m_codeTable;
        private int m_curCodeId;
        private bool m_showCode;
        private bool m_showDetails;
        private IContainer components;
        private Button bnDetails;
        private Button bnClose;
        private Label labDesc;
        private Panel panelMain;
        private Panel panelDetails;
        private PictureBox pictureBox;
        private TextBox txtCodes;
        private ListView lstViewError;
        private ColumnHeader chNum;
        private ColumnHeader chErr;
        private ColumnHeader chLine;
        private ColumnHeader chColumn;
        private ColumnHeader chDesc;
    }
}
