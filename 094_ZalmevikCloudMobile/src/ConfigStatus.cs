using System;
using System.Drawing;
using System.Reflection;
using Zalmevik.Garratia.Core;
using Zalmevik.Garratia.Windows;
using Zalmevik.Cloud.Mobile.Model;
using Zalmevik.Cloud.Mobile.ProxyClient;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Top level configuration page for the Proxy UI.
    /// </summary>
    internal partial class ConfigStatus : ConfigPageBase
    {
        /// <summary>
        /// Data source for every binding on this page; set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly ConfigStatusModel m_model;

        /// <summary>
        /// Initializes a new instance of ConfigStatus.
        /// </summary>
        /// <param name="controller">The ProxyController to work with.</param>
        /// <param name="settings">The ProxySettings to initialize the view.</param>
        public ConfigStatus(ProxyController controller, ProxySettings settings)
        {
            InitializeComponent();
            m_model = new ConfigStatusModel(controller, settings);
            // Must follow InitializeComponent, which creates the bindings; they read the model
            // only once this is set.
            m_bindingSource.DataSource = m_model;
            m_proxyMayNotBeFoundWarning.Image = SystemIcons.Warning.ToBitmap();

            // Subscribed after the first refresh, so changes raised before this line reach the
            // page only through this initial state.
            RefreshUpdateDisplay();
            m_model.PropertyChanged += m_model_PropertyChanged;

            // The button starts hidden unless an error already exists, since no change event fires
            // for the initial value.
            m_proxyExceptionDetailButton.Visible = m_model.LastConnectionException != null;
        }

        /// <summary>
        /// Respond to property changes in order to trigger UI updates.
        /// </summary>
        /// <remarks>
        /// Called for all property changes, not just those specific to
        /// this page.
        /// </remarks>
        private void m_model_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "IsWorking":
                    RefreshUpdateDisplay();
                    break;
                case "LastConnectionException":
                    m_proxyExceptionDetailButton.Visible = m_model.LastConnectionException != null;
                    break;
                case "ProxyCanBeFound":
                    // A null ProxyCanBeFound means unknown and leaves the warning icon as it is;
                    // only a definite value shows or hides it.
                    if (m_model.ProxyCanBeFound != null)
                        m_proxyMayNotBeFoundWarning.Visible = (bool)!m_model.ProxyCanBeFound;
                    break;
            }
        }

        /// <summary>
        /// Update the update display to match the current status.
        /// </summary>
        public void RefreshUpdateDisplay()
        {
            // Marshals to the UI thread when called from another thread; BeginInvoke needs a
            // created handle.
            if (!InvokeRequired && m_updateDisplay != null)
                m_updateDisplay.SetVisible();
            else
                BeginInvoke((MethodInvoker) RefreshUpdateDisplay);
        }

        private void m_proxyExceptionDetailButton_Click(object sender, EventArgs e)
        {
            // Show error message
            Zalmevik.Garratia.Windows.MessageBox.ShowError(m_model.LastConnectionResult, m_model.LastConnectionException);
        }
    }
}
