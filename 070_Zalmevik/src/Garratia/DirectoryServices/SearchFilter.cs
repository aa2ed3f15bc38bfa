using System;
using System.Text;
using System.Globalization;
using System.Runtime.Serialization;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// Immutable LDAP filter text built by the static factories. Only the finished string is
    /// serialized, so a filter round-trips as the same text.
    /// </summary>
    [Serializable]

    public abstract class SearchFilter : ISerializable
    {
        #region SimpleSearchFilter

        /// <summary>
        /// A single comparison of the form "(attribute op value)". The value is inserted verbatim;
        /// escaping is done by the factories before it reaches this class.
        /// </summary>
        [Serializable]
        private class SimpleSearchFilter : SearchFilter
        {
            public enum Operation
            {
                Equals,
                BitwiseAnd,
                GreaterOrEqual,
                LessOrEqual,
            }

            private readonly string m_filter;

            public SimpleSearchFilter(AttributeType attribute, Operation op, string value)
            {
                string compareOp;
                switch (op)
                {
                    case Operation.Equals:
                        compareOp = "=";
                        break;
                    case Operation.BitwiseAnd:
                        // Extensible-match form: the attribute, then the matching-rule OID, then
                        // ":=". The value is a decimal mask.
                        compareOp = ":1.2.840.113556.1.4.803:=";
                        break;
                    case Operation.GreaterOrEqual:
                        compareOp = ">=";
                        break;
                    case Operation.LessOrEqual:
                        compareOp = "<=";
                        break;
                    default:
                        throw new NotImplementedException(Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
                }
                // Example: attribute cn, Equals and value "ab\2A" give "(cn=ab\2A)". The attribute
                // name itself is not escaped.
                m_filter = string.Format(CultureInfo.InvariantCulture, "({0}{1}{2})", attribute.AttributeName, compareOp, value);
            }

            #region Serialization Members

            /// <summary>
            /// Reads the key written by GetObjectData below; the filter text is not rebuilt.
            /// </summary>
            protected SimpleSearchFilter(SerializationInfo info, StreamingContext context)
            {
                m_filter = info.GetString("m_filter");
            }

            #endregion

            protected sealed override string Filter { get { return m_filter; } }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("m_filter", m_filter);
            }
        }
        #endregion

        #region CombinationFilter

        /// <summary>
        /// Joins child filters with &amp;, | or !.
        /// </summary>
        [Serializable]
        private class CombinationFilter : SearchFilter
        {
            #region Instantiation

            public enum Operation
            {
                And,
                Or,
                Not,
            }

            private readonly string m_filter;

            /// <summary>
            /// Null children are skipped. The operator and outer parentheses are added only when a
            /// later child arrives after text is already present, or when the operation is Not.
            /// Otherwise a lone child's text is used unchanged. Examples: And(a) gives "(cn=x)",
            /// And(a, b) gives "(&amp;(cn=x)(sn=y))", and Not(a) gives "(!(cn=x))".
            /// </summary>
            public CombinationFilter(Operation op, SearchFilter[] filters)
            {
                bool bAddParenthesis = false;
                StringBuilder filter = new StringBuilder();

                foreach (SearchFilter condition in filters)
                {
                    if (condition != null)
                    {
                        if (filter.Length > 0)
                            bAddParenthesis = true;
                        filter.Append(condition.Filter);
                    }
                }

                string opStr;
                switch (op)
                {
                    case Operation.And:
                        opStr = "&";
                        break;
                    case Operation.Or:
                        opStr = "|";
                        break;
                    case Operation.Not:
                        opStr = "!";
                        break;
                    default:
                        throw new NotImplementedException(Properties.Resources.ERROR_NOT_IMPLEMENTED_EXCEPTION);
                }

                // When there is no text at all (no children, or all null or empty), the filter is
                // the empty string, even for Not.
                if (filter.Length <= 0)
                    m_filter = string.Empty;
                else
                {
                    if (bAddParenthesis || op == Operation.Not)
                        m_filter = string.Format(CultureInfo.InvariantCulture, "({0}{1})", opStr, filter.ToString());
                    else
                        m_filter = filter.ToString();
                }
            }

            #endregion

            #region Serialization Members

            protected CombinationFilter(SerializationInfo info, StreamingContext context)
            {
                m_filter = info.GetString("m_filter");
            }

            #endregion

            protected sealed override string Filter { get { return m_filter; } }

            public override void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("m_filter", m_filter);
            }
        }
        #endregion

        /// <summary>
        /// Left unescaped so it acts as an LDAP wildcard. A literal asterisk inside a value becomes
        /// \2A.
        /// </summary>
        private const string WILDCARD = "*";

        /// <summary>
        /// Get the LDAP filter. <see cref="RFC2254 - The String Representation of LDAP Search Filters"/>
        /// </summary>
        protected abstract string Filter { get; }

        /// <summary>
        /// <see cref="ISerializable.GetObjectData"/>
        /// </summary>
        public abstract void GetObjectData(SerializationInfo info, StreamingContext context);

        /// <summary>
        /// FORMAT AS FOLLOWING
        /// 
        /// 	( characters are not escaped at all, except the backslash, null and foward slash characters escaped already. for example, '(' and ')' must escape )
        /// 		*			 \2A	1) asterisk
        ///     ' '  ==> \20 2) leading or traling spaces
        /// 		(			\28	2) left paranthesis
        /// 		)			\29	3) right paranthesis
        /// 		\			\5C	4) backslash
        /// 		NULL 		\00	5) NULL
        /// 		/			\2F	6) forward slash
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        private static string EncodeFilterValue(string val)
        {
            // Every space, asterisk, backslash, slash, parenthesis and NUL becomes a backslash
            // plus the two upper-case hex digits of its char code. All other characters are
            // copied. Example: "a (b)*" gives "a\20\28b\29\2A". Spaces are escaped at every
            // position, not only at the ends. Null input gives the empty string.
            StringBuilder filter = new StringBuilder();
            if (val != null)
            {
                foreach (char c in val)
                {
                    switch (c)
                    {
                        case ' ':
                            break;
                        case '*':
                            break;
                        case '\\':
                            break;
                        default:
                            if (c != '/' && c != '(' && c != ')' && c != '\0')
                            {
                                filter.Append(c);
                                continue;
                            }
                            break;
                    }
                    // The three explicit cases break out of the switch to reach this line.
                    // Ordinary characters take the continue in the default branch and skip it.
                    filter.AppendFormat("\\{0:X2}", (int)c);
                }
            }
            return filter.ToString();
        }

        #region Queries

        /// <summary>
        /// Build a search filter that searches for an object with a specified value.
        /// </summary>
        /// <param name="attribute">Attribute type name.</param>
        /// <param name="value">Value of the attribute.</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter EqualityMatch(AttributeType attribute, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return new SimpleSearchFilter(attribute, SimpleSearchFilter.Operation.Equals, EncodeFilterValue(value));
        }

        /// <summary>
        /// Build a search filter that searches for an object with a specified value.
        /// </summary>
        /// <param name="attribute">Attribute type name.</param>
        /// <param name="value">Value of the attribute.</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter EqualityMatch(AttributeType attribute, byte[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Every byte is written as an escape, even printable ones. Example: {0x01, 0xAB} gives
            // "\01\AB". An empty array gives "(attr=)".
            StringBuilder strValue = new StringBuilder();
            foreach (byte bt in value)
            {
                strValue.AppendFormat("\\{0:X2}", bt);
            }

            return new SimpleSearchFilter(attribute, SimpleSearchFilter.Operation.Equals, strValue.ToString());
        }

        /// <summary>
        /// Serach filter for objects whose attribute value is greater or equal the specified value.
        /// </summary>
        /// <param name="attribute">Attribute type name</param>
        /// <param name="value">GEQ comparision value</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter GreaterOrEqual(AttributeType attribute, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return new SimpleSearchFilter(attribute, SimpleSearchFilter.Operation.GreaterOrEqual, EncodeFilterValue(value));
        }

        /// <summary>
        /// Serach filter for objects whose attribute value is less or equal the specified value.
        /// </summary>
        /// <param name="attribute">Attribute type name.</param>
        /// <param name="value">LEQ comparision value.</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter LessOrEqual(AttributeType attribute, string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return new SimpleSearchFilter(attribute, SimpleSearchFilter.Operation.LessOrEqual, EncodeFilterValue(value));
        }

        /// <summary>
        /// Serach filter for objects whose attribute whose name starts with the string(s).
        /// </summary>
        /// <param name="attribute">Attribute type name</param>
        /// <param name="value">Strings to match</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter StartsWith(AttributeType attribute, params string[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            StringBuilder search = new StringBuilder();
            // Each value is followed by "*", so "ab" and "cd" give "(cn=ab*cd*)". A null item
            // encodes as empty, and an empty array gives "(cn=)".
            foreach (string v in value)
            {
                search.Append(EncodeFilterValue(v));
                search.Append(WILDCARD);
            }
            return new SimpleSearchFilter(attribute, SimpleSearchFilter.Operation.Equals, search.ToString());
        }

        /// <summary>
        /// Serach filter for objects whose attribute whose name ends with the string(s).
        /// </summary>
        /// <param name="attribute">Attribute type name</param>
        /// <param name="value">Strings to match, if more than one string valued are specified, 
        ///                     all specified string(s) must match.</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter EndsWith(AttributeType attribute, params string[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            StringBuilder search = new StringBuilder();
            // Each value is preceded by "*", so "ab" and "cd" give "(cn=*ab*cd)".
            foreach (string v in value)
            {
                search.Append(WILDCARD);
                search.Append(EncodeFilterValue(v));
            }
            return new SimpleSearchFilter(attribute, SimpleSearchFilter.Operation.Equals, search.ToString());
        }

        /// <summary>
        /// Search filter for objects whose attribute value contains the specified string(s).
        /// </summary>
        /// <param name="attribute">Attribute type name</param>
        /// <param name="value">Substrings to match</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter Contains(AttributeType attribute, params string[] value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // A leading "*" plus one after each value, so "ab" and "cd" give "(cn=*ab*cd*)". With
            // no values the result equals Present.
            StringBuilder search = new StringBuilder(WILDCARD);
            foreach (string v in value)
            {
                search.Append(EncodeFilterValue(v));
                search.Append(WILDCARD);
            }
            return new SimpleSearchFilter(attribute, SimpleSearchFilter.Operation.Equals, search.ToString());
        }

        /// <summary>
        /// Search whether the attribute value has all bits (1 of 0) set in the bit mask.
        /// 
        /// D. A. N. G. E. R.
        /// This filter is not compatible with AttributeType.Mask in which the mask determines what bits to REJECT.
        /// </summary>
        /// <param name="attribute">Attribute type name</param>
        /// <param name="bit">The expected mask</param>
        /// <returns></returns>
        public static SearchFilter BitwiseAnd(AttributeType attribute, uint bit)
        {
            // The mask is written in invariant decimal; for example, 5 gives "5".
            return new SimpleSearchFilter(attribute, SimpleSearchFilter.Operation.BitwiseAnd, bit.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Search filter for objects whose attribute exists.
        /// </summary>
        /// <param name="attribute">Attribute type name</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter Present(AttributeType attribute)
        {
            // "(attr=*)" matches any object that has a value for the attribute.
            return new SimpleSearchFilter(attribute, SimpleSearchFilter.Operation.Equals, WILDCARD);
        }

        /// <summary>
        /// Search filter for objects whose class is the specified classType.
        /// </summary>
        /// <param name="classType">Class searching for</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter IsClass(ClassType classType)
        {
            // Matches objectCategory against the class name through the escaped equality path. A
            // null classType throws when Name is read.
            return EqualityMatch(AttributeType.ObjectCategory, classType.Name);
        }
        #endregion

        /// <summary>
        /// Serach filter for objects that satisfy all conditions specified.
        /// </summary>
        /// <param name="conditions">The query conditions to use.</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter And(params SearchFilter[] conditions)
        {
            return new CombinationFilter(CombinationFilter.Operation.And, conditions);
        }

        /// <summary>
        /// Serach filter for objects that satisfy any one of the conditions specified.
        /// </summary>
        /// <param name="conditions">The query conditions to use.</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter Or(params SearchFilter[] conditions)
        {
            return new CombinationFilter(CombinationFilter.Operation.Or, conditions);
        }

        /// <summary>
        /// Serach filter for objects that satisfy none the condition specified.
        /// </summary>
        /// <param name="condition">The query condition to use.</param>
        /// <returns>The search filter.</returns>
        public static SearchFilter Not(SearchFilter condition)
        {
            // A null condition yields an empty filter, not "(!)".
            return new CombinationFilter(CombinationFilter.Operation.Not, new SearchFilter[] { condition });
        }

        /// <summary>
        /// <see cref="Object.ToString"/>
        /// </summary>
        public override string ToString()
        {
            // Can be empty when a combination had no non-empty children.
            return Filter;
        }
    }
}
