/*
 * Forwards the View Log, Options and Save As clicks to the assigned ViewLogModel, passing this
 * control as owner for the last two; while Model is null, every click does nothing.
 */
using System;
using System.Windows.Forms;

namespace Zalmevik.DirectAuthorize.Agent.Config.UserControls
{
    public partial class CustomerSupportUserControl : UserControl
    {
        public CustomerSupportUserControl()
        {
            Model = null;
            InitializeComponent();
        }

        private void ViewLogClick(object sender, EventArgs e)
        {
            if (Model != null)
                Model.ViewLog();
        }

        private void m_logOptionsButton_Click(object sender, EventArgs e)
        {
            if (Model != null)
            {
                Model.ShowOptions(this);
            }

        }

        private void SaveAsLogButtonClick(object sender, EventArgs e)
        {
            if (Model != null)
                Model.SaveAsLog(this);
        }

        /// <summary>
        /// Set by the hosting code after construction.
        /// </summary>
        internal ViewLogModel Model { get; set; }
    }
}
