/*
 * Shows an AutoUpdateModel's update details through the binding source and enables or disables the
 * Update button as the model's update status changes. Callers attach their own Close and Update
 * click handlers, which run alongside the panel's own Update click handler.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace Zalmevik.Cloud.Mobile.ProxyClient
{
    public partial class UpdateInfoPanel : UserControl
    {
        private readonly AutoUpdateModel m_model;

        public UpdateInfoPanel(AutoUpdateModel model)
        {
            InitializeComponent();

            m_model = model;
            m_model.UpdateStatusChanged += UpdateStatusChanged;

            // The designer bindings read CurrentVersion, Version, Published and Size from the
            // model.
            m_bindingSource.DataSource = model;
        }

        public void SetCloseButtonClickEvent(EventHandler clickEvent)
        {
            m_closeButton.Click += clickEvent;
        }

        public void SetUpdateButtonClickEvent(EventHandler clickEvent)
        {
            m_updateButton.Click += clickEvent;
        }

        private void UpdateStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            // The status event may be raised off the UI thread, so the call is posted to the UI
            // thread.
            if (InvokeRequired)
            {
                this.BeginInvoke(new Action(() => UpdateStatusChanged(sender, e)));
                return;
            }

            // The status is read from the model rather than from e; any other status leaves the
            // button unchanged.
            switch (m_model.UpdateStatus)
            {
                    case AutoUpdateModel.Status.Downloading:
                            m_updateButton.Enabled = false;
                    break;
                    case AutoUpdateModel.Status.ReadyToApply:
                            m_updateButton.Enabled = true;
                    break;
                default:
                    break;
            }
        }

        private void m_updateButton_Click(object sender, EventArgs e)
        {
            // Only a later ReadyToApply status enables the button again.
            m_updateButton.Enabled = false;
        }
    }
}
