using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Auth.Center
{
    /// <summary>
    /// Properties of a role definition: its general settings, its rights (each opens the right's
    /// property pages) and its custom attributes.
    /// </summary>
    internal class RolePropertiesDialog : Form
    {
        private readonly TabControl m_tabControl;
        private readonly TabPage m_generalPage;
        private readonly TabPage m_rightsPage;
        private readonly TabPage m_customAttrPage;
        private readonly TableLayoutPanel m_generalLayout;
        private readonly ListView m_rightList;
        private readonly ListView m_customAttrList;
        private Dictionary<RoleDefinitionRightDisplayInfo, List<RightDefinitionCriteriaDisplayInfo>> m_rights;

        public RolePropertiesDialog()
        {
            ClientSize = new Size(440, 470);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            HelpButton = true;

            m_tabControl = new TabControl { Dock = DockStyle.Fill };
            m_generalPage = new TabPage("General");
            m_rightsPage = new TabPage("Rights");
            m_customAttrPage = new TabPage("Custom Attributes");
            m_generalLayout = PropertyRows.CreateLayout(m_generalPage);

            m_rightList = CreateList(m_rightsPage, "Name", 180, "Type", 110, "Priority", 60);
            m_rightList.ItemActivate += (s, e) => ShowRightProperties();
            AddButton(m_rightsPage, "&Properties", ShowRightProperties);

            m_customAttrList = CreateList(m_customAttrPage, "Name", 150, "Value", 220);
            m_customAttrList.ItemActivate += (s, e) => ShowAttributeDetails();
            AddButton(m_customAttrPage, "&Details", ShowAttributeDetails);

            m_tabControl.TabPages.AddRange(new[] { m_generalPage, m_rightsPage, m_customAttrPage });
            var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(close);
            Controls.Add(m_tabControl);
            Controls.Add(buttons);
            AcceptButton = close;
            CancelButton = close;
        }

        private static ListView CreateList(TabPage page, params object[] columns)
        {
            var list = new ListView
            {
                View = View.Details,
                FullRowSelect = true,
                MultiSelect = false,
                HideSelection = false,
                HeaderStyle = ColumnHeaderStyle.Nonclickable,
                Dock = DockStyle.Fill
            };
            for (int n = 0; n < columns.Length; n += 2)
                list.Columns.Add((string)columns[n], (int)columns[n + 1]);
            page.Controls.Add(list);
            return list;
        }

        private static void AddButton(TabPage page, string text, System.Action click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => click();
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(button);
            page.Controls.Add(buttons);
        }

        public void InitializeData(RoleDefinitionDisplayInfo item, Dictionary<RoleDefinitionRightDisplayInfo, List<RightDefinitionCriteriaDisplayInfo>> rights)
        {
            Text = item.RoleReference;
            m_rights = rights;

            PropertyRows.Add(m_generalLayout, "Name:", item.RoleReference);
            PropertyRows.Add(m_generalLayout, "Zone:", item.ZoneDistinguishedName);
            PropertyRows.Add(m_generalLayout, "Description:", AuthorizationCenterDialog.GetNoneIfNullOrEmpty(item.Description));
            PropertyRows.Add(m_generalLayout, "Status:", AuthorizationCenterDialog.GetIsActiveString(item.IsActive));
            PropertyRows.Add(m_generalLayout, "Login:", AuthorizationCenterDialog.GetLogonTypeString(item.LoginType));
            PropertyRows.Add(m_generalLayout, "Audit level:", AuthorizationCenterDialog.GetAuditLevelString(item.AuditRequested, item.AuditRequired));
            PropertyRows.Add(m_generalLayout, "Rescue right:", AuthorizationCenterDialog.GetYesNo(item.RescueRight));
            PropertyRows.Add(m_generalLayout, "Available hours:", AuthorizationCenterDialog.GetAvailableHours(item.AvailableHours != null ? new TimeMap(item.AvailableHours) : null));
            PropertyRows.Add(m_generalLayout, "MFA required:", AuthorizationCenterDialog.GetYesNo(item.MfaRequired));

            foreach (var right in rights.Keys)
            {
                var model = new RightModel();
                model.InitializeData(right, rights[right]);
                m_rightList.Items.Add(new ListViewItem(new[] { right.RightReference, model.RightType, model.Priority }) { Tag = right });
            }

            if (item.CustomAttributes != null)
            {
                foreach (var attr in item.CustomAttributes)
                {
                    var info = new CustomAttributeDisplayInfo(attr.Name, attr.Value);
                    m_customAttrList.Items.Add(new ListViewItem(new[] { info.DisplayName, info.DisplayValue }) { Tag = info });
                }
            }
        }

        private void ShowRightProperties()
        {
            if (m_rightList.SelectedItems.Count == 0)
                return;
            var right = (RoleDefinitionRightDisplayInfo)m_rightList.SelectedItems[0].Tag;
            PropertiesDialog.ShowRightProperties(this, right, m_rights[right]);
        }

        private void ShowAttributeDetails()
        {
            if (m_customAttrList.SelectedItems.Count == 0)
                return;
            using (var dialog = new CustomAttributeDialog())
            {
                dialog.Initialize((CustomAttributeDisplayInfo)m_customAttrList.SelectedItems[0].Tag);
                dialog.ShowDialog(this);
            }
        }

        // handle context sensitive help
        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            if (m_tabControl.SelectedTab == m_generalPage)
            {
                HelpUtils.ShowHelp(this, @"DZ_WinAgent_T_RoleDef.html");
            }
            hevent.Handled = true;
        }
    }
}
