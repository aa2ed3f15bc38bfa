/*
 * Shows the update text bound from an AutoUpdateModel and switches the check and cancel buttons as
 * the model's status changes. The constructor subscribes to the model's status event and points
 * the binding source at the model, whose UpdateInfo fills the read-only text box. Callers attach
 * their own button actions through the Set methods.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    public partial class UpToDateInfoPanel : UserControl
    {
        readonly AutoUpdateModel m_model;

        public UpToDateInfoPanel(AutoUpdateModel model)
        {
            InitializeComponent();

            m_model = model;
            m_model.UpdateStatusChanged += UpdateStatusChanged;

            m_bindingSource.DataSource = model;
        }

        /// <summary>
        /// Adds a handler alongside the panel's own. For cancel and check, the handler attached in
        /// InitializeComponent was added first, so it runs before this one.
        /// </summary>
        public void SetCancelButtonClickEvent(EventHandler clickEvent)
        {
            m_cancelButton.Click += clickEvent;
        }

        public void SetCheckUpdateButtonClickEvent(EventHandler clickEvent)
        {
            m_checkUpdateButton.Click += clickEvent;
        }

        public void SetCloseButtonClickEvent(EventHandler clickEvent)
        {
            m_closeButton.Click += clickEvent;
        }

        private void UpdateStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            // Status events may arrive off the UI thread, so BeginInvoke reposts the call to the
            // control's thread without blocking the sender.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => UpdateStatusChanged(sender, e)));
                return;
            }

            // Statuses other than these two leave both buttons as they are.
            switch (m_model.UpdateStatus)
            {
                case AutoUpdateModel.Status.Checking:
                    {
                        m_checkUpdateButton.Enabled = false;
                        m_cancelButton.Visible = true;
                        break;
                    }

                case AutoUpdateModel.Status.NoUpdateAvailable:
                    {
                        m_cancelButton.Visible = false;
                        m_checkUpdateButton.Enabled = true;

                        break;
                    }
            }
        }

        private void m_checkUpdateButton_Click(object sender, EventArgs e)
        {
            m_checkUpdateButton.Enabled = false;
        }

        private void m_cancelButton_Click(object sender, EventArgs e)
        {
            m_cancelButton.Visible = false;
        }
    }
}
