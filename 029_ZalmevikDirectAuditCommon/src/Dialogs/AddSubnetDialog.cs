using System;
using System.Drawing;
using System.Windows.Forms;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    /// <summary>
    /// Asks for one subnet a database serves, in the form a.b.c.d/bits.
    /// </summary>
    public class AddSubnetDialog : Form
    {
        private Label m_subnetLabel;
        private TextBox m_subnet;
        private Button m_okButton;
        private Button m_cancelButton;

        public AddSubnetDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The subnet entered, as Zalmevik.Garratia.Subnet writes it.
        /// </summary>
        public string Subnet { get; private set; }

        private void m_okButton_Click(object sender, EventArgs e)
        {
            // A subnet that does not parse keeps the dialog open.
            try
            {
                Subnet = new Zalmevik.Garratia.Subnet(m_subnet.Text.Trim()).ToString();
            }
            catch (ArgumentException ex)
            {
                Zalmevik.Garratia.Windows.MessageBox.ShowWarning(ex.Message);
                return;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.m_subnetLabel = new Label();
            this.m_subnet = new TextBox();
            this.m_okButton = new Button();
            this.m_cancelButton = new Button();
            this.SuspendLayout();
            this.m_subnetLabel.AutoSize = true;
            this.m_subnetLabel.Location = new Point(12, 12);
            this.m_subnetLabel.Name = "m_subnetLabel";
            this.m_subnetLabel.Text = "Subnet (for example 192.0.2.0/24):";
            this.m_subnet.Location = new Point(12, 30);
            this.m_subnet.Name = "m_subnet";
            this.m_subnet.Size = new Size(330, 20);
            this.m_okButton.Location = new Point(186, 62);
            this.m_okButton.Name = "m_okButton";
            this.m_okButton.Text = "OK";
            this.m_okButton.Click += new EventHandler(this.m_okButton_Click);
            this.m_cancelButton.DialogResult = DialogResult.Cancel;
            this.m_cancelButton.Location = new Point(267, 62);
            this.m_cancelButton.Name = "m_cancelButton";
            this.m_cancelButton.Text = "Cancel";
            this.AcceptButton = this.m_okButton;
            this.CancelButton = this.m_cancelButton;
            this.ClientSize = new Size(354, 97);
            this.Controls.Add(this.m_subnetLabel);
            this.Controls.Add(this.m_subnet);
            this.Controls.Add(this.m_okButton);
            this.Controls.Add(this.m_cancelButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddSubnetDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Add Subnet";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
