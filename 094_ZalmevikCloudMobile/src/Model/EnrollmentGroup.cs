/*
 * Holds one enrollment group as a list-view row with name, container, SID, tooltip, icon and
 * visibility, each change going through ChangeProperty. Identity is the SID alone, so lists can
 * find or de-duplicate groups whatever their other fields hold.
 */
using System;
using Zalmevik.Cloud.Mobile.Properties;
using System.ComponentModel;

namespace Zalmevik.Cloud.Mobile.Model
{
    class EnrollmentGroup : ViewModel, IListViewWithToolTip, IListViewWithIcon
    {
        string m_groupName;
        string m_groupSid;
        string m_container;
        string m_toolTip;
        ListViewIcon m_icon;
        bool m_visible = true;

        [ListViewColumn(0)]
        public string GroupName
        {
            get { return m_groupName; }
            set { ChangeProperty(ref m_groupName, value, "GroupName"); }
        }

        [ListViewColumn(0)]
        public string Container
        {
            get { return m_container; }
            set { ChangeProperty(ref m_container, value, "Container"); }
        }

        public string GroupSid
        {
            get { return m_groupSid; }
            set { ChangeProperty(ref m_groupSid, value, "GroupSid"); }
        }

        public string ToolTip
        {
            get { return m_toolTip; }
            set { ChangeProperty(ref m_toolTip, value, "ToolTip"); }
        }

        public ListViewIcon Icon
        {
            get { return m_icon; }
            set { ChangeProperty(ref m_icon, value, "Icon"); }
        }

        public bool Visible
        {
            get { return m_visible;  }
            set { ChangeProperty(ref m_visible, value, "Visible"); }
        }

        public override bool Equals(object obj)
        {
            EnrollmentGroup enrGroup = obj as EnrollmentGroup;
            // SIDs compare ordinally ignoring case; two groups whose SIDs are both null count as
            // equal, which agrees with GetHashCode returning 0 for a null SID.
            return enrGroup != null && String.Equals(GroupSid, enrGroup.GroupSid, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Without a SID the hash is a constant; with one it is the ordinal, case-insensitive
            // string hash, so two SIDs that differ only in case compare equal and hash
            // the same.
            return GroupSid == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(GroupSid);
        }

        public override string ToString()
        {
            // A null or empty name shows the resource placeholder instead of a blank cell.
            return String.IsNullOrEmpty(GroupName) ? Resx.GetString(() => Resources.LISTVIEW_NO_VALUE) : GroupName;
        }

    }
}
