/*
 * Parses and rebuilds one group-file line of the form name:password:gid:members, keeping the name,
 * numeric id and member names; the password field is not stored and is written back empty.
 */
using System;
using System.Text;
using System.Collections;

namespace Zalmevik.DirectControl.Util.Unix
{
	[Serializable]
	public class Group : IComparable, ICloneable
	{
		//Entries separator ':'
		//Entry items separator ','
		const char ENTRIES_SEPARATOR = ':';
		const char ENTRY_ITEMS_SEPARATOR = ',';

		string m_groupName;
		long m_gid;
		ArrayList m_memberUserName;

		public string GroupName
		{
			get {return m_groupName;}
			set {m_groupName = value;}
		}
		public long GID
		{
			get {return m_gid;}
			set {m_gid = value;}
		}
		public ArrayList MemberUsers
		{
			get { return this.m_memberUserName; }
		}

		/// <summary>
		/// Get raw data name:password:gid:members
		/// </summary>
		public string GetRawString()
		{
			return GetEntryString();
		}

		public override string ToString()
		{
			return GroupName;
		}

		private Group() { }

		public Group(string entry)
		{
			m_memberUserName = new ArrayList();
			ParseEntryString(entry);
		}

		private void ParseEntryString(string entry)
		{
			// Exactly four colon fields are required: "wheel:x:10:root,admin" gives name wheel,
			// gid 10 and members root and admin. A non-numeric gid makes Int64.Parse throw.
			string[] items = entry.Split(ENTRIES_SEPARATOR);
			if (items.Length != 4)
				throw new ApplicationException(String.Format("Incorrect group entry: {0}", entry));
			m_groupName = items[0];
			m_gid = Int64.Parse(items[2]);
			// An empty member field leaves the list empty instead of adding one empty name.
			if (items [3].Length > 0)
				m_memberUserName.AddRange(items[3].Split(ENTRY_ITEMS_SEPARATOR));
		}

		private string GetEntryString()
		{
			string[] items = new string[4];
			items[0] = this.m_groupName;
			items[1] = String.Empty;
			items[2] = this.m_gid.ToString();
			StringBuilder sb = new StringBuilder();
			foreach(string s in m_memberUserName)
			{
				if (sb.Length > 0)
					sb.Append(ENTRY_ITEMS_SEPARATOR);
				sb.Append(s);
			}
			items[3] = sb.ToString();
			// The example above is written back as "wheel::10:root,admin".
			return String.Join(ENTRIES_SEPARATOR.ToString(), items);
		}

		public int CompareTo(object obj)
		{
			return ToString().CompareTo(obj.ToString());
		}

		public object Clone()
		{
			Group ug = new Group();
			ug.m_gid = this.m_gid;
			ug.m_groupName = this.m_groupName;
			// The member list is copied, so changing a clone's members does not affect the
			// original.
			ug.m_memberUserName = this.m_memberUserName == null? null: (ArrayList)m_memberUserName.Clone();
			return ug;
		}
	}
}
