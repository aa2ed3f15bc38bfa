/*
 * Turns a small alert query language into a SQL SELECT statement, or into a list of readable
 * criteria. A query reads "return <data source> [where <conditions>]". The data sources and their
 * elements come from an XML dictionary loaded on first use from the folder of the executing
 * assembly. The operators come from a fixed table of QueryOperator subclasses, and each one
 * renders a single SQL comparison. AlertQueryToSql splits the text on spaces, checks the leading
 * keyword and the data source, and passes the tokens after "where" to ProcessWhereClause, which
 * splits off parentheses, rejoins quoted phrases and reads element, operator and value tokens in
 * turn. ExtractQueryCriteria repeats the same token steps but emits "element operator value"
 * strings instead of SQL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;
using Zalmevik.Garratia;

#pragma warning disable 1591

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Query data source.
    /// </summary>
    [Serializable]
    public class QueryDataSource
    {
        /// <summary>
        /// Key under which DataDictionary stores this source; it is matched, ignoring case, against
        /// the second word of a query.
        /// </summary>
        public string Name { get; set; }
        public string DisplayName { get; set; }
        /// <summary>
        /// Text written after FROM in the generated SQL, so it must be a table or view name the
        /// database accepts as is.
        /// </summary>
        public string InternalName { get; set; }
        /// <summary>
        /// Elements the where clause may name; the query code looks each one up by its DisplayName.
        /// </summary>
        public QueryDataElement[] DataElements { get; set; }
    }

    /// <summary>
    /// Query data element.
    /// </summary>
    [Serializable]
    public class QueryDataElement
    {
        /// <summary>
        /// Word a query uses to name this element, matched ignoring case; ExtractQueryCriteria also
        /// writes it back out in its criteria strings.
        /// </summary>
        public string DisplayName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Column text placed on the left side of every comparison that FormatComparison builds for
        /// this element.
        /// </summary>
        public string InternalName { get; set; }
        /// <summary>
        /// Operator names this element accepts; each entry must be a key of ValidQueryOperators, or
        /// the lookups in ValidateOperator and PrepareSqlCondition throw KeyNotFoundException.
        /// </summary>
        public string[] AllowedOperators { get; set; }
        /// <summary>
        /// When true, comparison operators wrap the value in single quotes; when false,
        /// PrepareSqlCondition requires the value to be a number before it writes it without
        /// quotes.
        /// </summary>
        public bool Quoted { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// Query operator.
    /// </summary>
    [Serializable]
    public abstract class QueryOperator
    {
        /// <summary>
        /// Display name of the operator.
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Get operator SQL representation..
        /// </summary>
        /// <param name="dataElement">Data source element.</param>
        /// <param name="value">Operator value.</param>
        /// <returns>Operator SQL code.</returns>
        public abstract string FormatComparison(QueryDataElement dataElement, string value);
    }

    /// <summary>
    /// 'Is' query operator.
    /// </summary>
    [Serializable]
    public class IsQueryOperator : QueryOperator
    {
        /// <summary>
        /// DisplayName of the operator.
        /// </summary>
        public const string Name = "is";
        /// <summary>
        /// Returns the same text that ValidQueryOperators uses as its key, and that
        /// ValidateOperator and PrepareSqlCondition compare, ignoring case, against the operator
        /// word in the query.
        /// </summary>
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// For a quoted element with InternalName UserName and value bob, this gives
        /// UserName='bob'; for an unquoted element Port with value 22 it gives Port=22.
        /// </summary>
        public override string FormatComparison(QueryDataElement dataElement, string value)
        {
            return dataElement.Quoted
                ? string.Format("{0}='{1}'", dataElement.InternalName, value)
                : string.Format("{0}={1}", dataElement.InternalName, value);

        }
    }

    /// <summary>
    /// 'Is Not' query operator.
    /// </summary>
    [Serializable]
    public class IsNotQueryOperator : QueryOperator
    {
        public const string Name = "isnot";
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Same quoting rule as equality but with &lt;&gt;, so a quoted Host with value db1 gives
        /// Host&lt;&gt;'db1'.
        /// </summary>
        public override string FormatComparison(QueryDataElement dataElement, string value)
        {
            return dataElement.Quoted
                ? string.Format("{0}<>'{1}'", dataElement.InternalName, value)
                : string.Format("{0}<>{1}", dataElement.InternalName, value);
        }
    }

    /// <summary>
    /// 'Is Greater Than' query operator.
    /// </summary>
    [Serializable]
    public class IsGreaterThanQueryOperator : QueryOperator
    {
        public const string Name = "isgreaterthan";
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// A quoted element compares against the quoted text, so Start with 2020 gives
        /// Start&gt;'2020'; an unquoted one gives Start&gt;2020.
        /// </summary>
        public override string FormatComparison(QueryDataElement dataElement, string value)
        {
            return dataElement.Quoted
                ? string.Format("{0}>'{1}'", dataElement.InternalName, value)
                : string.Format("{0}>{1}", dataElement.InternalName, value);
        }
    }

    /// <summary>
    /// 'Is Less Than' query operator.
    /// </summary>
    [Serializable]
    public class IsLessThanQueryOperator : QueryOperator
    {
        public const string Name = "islessthan";
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Mirror of the greater-than operator using &lt;, with the same quoting choice taken from
        /// dataElement.Quoted.
        /// </summary>
        public override string FormatComparison(QueryDataElement dataElement, string value)
        {
            return dataElement.Quoted
                ? string.Format("{0}<'{1}'", dataElement.InternalName, value)
                : string.Format("{0}<{1}", dataElement.InternalName, value);
        }
    } 

    /// <summary>
    /// 'Contains' query operator.
    /// </summary>
    [Serializable]
    public class ContainsQueryOperator : QueryOperator
    {
        public const string Name = "contains";
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Wraps the value in % on both sides, so Name with value adm gives Name LIKE '%adm%';
        /// PrepareSqlCondition exempts this operator from its numeric check.
        /// </summary>
        public override string FormatComparison(QueryDataElement dataElement, string value)
        {
            // This operator is not for numerical elements, so they are always quoted
            return string.Format("{0} LIKE '%{1}%'", dataElement.InternalName, value);
        }
    }

    /// <summary>
    /// 'Starts With' query operator.
    /// </summary>
    [Serializable]
    public class StartsWithQueryOperator : QueryOperator
    {
        public const string Name = "startswith";
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Adds % only after the value, so Name with adm gives Name LIKE 'adm%'.
        /// </summary>
        public override string FormatComparison(QueryDataElement dataElement, string value)
        {
            // This operator is not for numerical elements, so they are always quoted
            return string.Format("{0} LIKE '{1}%'", dataElement.InternalName, value);
        }
    } 

    /// <summary>
    /// 'Ends With' query operator.
    /// </summary>
    [Serializable]
    public class EndsWithQueryOperator : QueryOperator
    {
        public const string Name = "endswith";
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Adds % only before the value, so Name with adm gives Name LIKE '%adm'.
        /// </summary>
        public override string FormatComparison(QueryDataElement dataElement, string value)
        {
            // This operator is not for numerical elements, so they are always quoted
            return string.Format("{0} LIKE '%{1}'", dataElement.InternalName, value);
        }
    }

    /// <summary>
    /// 'Is Null' query operator.
    /// </summary>
    [Serializable]
    public class IsNullQueryOperator : QueryOperator
    {
        public const string Name = "isnull";
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// The value is ignored; ProcessWhereClause calls this with null as soon as it reads the
        /// operator word, without waiting for a value token.
        /// </summary>
        public override string FormatComparison(QueryDataElement dataElement, string value)
        {
            return string.Format("{0} IS NULL", dataElement.InternalName);
        }
    }

    /// <summary>
    /// 'Has Value' query operator.
    /// </summary>
    [Serializable]
    public class HasValueQueryOperator : QueryOperator
    {
        public const string Name = "hasvalue";
        public override string DisplayName
        {
            get { return Name; }
        }

        /// <summary>
        /// Like the null test, it takes no value and renders InternalName IS NOT NULL.
        /// </summary>
        public override string FormatComparison(QueryDataElement dataElement, string value)
        {
            return string.Format("{0} IS NOT NULL", dataElement.InternalName);
        }
    }

    /// <summary>
    /// Static parser that holds the shared data dictionary and operator table and offers conversion
    /// to SQL, data source lookup and criteria extraction.
    /// </summary>
    public class AlertQuery
    {
        #region Constants
        // Location of Query Data dictionary
        private static readonly string ALERT_QUERY_DATA_DICTIONARY = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AlertQueryDataDictionary.xml");

        // Query data dictionary xml file root element
        private const string ALERT_QUERY_DATA_DICTIONARY_FILE_XML_ROOT_ELEMENT = "QueryDataSources";

        // Alert query tokens
        public const string QUERY_START_TOKEN = "return";
        /// <summary>
        /// The where, OR and AND words are matched ignoring case, while the parenthesis tokens are
        /// matched exactly and are also split off the words they touch.
        /// </summary>
        public const string QUERY_WHERE_TOKEN = "where";
        public const string QUERY_CONDITION_SEPARATOR_OR = "OR";
        public const string QUERY_CONDITION_SEPARATOR_AND = "AND";
        public const string QUERY_GROUP_OPEN_TOKEN = "(";
        public const string QUERY_GROUP_CLOSE_TOKEN = ")";
        #endregion

        #region Member variables
        // Data source for Alert query
        private static Dictionary<string, QueryDataSource> m_dataDictionary;

        // Operators for Alert query
        private static Dictionary<string, QueryOperator> m_validQueryOperators = null;
        #endregion

        #region Properties
        /// <summary>
        /// Alert data dictionary initialized from xml file specified by
        /// ALERT_QUERY_DATA_DICTIONARY.
        /// </summary>
        public static Dictionary<string, QueryDataSource> DataDictionary
        {
            // Loads the dictionary on first access and caches it in m_dataDictionary; later calls
            // return the cached object without reading the file again.
            get
            {
                if (m_dataDictionary == null)
                {
                    try
                    {
                        QueryDataSource[] dataSources;
                        // The file's root element must be QueryDataSources, and its children are
                        // read as a QueryDataSource array.
                        XmlSerializer serializer = new XmlSerializer(typeof(QueryDataSource[]), new XmlRootAttribute(ALERT_QUERY_DATA_DICTIONARY_FILE_XML_ROOT_ELEMENT));
                        using (System.IO.StreamReader reader = new System.IO.StreamReader(ALERT_QUERY_DATA_DICTIONARY))
                        {
                            dataSources = (QueryDataSource[])serializer.Deserialize(reader);
                        }

                        // Populate Name data dictionary for intelligent query search.
                        if (dataSources != null)
                        {
                            // Keys ignore case, so "return sessions" and "return Sessions" find
                            // the same source.
                            m_dataDictionary = new Dictionary<string, QueryDataSource>(StringComparer.OrdinalIgnoreCase);

                            foreach (QueryDataSource dataSource in dataSources)
                            {
                                // The indexer is used instead of Add, so a later source with the
                                // same Name replaces an earlier one rather than throwing.
                                m_dataDictionary[dataSource.Name] = dataSource;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Missing files, unreadable XML and every other load error leave
                        // m_dataDictionary null and surface as a DirectAuditException that keeps
                        // the cause as its inner exception.
                        throw new DirectAuditException("Failed to initialize Alert query data dictionary.", e);
                    }
                }

                // If deserialization yields null, this returns null and the next access tries the
                // load again.
                return m_dataDictionary;
            }
        }

        private static Dictionary<string, QueryOperator> ValidQueryOperators
        {
            get 
            {
                // Built once on first use and then shared by all calls.
                if (m_validQueryOperators == null)
                {
                    // Keys ignore case, and Add throws on a repeated key, so every operator Name
                    // constant must be distinct.
                    m_validQueryOperators = new Dictionary<string, QueryOperator>(StringComparer.OrdinalIgnoreCase);

                    m_validQueryOperators.Add(IsQueryOperator.Name, new IsQueryOperator());
                    m_validQueryOperators.Add(IsNotQueryOperator.Name, new IsNotQueryOperator());
                    m_validQueryOperators.Add(IsNullQueryOperator.Name, new IsNullQueryOperator());
                    m_validQueryOperators.Add(HasValueQueryOperator.Name, new HasValueQueryOperator());
                    m_validQueryOperators.Add(IsGreaterThanQueryOperator.Name, new IsGreaterThanQueryOperator());
                    m_validQueryOperators.Add(IsLessThanQueryOperator.Name, new IsLessThanQueryOperator());
                    m_validQueryOperators.Add(ContainsQueryOperator.Name, new ContainsQueryOperator());
                    m_validQueryOperators.Add(StartsWithQueryOperator.Name, new StartsWithQueryOperator());
                    m_validQueryOperators.Add(EndsWithQueryOperator.Name, new EndsWithQueryOperator());
                }

                return m_validQueryOperators; 
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Converts Alert syntax to SQL statement.
        /// </summary>
        /// <param name="query">Alert query code.</param>
        /// <returns>SQL statement.</returns>
        public static string AlertQueryToSql(string query)
        {
            // Null or empty input throws ArgumentException before any parsing.
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentException("query");
            }

            // Only the space character separates tokens, and runs of spaces leave no empty tokens,
            // so a quoted phrase rejoined later has single spaces between its words.
            string[] tokens = query.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            // At least the start keyword and a data source name are required.
            if (tokens.Length < 2)
            {
                throw new DirectAuditException(SafeFormat.Format("Invalid query. Basic query format is {0} <Data Source Name>", QUERY_START_TOKEN));
            }

            // Starting keyword.  first column
            if (!string.Equals(tokens[0], QUERY_START_TOKEN, StringComparison.OrdinalIgnoreCase))
            {
                throw new DirectAuditException(SafeFormat.Format("Query must start with literal {0}", QUERY_START_TOKEN));
            }
            
            // Data Source name (table name)
            ValidateQueryDataSource(tokens[1], DataDictionary.Keys);

            // Maps each element's DisplayName to the element, ignoring case, so where-clause
            // tokens can be matched to elements.
            var dsElements = new Dictionary<string, QueryDataElement>(StringComparer.OrdinalIgnoreCase);
            // The lookup cannot miss here because ValidateQueryDataSource has already accepted
            // tokens[1] and the dictionary keys ignore case.
            foreach (QueryDataElement element in DataDictionary[tokens[1]].DataElements)
            {
                dsElements[element.DisplayName] = element;
            }

            //Resulting query.
            string whereClause = string.Empty;

            // Pharse query one token at time
            for(int ii=2; ii<tokens.Length; ii++)
            {
                // Where clause
                if (string.Equals(tokens[ii], QUERY_WHERE_TOKEN, StringComparison.OrdinalIgnoreCase)) 
                {
                    int indexOfWhereClauseEnd = 0;
                    List <string> whereTokens = new List<string>();
                    // Every token after the where keyword is handed to the where parser.
                    for(int jj=ii+1; jj<tokens.Length; jj++)
                    {
                        whereTokens.Add(tokens[jj]);
                    }

                    whereClause = ProcessWhereClause(whereTokens.ToArray(), dsElements, out indexOfWhereClauseEnd);
                    // Moves ii forward by the token count the parser reports after its own
                    // splitting and joining, so the outer scan skips the tokens it has consumed.
                    ii += indexOfWhereClauseEnd;
                }
            }

            // Generate Sql
            if (string.IsNullOrEmpty(whereClause))
            {
                // With no where clause, or an empty result from it, every row of the source's
                // InternalName is selected; for example, "return Foo" gives SELECT * FROM FooTable
                // when Foo's InternalName is FooTable.
                return string.Format("SELECT * FROM {0}", DataDictionary[tokens[1]].InternalName);
            }
            else
            {
                return string.Format("SELECT * FROM {0} WHERE {1}", DataDictionary[tokens[1]].InternalName, whereClause);
            }
       }

        /// <summary>
        /// Runs the same checks as AlertQueryToSql on the first two words and returns the data
        /// source word without parsing any where clause.
        /// </summary>
        public static string GetAlertQueryDataSource(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                throw new ArgumentException("query");
            }

            string[] tokens = query.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            if (tokens.Length < 2)
            {
                throw new DirectAuditException(SafeFormat.Format("Invalid query. Basic query format is {0} <Data Source Name>", QUERY_START_TOKEN));
            }

            // Starting keyword.  first column
            if (!string.Equals(tokens[0], QUERY_START_TOKEN, StringComparison.OrdinalIgnoreCase))
            {
                throw new DirectAuditException(SafeFormat.Format("Query must start with literal {0}", QUERY_START_TOKEN));
            }

            // Data Source name (table name)
            ValidateQueryDataSource(tokens[1], DataDictionary.Keys);

            // Returns the name as the user typed it, with its case unchanged, not the Name stored
            // in the dictionary.
            return tokens[1];
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Determines if data source name is valid.
        /// </summary>
        /// <param name="dataSourceName">Data source name.</param>
        /// <param name="validQueryDataSources">Array of valid query data sources.</param>
        private static void ValidateQueryDataSource(string dataSourceName, IEnumerable<string> validQueryDataSources)
        {
            // Accepts the name if it equals any entry ignoring case; a null list or no match
            // throws DirectAuditException.
            if (string.IsNullOrEmpty(dataSourceName))
            {
                throw new ArgumentException("dataSourceName");
            }

            if (validQueryDataSources != null)
            {
                foreach (string validDataSourceName in validQueryDataSources)
                {
                    if (string.Equals(dataSourceName, validDataSourceName, StringComparison.OrdinalIgnoreCase))
                    {
                        return;
                    }
                }
            }

            throw new DirectAuditException(SafeFormat.Format("{0} is not a valid query data source.", dataSourceName));
        }

        /// <summary>
        /// Determines if operator is valid for a given data dictionary element.
        /// </summary>
        /// <param name="op">Operator.</param>
        /// <param name="dataElement">Data element.</param>
        private static void ValidateOperator(string op, QueryDataElement dataElement)
        {
            // Checks that the operator word belongs to the current element's AllowedOperators.
            if (string.IsNullOrEmpty(op))
            {
                throw new ArgumentException("op");
            }

            if (dataElement == null)
            {
                // Reached when an operator word appears before any element name in the where
                // clause.
                throw new ArgumentNullException("dataElement");
            }

            // Each allowed name is mapped to its operator and compared by DisplayName, so "IsNot"
            // matches an allowed entry "isnot".
            foreach (string validOperatorForDataElement in dataElement.AllowedOperators)
            {
                if (string.Equals(ValidQueryOperators[validOperatorForDataElement].DisplayName, op, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            throw new DirectAuditException(SafeFormat.Format("{0} operator cannot be used with data element {1}", op, dataElement.DisplayName));
        }

        /// <summary>
        /// Generates Sql code.
        /// </summary>
        /// <param name="dataElement">Data element.</param>
        /// <param name="op">Operator.</param>
        /// <param name="value">Value.</param>
        /// <returns>SQL code.</returns>
        private static string PrepareSqlCondition(QueryDataElement dataElement, string op, string value)
        {
            // Throws only when both element and operator are missing, for example a bare value at
            // the start of the where clause; callers must supply a non-null element whenever op is
            // set.
            if (dataElement == null && string.IsNullOrEmpty(op))
            {
                throw new DirectAuditException(SafeFormat.Format("Invalid token {0}", value));
            }

            // Searches the element's allowed operators instead of the whole table, so an operator
            // this element does not allow falls through to the error below.
            foreach (string validOperatorForDataElement in dataElement.AllowedOperators)
            {
                QueryOperator operatorInstance = ValidQueryOperators[validOperatorForDataElement];
                if (string.Equals(operatorInstance.DisplayName, op, StringComparison.OrdinalIgnoreCase))
                {
                    // The value is written without quotes only for an unquoted element used with a
                    // comparison operator; the three LIKE operators always quote their value.
                    bool writesUnquotedValue = !dataElement.Quoted
                        && !(operatorInstance is ContainsQueryOperator)
                        && !(operatorInstance is StartsWithQueryOperator)
                        && !(operatorInstance is EndsWithQueryOperator);

                    // For Port=22 the value 22 passes, but abc fails and throws; a null value, as
                    // used by the null tests, skips the check.
                    if (writesUnquotedValue && value != null && !IsNumericLiteral(value))
                    {
                        throw new DirectAuditException(SafeFormat.Format("{0} is not a valid value for data element {1}", value, dataElement.DisplayName));
                    }

                    // Doubles each single quote before formatting, so O'Neil becomes
                    // Name='O''Neil'.
                    return operatorInstance.FormatComparison(dataElement, value == null ? null : value.Replace("'", "''"));
                }
            }

            // Reached when op is null or is not among the element's allowed operators.
            throw new DirectAuditException(SafeFormat.Format("{0} is not a valid operator.", op));
        }

        /// <summary>
        /// Determines if value is a plain numeric literal.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <returns>True if value is a number.</returns>
        private static bool IsNumericLiteral(string value)
        {
            // Uses the invariant culture with sign, decimal point and exponent allowed, so -1.5e3
            // and 22 pass while 1,000, a value with surrounding spaces and a hex value fail.
            decimal number;
            return decimal.TryParse(value,
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent,
                CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// Processes sections of the query text that make up WHERE clause.
        /// </summary>
        /// <param name="tokens">Tokenized 'where' clause.</param>
        /// <param name="indexOfWhereClauseEnd">Recursive function helper index.</param>
        /// <returns>Processed where clause.</returns>
        private static string ProcessWhereClause(string[] tokens, Dictionary<string, QueryDataElement> dataSourceElements, out int indexOfWhereClauseEnd)
        {
            // Runs in three stages: split parentheses off words, rejoin quoted phrases, then walk
            // the tokens and build SQL. It throws if the parentheses are unbalanced or if no
            // condition was produced.
            bool atLeastOneCondition = false;
            List<string> fixedTokens = new List<string>();

            // Fix tokens dividing parenthesis from other words. Split tokens that start or end with parenthesis.
            // Prevent previous parenthesis token from being split.
            // Repeat until it no longer has any effect to break token lists like 'some)))', '(((some' and '(((some)))'
            bool parenthesisSplit = true;
            // Each pass removes one parenthesis from the start or end of each token, and the loop
            // repeats until a pass changes nothing.
            while (parenthesisSplit)
            {
                parenthesisSplit = false;
                for (int ii = 0; ii < tokens.Length; ii++)
                {
                    // A token is split at its leading parenthesis before its trailing one, so ((a)
                    // becomes (, (a) in the first pass, then (, (, a) in the second, and finally
                    // (, (, a, ).
                    if (tokens[ii].StartsWith(QUERY_GROUP_OPEN_TOKEN) && !string.Equals(tokens[ii], QUERY_GROUP_OPEN_TOKEN))
                    {
                        fixedTokens.Add(QUERY_GROUP_OPEN_TOKEN);
                        fixedTokens.Add(tokens[ii].Substring(1));
                        parenthesisSplit = true;
                    }
                    else if (tokens[ii].EndsWith(QUERY_GROUP_CLOSE_TOKEN) && !string.Equals(tokens[ii], QUERY_GROUP_CLOSE_TOKEN))
                    {
                        fixedTokens.Add(tokens[ii].Substring(0, tokens[ii].Length - 1));
                        fixedTokens.Add(QUERY_GROUP_CLOSE_TOKEN);
                        parenthesisSplit = true;
                    }
                    else
                    {
                        fixedTokens.Add(tokens[ii]);
                    }
                }
                tokens = fixedTokens.ToArray();
                fixedTokens.Clear();
            }

            // Find index of the where clause end.
            indexOfWhereClauseEnd = tokens.Length;

            // Combine quoted phrases into one element.
            //  for example: element=\"phrase that needs to be combined\"
            List<string> preProcessedTokens = new List<string>();
            // Joins a phrase split by spaces back into one token; for example "bob, smith, jr"
            // become "bob smith jr" with its quotes kept.
            string tokenBuilder = string.Empty;
            foreach (string s in tokens)
            {
                // An opening token starts with a quote but does not end with one or with an
                // escaped quote, so it opens a phrase.
                if (s.StartsWith("\"") && !s.EndsWith("\"") && !s.EndsWith("\\\""))
                {
                    tokenBuilder = tokenBuilder == string.Empty ? s : string.Join(" ", new string[] { tokenBuilder, s });
                }
                else if (s.EndsWith("\"") && !s.EndsWith("\\\"") && !s.StartsWith("\""))
                {
                    // A closing token ends with an unescaped quote and does not start with one; it
                    // completes the phrase and emits it.
                    tokenBuilder = tokenBuilder == string.Empty ? s : string.Join(" ", new string[] { tokenBuilder, s });
                    preProcessedTokens.Add(tokenBuilder);
                    tokenBuilder = string.Empty;
                }
                else
                {
                    // Tokens outside a phrase pass through unchanged; tokens inside one are
                    // appended to tokenBuilder.
                    if (tokenBuilder == string.Empty)
                    {
                        preProcessedTokens.Add(s);
                    }
                    else
                    {
                        tokenBuilder = tokenBuilder == string.Empty ? s : string.Join(" ", new string[] { tokenBuilder, s });
                    }
                }
            }
            // A phrase that is never closed stays in tokenBuilder and is not added to the output.
            tokens = preProcessedTokens.ToArray();


            // Build the "where" statement.
            StringBuilder whereClause = new StringBuilder();

            // contrl the paranthesis matching: for each opening paranthesis token we increase the qp by one,
            // for each closing paranthesis token we decrease the qp by one. If the qp is not zero at the
            // end of the expression, the expression has an invalid format. And we can throw exception
            int qp = 0;

            // dataElement and op hold the current element and operator. A value token uses both
            // but does not clear them, so "Name is a OR b" yields Name='a' OR Name='b'.
            QueryDataElement dataElement = null;
            string op = null;
            for (int ii = 0; ii < tokens.Length; ii++)
            {
                string s = tokens[ii];
                // Parentheses are copied straight into the SQL, and qp records how many are still
                // open.
                if (s == QUERY_GROUP_OPEN_TOKEN)
                {
                    whereClause.Append(QUERY_GROUP_OPEN_TOKEN);
                    qp += 1;
                    continue;
                }

                if (s == QUERY_GROUP_CLOSE_TOKEN)
                {
                    whereClause.Append(QUERY_GROUP_CLOSE_TOKEN);
                    qp -= 1;
                    continue;
                }

                // generate condition from user input
                if (s.StartsWith("\"") && s.EndsWith("\""))
                {
                    // The quotes are stripped and the phrase inside becomes the value, so a phrase
                    // can hold spaces or words that would otherwise be read as keywords.
                    whereClause.Append(PrepareSqlCondition(dataElement, op, s.Substring(1, s.Length - 2)));
                    atLeastOneCondition = true;
                    continue;
                }

                // Operator words are checked before element names and before AND and OR, so a
                // token that could be either is treated as an operator.
                if (ValidQueryOperators.ContainsKey(s.ToLower()))
                {
                    ValidateOperator(s, dataElement);

                    // The null and has-value operators take no value, so their condition is
                    // emitted at once and the state is cleared.
                    if (string.Equals(s, IsNullQueryOperator.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        whereClause.Append(PrepareSqlCondition(dataElement, IsNullQueryOperator.Name, null));
                        dataElement = null;
                        op = null;
                        atLeastOneCondition = true;
                    }
                    else if (string.Equals(s, HasValueQueryOperator.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        whereClause.Append(PrepareSqlCondition(dataElement, HasValueQueryOperator.Name, null));
                        dataElement = null;
                        op = null;
                        atLeastOneCondition = true;
                    }
                    else
                    {
                        // Other operators are stored until the next value token arrives.
                        op = s;
                    }

                    continue;
                }

                // An element name switches the current element; the operator stays until a new
                // operator word replaces it.
                if (dataSourceElements.ContainsKey(s))
                {
                    dataElement = dataSourceElements[s];
                    continue;
                }
                
                
                if (string.Equals(s, QUERY_CONDITION_SEPARATOR_OR, StringComparison.OrdinalIgnoreCase))
                {
                    // Separators are written in upper case with spaces around them, whatever case
                    // the user typed.
                    whereClause.Append(string.Format(" {0} ", QUERY_CONDITION_SEPARATOR_OR));
                    continue;
                }

                if (string.Equals(s, QUERY_CONDITION_SEPARATOR_AND, StringComparison.OrdinalIgnoreCase))
                {
                    whereClause.Append(string.Format(" {0} ", QUERY_CONDITION_SEPARATOR_AND));
                    continue;
                }

                // Any other word is taken as an unquoted value for the current element and
                // operator.
                whereClause.Append(PrepareSqlCondition(dataElement, op, s));
                atLeastOneCondition = true;
            }


            // Only the balance at the end is compared with zero.
            if (qp != 0)
            {
                throw new DirectAuditException(SafeFormat.Format("Number of opening parenthesis do not match the number of closing parenthesis."));
            }

            // A clause made only of parentheses, separators, element names or operators that need
            // a value is rejected.
            if (!atLeastOneCondition)
            {
                throw new DirectAuditException(SafeFormat.Format("Condition clause cannot be empty."));
            }
            // Reports the length of the processed token list to the caller.
            indexOfWhereClauseEnd = tokens.Length;
            return whereClause.ToString();
        }

        /// <summary>
        /// Returns the readable criteria of a query and, through dataSource, the canonical Name of
        /// its data source. A missing start keyword or an unknown source gives an empty list and a
        /// null dataSource instead of an exception.
        /// </summary>
        public static List<string> ExtractQueryCriteria(string query, out string dataSource)
        {
            dataSource = null;
            List<string> queryCriteria = new List<string>();

            if (!string.IsNullOrEmpty(query))
            {
                string[] tokens = query.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if (tokens.Length >= 2 && string.Equals(tokens[0], QUERY_START_TOKEN, StringComparison.OrdinalIgnoreCase))
                {
                    Dictionary<string, QueryDataElement> dsElements = new Dictionary<string, QueryDataElement>(StringComparer.OrdinalIgnoreCase);
                    // data source
                    QueryDataSource ds = null;
                    // The lookup ignores case; when it fails, nothing is parsed.
                    if (DataDictionary.TryGetValue(tokens[1], out ds))
                    {
                        // Returns the dictionary's stored Name rather than the word the user
                        // typed.
                        dataSource = ds.Name;

                        foreach (QueryDataElement element in ds.DataElements)
                        {
                            dsElements[element.DisplayName] = element;
                        }

                        // Pharse query one token at time
                        for(int ii=2; ii<tokens.Length; ii++)
                        {
                            // Where clause
                            if (string.Equals(tokens[ii], QUERY_WHERE_TOKEN, StringComparison.OrdinalIgnoreCase)) 
                            {
                                int indexOfWhereClauseEnd = 0;
                                List<string> whereTokens = new List<string>();
                                for(int jj=ii+1; jj<tokens.Length; jj++)
                                {
                                    whereTokens.Add(tokens[jj]);
                                }

                                // The criteria from the where clause are added in order; the index
                                // step works as it does in AlertQueryToSql.
                                queryCriteria.AddRange(ExtractQueryCriteria(whereTokens.ToArray(), dsElements, out indexOfWhereClauseEnd));
                                ii += indexOfWhereClauseEnd;
                            }
                        }
                    }
                }
            }

            return queryCriteria;
        }

        /// <summary>
        /// Extracts query criteria from 'where' clause.
        /// </summary>
        /// <param name="tokens">Tokenized 'where' clause.</param>
        /// <param name="indexOfWhereClauseEnd">Recursive function helper index.</param>
        /// <returns>Query criteria extracted from 'where' clause.</returns>
        private static IEnumerable<string> ExtractQueryCriteria(string[] tokens, Dictionary<string, QueryDataElement> dataSourceElements, out int indexOfWhereClauseEnd)
        {
            // Returns a flat list of criteria, parentheses and separators in query order. Unlike
            // ProcessWhereClause, it does not check parenthesis balance or require any condition.
            List<string> queryCriteria = new List<string>();

            List<string> fixedTokens = new List<string>();

            // Fix tokens dividing parenthesis from other words. Split tokens that start end with parenthesis.
            // Prevent previous parenthesis token from being split.
            // Repeat until it no longer has any effect to break token lists like 'some)))', '(((some' and '(((some)))'
            bool parenthesisSplit = true;
            // Same parenthesis splitting as in ProcessWhereClause, repeated until no token
            // changes.
            while (parenthesisSplit)
            {
                parenthesisSplit = false;
                for (int ii = 0; ii < tokens.Length; ii++)
                {
                    if (tokens[ii].StartsWith(QUERY_GROUP_OPEN_TOKEN) && !string.Equals(tokens[ii], QUERY_GROUP_OPEN_TOKEN))
                    {
                        fixedTokens.Add(QUERY_GROUP_OPEN_TOKEN);
                        fixedTokens.Add(tokens[ii].Substring(1));
                        parenthesisSplit = true;
                    }
                    else if (tokens[ii].EndsWith(QUERY_GROUP_CLOSE_TOKEN) && !string.Equals(tokens[ii], QUERY_GROUP_CLOSE_TOKEN))
                    {
                        fixedTokens.Add(tokens[ii].Substring(0, tokens[ii].Length - 1));
                        fixedTokens.Add(QUERY_GROUP_CLOSE_TOKEN);
                        parenthesisSplit = true;
                    }
                    else
                    {
                        fixedTokens.Add(tokens[ii]);
                    }
                }
                tokens = fixedTokens.ToArray();
                fixedTokens.Clear();
            }

            // Combine quoted phrases into one element.
            //  for example: element=\"phrase that needs to be combined\"
            List<string> preProcessedTokens = new List<string>();
            string tokenBuilder = string.Empty;
            // Same phrase rejoining as in ProcessWhereClause; an unclosed phrase is dropped here
            // as well.
            foreach (string s in tokens)
            {
                if (s.StartsWith("\"") && !s.EndsWith("\"") && !s.EndsWith("\\\""))
                {
                    tokenBuilder = tokenBuilder == string.Empty ? s : string.Join(" ", new string[] { tokenBuilder, s });
                }
                else if (s.EndsWith("\"") && !s.EndsWith("\\\"") && !s.StartsWith("\""))
                {
                    tokenBuilder = tokenBuilder == string.Empty ? s : string.Join(" ", new string[] { tokenBuilder, s });
                    preProcessedTokens.Add(tokenBuilder);
                    tokenBuilder = string.Empty;
                }
                else
                {
                    if (tokenBuilder == string.Empty)
                    {
                        preProcessedTokens.Add(s);
                    }
                    else
                    {
                        tokenBuilder = tokenBuilder == string.Empty ? s : string.Join(" ", new string[] { tokenBuilder, s });
                    }
                }
            }
            tokens = preProcessedTokens.ToArray();


            // Same element and operator state as in ProcessWhereClause, and neither is cleared
            // after a value.
            QueryDataElement dataElement = null;
            string op = null;
            for (int ii = 0; ii < tokens.Length; ii++)
            {
                string s = tokens[ii];
                
                if (s ==QUERY_GROUP_OPEN_TOKEN)
                {
                    queryCriteria.Add(QUERY_GROUP_OPEN_TOKEN);
                    continue;
                }

                if (s == QUERY_GROUP_CLOSE_TOKEN)
                {
                    queryCriteria.Add(QUERY_GROUP_CLOSE_TOKEN);
                    continue;
                }

                // generate condition from user input
                if (s.StartsWith("\"") && s.EndsWith("\""))
                {
                    // The phrase keeps its quotes, so User is "bob smith" is emitted exactly in
                    // that form, with the element's stored DisplayName and the operator as typed.
                    queryCriteria.Add(string.Format("{0} {1} {2}", dataElement.DisplayName, op, s));
                    continue;
                }

                if (ValidQueryOperators.ContainsKey(s.ToLower()))
                {
                    // Operator rules are still enforced here, so a disallowed operator throws
                    // DirectAuditException even though the public caller does not throw for other
                    // bad input.
                    ValidateOperator(s, dataElement);

                    if (string.Equals(s, IsNullQueryOperator.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        // Emits, for example, "User isnull", using the lower-case operator
                        // constant.
                        queryCriteria.Add(string.Format("{0} {1}", dataElement.DisplayName, IsNullQueryOperator.Name));
                        dataElement = null;
                        op = null;
                    }
                    else if (string.Equals(s, HasValueQueryOperator.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        queryCriteria.Add(string.Format("{0} {1}", dataElement.DisplayName, HasValueQueryOperator.Name));
                        dataElement = null;
                        op = null;
                    }
                    else
                    {
                        op = s;
                    }

                    continue;
                }

                if (dataSourceElements.ContainsKey(s))
                {
                    dataElement = dataSourceElements[s];
                    continue;
                }

                if (string.Equals(s, QUERY_CONDITION_SEPARATOR_OR, StringComparison.OrdinalIgnoreCase))
                {
                    // Separators become separate list entries in upper case.
                    queryCriteria.Add(QUERY_CONDITION_SEPARATOR_OR);
                    continue;
                }

                if (string.Equals(s, QUERY_CONDITION_SEPARATOR_AND, StringComparison.OrdinalIgnoreCase))
                {
                    queryCriteria.Add(QUERY_CONDITION_SEPARATOR_AND);
                    continue;
                }

                // A bare value is emitted without quotes, as in "Port is 22".
                queryCriteria.Add(string.Format("{0} {1} {2}", dataElement.DisplayName, op, s));
            }


            // The count after splitting and joining, used by the caller to skip consumed tokens.
            indexOfWhereClauseEnd = tokens.Length;
            return queryCriteria;
        }
        #endregion
    }
}
#pragma warning restore 1591
