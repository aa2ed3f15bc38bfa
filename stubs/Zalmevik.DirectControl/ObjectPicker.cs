// Stands in for the DirectControl object picker (Zalmevik.DirectControl.UI.ObjectPicker): a dialog
// that lists the hierarchical zones of the domain the Cims connection points at and returns the
// chosen ones as LDAP search results.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Drawing;
using System.Windows.Forms;
using Zalmevik.DirectControl.API;

namespace Zalmevik.DirectControl.UI
{
    public enum ObjectPickerType
    {
        HierarchicalZone
    }

    public enum BrowserScope
    {
        Domain,
        Global
    }

    public class ObjectPicker : Form
    {
        public enum RequiredPermissions
        {
            Read,
            Write
        }

        [Flags]
        public enum ObjectPickFlags
        {
            None = 0,
            AllowCloudZones = 0x1
        }

        // The zone versions a hierarchical zone container carries in its displayName.
        private const string ZoneFilter = "(&(objectClass=container)(|(displayName=$CimsZoneVersion6)(displayName=$CimsZoneVersion7)(displayName=$CimsZoneVersion9)))";

        private readonly Cims m_cims;
        private readonly ListView m_list = new ListView();
        private readonly List<SearchResult> m_selected = new List<SearchResult>();

        public ObjectPicker(Cims cims, ObjectPickerType type, RequiredPermissions permissions, ObjectPickFlags flags, bool multiSelect)
        {
            m_cims = cims;
            Text = "Select Zone";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(480, 320);
            MinimizeBox = false;
            ShowInTaskbar = false;

            m_list.SetBounds(8, 8, 464, 268);
            m_list.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_list.View = View.Details;
            m_list.FullRowSelect = true;
            m_list.MultiSelect = multiSelect;
            m_list.Columns.Add("Zone", 140);
            m_list.Columns.Add("Location", 300);
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
            ok.SetBounds(316, 286, 75, 23);
            cancel.SetBounds(397, 286, 75, 23);
            Controls.AddRange(new Control[] { m_list, ok, cancel });
            AcceptButton = ok;
            CancelButton = cancel;
            m_list.DoubleClick += (sender, e) => { DialogResult = DialogResult.OK; };
        }

        public string HelpDocument { get; set; }
        public string HelpKeyword { get; set; }
        public BrowserScope Scope { get; set; }

        /// <summary>
        /// The chosen zones; filled when the dialog closes with OK, so FormClosing handlers see them.
        /// </summary>
        public IList<SearchResult> SelectedObjects
        {
            get { return m_selected; }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            using (var rootDse = m_cims.GetEntry("RootDSE"))
            {
                string namingContext = (string)rootDse.Properties[Scope == BrowserScope.Global ? "rootDomainNamingContext" : "defaultNamingContext"].Value;
                using (var root = m_cims.GetEntry(namingContext))
                using (var searcher = new DirectorySearcher(root, ZoneFilter, new[] { "name", "distinguishedName" }, SearchScope.Subtree))
                using (var results = searcher.FindAll())
                {
                    foreach (SearchResult result in results)
                    {
                        var item = new ListViewItem(new[] { (string)result.Properties["name"][0], (string)result.Properties["distinguishedName"][0] });
                        item.Tag = result;
                        m_list.Items.Add(item);
                    }
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            m_selected.Clear();
            if (DialogResult == DialogResult.OK)
            {
                foreach (ListViewItem item in m_list.SelectedItems)
                {
                    m_selected.Add((SearchResult)item.Tag);
                }
            }
            base.OnFormClosing(e);
        }

        protected override void OnHelpRequested(HelpEventArgs hevent)
        {
            if (!string.IsNullOrEmpty(HelpDocument))
            {
                Help.ShowHelp(this, HelpDocument, HelpKeyword);
                hevent.Handled = true;
            }
            base.OnHelpRequested(hevent);
        }
    }
}
