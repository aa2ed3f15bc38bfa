/*
 * Displays, read-only, the run-as user, group, group list and authentication of a right held in a
 * RightModel. Text and visibility of the labels come from designer bindings on m_bindingSource set
 * to never write back. The list box's items are not bound, so the page copies RunAsGroups into it
 * once at construction and again whenever the model reports that property changed. The same model
 * instance may be passed to the other right pages in the properties dialog.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Auth.Center.Properties;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.Garratia.Windows.PropertyPage;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// Represents a <see cref="PropertyPage"/> for running as in a role definition right.
    /// </summary>
    public partial class RightRunAsPage : PropertyPage
    {
        private readonly RightModel m_model;

        /// <summary>
        /// Initializes a new instance of the <see cref="RightRunAsPage"/> class.
        /// </summary>
        public RightRunAsPage()
            : this(new RightModel())
        {
        }

        internal RightRunAsPage(RightModel model)
        {
            InitializeComponent();
            m_model = model;
            // Subscribing before the data source is set means no model change after construction
            // is missed by the handler.
            m_model.PropertyChanged += ModelPropertyChanged;

            m_bindingSource.DataSource = model;

            // The handler only reacts to later changes, so the list must be filled once here.
            UpdateRunAsGroups();
        }

        private void UpdateRunAsGroups()
        {
            try
            {
                m_runAsGroups.BeginUpdate();
                m_runAsGroups.Items.Clear();
                // A null RunAsGroups leaves the list empty instead of throwing.
                if (m_model.RunAsGroups != null)
                {
                    foreach (var group in m_model.RunAsGroups)
                    {
                        m_runAsGroups.Items.Add(group);
                    }
                }
            }
            finally
            {
                // In finally so that painting resumes even if enumerating the groups throws.
                m_runAsGroups.EndUpdate();
            }
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property names are matched ignoring case; any other property name is ignored.
            if (string.Equals(e.PropertyName, nameof(m_model.ShowRunAsUser), System.StringComparison.OrdinalIgnoreCase))
            {
                m_runAsUserLabel.Visible = m_model.ShowRunAsUser;
                m_runAsUser.Visible = m_model.ShowRunAsUser;
            }
            else if (string.Equals(e.PropertyName, nameof(m_model.ShowRunAsGroup), System.StringComparison.OrdinalIgnoreCase))
            {
                m_runAsGroupLabel.Visible = m_model.ShowRunAsGroup;
                m_runAsGroup.Visible = m_model.ShowRunAsGroup;
            }
            else if (string.Equals(e.PropertyName, nameof(m_model.ShowRunAsGroups), System.StringComparison.OrdinalIgnoreCase))
            {
                m_runAsGroupsLabel.Visible = m_model.ShowRunAsGroups;
                m_runAsGroups.Visible = m_model.ShowRunAsGroups;
            }
            else if (string.Equals(e.PropertyName, nameof(m_model.RunAsGroups), System.StringComparison.OrdinalIgnoreCase))
            {
                UpdateRunAsGroups();
            }
        }

        /// <summary>
        /// Shows help specific to this tab.
        /// </summary>
        public override void ShowHelp(HelpEventArgs hevent)
        {
            HelpUtils.ShowHelp(this, "DZ_WinAgent_T_Rights_Properties_General.html");
            // Marking the request handled stops further help processing for this event.
            hevent.Handled = true;
        }
    }
}
