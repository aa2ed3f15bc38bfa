/*
 * Parses one passwd-style line into a User and writes it back in the same seven-field colon
 * layout. Parsing is lenient: comment lines give null, missing trailing fields stay unset, and bad
 * numbers become -1.
 */
using System;

namespace Zalmevik.DirectControl.Util.Unix
{
	[Serializable]
	public class User : IComparable, ICloneable
	{
		const char ENTRY_ITEM_SEPARATOR = ':';
		const char GECOS_SEPARATOR = ',';
		string m_username;
		string m_password;
		long m_uid;
		long m_gid;
		string m_displayName;
		string m_office;
		string m_phone1;
		string m_phone2;
		string m_homeDir;
		string m_shell;

		public string Username
		{
			get {return m_username;}
			set {m_username = value;}
		}
		public string Password
		{
			get {return m_password;}
			set {m_password = value;}
		}
		public long UID
		{
			get {return m_uid;}
			set {m_uid = value;}
		}
		public long GID
		{
			get {return m_gid;}
			set {m_gid = value;}
		}
		public string HomeDirectory
		{
			get {return m_homeDir;}
			set {m_homeDir = value;}
		}
		public string Shell
		{
			get {return m_shell;}
			set {m_shell = value;}
		}
		/// <summary>
		/// Returns only the first GECOS item, not the whole comment field.
		/// </summary>
		public string Gecos
		{
			get {return this.m_displayName;}
		}

		/// <summary>
		/// Get raw data u:p:u:id:comment:n:s
		/// </summary>
		public string GetRawString()
		{
			return GetEntryString();
		}

		public override string ToString()
		{
			return Username;
		}

		private User()
		{}

		/// <summary>
		/// Field 1, the password, is skipped while parsing, so Password stays null until it is set.
		/// </summary>
		public static User CreateInstanceFromString(string entry)
		{
			Trace.Information("Parsing passwd entry: <{0}>", entry);
			entry = entry.Trim();
			if (entry.StartsWith("#"))
			{
				return null;
			}

			User user = new User();

			int istart = 0;				// start position of current item
			int numFields = 7;
			for (int i = 0; i < numFields; i++)
			{
				// IndexOf returns -1 when no separator is left, which is below istart, so the rest
				// of the line becomes the last field and the loop stops. For example, "bob:x:1001"
				// fills username and uid and leaves gid at 0.
				int iend = entry.IndexOf(ENTRY_ITEM_SEPARATOR, istart);
				// The last one may have missing fields.
				string data = (iend >= istart)?entry.Substring(istart, iend-istart):entry.Substring(istart);

				switch (i)
				{
				case 0:
					user.m_username = data;
					break;
				case 2:
					user.m_uid = GetNumber(data);
					break;
				case 3:
					user.m_gid = GetNumber(data);
					break;
				case 4:
					// The limit of four pieces keeps extra commas in the last piece: "Bob,Room
					// 4,555,556,x" gives phone2 "556,x".
					string[] vals = data.Split(new char[] { GECOS_SEPARATOR }, numFields -3);
					user.m_displayName = (vals.Length > 0)?vals[0]:null;
					user.m_office =      (vals.Length > 1)?vals[1]:null;
					user.m_phone1 =      (vals.Length > 2)?vals[2]:null;
					user.m_phone2 =      (vals.Length > 3)?vals[3]:null;
					break;
				case 5:
					user.m_homeDir = data;
					break;
				case 6:
					user.m_shell = data;
					break;
				}
				if (iend < istart)
				{
					break;
				}
				istart = iend + 1;
			}
			return user;
		}

		private static long GetNumber(string val)
		{			
			// -1 marks a missing, non-numeric or out-of-range id; the error is traced instead of
			// thrown.
			long result = -1;
			try
			{
				result = Int64.Parse(val);
			}
			catch (ArgumentNullException e)
			{
				Trace.Warning("Null numeric value", e);
			}
			catch (FormatException e)
			{
				Trace.Warning("Invalid numeric value: " + val, e);
			}
			catch (OverflowException e)
			{
				Trace.Warning("Overflow numeric value: " + val, e);
			}
			return result;
		}

		private string GetEntryString()
		{
			string[] items = new string[7];
			items[0] = this.m_username;
			items[1] = this.m_password;
			items[2] = this.m_uid.ToString();
			items[3] = this.m_gid.ToString();
			// Null GECOS parts and null fields are joined as empty strings, so a parsed user is
			// written back with an empty password field.
			items[4] = String.Join(GECOS_SEPARATOR.ToString(), 
				new string[] { m_displayName, m_office, m_phone1, m_phone2 });
			items[5] = this.m_homeDir;
			items[6] = this.m_shell;
			return String.Join(ENTRY_ITEM_SEPARATOR.ToString(), items);
		}

		public int CompareTo(object obj)
		{
			return ToString().CompareTo(obj.ToString());
		}

		public object Clone()
		{
			User user = new User();
			user.m_displayName = m_displayName;
			user.m_office = m_office;
			user.m_phone1 = m_phone1;
			user.m_phone2 = m_phone2;
			user.m_gid = m_gid;
			user.m_homeDir = m_homeDir;
			user.m_password = m_password;
			user.m_shell = m_shell;
			user.m_uid = m_uid;
			user.m_username = m_username;
			return user;
		}
	}
}
