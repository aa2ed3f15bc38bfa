/*
 * Holds one sort key: a keyword, the column enum and Property it refers to, and a direction flag.
 * The three-argument constructor fixes the direction to ascending. Equality and hashing look only
 * at the keyword and ignore case, so column, property and direction play no part in whether two
 * Order values match.
 */
using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    public struct Order
    {
        /// <summary>
        /// Lower-case keyword values an Order can carry; since Order equality ignores case, an
        /// Order built with "TIME" equals one built with Time.
        /// </summary>
        public class Kewords
        {
            public const string Machine = "machine";
            public const string Time = "time";
            public const string User = "user";
            public const string AuditStore = "auditstore";
        }

        string m_keyword;
        Enum m_column;
        Property m_prop;
        bool m_isAscending;

        public Order(string keyword, Enum column, Property prop)
            : this(keyword, column, prop, true)
        {            
        }

        public Order(string keyword, Enum column, Property prop, bool isAscending)
        {
            m_keyword = keyword;
            m_column = column;
            m_prop = prop;
            m_isAscending = isAscending;  
        }
     
        public string Keyword
        {
            get { return m_keyword;}
            set { m_keyword = value; }
        }

        public Enum Column
        {
            get { return m_column; }
            set { m_column = value; }
        }

        public Property Property
        {
            get { return m_prop; }
            set { m_prop = value; }
        }

        public bool IsAscending
        {
            get{ return m_isAscending; }
            set { m_isAscending = value; }
        }

        /// <summary>
        /// Only Keyword is compared: Order("time", colA, p, true) equals Order("TIME", colB, q,
        /// false). Any object that is not an Order yields false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Order)
            {
                return string.Equals(((Order)obj).Keyword, this.Keyword, StringComparison.InvariantCultureIgnoreCase);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Lower-casing keeps the hash in step with Equals for case variants; Keyword must be
            // non-null here because ToLower is called on it.
            return this.Keyword.ToLower().GetHashCode();
        }
    }
}
