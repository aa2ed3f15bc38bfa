/*
 * Lets the user build one alert criterion. Each query data element becomes an editor keyed by its
 * display name, and those names fill a drop-down. The chosen name's editor and description are
 * shown in a two-row table panel, and choosing another name swaps the editor in row 0. The Load
 * handler can preselect a name and fill its editor from an initial criteria string. OK accepts
 * only when the shown editor validates, after which the caller reads the Criteria property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Zalmevik.DirectAudit.Common.Controls;
using Zalmevik.DirectAudit.Common.Logic;

namespace Zalmevik.DirectAudit.Common.Dialogs
{
    public partial class AddAlertCriteria : Form
    {
        /// <summary>
        /// One editor per distinct display name. The instances are kept across panel swaps, so
        /// values typed into an editor remain when the user switches away and back.
        /// </summary>
        private IDictionary<string, CriteriaBase> m_criteriaCtrls;
        /// <summary>
        /// Description text per display name, keyed the same as m_criteriaCtrls so both lookups in
        /// m_attrBox_SelectedIndexChanged find an entry.
        /// </summary>
        private IDictionary<string, string> m_criteriaDescription;
        private IEnumerable<QueryDataElement> m_alertQueryDataElements;
        private string m_initCriteria;

        /// <summary>
        /// Reads the editor in row 0 of the panel. SetCurrentControl always adds the criteria
        /// control before the description label, so the editor is Controls[0] once an attribute has
        /// been selected; with no attribute to select there is no editor, and reading throws
        /// InvalidOperationException.
        /// </summary>
        public string Criteria
        {
            get
            {
                CriteriaBase ctrl = m_criteriaTableLayoutPanel.Controls[0] as CriteriaBase;
                if (ctrl is AlertStringCriteria)
                {
                    return ((AlertStringCriteria)ctrl).Criteria;

                }
                else if (ctrl is AlertTimeCriteria)
                {
                    return ((AlertTimeCriteria)ctrl).Criteria;
                }
                throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Throws ArgumentNullException when alertQueryDataElements is null. initCriteria may be
        /// null or empty, which skips preselection on Load. The editors are built later, in the
        /// Load handler, not here.
        /// </summary>
        public AddAlertCriteria(string initCriteria, IEnumerable<QueryDataElement> alertQueryDataElements)
        {
            if (alertQueryDataElements == null)
            {
                throw new ArgumentNullException("alertQueryDataElements");
            }
            this.m_initCriteria = initCriteria;
            this.m_criteriaCtrls = new Dictionary<string, CriteriaBase>();
            this.m_criteriaDescription = new Dictionary<string, string>();
            this.m_alertQueryDataElements = alertQueryDataElements;
            InitializeComponent();
        }

        [SuppressMessage("Microsoft.Performance",
            "CA1800:DoNotCastUnnecessarily")]
        private void AddAlertCriteria_Load(object sender, EventArgs e)
        {
            foreach (QueryDataElement de in this.m_alertQueryDataElements)
            {
                string displayName = de.DisplayName;
                string description = de.Description;
                // Any later element with an already-seen display name is skipped, so the first
                // element's editor type and description are the ones kept.
                if (!this.m_criteriaCtrls.ContainsKey(displayName))
                {
                    CriteriaBase ctrl;
                    // The type name is compared case-insensitively with "System.DateTime", so
                    // "system.datetime" also gets the time editor. Any other type name, null
                    // included, gets the string editor with the element's Quoted flag.
                    if (string.Equals(de.Type, typeof(System.DateTime).FullName, StringComparison.OrdinalIgnoreCase))
                    {
                        ctrl = new AlertTimeCriteria(displayName, de.AllowedOperators);
                    }
                    else
                    {
                        ctrl = new AlertStringCriteria(displayName, de.AllowedOperators, de.Quoted);
                    }
                    ctrl.Dock = DockStyle.Fill;
                    this.m_criteriaCtrls.Add(displayName, ctrl);
                    this.m_criteriaDescription.Add(displayName, description);
                }
            }
            //Add Attributes
            foreach (string att in this.m_criteriaCtrls.Keys)
            {
                m_attrBox.Items.Add(att);
            }

            if (this.m_attrBox.Items.Count > 0)
            {
                // Setting the index raises SelectedIndexChanged, which places the editor in row 0;
                // the initial-criteria block below relies on that. With no elements nothing is
                // selected, and the panel holds only the description label.
                this.m_attrBox.SelectedIndex = 0;
            }
            //Initialize State using m_initCriteria
            if (!string.IsNullOrEmpty(this.m_initCriteria))
            {
                // The first space-delimited token must match an attribute name exactly, e.g. "User
                // = x" selects "User". The whole string then goes to that attribute's editor; with
                // no match the dialog stays on the first attribute with no preset values.
                string[] splits = this.m_initCriteria.Split(' ');
                int index = this.m_attrBox.FindStringExact(splits[0]);
                if (index < 0)
                {
                    return;
                }
                // If index is already the selected one, no event fires, but that editor is already
                // in row 0, so the cast below still finds it.
                this.m_attrBox.SelectedIndex = index;
                CriteriaBase ctrl = (CriteriaBase)(m_criteriaTableLayoutPanel.Controls[0]);
                if (ctrl is AlertStringCriteria)
                {
                    ((AlertStringCriteria)ctrl).Criteria = this.m_initCriteria;
                    return;
                }
                else if (ctrl is AlertTimeCriteria)
                {
                    ((AlertTimeCriteria)ctrl).Criteria = this.m_initCriteria;
                    return;
                }
                throw new InvalidOperationException();
            }
        }

        private void m_attrBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selected = this.m_attrBox.Text;
            // The list is a DropDownList, so Text is one of the keys added in the Load handler and
            // both indexers find it.
            CriteriaBase ctrl = this.m_criteriaCtrls[selected];
            this.m_decription.Text = this.m_criteriaDescription[selected];
            this.SetCurrentControl(ctrl);
        }

        private void SetCurrentControl(CriteriaBase ctrl)
        {
            // Clear removes both the editor and the description label. Re-adding the editor first
            // keeps it at Controls[0], where Criteria, the Load handler and m_btnOK_Click look for
            // it.
            this.m_criteriaTableLayoutPanel.Controls.Clear();
            ctrl.Dock = DockStyle.Fill;
            this.m_criteriaTableLayoutPanel.Controls.Add(ctrl, 0, 0);
            this.m_criteriaTableLayoutPanel.Controls.Add(this.m_decription, 0, 1);
            this.m_criteriaTableLayoutPanel.Refresh();
        }

        private void m_btnOK_Click(object sender, EventArgs e)
        {
            // If validation fails, or no attribute holds an editor, the dialog stays open. Enter
            // also comes here through AcceptButton.
            CriteriaBase ctrl = this.m_criteriaTableLayoutPanel.Controls[0] as CriteriaBase;
            if (ctrl != null && ctrl.ValidateCriteria())
            {
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
        }

        private void AddAlertCriteria_HelpRequested(object sender, HelpEventArgs hlpevent)
        {
        }
    }
}
