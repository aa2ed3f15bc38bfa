/*
 * Hosts a settings page that binds a mobile configuration model to its controls through
 * m_bindingSource. The model is built from the supplied ProxySettings and a selection model over
 * the enrollment group list view. The constructor fills the CA combo box with a display-only
 * default entry followed by the CAs from Certificate.GetCAs, then selects that default. On load,
 * the page subscribes to the model's ShowNeedDelegationInfo event before starting the permissions
 * check; that event reveals a button that asks for confirmation and then delegates the
 * permissions. The list buttons and item activation forward to the model, and OnClosing fills a
 * blank interval box with "0" and cancels the check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.Garratia;
using Zalmevik.Cloud.Mobile.Model;
using Zalmevik.Cloud.Mobile.Properties;
using Zalmevik.Cloud.Core.ProxyLib;
using Resx = Zalmevik.Cloud.Mobile.Resx;
using Zalmevik.Garratia.Windows;

namespace Zalmevik.Cloud.Mobile
{
    /// <summary>
    /// Mobile config page
    /// </summary>
    partial class ConfigIos : ConfigPageBase
    {
        /// <summary>
        /// CA that appears as list of instances for binding with combo box
        /// Default item is display only
        /// </summary>
        private class CAInstance
        {
            public CAInstance()
            {
            }

            public CAInstance(string value)
            {
                // The same string serves as both the shown text and the bound value, so picking a
                // real CA binds that string; the default item, made with the empty constructor,
                // leaves Value null.
                DisplayName = Value = value;
            }
            public string DisplayName { get; set; }
            public string Value { get; set; }
        };

        /// <summary>
        /// model for this page
        /// </summary>
        readonly ConfigIosModel m_model;

        /// <summary>
        /// Create a mobilie configuration UI
        /// </summary>
        /// <param name="settings"></param>
        public ConfigIos(ProxySettings settings)
        {
            InitializeComponent();

            // load CA
            var cas = GetCAs();
            // Inserted at index 0 so it heads the list, and it carries only a display name.
            cas.Insert(0, new CAInstance { DisplayName = Resx.GetString(() => Resources.CA_DEFAULT) });
            m_ca.DataSource = new BindingList<CAInstance>(cas);

            var selectionModel = new ListViewSelectionModel<EnrollmentGroup>(m_joiningContainerListView, settings.EnrollmentGroups);
            m_model = new ConfigIosModel(settings, selectionModel);
            // Set after the combo box and list view are filled, so the designer bindings then read
            // properties of this model.
            m_bindingSource.DataSource = m_model;

            // combo box
            m_ca.SelectedIndex = 0;
            // Subscribed after index 0 is set, so the initial selection does not run this handler.
            m_ca.SelectedIndexChanged += CASelectedIndexChanged;

            m_joiningContainerListView.ItemActivate += JoiningContainerListViewItemActivate;
        }

        #region error message

        /// <summary>
        /// Click this button will grant enroll delegation 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DelegatePermissionsClick(object sender, EventArgs e)
        {
            try
            {
                if (Zalmevik.Garratia.Windows.MessageBox.ShowQuestion(Resources.CONFIRM_DELEGATE_PERMISSIONS_TO_CONTAINERS) == DialogResult.Yes)
                {
                    m_model.DelegateEnrollmentContainersPermissions();
                    // Hidden only when delegation returns without throwing; on failure the button
                    // stays visible for another attempt.
                    m_needDelegationButton.Visible = false;
                }
            }
            catch (Exception ex)
            {
                // The exception itself, not only its message, is formatted into the text that is
                // both logged and shown.
                var msg = string.Format(Resources.DELEGATION_FAILED, ex);
                Log.Error(msg);
                Zalmevik.Garratia.Windows.MessageBox.ShowError(msg);
            }
        }

        private void ShowNeedDelegationButton(object sender, EventArgs e)
        {
            m_needDelegationButton.SetText(Resources.DELEGATION_REQUIRED_ON_CONTAINERS);
            m_needDelegationButton.SetTooltip(Resources.CLICK_HERE_FOR_MORE_INFORMATION);
            m_needDelegationButton.SetIcon(Resources.Information);
            m_needDelegationButton.Click += DelegatePermissionsClick;
            m_needDelegationButton.Visible = true;
        }

        #endregion

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Subscribing before starting the check means a result raised by the check reaches
            // this page.
            m_model.ShowNeedDelegationInfo += ShowNeedDelegationButton;
            m_model.StartCheckEnrollmentContainersPermissions();
        }

        private void CASelectedIndexChanged(object sender, EventArgs e)
        {
            // A negative index means nothing is selected; resetting to 0 picks the default entry
            // again.
            if (m_ca.SelectedIndex < 0)
            {
                m_ca.SelectedIndex = 0;
            }
        }

        private List<CAInstance> GetCAs()
        {
            // Each CA string becomes one entry whose shown text and value are identical.
            return Certificate.GetCAs().Select(ca => new CAInstance(ca)).ToList();
        }

        private void JoiningMoveUpButtonClick(object sender, EventArgs e)
        {
            m_model.MoveUp();
        }

        private void JoiningMoveDownButtonClick(object sender, EventArgs e)
        {
            m_model.MoveDown();
        }

        private void JoiningAddButtonClick(object sender, EventArgs e)
        {
            m_model.AddEnrollmentGroup(this);
        }

        private void JoiningEditButtonClick(object sender, EventArgs e)
        {
            m_model.EditEnrollmentGroup(this);
        }

        private void JoiningContainerListViewItemActivate(object sender, EventArgs e)
        {
            m_model.EditEnrollmentGroup(this);
        }

        private void JoiningRemoveButtonClick(object sender, EventArgs e)
        {
            m_model.Remove();
        }

        private void NumericalFieldKeyPress(object sender, KeyPressEventArgs e)
        {
            // Characters accepted by Char.IsNumber and control characters such as backspace pass
            // through; any other key is swallowed by marking it handled.
            if ((!Char.IsNumber(e.KeyChar))
                && (!Char.IsControl(e.KeyChar)))
            {
                e.Handled = true;
            }
        }

        private void NumericalFieldLeave(object sender, System.EventArgs e)
        {
            // An empty or whitespace-only interval, e.g. "  ", becomes "0" on leaving the box, so
            // the bound PolicyUpdateInterval receives numeric text.
            if (string.IsNullOrEmpty(m_gpUpdateInterval.Text.Trim()))
            {
                m_gpUpdateInterval.Text = "0";
            }
        }

        public override bool OnClosing()
        {
            if (string.IsNullOrEmpty(m_gpUpdateInterval.Text.Trim()))
            {
                m_gpUpdateInterval.Text = "0";
            }

            // Stops the permissions check started in OnLoad; this method always returns true.
            m_model.CancelCheckEnrollmentContainersPermissions();
            return true;
        }
    }
}
