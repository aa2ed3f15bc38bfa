/*
 * A modal single-line input dialog that takes its caption and prompt from the public constructor.
 * Its OK button stays disabled until the text has a non-blank character. On OK the text is
 * test-converted to ValidateDataType. A format or overflow failure shows a warning and keeps the
 * dialog open. Otherwise OnOK subscribers may cancel, and if none does, the dialog closes with
 * DialogResult.OK. Cancel closes the dialog through the button's own DialogResult.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using Zalmevik.Garratia;
using System.ComponentModel;

namespace Zalmevik.Garratia.Windows
{
    public class EditBoxForm : BaseForm
    {
        protected EditBoxForm()
        {
            InitializeComponent();
        }

        public EditBoxForm(string title, string label) : this()
        {
            Text = title;
            m_label.Text = label;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing )
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_cancelButton = new System.Windows.Forms.Button();
            this.m_okButton = new System.Windows.Forms.Button();
            this.m_text = new System.Windows.Forms.TextBox();
            this.helpProvider1 = new System.Windows.Forms.HelpProvider();
            this.m_label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_cancelButton
            // 
            this.m_cancelButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_cancelButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_cancelButton.Location = new System.Drawing.Point(208, 64);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.TabIndex = 2;
            this.m_cancelButton.Text = "Cancel";
            // 
            // m_okButton
            // 
            this.m_okButton.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right);
            this.m_okButton.Enabled = false;
            this.m_okButton.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.m_okButton.Location = new System.Drawing.Point(120, 64);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.TabIndex = 1;
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += OKButtonHandler;
            // 
            // m_text
            // 
            this.m_text.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.m_text.Location = new System.Drawing.Point(16, 32);
            this.m_text.Name = "m_text";
            this.m_text.Size = new System.Drawing.Size(264, 20);
            this.m_text.TabIndex = 0;
            this.m_text.Text = "";
            this.m_text.TextChanged += new System.EventHandler(this.ValueChanged);
            // 
            // m_label
            // 
            this.m_label.Anchor = ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right);
            this.m_label.Location = new System.Drawing.Point(16, 16);
            this.m_label.Name = "m_label";
            this.m_label.Size = new System.Drawing.Size(264, 23);
            this.m_label.TabIndex = 3;
            // 
            // EditBoxForm
            // 
            this.AcceptButton = this.m_okButton;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new System.Drawing.Size(292, 96);
            this.Controls.Add(this.m_text);
            this.Controls.Add(this.m_cancelButton);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_label);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider1.SetHelpNavigator(this, System.Windows.Forms.HelpNavigator.Topic);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditBoxForm";
            this.helpProvider1.SetShowHelp(this, true);
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.ResumeLayout(false);
        }
        #endregion
        #region Data Members

        protected System.Windows.Forms.TextBox m_text;
        protected System.Windows.Forms.Button m_okButton;
        protected System.Windows.Forms.Button m_cancelButton;
        protected System.Windows.Forms.Label m_label;

        protected System.Windows.Forms.HelpProvider helpProvider1;

        /// <summary>
        /// Defaults to string, so any text passes the conversion check until a caller sets
        /// ValidateDataType.
        /// </summary>
        System.Type m_dataType = typeof(System.String);

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
	
        #endregion

        #region Public Methods

        public string Value
        {
            get { return m_text.Text; }
            set { m_text.Text = value; }
        }

        public Control TextBox
        {
            get { return m_text; }
        }

        /// <summary>
        /// The value is converted to this data type before the dialog
        /// closes, so that invalid user input is reported with the message
        /// of the conversion exception.
        /// </summary>
        public Type ValidateDataType
        {
            get { return m_dataType; }
            set { m_dataType = value; }
        }

        public void SetHelpProvider(string keyword)
        {
            helpProvider1.SetHelpKeyword(this, keyword);
        }

        #endregion

        /// <summary>
        /// Raised only after the text converts; a subscriber that sets Cancel keeps the dialog open
        /// with its result unchanged.
        /// </summary>
        public event CancelEventHandler OnOK;

        #region Private Method

        /// <summary>
        /// The converted value is thrown away; the call only tests that the text fits the type.
        /// Example: with ValidateDataType set to typeof(int), "12a" raises FormatException and
        /// "99999999999" raises OverflowException, and each shows a warning. Only these two
        /// exception types are caught here.
        /// </summary>
        protected virtual void OKButtonHandler(object sender, EventArgs e)
        {
            try
            {
                ((IConvertible)Value).ToType(ValidateDataType, null);

                CancelEventArgs cancelEvent = new CancelEventArgs();
                if (OnOK != null)
                {
                    OnOK(this, cancelEvent);
                }

                if (!cancelEvent.Cancel)
                {
                    // The OK button has no DialogResult of its own, so this assignment is what
                    // closes the modal dialog.
                    DialogResult = DialogResult.OK;
                }
            }
            catch (FormatException fe)
            {
                string message = fe.Message;

                if (Value.Length <= 0)
                {
                    message = "Empty value is not allowed.";
                }

                MessageBox.ShowWarning(message);
            }
            catch (OverflowException oe)
            {
                MessageBox.ShowWarning(oe.Message);
            }
        }

        /// <summary>
        /// TrimStart makes whitespace-only text, such as three spaces, count as empty, so OK stays
        /// disabled; this also runs when Value is set in code.
        /// </summary>
        void ValueChanged(object sender, EventArgs e)
        {
            m_okButton.Enabled = (Value.TrimStart().Length > 0);
        }
        #endregion
    }
}
