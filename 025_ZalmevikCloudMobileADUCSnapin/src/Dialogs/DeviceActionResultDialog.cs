using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs
{
    /// <summary>
    /// Lists the per-device outcome of a command sent to several devices: one row per device
    /// with its result and, for a failure, the service's message.
    /// </summary>
    class DeviceActionResultDialog : Zalmevik.Garratia.Windows.BaseForm
    {
        private Label m_description;
        private ListView m_results;
        private Button m_closeButton;

        public DeviceActionResultDialog()
        {
            InitializeComponent();
        }

        public string Description
        {
            get { return m_description.Text; }
            set { m_description.Text = value; }
        }

        public void InitializeResults(IEnumerable<DeviceActionResult> results)
        {
            m_results.BeginUpdate();
            m_results.Items.Clear();
            foreach (var result in results)
            {
                m_results.Items.Add(new ListViewItem(new[] { result.Name, result.Success ? "Succeeded" : "Failed", result.Message ?? string.Empty }));
            }
            m_results.EndUpdate();
        }

        private void InitializeComponent()
        {
            m_description = new Label();
            m_results = new ListView();
            m_closeButton = new Button();
            SuspendLayout();
            m_description.Location = new Point(12, 12);
            m_description.Size = new Size(436, 32);
            m_results.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_results.Columns.Add("Device", 140);
            m_results.Columns.Add("Result", 80);
            m_results.Columns.Add("Details", 210);
            m_results.FullRowSelect = true;
            m_results.Location = new Point(12, 48);
            m_results.Size = new Size(436, 180);
            m_results.View = View.Details;
            m_closeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            m_closeButton.DialogResult = DialogResult.OK;
            m_closeButton.Location = new Point(373, 236);
            m_closeButton.Size = new Size(75, 23);
            m_closeButton.Text = "Close";
            AcceptButton = m_closeButton;
            CancelButton = m_closeButton;
            ClientSize = new Size(460, 271);
            Controls.AddRange(new Control[] { m_description, m_results, m_closeButton });
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
