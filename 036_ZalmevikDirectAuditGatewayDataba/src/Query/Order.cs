/*
 * Order is a mutable value type that pairs a sort keyword with a column enum, a Query.Property and
 * a direction. Two Orders count as equal when their keywords match ignoring case, whatever their
 * other fields hold.
 */
using System;
namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
	public struct Order
	{
		private string m_keyword;
		private Enum m_column;
		private Query.Property m_prop;
		private bool m_isAscending;

		/// <summary>
		/// Defaults to ascending order by chaining to the four-argument constructor.
		/// </summary>
		public Order(string keyword, Enum column, Query.Property prop) : this(keyword, column, prop, true)
		{

		}
		public Order(string keyword, Enum column, Query.Property prop, bool isAscending)
		{
			m_keyword = keyword;
			m_column = column;
			m_prop = prop;
			m_isAscending = isAscending;
		}

		public string Keyword
		{
			get
			{
				return m_keyword;
			}
			set
			{
				m_keyword = value;
			}
		}

		public Enum Column
		{
			get
			{
				return m_column;
			}
			set
			{
				m_column = value;
			}
		}

		public Query.Property Property
		{
			get
			{
				return m_prop;
			}
			set
			{
				m_prop = value;
			}
		}

		public bool IsAscending
		{
			get
			{
				return m_isAscending;
			}
			set
			{
				m_isAscending = value;
			}
		}

		public override bool Equals(object obj)
		{
			if (obj is Order)
			{
				return 0 == string.Compare(((Order)obj).Keyword, this.Keyword, StringComparison.InvariantCultureIgnoreCase);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// Lower-casing keeps the hash consistent with the case-insensitive Equals, so "Time"
			// and "time" hash alike; a null Keyword, as in default(Order), throws here.
			return this.Keyword.ToLowerInvariant().GetHashCode();
		}

		public class Kewords
		{
			public const string Machine = "machine";
			public const string Time = "time";
			public const string User = "user";
			public const string AuditStore = "auditstore";
		}
	}
}
