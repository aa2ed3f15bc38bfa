using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core;
using Zalmevik.Cloud.Core.ProxyLib;
using Zalmevik.Cloud.Mobile.ADUC.Snapin.Model;

namespace Zalmevik.Cloud.Mobile.ADUC.Snapin.Dialogs
{
    /// <summary>
    /// Asks the admin to confirm a device command; on Yes it applies ApplyFunc to each item in
    /// turn and records one DeviceActionResult per device in Results. An AuthorizedActionException
    /// marks that device failed and the loop goes on; any other exception stops the loop and is
    /// kept in Error for the caller. No leaves Results empty.
    /// </summary>
    class ConfirmActionDialog : Zalmevik.Garratia.Windows.BaseForm
    {
        private Label m_message;
        private PictureBox m_icon;
        private Button m_yesButton;
        private Button m_noButton;

        private ConfirmActionDialog(string message, Icon icon)
        {
            InitializeComponent();
            m_message.Text = message;
            m_icon.Image = icon.ToBitmap();
        }

        public static ConfirmActionDialog CreateWarning(string message)
        {
            return new ConfirmActionDialog(message, SystemIcons.Warning);
        }

        public List<DeviceActionResult> Results { get; set; }

        public IEnumerable<Computer> Items { get; set; }

        public Func<Computer, AuthorizedActionResult> ApplyFunc { get; set; }

        public Exception Error { get; private set; }

        private void m_yesButton_Click(object sender, EventArgs e)
        {
            Cursor = Cursors.WaitCursor;
            try
            {
                foreach (var item in Items)
                {
                    try
                    {
                        ApplyFunc(item);
                        Results.Add(new DeviceActionResult { Name = item.Name, Enabled = item.Enabled, Success = true });
                    }
                    catch (AuthorizedActionException ex)
                    {
                        Results.Add(new DeviceActionResult { Name = item.Name, Enabled = item.Enabled, Success = false, Message = ex.Message });
                    }
                }
            }
            catch (Exception ex)
            {
                Error = ex;
            }
            finally
            {
                Cursor = Cursors.Default;
            }
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            m_icon = new PictureBox();
            m_message = new Label();
            m_yesButton = new Button();
            m_noButton = new Button();
            SuspendLayout();
            m_icon.Location = new Point(12, 12);
            m_icon.Size = new Size(32, 32);
            m_message.Location = new Point(56, 12);
            m_message.Size = new Size(300, 60);
            m_yesButton.Location = new Point(200, 84);
            m_yesButton.Size = new Size(75, 23);
            m_yesButton.Text = "&Yes";
            m_yesButton.Click += m_yesButton_Click;
            m_noButton.DialogResult = DialogResult.No;
            m_noButton.Location = new Point(281, 84);
            m_noButton.Size = new Size(75, 23);
            m_noButton.Text = "&No";
            AcceptButton = m_yesButton;
            CancelButton = m_noButton;
            ClientSize = new Size(368, 119);
            Controls.AddRange(new Control[] { m_icon, m_message, m_yesButton, m_noButton });
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ResumeLayout(false);
        }
    }
}
