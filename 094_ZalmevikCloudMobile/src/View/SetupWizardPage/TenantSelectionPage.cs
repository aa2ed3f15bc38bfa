/*
 * Lets the user keep an existing proxy id from a list or take a new one, on a wizard page whose
 * model is cast to ITenantSelectionModel. InitializeFromModel and ModelPropertyChanged push the
 * model's visibility flag, id list and selection into the controls. OnNext writes the choice back
 * as SelectedId, with null standing for the new-id option.
 */
namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    using System;
    using System.Linq;
    using System.Windows.Forms;

    using Zalmevik.Garratia.Windows.Wizard;
    using Zalmevik.Cloud.Mobile.Properties;
    using System.Collections.Generic;

    public partial class TenantSelectionPage : PageBase
    {
        public TenantSelectionPage()
        {
            InitializeComponent();
        }

        public override bool IsValid
        {
            // The page is valid whenever the keep-existing option is checked, and otherwise the
            // selector must hold text.
            get { return m_oldProxyIdOption.Checked || !string.IsNullOrEmpty(m_proxyIdSelector.Text); }
        }

        private ITenantSelectionModel MyModel
        {
            get { return this.Model as ITenantSelectionModel; }
        }

        /// <summary>
        /// This is the same Model object cast to a second interface; it supplies the user name
        /// shown in the description label.
        /// </summary>
        private IZalmevikAccountModel AccountModel
        {
            get { return this.Model as IZalmevikAccountModel; }
        }

        public override void OnNext(object sender, Wizard.WizardEventArgs e)
        {
            base.OnNext(sender, e);
            if (MyModel == null) { return; }

            // With the existing option checked, the selector text becomes SelectedId, for example
            // the first listed id. Otherwise null is stored.
            MyModel.SelectedId = m_oldProxyIdOption.Checked ? m_proxyIdSelector.Text : null;
        }

        protected override void InitializeFromModel()
        {
            if (MyModel == null) { return; }

            Visible = MyModel.RequiredToShow;
            UpdateAvailableIds(MyModel.AvailableIds);
            m_oldProxyIdOption.Checked = MyModel.SelectedId != null;
        }

        protected override void ModelPropertyChanged(string propertyName)
        {
            if (MyModel == null) { return; }

            MyModel.HandlePropertyChanged(propertyName, m => m.RequiredToShow, v => Visible = v);
            MyModel.HandlePropertyChanged(propertyName, m => m.AvailableIds, UpdateAvailableIds);
            MyModel.HandlePropertyChanged(propertyName, m => m.SelectedId, v => { m_proxyIdSelector.Text = v; });
            AccountModel.HandlePropertyChanged(propertyName, m => m.UserName,
                v => { m_descLabel.Text = string.Format(Resx.GetString(() => Resources.WIZARD_TENANT_ID_DESCRIPTION), v); });
        }

        private void UpdateAvailableIds(IList<string> ids)
        {
            m_proxyIdSelector.Items.Clear();
            foreach (var id in ids ?? Enumerable.Empty<string>())
            {
                m_proxyIdSelector.Items.Add(id);
            }

            // The first id is preselected, and an empty or null list gives -1, which clears the
            // selection.
            m_proxyIdSelector.SelectedIndex = m_proxyIdSelector.Items.Count > 0 ? 0 : -1;
            // The selector and its label show only with two or more ids. With exactly one id, that
            // id is selected at index 0 but stays hidden, so it is used without a visible choice.
            m_proxyIdSelector.Visible = m_proxyIdLabel.Visible = ids != null && ids.Count > 1;
        }

        private void m_oldProxyIdOption_CheckedChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }

        private void m_proxyIdSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            StateChangedHandler(sender, e);
        }
    }
}
