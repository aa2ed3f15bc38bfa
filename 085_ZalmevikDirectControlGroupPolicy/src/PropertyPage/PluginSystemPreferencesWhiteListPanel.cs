/*
 * Shows a checklist of restricted items and moves their checked states to and from a policy
 * context by position. The constructor replaces the designer's items with the given names, all
 * checked. LoadData reads one boolean per item, ApplyData writes them back as a single array, and
 * each check change or bulk button raises OnChanged.
 */
using System;
using System.Windows.Forms;

namespace Zalmevik.DirectControl.GroupPolicy.UI.PropertyPage
{
    public partial class PluginSystemPreferencesWhiteListPanel : PluginEnablePanel
    {
        public PluginSystemPreferencesWhiteListPanel(string[] restrictedItems)
        {
            InitializeComponent();

            // initial the check list
            m_restrictedItems.Items.Clear();
            foreach (var item in restrictedItems)
            {
                m_restrictedItems.Items.Add(item, true);
            }
        }

        /// <summary>
        /// Item i is read from context value i + 1, and a missing value leaves the item checked.
        /// </summary>
        override internal void LoadData(Plugins.PolicyContext context)
        {
            for (int i = 0; i < m_restrictedItems.Items.Count; ++i )
            {
                var selected = context.GetValueAsBoolean(i + 1);
                if (selected != null)
                {
                    m_restrictedItems.SetItemChecked(i, (bool)selected);
                }
                else
                {
                    m_restrictedItems.SetItemChecked(i, true);
                }
            }
        }

        /// <summary>
        /// Builds one flag per item that is true only at checked indices, then boxes the flags into
        /// an object array for SetEnabled; with three items and only the second checked, it writes
        /// false, true, false.
        /// </summary>
        override internal void ApplyData(Plugins.PolicyContext context)
        {
            bool[] allowAll = new bool[m_restrictedItems.Items.Count];
            Array.Clear(allowAll, 0, allowAll.Length);
            foreach (int index in m_restrictedItems.CheckedIndices)
            {
                allowAll[index] = true;
            }

            // save the settings
            object[] allowAllObjects = new object[allowAll.Length];
            allowAll.CopyTo(allowAllObjects, 0);
            context.SetEnabled(allowAllObjects);
        }

        private void EnableAllItems(object sender, EventArgs e)
        {
            for (int i = 0; i < m_restrictedItems.Items.Count; ++i)
            {
                m_restrictedItems.SetItemChecked(i, true);
            }
            // Also sent after the loop, for when no item changed.
            OnChanged(sender, e);
        }

        private void EnableNoneItmes(object sender, EventArgs e)
        {
            for (int i = 0; i < m_restrictedItems.Items.Count; ++i)
            {
                m_restrictedItems.SetItemChecked(i, false);
            }
            OnChanged(sender, e);
        }

        /// <summary>
        /// ItemCheck fires before the check state is updated, so the list's checked state is still
        /// the old one at this point.
        /// </summary>
        private void SelectedItemChanged(object sender, EventArgs e)
        {
            OnChanged(sender, e);
        }
    }
}
