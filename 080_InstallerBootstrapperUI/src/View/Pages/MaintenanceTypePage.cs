using System;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace InstallerBootstrapperUI.View.Pages
{
    /// <summary>
    ///     Page to indicate to the user what maintenance type they would like to perform.
    /// </summary>
    public partial class MaintenanceTypePage : BannerPanelUI
    {
        private bool m_enableChangeOption;

        public MaintenanceTypePage()
        {
            InitializeComponent();

            m_btnChange.Click += HandleChangeClick;
            m_btnRepair.Click += HandleRepairClick;
            m_btnRemove.Click += HandleRemoveClick;
            // Overrides the designer's without-change title, because the Change option starts
            // visible.
            m_title.Text = "MaintenanceTypeDlgTitle";

            // Starts true to match the Change button, which the designer leaves visible.
            m_enableChangeOption = true;
        }

        /// <summary>
        ///     Determines if the change button should be visible.
        /// </summary>
        public bool EnableChangeOption
        {
            get { return m_enableChangeOption; }
            set
            {
                // Writes a string key; if SetUiStrings already ran, this key shows untranslated
                // until it runs again.
                m_title.Text = value ? "MaintenanceTypeDlgTitle" : "MaintenanceTypeDlgTitleWithoutChange";
                m_btnChange.Visible = value;
                m_lbChangeDescription.Visible = value;
                m_enableChangeOption = value;
            }
        }

        /// <summary>
        ///     Contains the planned action specified by the user.
        /// </summary>
        public LaunchAction PlannedAction { get; private set; }

        /// <summary>
        ///     Handles the change button clicking.
        /// </summary>
        /// <param name="sender"><see cref="object" /> that sent the click event.</param>
        /// <param name="e">Event information</param>
        private void HandleChangeClick(object sender, EventArgs e)
        {
            // PlannedAction is set before NextPage fires so handlers read the chosen action. Until
            // a button is clicked it holds the default LaunchAction value. These buttons advance
            // the page without the Next button.
            PlannedAction = LaunchAction.Modify;
            OnNext();
        }

        /// <summary>
        ///     Handles the remove button clicking.
        /// </summary>
        /// <param name="sender"><see cref="object" /> that sent the click event.</param>
        /// <param name="e">Event information</param>
        private void HandleRemoveClick(object sender, EventArgs e)
        {
            PlannedAction = LaunchAction.Uninstall;
            OnNext();
        }

        /// <summary>
        ///     Handles the repair button clicking.
        /// </summary>
        /// <param name="sender"><see cref="object" /> that sent the click event.</param>
        /// <param name="e">Event information</param>
        private void HandleRepairClick(object sender, EventArgs e)
        {
            PlannedAction = LaunchAction.Repair;
            OnNext();
        }
    }
}
