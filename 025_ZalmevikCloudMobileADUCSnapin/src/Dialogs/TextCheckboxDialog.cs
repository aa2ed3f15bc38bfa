using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs
{
    /// <summary>
    /// Asks for one line of text and an optional yes/no choice. OK closes the dialog only when
    /// ValidateTextValue (if set) accepts the text.
    /// </summary>
    class TextCheckboxDialog : Zalmevik.Garratia.Windows.BaseForm
    {
        private Label m_textLabel;
        private TextBox m_text;
        private CheckBox m_checkbox;
        private Button m_okButton;
        private Button m_cancelButton;

        public TextCheckboxDialog()
        {
            InitializeComponent();
        }

        public string Title
        {
            get { return Text; }
            set { Text = value; }
        }

        public string TextLabel
        {
            get { return m_textLabel.Text; }
            set { m_textLabel.Text = value; }
        }

        public string CheckboxLabel
        {
            get { return m_checkbox.Text; }
            set { m_checkbox.Text = value; }
        }

        public bool CheckboxVisible
        {
            get { return m_checkbox.Visible; }
            set { m_checkbox.Visible = value; }
        }

        public string TextValue
        {
            get { return m_text.Text; }
            set { m_text.Text = value; }
        }

        public bool CheckboxValue
        {
            get { return m_checkbox.Checked; }
            set { m_checkbox.Checked = value; }
        }

        public Func<string, bool> ValidateTextValue { get; set; }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            if (ValidateTextValue != null && !ValidateTextValue(TextValue))
            {
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            m_textLabel = new Label();
            m_text = new TextBox();
            m_checkbox = new CheckBox();
            m_okButton = new Button();
            m_cancelButton = new Button();
            SuspendLayout();
            m_textLabel.Location = new Point(12, 12);
            m_textLabel.Size = new Size(356, 17);
            m_text.Location = new Point(12, 32);
            m_text.Size = new Size(356, 20);
            m_checkbox.Location = new Point(12, 60);
            m_checkbox.Size = new Size(356, 20);
            m_okButton.Location = new Point(212, 92);
            m_okButton.Size = new Size(75, 23);
            m_okButton.Text = "OK";
            m_okButton.Click += m_okButton_Click;
            m_cancelButton.DialogResult = DialogResult.Cancel;
            m_cancelButton.Location = new Point(293, 92);
            m_cancelButton.Size = new Size(75, 23);
            m_cancelButton.Text = "Cancel";
            AcceptButton = m_okButton;
            CancelButton = m_cancelButton;
            ClientSize = new Size(380, 127);
            Controls.AddRange(new Control[] { m_textLabel, m_text, m_checkbox, m_okButton, m_cancelButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
