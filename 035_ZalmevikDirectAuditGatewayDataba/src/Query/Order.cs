namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Struct for describe the order
    /// Compare two objects of this struct with Keyword
    /// </summary>
    public struct Order
    {
        /// <summary>
        /// Keywords for comparing
        /// </summary>
        public class Kewords
        {
            /// <summary>
            /// Machine
            /// </summary>
            public const string Machine = "machine";
            /// <summary>
            /// Time
            /// </summary>
            public const string Time = "time";
            /// <summary>
            /// User
            /// </summary>
            public const string User = "user";
            /// <summary>
            /// AuditStore
            /// </summary>
            public const string AuditStore = "auditstore";
        }

        /// <summary>
        /// Only the keyword takes part in equality and hashing; column, property and direction are
        /// ignored.
        /// </summary>
        string m_keyword;
        System.Enum m_column;
        Property m_prop;

        bool m_isAscending;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="column"></param>
        /// <param name="prop"></param>
        public Order(string keyword, System.Enum column, Property prop)
            : this(keyword, column, prop, true)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="column"></param>
        /// <param name="prop"></param>
        /// <param name="isAscending"></param>
        public Order(string keyword, System.Enum column, Property prop, bool isAscending)
        {
            m_keyword = keyword;
            m_column = column;
            m_prop = prop;
            m_isAscending = isAscending;
        }

        /// <summary>
        /// Keyword
        /// </summary>
        public string Keyword
        {
            get { return m_keyword; }
            set { m_keyword = value; }
        }

        /// <summary>
        /// Database column
        /// </summary>
        public System.Enum Column
        {
            get { return m_column; }
            set { m_column = value; }
        }

        /// <summary>
        /// Property
        /// </summary>
        public Property Property
        {
            get { return m_prop; }
            set { m_prop = value; }
        }

        /// <summary>
        /// Order type
        /// </summary>
        public bool IsAscending
        {
            get { return m_isAscending; }
            set { m_isAscending = value; }
        }

        /// <summary>
        /// The Equals method for IEnumerable&lt;Order&gt;.Contains() to use when using Contains method
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Two orders with keywords "User" and "user" are equal even if their columns or
            // directions differ, so Contains finds either one.
            if (obj is Order)
                return string.Equals(((Order)obj).Keyword, this.Keyword, StringComparison.InvariantCultureIgnoreCase);
            
            // A boxed Order of another type, or null, is never equal.
            return false;
        }

        /// <summary>
        /// Return the Hash code of the keyword
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // The hash uses the same case-insensitive comparer as Equals, so equal keywords hash
            // alike; a null keyword hashes to 0.
            return this.Keyword == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(this.Keyword);
        }
    }
}
