/*
 * Holds one hosts-file style entry, an IP address and the host name after it, and sorts and prints
 * by host name.
 */
using System;
using System.Text.RegularExpressions;
using System.Net;

namespace Zalmevik.DirectControl.Util.Unix
{
	[Serializable]
	public class Computer : IComparable, ICloneable
	{
		protected string m_hostName;
		protected IPAddress m_ipAddress;
		public string HostName
		{
			get {return m_hostName;}
			set {m_hostName = value;}
		}
		public IPAddress IPAddress
		{
			get {return m_ipAddress;}
			set {m_ipAddress = value;}
		}
		public bool IsLoopBack
		{
			get
			{
				bool loopback = false;
				if (m_ipAddress != null)
				{
					// Only the first address byte is checked, so any 127.x.x.x address counts.
					if (m_ipAddress.GetAddressBytes()[0] == 127)
						loopback = true;
				}
				return loopback;
			}
		}
		private Computer() { }
		public Computer(string entry)
		{
			ParseEntryString(entry);
		}
		public override string ToString()
		{
			return this.HostName;
		}
		private void ParseEntryString(string entry)
		{
			string[] items = Regex.Split(entry, "\\s+");
			if (items.Length < 2)
				throw new ApplicationException(String.Format("Incorrect hosts entry: {0}", entry));
			m_ipAddress = IPAddress.Parse(items[0]);
			m_hostName = items[1];
		}
		public int CompareTo(object obj)
		{
			return ToString().CompareTo(obj.ToString());
		}
		public object Clone()
		{
			Computer comp = new Computer();
			comp.m_hostName = m_hostName;
			comp.m_ipAddress = m_ipAddress;
			return comp;
		}
	}
}
