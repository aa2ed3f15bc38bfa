using System;
using System.Linq;
using System.Windows.Forms;

namespace Zalmevik.Garratia.Windows
{
    /// <summary>
    /// A user control that allows to select a Domain Controller
    /// of an Active Directory Domain or to type a Domain Controller name
    /// if it is not in the domain.
    /// </summary>
    public partial class DomainControllerSelector : UserControl
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public DomainControllerSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The current Active Directory Domain.
        /// </summary>
        public Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADDomain Domain
        {
            get
            {
                return m_domain;
            }
            set
            {
                Zalmevik.Garratia.DirectoryServices.ActiveDirectory.ADDomain newDomain = value;
                // Assigning the same domain again does nothing, so a typed or chosen name is kept.
                // Selecting index 0 afterwards changes the text and raises ValueChanged.
                if (m_domain != newDomain)
                {
                    m_comboBox.SuspendLayout();
                    try
                    {
                        m_comboBox.Items.Clear();
                        if (newDomain != null)
                        {
                            foreach (string dc in newDomain.DomainControllers)
                            {
                                m_comboBox.Items.Add(dc);
                            }
                        }
                    }
                    finally
                    {
                        m_comboBox.ResumeLayout();
                    }

                    m_domain = newDomain;
                    if (m_comboBox.Items.Count > 0)
                    {
                        // By default always select the first DC in the collection.
                        m_comboBox.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// The current value of the selected Domain Controller.
        /// </summary>
        public string DomainController
        {
            get
            {
                return m_comboBox.Text;
            }
            set
            {
                // With an empty list the assignment is ignored. Otherwise, a value not in the list
                // clears the selection instead of being typed in. Contains is case-sensitive,
                // unlike IsValid.
                if (m_comboBox.Items.Count > 0)
                {
                    if (m_comboBox.Items.Contains(value))
                        m_comboBox.Text = value;
                    else
                        m_comboBox.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Indicate if the current selected Domain controller's name is valid
        /// </summary>
        public bool IsValid
        {
            // This is a case-insensitive match against the listed controllers. With an empty list,
            // any typed name is invalid.
            get
            {
                bool bFound = false;
                foreach (object dc in m_comboBox.Items)
                {
                    bFound = ((string)dc).Equals(m_comboBox.Text, StringComparison.OrdinalIgnoreCase);
                    if (bFound)
                        break;
                }

                return bFound;
            }
        }

        /// <summary>
        /// Event to notify the domain controller name has changed.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// The control's Text mirrors the combo box. ValueChanged is raised with the combo box as
        /// sender, not this control.
        /// </summary>
        private void m_comboBox_TextChanged(object sender, EventArgs e)
        {
            this.Text = m_comboBox.Text;
            if (ValueChanged != null) ValueChanged(sender, e);
        }
    }
}
