using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Auth.Center.Properties;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia.Windows.PropertyPage;
using System.Drawing;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// Dialog to display a tabbed list of property pages.
    /// </summary>
    public partial class PropertiesDialog : Form
    {
        /// <summary>
        /// Show the properties for a <see cref="RoleDefinitionRightDisplayInfo"/> item.
        /// </summary>
        /// <param name="parent">Parent window</param>
        /// <param name="item">Item.</param>
        /// <param name="criteriaItems">Collection of criteria.</param>
        internal static void ShowRightProperties(IWin32Window parent, RoleDefinitionRightDisplayInfo item, IEnumerable<RightDefinitionCriteriaDisplayInfo> criteriaItems)
        {
            var model = new RightModel();
            model.InitializeData(item, criteriaItems);

            // The tabs appear in list order. General is first and Run As is last, and the
            // match-criteria tab sits between them only when the model reports criteria.
            var propPages = new List<PropertyPage> { new RightGeneralPage(model) };
            if (model.HasCriteria) propPages.Add(new RightMatchCriteriaPage(model, criteriaItems));
            propPages.Add(new RightRunAsPage(model));

            Show(item.RightReference, parent, propPages);
        }

        /// <summary>
        /// Show the properties for a <see cref="RightDefinitionCriteriaDisplayInfo"/> item.
        /// </summary>
        /// <param name="parent">Parent window</param>
        /// <param name="item">Item.</param>
        internal static void ShowCriteriaProperties(IWin32Window parent, RightDefinitionCriteriaDisplayInfo item)
        {
            var model = new CriteriaModel();
            model.InitializeData(item);

            var propPages = new List<PropertyPage> { 
                new CriteriaGeneralPage(model), 
                new CriteriaDetailsPage(model) 
            };

            Show(Resources.DefinitionSettingsText, parent, propPages);
        }

        private static void Show(string title, IWin32Window parent, IEnumerable<PropertyPage> propertyPages)
        {
            // The using block disposes the dialog after ShowDialog returns, and with it the page
            // controls that were added as tab children.
            using (var dlg = new PropertiesDialog())
            {
                // If the parent is not a Control, or is null, the dialog keeps the start position
                // set in the designer.
                if (parent is Control)
                {
                    // if we are given a parent, center the dialog on it
                    dlg.StartPosition = FormStartPosition.Manual;

                    var parentControl = (Control)parent;
                    // we are called from the MMC snapin, the parent is a panel control
                    // for some unknown reason, if we center the dialog based on this panel
                    // control, the dialog cannot be displayed on the screen
                    // so in this case, let's use the top form to center.
                    parentControl = (parentControl.FindForm() ?? parentControl);
                    // The top-left corner of the parent form in screen coordinates becomes the
                    // dialog's top-left corner.
                    var location = parentControl.PointToScreen(Point.Empty);
                    // in some cases, when the location of parentControl is (-1, -1)
                    // the location after PointToScreen becomes (-9, -9)
                    location.X = location.X < 0 ? 0 : location.X;
                    location.Y = location.Y < 0 ? 0 : location.Y;

                    // This is the working area of the screen that contains the clamped point, used
                    // to keep the dialog inside it.
                    var workingRegion = System.Windows.Forms.Screen.GetWorkingArea(location);
                    // if the height or width exceed the max width / height of that screen
                    // let it start at (0, 0)
                    location.X = (location.X + dlg.Width) > workingRegion.Width ? workingRegion.Width - dlg.Width : location.X;
                    // For example, with a working width of 1920 and a dialog width of 500, X 1600
                    // becomes 1420 so the right edge stops at 1920. Heights are handled the same
                    // way.
                    location.Y = (location.Y + dlg.Height) > workingRegion.Height ? workingRegion.Height - dlg.Height : location.Y;

                    dlg.Location = location;
                }

                dlg.Text = title;
                dlg.AddPages(propertyPages);
                dlg.ShowDialog(parent);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertiesDialog"/> class.
        /// </summary>
        public PropertiesDialog()
        {
            InitializeComponent();
        }

        private void AddPages(IEnumerable<PropertyPage> pages)
        {
            // Clear removes the placeholder tab from the designer, so only the given pages are
            // shown. Layout is suspended while the tabs are added.
            m_pages.SuspendLayout();
            m_pages.TabPages.Clear();
            foreach (var page in pages)
            {
                var tabPage = new PropertiesTabPage(page);
                m_pages.TabPages.Add(tabPage);
            }
            m_pages.ResumeLayout();
        }

        /// <summary>
        /// Handles requests by the user for help.
        /// </summary>
        /// <param name="hevent">The event handler.</param>
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            // Only the selected tab's page handles help. The base handler is not called, so the
            // form's HelpRequested handlers do not run.
            var tabPage = m_pages.TabPages[m_pages.SelectedIndex] as PropertiesTabPage;
            if (tabPage != null)
            {
                tabPage.ShowHelp(hevent);
            }
        }

        /// <summary>
        /// This tab is titled with the page's Title and hosts the page docked to fill it.
        /// </summary>
        private class PropertiesTabPage : TabPage
        {
            private readonly PropertyPage m_page;

            public PropertiesTabPage(PropertyPage page)
                : base(page.Title)
            {
                m_page = page;
                SuspendLayout();
                Controls.Add(page);
                page.Dock = DockStyle.Fill;
                ResumeLayout(true);
            }

            public void ShowHelp(HelpEventArgs hevent)
            {
                if (m_page != null) m_page.ShowHelp(hevent);
            }
        }
    }
}
