using Zalmevik.Garratia.Windows.Wizard;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Zalmevik.Cloud.Mobile.View.SetupWizardPage
{
    public partial class MobileSettingPage : PageBase
    {
        public MobileSettingPage()
        {
            InitializeComponent();
        }

        private IMobileSettingModel MyModel => Model as IMobileSettingModel;

        /// <summary>
        /// Will be called when user clicks on next button
        /// </summary>
        public override void OnNext(object sender, Zalmevik.Garratia.Windows.Wizard.Wizard.WizardEventArgs e)
        {
            base.OnNext(sender, e);
            // Without a model of the expected type there is nothing to store.
            if (MyModel == null)
            {
                return;
            }

            // The checkbox state is copied to the model only on Next, so toggling it without
            // advancing leaves UserEnabled unchanged.
            MyModel.UserEnabled = checkBox1.Checked;
        }




        #region Controller code

        /// <summary>
        /// Will be called when Model changed through external calls (SetModel)
        /// </summary>
        protected override void InitializeFromModel()
        {
            if (MyModel == null)
            {
                return;
            }

            // The page is shown only when there is at least one container and the model asks for
            // it; a null or empty container list hides it even if RequiredToShow is true.
            Visible = MyModel.EnrollmentContainers != null
                && MyModel.EnrollmentContainers.Any()
                && MyModel.RequiredToShow;
            UI.SetValue(checkBox1, MyModel.UserEnabled);

            // Enroll groups
            this.UpdateEnrollmentGroupsFromModel(this.MyModel.EnrollmentContainers);
        }

        /// <summary>
        /// Update Enrollment group view from model
        /// </summary>
        private void UpdateEnrollmentGroupsFromModel(IEnumerable<string> enrollmentContainers)
        {
            // A null list is treated as empty, so the view is cleared rather than failing.
            enrollmentContainers = enrollmentContainers ?? Enumerable.Empty<string>();
            var items = enrollmentContainers.Select(container => new ListViewItem { Text = container });
            this.m_containerListView.Items.Clear();
            foreach (var item in items)
            {
                this.m_containerListView.Items.Add(item);
            }
        }

        /// <summary>
        /// Automatically called by model when property changed (external or internal)
        /// Needed only for event updating and can be ignored otherwise
        /// </summary>
        /// <param name="propertyName"></param>
        protected override void ModelPropertyChanged(string propertyName)
        {
            if (MyModel == null)
            {
                return;
            }


            // Recomputes the same three-part visibility rule as InitializeFromModel, so a change
            // to RequiredToShow alone can hide or show the page; keep both copies in step.
            MyModel.HandlePropertyChanged(propertyName, m => m.RequiredToShow, v => Visible = MyModel.EnrollmentContainers != null
                && MyModel.EnrollmentContainers.Any()
                && MyModel.RequiredToShow);
            MyModel.HandlePropertyChanged(propertyName, m => m.UserEnabled, v => checkBox1.Checked = v);
            // A changed container list rebuilds the rows but does not recompute visibility here.
            MyModel.HandlePropertyChanged(propertyName, m => m.EnrollmentContainers, this.UpdateEnrollmentGroupsFromModel);
        }
        #endregion
    }
}
