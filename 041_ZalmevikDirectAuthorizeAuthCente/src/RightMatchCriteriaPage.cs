using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.Garratia.Windows.PropertyPage;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// The match criteria of an application right; Properties (or a double click) opens the
    /// selected criterion.
    /// </summary>
    internal class RightMatchCriteriaPage : PropertyPage
    {
        private readonly ListView m_criteriaList;
        private readonly Button m_propertiesButton;

        public RightMatchCriteriaPage(RightModel model, IEnumerable<RightDefinitionCriteriaDisplayInfo> criteriaItems)
            : base("Match Criteria")
        {
            m_criteriaList = new ListView
            {
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false,
                HeaderStyle = ColumnHeaderStyle.Nonclickable,
                Dock = DockStyle.Fill
            };
            m_criteriaList.Columns.Add("Description", 180);
            m_criteriaList.Columns.Add("File type", 70);
            m_criteriaList.Columns.Add("File", 110);
            foreach (var item in criteriaItems)
            {
                m_criteriaList.Items.Add(new ListViewItem(new[]
                {
                    CriteriaModel.GetDescription(item.Description),
                    CriteriaModel.GetFileType(item.FileType),
                    item.ShowFile ? item.FileName : string.Empty
                }) { Tag = item });
            }
            m_criteriaList.ItemActivate += (s, e) => ShowProperties();
            m_criteriaList.SelectedIndexChanged += (s, e) => m_propertiesButton.Enabled = m_criteriaList.SelectedItems.Count > 0;

            m_propertiesButton = new Button { Text = "&Properties", Enabled = false, AutoSize = true, Anchor = AnchorStyles.Right };
            m_propertiesButton.Click += (s, e) => ShowProperties();

            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(m_propertiesButton);
            Controls.Add(m_criteriaList);
            Controls.Add(buttons);
        }

        private void ShowProperties()
        {
            if (m_criteriaList.SelectedItems.Count == 0)
                return;
            PropertiesDialog.ShowCriteriaProperties(this, (RightDefinitionCriteriaDisplayInfo)m_criteriaList.SelectedItems[0].Tag);
        }
    }
}
