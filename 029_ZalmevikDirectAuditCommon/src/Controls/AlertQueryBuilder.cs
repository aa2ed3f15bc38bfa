/*
 * Lets the user build an alert query as text: pick a data source type, then compose an ordered
 * list of criteria, AND/OR words and parentheses. The type combo is filled from
 * AlertQuery.DataDictionary on Load, and choosing a type clears the criteria list. The Add and
 * Edit buttons open AddAlertCriteria with the selected type's data elements. Every insertion goes
 * through InsertCriteria, which places the new item after the current selection and selects it.
 * Query joins the items with spaces after a "return <name> where" prefix, and assigning Query
 * loads the type and criteria back into the controls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using Zalmevik.Garratia;
using Zalmevik.DirectAudit.Common.Dialogs;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.Common.Properties;

using CodeAnalysis = System.Diagnostics.CodeAnalysis;

namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// Alert query builder user control
    /// </summary>
    public partial class AlertQueryBuilder : UserControl
    {

        /// <summary>
        /// Constructor
        /// </summary>
        public AlertQueryBuilder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Query string
        /// </summary>
        public string Query
        {
            get
            {
                StringBuilder query = new StringBuilder();

                // The combo shows display names, so the prefix uses the matching internal name. If
                // nothing matches, that name is null and formats as empty text.
                query.Append(string.Format(CultureInfo.CurrentCulture, "{0} {1}", "return",
                    GetQueryDataSourceInternalName(m_typeList.SelectedItem as string)));

                // The "where" keyword is added only when there is at least one item. For example,
                // items "A", "AND", "B" give "return name where A AND B".
                if (m_criteriaList.Items.Count > 0)
                {
                    query.Append(string.Format(CultureInfo.CurrentCulture, " {0}", "where"));
                    foreach (ListViewItem criteria in m_criteriaList.Items)
                    {
                        query.Append(string.Format(CultureInfo.CurrentCulture, " {0}", criteria.Text));
                    }
                }

                return query.ToString();
            }
            set
            {

                string queryTypeName;
                List<string> criteriaList = AlertQuery.ExtractQueryCriteria(value, out queryTypeName);

                // Changing the selection raises m_typeList_SelectedIndexChanged, which clears the
                // criteria list. Items already in the list stay only when the same type was
                // already selected.
                m_typeList.SelectedItem = GetQueryDataSourceDisplayName(queryTypeName);
                foreach (string criteria in criteriaList)
                {
                    // Each insert selects the new item, so the next one lands after it and the
                    // extracted order is kept.
                    InsertCriteria(criteria);
                }
            }
        }

        private void DialogLoaded(object sender, EventArgs e)
        {
            Initialize();
        }
        
        [CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private void Initialize()
        {
            InitTypeList();
            // Selecting index 0 raises m_typeList_SelectedIndexChanged, which clears the list and
            // updates the buttons. The combo must have at least one data source for this index to
            // be valid.
            m_typeList.SelectedIndex = 0;
        }

        private void InitTypeList()
        {
            foreach (QueryDataSource queryDataSource in AlertQuery.DataDictionary.Values)
            {
                m_typeList.Items.Add(queryDataSource.DisplayName);
            }
        }

        private void m_typeList_SelectedIndexChanged(object sender, EventArgs e)
        {
            // remove previous criteria for new operator type.
            m_criteriaList.Items.Clear();
            UpdateButtons();
        }

        private void m_btnEditCriteria_Click(object sender, EventArgs e)
        {
            if (m_criteriaList.SelectedIndices.Count == 1)
            {
                // Edit replaces the item at this index in place, so its position in the expression
                // does not change.
                int targetIndex = m_criteriaList.SelectedIndices[0];
                string selectedCriteria = m_criteriaList.Items[targetIndex].Text;

                if (selectedCriteria != null)
                {
                    Log.Verbose("Selected criteria: {0}", selectedCriteria);
                }

                // The dialog opens with the existing criteria text and the data elements of the
                // selected type.
                AddAlertCriteria dlgEditCriteria = new AddAlertCriteria(selectedCriteria,
                    AlertQuery.DataDictionary[GetQueryDataSourceInternalName(m_typeList.SelectedItem as string)].DataElements);
                dlgEditCriteria.Text = Resources.EDIT_CRITERIA_TITLE;
                if (dlgEditCriteria.ShowDialog() == DialogResult.OK)
                {
                    string update = dlgEditCriteria.Criteria;
                    if (update != null)
                    {
                        Log.Verbose("Updated criteria: {0}", update);
                        m_criteriaList.Items[targetIndex] =
                            new ListViewItem { Text = update };
                    }
                }
            }
        }

        private void m_criteriaList_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            // Remove is enabled for any selected item. Edit is enabled only when the selection is
            // a real criterion, not "AND", "OR", "(" or ")". For example, selecting "OR" enables
            // Remove only.
            bool enableButtons = m_criteriaList.SelectedIndices.Count != 0;
            string criteria = null;
            if (enableButtons)
            {
                criteria = m_criteriaList.SelectedItems[0].Text;
            }

            bool isCriteria = !string.Equals(criteria, "AND",
                StringComparison.OrdinalIgnoreCase) && 
                !string.Equals(criteria, "OR", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(criteria, "(", StringComparison.OrdinalIgnoreCase) &&
                !string.Equals(criteria, ")", StringComparison.OrdinalIgnoreCase);

            m_btnRemoveCriteria.Enabled = enableButtons;
            m_btnEditCriteria.Enabled = enableButtons && isCriteria;
        }

        private void m_btnAddCriteria_Click(object sender, EventArgs e)
        {
            // A null first argument opens the dialog with no criteria to edit.
            AddAlertCriteria dlgAddCriteria = new AddAlertCriteria(null,
                AlertQuery.DataDictionary[GetQueryDataSourceInternalName(m_typeList.SelectedItem as string)].DataElements);
            if (dlgAddCriteria.ShowDialog() == DialogResult.OK)
            {
                if (dlgAddCriteria.Criteria != null)
                {
                    Log.Verbose("Criteria: {0}", dlgAddCriteria.Criteria);
                }
                InsertCriteria(dlgAddCriteria.Criteria);
            }
        }

        private void m_btnRemoveCriteria_Click(object sender, EventArgs e)
        {
            if (m_criteriaList.SelectedIndices.Count == 1)
            {
                m_criteriaList.Items.RemoveAt(m_criteriaList.SelectedIndices[0]);
                // After the removal nothing is selected, so this call disables both Remove and
                // Edit.
                UpdateButtons();
            }
        }

        private void m_btnLogicalAnd_Click(object sender, EventArgs e)
        {
            InsertCriteria("AND");
        }

        private void m_btnLogicalOr_Click(object sender, EventArgs e)
        {
            InsertCriteria("OR");
        }

        private void m_btnGroupOpen_Click(object sender, EventArgs e)
        {
            InsertCriteria("(");
        }

        private void m_btnGroupClose_Click(object sender, EventArgs e)
        {
            InsertCriteria(")");
        }
        /// <summary>
        /// Function to insert a new criteria at the current position of the selected one.
        /// If no selection, insert it at the head of list.
        /// </summary>
        /// <param name="criteria">new criteria string</param>
        private void InsertCriteria(string criteria)
        {
            if (string.IsNullOrEmpty(criteria))
            {
                throw new ArgumentException("criteria");
            }

            ListViewItem newItem = new ListViewItem { Text = criteria };
            // The item goes right after the selected one. For example, with item 2 selected it is
            // inserted at index 3; with no selection it goes to index 0.
            m_criteriaList.Items.Insert(m_criteriaList.SelectedIndices.Count == 0 ? 0 : m_criteriaList.SelectedIndices[0] + 1, newItem);
            // Selecting the new item lets a run of inserts keep their order, and it refreshes the
            // buttons through the list's selection-changed handler.
            newItem.Selected = true;
        }

        private static string GetQueryDataSourceInternalName(string displayName)
        {
            // The match ignores case and the first matching display name wins. Null is returned
            // when nothing matches, for example when no type is selected.
            foreach (QueryDataSource queryDataSource in AlertQuery.DataDictionary.Values)
            {
                if (string.Equals(queryDataSource.DisplayName, displayName, StringComparison.OrdinalIgnoreCase))
                {
                    return queryDataSource.Name;
                }
            }
            return null;
        }

        private static string GetQueryDataSourceDisplayName(string name)
        {
            // DataDictionary is keyed by internal name, so this is a direct lookup that reverses
            // GetQueryDataSourceInternalName.
            return AlertQuery.DataDictionary[name].DisplayName;
        }
    }
}
