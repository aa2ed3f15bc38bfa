/*
 * Turns an AQL statement into a case-insensitive map of TargetType objects, each carrying its own
 * Filter tree, group factories and order columns, and renders that state back into AQL text. Parse
 * builds an instance through the private constructor and calls Deserialize. Deserialize asks
 * AqlRules for a parse tree, collects the named types (or every type the Plugins instance knows),
 * then builds either quick-word filters or normal predicates, groups and orders. A Plugins
 * instance, created on first use, serves every factory lookup. ToString and GetFilterAql rebuild
 * the statement, merging predicates that are equivalent across types, and the GetAqlStatementFor
 * methods change a Clone and print it, leaving this instance as it was.
 */
#region Namespace
using System;
using System.Globalization;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Resources;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;
using System.Text.RegularExpressions;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates;
using Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates.Secondary;
#endregion

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// AqlCommand contains TargetTypes and lots of things to manage hierarchies between TargetType, Filter, Predicate, etc...
    /// </summary>
    public class AqlCommand : ICloneable
    {
        #region Public Properties
        /// <summary>
        /// Return all associated TargetType instances
        /// </summary>
        public ICollection<TargetType> TargetTypes
        {
            // Returns the dictionary's live value collection, so types later added to or removed
            // from m_targetTypes show through it without another call to this getter.
            get
            {
                return m_targetTypes.Values;
            }
        }

        /// <summary>
        /// Return all associated TargetAuditStore instances
        /// </summary>
        public IList<TargetType.TargetAuditStore> TargetAuditStores
        {
            get
            {
                // A new list is built on every call. A store shared by several types is added only
                // once, because List.Contains compares with the store's Equals. The check is a
                // linear scan, so the cost grows with the square of the number of stores.
                List<TargetType.TargetAuditStore> auditStoreList = new List<TargetType.TargetAuditStore>();

                foreach (TargetType type in TargetTypes)
                {
                    foreach (TargetType.TargetAuditStore auditStore in type.TargetAuditStores)
                    {
                        if (!auditStoreList.Contains(auditStore))
                        {
                            auditStoreList.Add(auditStore);
                        }
                    }
                }

                return auditStoreList;
            }
        }

        /// <summary>
        /// Return true if m_quickQueryWord is valid
        /// </summary>
        public bool IsQuickWord
        {
            get
            {
                // m_quickQueryWord is set only by Deserialize, when AqlRules reports a quick-word
                // statement, and it then holds the whole statement text rather than a single word.
                return !String.IsNullOrEmpty(m_quickQueryWord);
            }
        }

        /// <summary>
        /// Return true if m_isQuickQueryOrLogic is true and m_quickQueryWord is valid
        /// </summary>
        public bool IsQuickQueryOrLogic
        {
            get
            {
                // m_isQuickQueryOrLogic starts true, and DeserializeQuickAql clears it whenever it
                // meets a quickword_and node, so this is true only for quick statements made up
                // solely of OR clauses.
                return IsQuickWord && m_isQuickQueryOrLogic;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// A constructor. Don't allow instantiation without Parse().
        /// </summary>
        private AqlCommand()
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Parse AQL statement and return AqlCommand instance that represents TargetType hierarchies
        /// </summary>
        /// <param name="aqlStatement">AQL statement</param>
        /// <returns>A AqlCommand instance</returns>
        public static AqlCommand Parse(string aqlStatement)
        {
            // Treats the statement as a non-audit-event query. That flag matters only in
            // DeserializeNormalAql, where audit-event queries tolerate criteria that a factory
            // declines.
            return Parse(aqlStatement, false /* default */);
        }

        /// <summary>
        /// Parse AQL statement and return AqlCommand instance that represents TargetType hierarchies
        /// </summary>
        /// <param name="aqlStatement">AQL statement</param>
        /// <param name="isAuditEvent">True if Audit Event query</param>
        /// <returns>A AqlCommand instance</returns>
        public static AqlCommand Parse(string aqlStatement, bool isAuditEvent)
        {
            // Deserialize throws AqlBadFormatException for an unsupported group, an invalid
            // criterion or a bad order. The caller then gets the exception and never receives a
            // partly filled instance.
            AqlCommand aqlCommand = new AqlCommand();
            aqlCommand.Deserialize(aqlStatement,isAuditEvent);
            return aqlCommand;
        }


        /// <summary>
        /// Parse AQL statement and return AqlCommand instance that represents TargetType hierarchies
        /// </summary>
        /// <param name="aqlStatement">AQL statement</param>
        /// <param name="auditStoreId">Audit Store ID</param>
        /// <param name="auditStoreName">Audit Store name</param>
        /// <param name="auditDatabaseId">Audit database ID</param>
        /// <returns>A AqlCommand instance</returns>
        public static AqlCommand Parse(string aqlStatement, int auditStoreId, string auditStoreName, int auditDatabaseId)
        {
            // Forwards with isAuditEvent false; the database type is then resolved by the next
            // overload.
            return Parse(aqlStatement, auditStoreId, auditStoreName, auditDatabaseId, false);
        }

        /// <summary>
        /// Parse AQL statement and return AqlCommand instance that represents TargetType hierarchies
        /// </summary>
        /// <param name="aqlStatement">AQL statement</param>
        /// <param name="auditStoreId">Audit Store ID</param>
        /// <param name="auditStoreName">Audit Store name</param>
        /// <param name="auditDatabaseId">Audit database ID</param>
        /// <param name="isAuditEvent">True if Audit Event query</param>
        /// <returns>A AqlCommand instance</returns>
        public static AqlCommand Parse(string aqlStatement, int auditStoreId, string auditStoreName, int auditDatabaseId, bool isAuditEvent)
        {
            // A new AccessRight is created on every call to resolve the database type from its ID.
            // Callers that already know the type can use the six-argument overload and skip this
            // lookup.
            return Parse(aqlStatement, auditStoreId, auditStoreName, auditDatabaseId,
                (int)new GatewayDatabase.AccessRight().GetAuditStoreDatabaseTypeById(auditDatabaseId), isAuditEvent);
        }

        /// <summary>
        /// As above, with the audit store database type (AuditStoreDatabaseType) already known.
        /// </summary>
        public static AqlCommand Parse(string aqlStatement, int auditStoreId, string auditStoreName, int auditDatabaseId, int auditStoreType, bool isAuditEvent)
        {
            // Parsing comes first so that the type map exists. Every TargetType in it then
            // receives the same store ID, store name, database ID and database type.
            AqlCommand aqlCommand = Parse(aqlStatement, isAuditEvent);

            foreach (TargetType type in aqlCommand.TargetTypes)
            {
                type.SetupAuditStoreDatabaseInfo(auditStoreId, auditStoreName, auditDatabaseId, auditStoreType);
            }

            return aqlCommand;
        }

        /// <summary>
        /// Returns AQL statement that was used to initialize this instance
        /// </summary>
        /// <returns>AQL statement</returns>
        public override string ToString()
        {
            // A quick-word command prints back its original statement text unchanged, so the
            // filters built from it are never rendered.
            if (IsQuickWord)
            {
                return m_quickQueryWord;
            }

            // The output has the form '<version> type= a, b; groupby= g1, g2; orderby= c ASC, d
            // DESC', followed by the conditions from GetFilterAql. Each section except the type
            // section appears only when it has content.
            StringBuilder aqlStatement = new StringBuilder();
            StringBuilder typeBuilder = new StringBuilder();
            StringBuilder groupByBuilder = new StringBuilder();
            StringBuilder orderByBuilder = new StringBuilder();

            aqlStatement.AppendFormat("{0} ", AqlRules.AQL_VERSION);

            typeBuilder.AppendFormat("{0} ", "type=");
            bool first = true;
            foreach (TargetType type in m_targetTypes.Values)
            {
                // Group by and order by are read only from the first type. DeserializeNormalAql
                // adds each group factory to every type and hands every type allOrders, so the
                // first type's lists stand for all of them.
                if (first)
                {
                    typeBuilder.AppendFormat("{0}", type.Keyword);
                    first = false;

                    // Group By
                    if (type.GroupFactories.Count > 0)
                    {
                        groupByBuilder.AppendFormat(" {0} ", "groupby=");
                        bool firstGroup = true;
                        foreach (GroupFactory group in type.GroupFactories)
                        {
                            // The first entry is written bare and each later one gets a ', '
                            // prefix; factories g1 and g2 give 'g1, g2'.
                            groupByBuilder.AppendFormat(firstGroup ? "{0}" : ", {0}", group.Keyword);
                            firstGroup = false;
                        }
                    }

                    // Order By
                    if (type.OrderByColumns.Count > 0)
                    {
                        orderByBuilder.AppendFormat(" {0} ", "orderby=");
                        bool firstOrderBy = true;
                        foreach (Order orderBy in type.OrderByColumns)
                        {
                            // InvariantCulture keeps the text independent of the server's culture.
                            // A column c sorted descending becomes 'c DESC'.
                            string orderByString = String.Format(CultureInfo.InvariantCulture, 
                                                                 "{0} {1}",
                                                                 orderBy.Keyword, orderBy.IsAscending ? "ASC" : "DESC");

                            orderByBuilder.AppendFormat(firstOrderBy ? "{0}" : ", {0}", orderByString);
                            firstOrderBy = false;
                        }
                    }
                }
                else
                {
                    // Later types add only their keywords, so types a then b give 'type= a, b'.
                    typeBuilder.AppendFormat(", {0}", type.Keyword);
                }
            }
            // typeBuilder always holds at least 'type= ', so the semicolon is always added, even
            // when the map is empty.
            if (typeBuilder.Length > 0)
            {
                typeBuilder.Append(";");
            }

            // groupByBuilder has content only when the first type has group factories, so a
            // missing groupby section leaves no lone semicolon.
            if (groupByBuilder.Length > 0)
            {
                groupByBuilder.Append(";");
            }

            // The orderby section gets no closing semicolon here. GetFilterAql opens its first
            // condition with a space and separates later ones with '; '.
            return aqlStatement.ToString() + typeBuilder.ToString() + groupByBuilder.ToString() + orderByBuilder.ToString() + GetFilterAql();
        }

        /// <summary>
        /// Get output columns such as TargetType.CounterColumn, WindowsExecAudit.StartTimeColumn, etc from all associated TargetType
        /// </summary>
        /// <returns>Array of TargetType.SelectedColumns</returns>
        public Enum[] GetOutputColumns()
        {
            // Columns are collected across all types in the order they are first seen. Duplicates
            // are found with Enum.Equals, which needs both the same enum type and the same value,
            // so equal numbers from different column enums are kept apart.
            List<Enum> columns = new List<Enum>();

            foreach (TargetType type in m_targetTypes.Values)
            {
                foreach (Enum column in type.SelectedColumns)
                {
                    int index = columns.FindIndex(item => column.Equals(item));
                    if (index == -1)
                    {
                        columns.Add(column);
                    }
                }
            }

            return columns.ToArray();
        }

        /// <summary>
        /// Returns AQL statement for groups that an administrator manages
        /// </summary>
        /// <param name="expandedGroups">An list of Group instances that expanded from groups</param>
        /// <returns>An AQL statement for groups</returns>
        public string GetAqlStatementForGroups(IList<Group> expandedGroups)
        {
            // The work is done on a copy, so this command's filters and group factories stay
            // unchanged.
            AqlCommand aqlCommand = (AqlCommand)this.Clone();

            if (expandedGroups != null && expandedGroups.Count > 0)
            {
                int count = expandedGroups.Count;
                // Group i is applied at the i-th level. Each pass narrows every type that still
                // has a group factory with its first remaining factory, then removes that factory.
                // With two expanded groups and a type holding f1 and f2, pass 0 uses f1 with group
                // 0 and pass 1 uses f2 with group 1. Groups beyond a type's factory count change
                // nothing for it.
                for (int i = 0; i < count; ++i)
                {
                    // Adjust Filter for sessions that an administrator is able to see
                    foreach (TargetType type in aqlCommand.m_targetTypes.Values)
                    {
                        if (type.GroupFactories.Count > 0)
                        {
                            // The plugins come from this instance, not from the copy. They are
                            // created here when this instance itself came from Clone, which leaves
                            // m_plugins null.
                            if (m_plugins == null)
                            {
                                m_plugins = new Plugins();
                            }
                            type.Filter = type.GroupFactories[0].LimitFilterForGroup(m_plugins, type.Filter, expandedGroups[i]);
                            type.GroupFactories.RemoveAt(0);
                        }
                    }
                }
            }

            // Because each used factory was removed, the printed groupby section lists only the
            // levels that were not narrowed.
            return aqlCommand.ToString();
        }

        /// <summary>
        /// Returns AQL statement for specific target types
        /// </summary>
        /// <param name="targetTypes">A IList of TargetType</param>
        /// <returns>An AQL statement for target types</returns>
        public string GetAqlStatementForTargetTypes(IList<TargetType> targetTypes)
        {
            // Types of the copy whose keyword does not appear in targetTypes are dropped, and the
            // rest is printed with ToString.
            AqlCommand aqlCommand = (AqlCommand)this.Clone();

            var map = aqlCommand.m_targetTypes;
            IList<TargetType> targetTypesToRemove = new List<TargetType>();
            if (map != null && map.Count > 0)
            {
                foreach (var type in map.Values)
                {
                    bool found = false;
                    foreach (TargetType targetType in targetTypes)
                    {
                        // This == is an ordinal, case-sensitive comparison, while the map itself
                        // looks keywords up case-insensitively.
                        if (type.Keyword == targetType.Keyword)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        // Removals are collected first because changing a Dictionary while
                        // enumerating its Values throws InvalidOperationException.
                        targetTypesToRemove.Add(type);
                    }
                }
                if (targetTypesToRemove.Count > 0)
                {
                    foreach (var type in targetTypesToRemove)
                    {
                        // Removal uses the map's case-insensitive comparer.
                        map.Remove(type.Keyword);
                    }
                }
            }

            return aqlCommand.ToString();
        }

        /// <summary>
        /// Generate deep copy
        /// </summary>
        /// <returns>deep copied instance as an Object type</returns>
        public Object Clone()
        {
            // Each TargetType is copied through its own Clone and filed under the copy's Keyword.
            // Only the type map and the quick word are carried over. m_plugins stays null in the
            // copy until a method that needs it creates one.
            AqlCommand cloned = new AqlCommand();
            foreach (var entry in m_targetTypes)
            {
                TargetType item = (TargetType)entry.Value.Clone();
                cloned.m_targetTypes[item.Keyword] = item;
            }
            cloned.m_quickQueryWord = m_quickQueryWord;
            return cloned;
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Return predicate codes for 'target.predicate' form of string. If the code is not embedded in 'target.predicate' form, then it is set to null.
        /// </summary>
        /// <param name="predicateNode">AqlRules.AqlTreeNode instance that is part of predicate</param>
        /// <param name="targetTypeKey">Outputs predicate code for TargetType</param>
        /// <param name="predicateKey">Outputs predicate code for Predicate</param>
        /// <returns>True if targetTypeKey or predicateKey would not be null</returns>
        private bool GetPredicateKeys(AqlRules.AqlTreeNode predicateNode, out string targetTypeKey, out string predicateKey)
        {
            // Both outputs start as null so they are assigned even when the node has no field
            // child.
            targetTypeKey = null;
            predicateKey = null;

            foreach (AqlRules.AqlTreeNode child in predicateNode.Children)
            {
                if (child.Name == "field")
                {
                    // Splitting with a count of 2 cuts at the first dot only. 'a.b.c' gives type
                    // key 'a' and predicate key 'b.c', while 'user' gives one part. String.Split
                    // always returns at least one element, so the two branches cover every field
                    // text.
                    string[] index = child.CapturedText.Split(new char[] { '.' }, 2);
                    if (index.Length == 2) // 'target.predicate' form
                    {
                        targetTypeKey = index[0];
                        predicateKey = index[1];
                    }
                    else if (index.Length == 1) // 'predicate' form for targetTypeKey
                    {
                        predicateKey = index[0];
                    }

                    // Only the first field child is read.
                    break;
                }
            }
            // True whenever a field child exists. targetTypeKey may still be null, which callers
            // take to mean that the field applies to every type.
            return predicateKey != null;
        }

        /// <summary>
        /// Create Predicate instance
        /// </summary>
        /// <param name="predicateNode">AqlRules.AqlTreeNode instance that is part of predicate</param>
        /// <param name="targetTypeKey">Predicate code for TargetType</param>
        /// <param name="predicateKey">Predicate code for Predicate</param>
        /// <param name="debug">To append debug message</param>
        /// <returns>Predicate instance</returns>
        private Predicate CreatePredicate(AqlRules.AqlTreeNode predicateNode,
                                          string targetTypeKey,
                                          string predicateKey,
                                          StringBuilder debug)
        {
            // The NOT branch of DeserializeNormalAql uses this overload, so negated predicates are
            // always built as non-audit-event predicates.
            return CreatePredicate(predicateNode, targetTypeKey, predicateKey, debug, false);
        }

        /// <summary>
        /// Create Predicate instance
        /// </summary>
        /// <param name="predicateNode">AqlRules.AqlTreeNode instance that is part of predicate</param>
        /// <param name="targetTypeKey">Predicate code for TargetType</param>
        /// <param name="predicateKey">Predicate code for Predicate</param>
        /// <param name="debug">To append debug message</param>
        /// <param name="isAuditEvent">True if Audit Event query</param>
        /// <returns>Predicate instance</returns>
        private Predicate CreatePredicate(AqlRules.AqlTreeNode predicateNode,
                                          string targetTypeKey,
                                          string predicateKey,
                                          StringBuilder debug,
                                          bool isAuditEvent)
        {
            Predicate predicate = null;

            // m_plugins must already exist, which Deserialize ensures. A null factory means the
            // type does not support that field. Failures are only logged to debug and null is
            // returned, so the caller decides whether the criterion is invalid.
            PredicateFactory predicateFactory = m_plugins.CreatePredicateFactory(targetTypeKey, predicateKey, isAuditEvent);

            if (predicateFactory != null)
            {
                // The factory receives the whole predicate node's captured text, not only the
                // field part.
                predicate = predicateFactory.Parse(predicateNode.CapturedText);
                if (predicate == null)
                {
                    debug.AppendFormat("Fail to create Predicate from '{0}' for {1}.{2}\n",
                                       predicateNode.CapturedText, targetTypeKey, predicateKey);
                }
            }
            else
            {
                debug.AppendFormat("Fail to create PredicateFactory for {0}.{1}\n",
                                   targetTypeKey, predicateKey);
            }

            return predicate;
        }

        /// <summary>
        /// Files a filter under its type key and then under its predicate key, creating either
        /// level on first use; the inner level is case-insensitive. Two criteria on 'a.f' end up in
        /// one list under allFilters['a']['f'], which Filter.GetFilter later turns into that type's
        /// filter.
        /// </summary>
        private void AddPredicate(Dictionary<String, Dictionary<string, List<Filter>>> allFilters, Filter filter, String targetTypeKey, string predicateKey)
        {
            Dictionary<string, List<Filter>> predicatesByType;
            if (!allFilters.TryGetValue(targetTypeKey, out predicatesByType))
            {
                predicatesByType = new Dictionary<string, List<Filter>>(StringComparer.InvariantCultureIgnoreCase);
                allFilters[targetTypeKey] = predicatesByType;
            }
            List<Filter> predicates;
            if (!predicatesByType.TryGetValue(predicateKey, out predicates))
            {
                predicates = new List<Filter>();
                predicatesByType[predicateKey] = predicates;
            }

            predicates.Add(filter);
        }

        /// <summary>
        /// Reproduce TargetType instances from AQL statement
        /// </summary>
        /// <param name="aqlStatement">AQL statement</param>
        protected void Deserialize(string aqlStatement)
        {
            // Forwards with isAuditEvent false.
            Deserialize(aqlStatement, false);
        }

        /// <summary>
        /// Reproduce TargetType instances from AQL statement
        /// </summary>
        /// <param name="aqlStatement">AQL statement</param>
        /// <param name="isAuditEvent">True if Audit Event query</param>
        protected void Deserialize(string aqlStatement, bool isAuditEvent)
        {
            // Plugins is created once and reused for every factory lookup this instance makes.
            if (m_plugins == null)
            {
                m_plugins = new Plugins();
            }
            // Clearing lets the instance be deserialized again without keeping types from an
            // earlier statement.
            m_targetTypes.Clear();

            bool quickwordFound;
            // quickwordFound tells which of the two tree shapes was produced and selects
            // DeserializeQuickAql or DeserializeNormalAql below.
            AqlRules.AqlTreeNode rootNode = AqlRules.ParseTree(aqlStatement, out quickwordFound);

            StringBuilder debug = new StringBuilder();

            // get types
            foreach (AqlRules.AqlTreeNode item in rootNode.Children)
            {
                if (item.Name == "type")
                {
                    TargetType instance = m_plugins.CreateTargetType(item.CapturedText);
                    // A type named twice, even in different case, is kept once, and the first
                    // instance is the one kept.
                    if (!m_targetTypes.ContainsKey(instance.Keyword))
                    {
                        m_targetTypes.Add(instance.Keyword, instance);

                        debug.AppendFormat("Find type: {0}\n", instance.Keyword);
                    }
                }
            }

            // If Query type is not available, add all target types.
            if (m_targetTypes.Count == 0)
            {
                // With no type clause, every type key known to the plugins is instantiated, so
                // unprefixed criteria apply to all of them.
                debug.AppendFormat("Find no type in AQL, add all target types");

                foreach (string key in m_plugins.GetTargetTypeKeys())
                {
                    TargetType type = m_plugins.CreateTargetType(key);
                    m_targetTypes.Add(type.Keyword, type);
                    debug.AppendFormat("Find type: {0}\n", type.Keyword);
                }
            }

            if (quickwordFound)
            {
                // The raw statement is kept so ToString can return it verbatim. isAuditEvent plays
                // no part in quick-word parsing.
                m_quickQueryWord = aqlStatement;
                DeserializeQuickAql(rootNode, debug);
            }
            else
            {
                DeserializeNormalAql(rootNode, debug, isAuditEvent);
            }

            // AQL statement, plus what was found
            string debugString = string.Format("AqlCommand.Deserialize() - {0}\n{1}", aqlStatement, debug.ToString());

            // send the trace only if we're running as a CLR stored procedure. 
            // Otherwise SqlTrace will try to use the wrong database connection
            if (SqlContext.IsAvailable)
            {
                // The context connection is the calling session's own connection and exists only
                // inside SQL Server. The using block closes it after the single trace call.
                using (SqlConnection sqlConnection = new SqlConnection("context connection=true"))
                {
                    sqlConnection.Open();
                    SqlTrace.Trace(sqlConnection, debugString);
                }

            }
        }

        /// <summary>
        /// Create filter instances from quickword AQL
        /// </summary>
        /// <param name="rootNode">AqlRules.AqlTreeNode instance</param>
        /// <param name="debug">To append debug message</param>
        private void DeserializeQuickAql(AqlRules.AqlTreeNode rootNode, StringBuilder debug)
        {

            // Quick filters are built per type because GetQuickWordFilter chooses fields by type.
            // Each type ends up with an AND holding one entry per clause: an OR clause becomes an
            // OR of its words' filters, and an AND word becomes that word's filter. Words foo and
            // bar baz joined by AND give And(filter(foo), filter("bar baz")).
            foreach (TargetType type in m_targetTypes.Values)
            {
                List<Filter> filters = new List<Filter>();

                foreach (AqlRules.AqlTreeNode item in rootNode.Children)
                {
                    // The version node is only logged.
                    if (item.Name == "version")
                    {
                        debug.AppendFormat("Find version: {0}\n", item.CapturedText);
                    }

                    if (item.Name == "quickword_or_clause")
                    {
                        debug.AppendFormat("Find Quick OR clause : {0}\n", item.CapturedText);
                        string capturedText = item.CapturedText;
                        // The named group quickword_or may match many times, and Captures holds
                        // every repetition. Each word of the clause is therefore visited, not just
                        // the last match.
                        Regex Quick_or_clause = new Regex(AqlRules.QUICK_OR_CLAUSE_PATTERN);
                        Match Quick_or_clause_Match = Quick_or_clause.Match(capturedText);

                        if (Quick_or_clause_Match.Success)
                        {
                            List<Filter> orFilters = new List<Filter>();
                            CaptureCollection word_or = Quick_or_clause_Match.Groups["quickword_or"].Captures;
                            foreach(Capture c in word_or)
                            {
                                // Empty captures are skipped and add no filter.
                                if (!String.IsNullOrEmpty(c.Value))
                                {
                                    // A word with a space is wrapped in double quotes, so bar baz
                                    // is passed on as "bar baz", one quoted phrase.
                                    bool isPhrase = c.Value.Contains(" ");
                                    String queryWord = c.Value;
                                    if (isPhrase)
                                    {
                                        queryWord = String.Format("\"{0}\"", queryWord);
                                    }

                                    Filter filter = GetQuickWordFilter(type, queryWord);
                                    orFilters.Add(filter);
                                    debug.AppendFormat("Values in OR clause : {0}\n", queryWord);
                                }
                            }

                            // The OR filter is added even when no capture survived, and then it
                            // has no children. A failed match adds nothing.
                            OrFilter orFilter = new OrFilter();
                            orFilter.Filters.AddRange(orFilters);
                            filters.Add(orFilter);
                        }

                    }
                    else if (item.Name == "quickword_and")
                    {
                        bool isPhrase = item.CapturedText.Contains(" ");
                        string queryWord = item.CapturedText;
                        if (isPhrase)
                        {
                            queryWord = String.Format("\"{0}\"", queryWord);
                        }
                        Filter filter = GetQuickWordFilter(type, queryWord) ;
                        filters.Add(filter);
                        // A single AND word makes the whole command non-OR. The loop sets this
                        // once per type with the same result.
                        m_isQuickQueryOrLogic = false;

                        debug.AppendFormat("Find Quick AND word : {0}\n", item.CapturedText);
                    }
                }
                // The AND filter replaces whatever Filter the type had before, and it is empty
                // when the statement held no word nodes.
                AndFilter finalFilter = new AndFilter();
                finalFilter.Filters.AddRange(filters);
                type.Filter = finalFilter;
            }
        }

        private Filter GetQuickWordFilter(TargetType type, string word)
        {
            // Builds an OR across the fields a word may match. Windows types get full-text
            // contains on text, module and comment plus keyword contains on user and machine. Unix
            // types get full-text contains on text, comment and command. Any other type gets an OR
            // filter with no children.
            List<Filter> filters = new List<Filter>();
            if (type is TargetTypes.WindowsAudit)
            {
                Predicate s1 = StringPredicate.Create(new WindowsTextPredicateFactory(),
                                                      StringPredicate.FilterType.FullTextContains,
                                                      new string[] { word });

                filters.Add(s1);

                Predicate s2 = StringPredicate.Create(new WindowsModulePredicateFactory(),
                                                      StringPredicate.FilterType.FullTextContains,
                                                      new string[] { word });

                filters.Add(s2);

                Predicate s3 = StringPredicate.Create(new WindowsCommentPredicateFactory(),
                                                      StringPredicate.FilterType.FullTextContains,
                                                      new string[] { word });

                filters.Add(s3);

                Predicate s5 = StringPredicate.Create(new WindowsUserPredicateFactory(),
                                                      StringPredicate.FilterType.KeywordContains,
                                                      new string[] { word });
                filters.Add(s5);

                Predicate s6 = StringPredicate.Create(new WindowsMachinePredicateFactory(),
                                                      StringPredicate.FilterType.KeywordContains,
                                                      new string[] { word });
                filters.Add(s6);
            }
            else if (type is TargetTypes.UnixAudit)
            {
                Predicate t1 = StringPredicate.Create(new UnixTextPredicateFactory(),
                                                      StringPredicate.FilterType.FullTextContains,
                                                      new string[] { word });

                filters.Add(t1);

                Predicate t2 = StringPredicate.Create(new UnixCommentPredicateFactory(),
                                                      StringPredicate.FilterType.FullTextContains,
                                                      new string[] { word });

                filters.Add(t2);

                Predicate t3 = StringPredicate.Create(new UnixCommandFullTextPredicateFactory(),
                                                      StringPredicate.FilterType.FullTextContains,
                                                      new string[] { word });

                filters.Add(t3);
            }

            OrFilter filter = new OrFilter();
            filter.Filters.AddRange(filters);
            return filter;
        }

        private void DeserializeNormalAql(AqlRules.AqlTreeNode rootNode, StringBuilder debug)
        {
            // Forwards with isAuditEvent false.
            DeserializeNormalAql(rootNode, debug, false);
        }

        /// <summary>
        /// Create instances of Filter, Predicate, Order, and GroupFactory from AQL statement
        /// </summary>
        /// <param name="rootNode">AqlRules.AqlTreeNode instance</param>
        /// <param name="debug">To append debug message</param>
        /// <param name="isAuditEvent">True if Audit Event query</param>
        private void DeserializeNormalAql(AqlRules.AqlTreeNode rootNode, StringBuilder debug, bool isAuditEvent)
        {
            // Criteria from every clause are gathered first and assigned to the types only after
            // the loop. All predicates for one type are therefore combined in a single
            // Filter.GetFilter call.
            Dictionary<string, Dictionary<string, List<Filter>>> allFilters
                = new Dictionary<string, Dictionary<string, List<Filter>>>(StringComparer.InvariantCultureIgnoreCase);
            List<Order> allOrders = new List<Order>();

            foreach (AqlRules.AqlTreeNode item in rootNode.Children)
            {
                if (item.Name == "groupby")
                {
                    // Each group is added to every type, and if any type lacks a factory for it,
                    // the whole parse fails. Position is always 0 in the errors this method
                    // raises.
                    foreach (TargetType type in m_targetTypes.Values)
                    {
                        GroupFactory groupFactory = m_plugins.CreateGroupFactory(type.Keyword, item.CapturedText);
                        if (groupFactory == null)
                        {
                            throw new AqlBadFormatException(new AqlBadFormatError(0, String.Format("Group '{0}' is not supported for '{1}'", item.CapturedText, type.Keyword)));
                        }

                        type.GroupFactories.Add(groupFactory);

                        debug.AppendFormat("Find group: {0}.{1}\n", type.Keyword, groupFactory.Keyword);
                    }
                }
                else if (item.Name == "not")
                {
                    // Only a NOT whose first child is a predicate is handled; other NOT nodes are
                    // passed over without error.
                    if (item.Children.Count > 0 && item.Children[0].Name == "predicate")
                    {
                        AqlRules.AqlTreeNode predicateNode = item.Children[0];
                        bool valid = false;
                        string targetTypeKey, predicateKey;
                        if (GetPredicateKeys(predicateNode, out targetTypeKey, out predicateKey))
                        {
                            debug.AppendFormat("Find field: NOT({0}.{1})\n", targetTypeKey, predicateKey);
                            // An unprefixed field is tried against every type and is valid if at
                            // least one type builds a predicate; types that decline are only
                            // logged. No exception is caught in this branch.
                            if (targetTypeKey == null) // check code for all targets
                            {
                                foreach (TargetType type in m_targetTypes.Values)
                                {
                                    Predicate predicate = CreatePredicate(predicateNode, type.Keyword, predicateKey, debug);
                                    if (predicate != null)
                                    {
                                        NotFilter notFilter = new NotFilter();
                                        notFilter.Filter = predicate;
                                        // The negated predicate is filed under the same predicate
                                        // key as plain criteria on that field.
                                        AddPredicate(allFilters, notFilter, type.Keyword, predicateKey);
                                        valid = true;
                                    }
                                }
                            }
                            else // check code for given target
                            {
                                Predicate predicate = CreatePredicate(predicateNode, targetTypeKey, predicateKey, debug);
                                if (predicate != null)
                                {
                                    NotFilter notFilter = new NotFilter();
                                    notFilter.Filter = predicate;
                                    AddPredicate(allFilters, notFilter, targetTypeKey, predicateKey);
                                    valid = true;
                                }
                            }
                        }
                        // A NOT criterion that no type accepts, or one without a field, fails the
                        // parse.
                        if (!valid)
                        {
                            throw new AqlBadFormatException(new AqlBadFormatError(0, String.Format("Invalid query criteria: '{0}'", predicateNode.CapturedText)));
                        }
                    }
                }
                else if (item.Name == "predicate")
                {
                    bool valid = false;
                    string targetTypeKey, predicateKey;
                    if (GetPredicateKeys(item, out targetTypeKey, out predicateKey))
                    {
                        debug.AppendFormat("Find field: {0}.{1}\n", targetTypeKey, predicateKey);
                        if (targetTypeKey == null) // check code for all targets
                        {
                            foreach (TargetType type in m_targetTypes.Values)
                            {
                                // For an unprefixed field, a parse failure for one type does not
                                // end the loop. The criterion is valid if at least one type
                                // accepts it.
                                try
                                {
                                    // isAuditEvent is passed through here, unlike in the NOT
                                    // branch.
                                    Predicate predicate = CreatePredicate(item, type.Keyword, predicateKey, debug, isAuditEvent);
                                    if (predicate != null)
                                    {
                                        // Check if secondary Predicate instance may be created
                                        Predicate predicateSecondary = CreateSecondaryPredicate(predicate.Factory, item, debug);
                                        // CreateSecondaryPredicate yields a secondary predicate
                                        // only for Unix command fields. Without one, the primary
                                        // is filed alone.
                                        if (predicateSecondary == null)
                                        {
                                            AddPredicate(allFilters, predicate, type.Keyword, predicateKey);
                                        }
                                        else
                                        {
                                            StringPredicate predicateString = predicate as StringPredicate;
                                            // if the search is for "does not contain" and it uses a full text search predicate,
                                            // we must make sure that it passes both the query of negation and the full-text search,
                                            // because FTS only suplies a rough set of result records
                                            if (predicateString != null 
                                                && predicateString.Factory != null 
                                                && predicateString.Factory.IsFullTextSearch 
                                                && predicateString.IsNegated == StringPredicate.SearchType.DoesNotContains)
                                            {
                                                // Filed as one AND entry, so both conditions must
                                                // hold together.
                                                AndFilter andFilter = new AndFilter();
                                                andFilter.Filters.Add(predicate);
                                                andFilter.Filters.Add(predicateSecondary);

                                                AddPredicate(allFilters, andFilter, type.Keyword, predicateKey);
                                            }
                                            else
                                            {
                                                // Otherwise both are filed separately under the same
                                                // key, and Filter.GetFilter decides how they
                                                // combine.
                                                AddPredicate(allFilters, predicate, type.Keyword, predicateKey);
                                                AddPredicate(allFilters, predicateSecondary, type.Keyword, predicateKey);
                                            }
                                        }
                                        valid = true;
                                    }
                                    else
                                    {
                                        // For audit-event queries, a criterion the factory
                                        // declines still counts as valid, but nothing is filed, so
                                        // it has no effect on the filter.
                                        if (isAuditEvent) /* Add contitions those are ignored during parsing AQL */
                                        {
                                            valid = true;
                                        }
                                    }
                                }
                                catch (AqlBadFormatException)
                                {
                                    // This type rejects the field; valid keeps what the other types set.
                                }
                            }
                        }
                        else // check code for given target
                        {
                            try
                            {
                                // A prefixed field is tried against that type only, and its
                                // filters are filed under the prefix as written. The final loop
                                // reads only the keys of types in m_targetTypes, so a prefix
                                // naming a type outside the query is accepted but never applied.
                                Predicate predicate = CreatePredicate(item, targetTypeKey, predicateKey, debug, isAuditEvent);
                                if (predicate != null)
                                {
                                    AddPredicate(allFilters, predicate, targetTypeKey, predicateKey);
                                    valid = true;
                                }
                                else
                                {
                                    if (isAuditEvent) /* Add contitions those are ignored during parsing AQL */
                                    {
                                        valid = true;
                                    }
                                }
                            }
                            catch (AqlBadFormatException)
                            {
                                // The factory's exception is replaced by the generic
                                // invalid-criteria error thrown below, so its own message is lost.
                                valid = false;
                            }
                        }
                    }
                    if (!valid)
                    {
                        throw new AqlBadFormatException(new AqlBadFormatError(0, String.Format("Invalid query criteria: '{0}'", item.CapturedText)));
                    }
                }
                else if (item.Name == "orderby")
                {
                    // Order is nullable so that a node without a column child can be recognised
                    // and ignored. The direction defaults to ascending.
                    Order? order = null;
                    bool ascending = true;
                    foreach (AqlRules.AqlTreeNode child in item.Children)
                    {
                        if (child.Name == "orderby_column")
                        {
                            // An unknown column fails the parse.
                            order = m_plugins.GetOrder(child.CapturedText);
                            if (order == null)
                            {
                                throw new AqlBadFormatException(new AqlBadFormatError(0, String.Format("Invalid order criteria: '{0}'", child.CapturedText)));
                            }
                        }
                        else if (child.Name == "orderby_order")
                        {
                            string value = child.CapturedText;

                            // An empty direction keeps ascending. Anything other than ASC or DESC,
                            // in any letter case, fails the parse.
                            if(!String.IsNullOrEmpty(value))
                            {
                                if (String.Equals("ASC", value, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    ascending = true;
                                }
                                else if (String.Equals("DESC", value, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    ascending = false;
                                }
                                else
                                {
                                    throw new AqlBadFormatException(new AqlBadFormatError(0, String.Format("Invalid sort order : '{0}'", value)));
                                }
                            }
                        }
                    }

                    if (order != null)
                    {
                        if (!allOrders.Contains(order.Value))
                        {
                            // Order is a value type, so enfOrder is a copy, and setting
                            // IsAscending changes only the entry stored in allOrders.
                            Order enfOrder = order.Value;
                            enfOrder.IsAscending = ascending;
                            debug.AppendFormat("Find order: {0} IsAscending:{1}\n", enfOrder.Keyword, enfOrder.IsAscending);
                            allOrders.Add(enfOrder);
                        }
                        else
                        {
                            // Invalid criteria when one sorted by the same order multiple times
                            throw new AqlBadFormatException(new AqlBadFormatError(0, String.Format("Duplicated order criteria: '{0}'", order.Value.Keyword)));
                        }
                    }
                }
            }

            // Set Filter and OrderBy for each TargetType
            foreach (TargetType type in m_targetTypes.Values)
            {
                Dictionary<String, List<Filter>> allPredicates;
                
                // Types with no criteria get a null Filter, which clears anything set before.
                // Every type then receives allOrders.
                if (allFilters.TryGetValue(type.Keyword, out allPredicates))
                {
                    type.Filter = Filter.GetFilter(allPredicates);
                }
                else
                {
                    type.Filter = null;
                }
                type.OrderByColumns = allOrders;
            }
        }

        private Predicate CreateSecondaryPredicate(PredicateFactory predicateFactory, AqlRules.AqlTreeNode predicateNode, StringBuilder debug)
        {
            // Only Unix command predicates get a secondary predicate, which parses the same text
            // again with the command full-text factory. Other factories, or a failed parse, yield
            // null, and the caller then files the primary alone.
            Predicate predicate = null;

            if (predicateFactory is UnixCommandPredicateFactory)
            {
                PredicateFactory secondaryFactory = new UnixCommandFullTextPredicateFactory();
                predicate = secondaryFactory.Parse(predicateNode.CapturedText);
                if (predicate == null)
                {
                    debug.AppendFormat("Fail to create secondary Predicate from '{0}'\n", predicateNode.CapturedText);
                }
            }

            return predicate;
        }

        /// <summary>
        /// Create AQL statement from Filter instances
        /// </summary>
        /// <returns>AQL statement</returns>
        private string GetFilterAql()
        {
            // mergedFilters maps one representative filter to the list of equivalent filters from
            // all types. The first type seeds one entry per filter it returns. Each later filter
            // joins the first entry of the same kind (NOT or plain) whose factory keyword matches
            // and whose CanMerge accepts it; otherwise it starts a new entry.
            Dictionary<Filter, List<Filter>> mergedFilters = new Dictionary<Filter, List<Filter>>();

            bool first = true;
            foreach (TargetType type in m_targetTypes.Values)
            {
                if (first)
                {
                    first = false;
                    // The casts further down require every filter returned by
                    // GetNotFiltersAndPredicates to be a Predicate or a NotFilter wrapping one.
                    foreach (List<Filter> typePredicates in Filter.GetNotFiltersAndPredicates(type.Filter).Values)
                    {
                        foreach (Filter filter in typePredicates)
                        {
                            List<Filter> filterTyeps = new List<Filter>();

                            filterTyeps.Add(filter);
                            mergedFilters.Add(filter, filterTyeps);
                        }
                    }
                }
                else
                {
                    foreach (List<Filter> typePredicates in Filter.GetNotFiltersAndPredicates(type.Filter).Values)
                    {
                        foreach (Filter filter in typePredicates)
                        {
                            bool merged = false;
                            // The break stops at the first matching entry, so a filter joins at
                            // most one group.
                            foreach (Filter key in mergedFilters.Keys)
                            {
                                if ((filter is NotFilter) && (key is NotFilter))
                                {
                                    Predicate predicate = (Predicate)((NotFilter)filter).Filter;
                                    Predicate otherPredicate = (Predicate)((NotFilter)key).Filter;

                                    if (predicate.Factory.Keyword == otherPredicate.Factory.Keyword && otherPredicate.CanMerge(predicate))
                                    {
                                        mergedFilters[key].Add(filter);
                                        merged = true;
                                        break;
                                    }
                                }
                                else if ((filter is Predicate) && (key is Predicate))
                                {
                                    Predicate predicate = (Predicate)filter;
                                    Predicate otherPredicate = (Predicate)key;

                                    if (predicate.Factory.Keyword == otherPredicate.Factory.Keyword && otherPredicate.CanMerge(predicate))
                                    {
                                        mergedFilters[key].Add(filter);
                                        merged = true;
                                        break;
                                    }
                                }
                            }

                            if (!merged)
                            {
                                List<Filter> filterTyeps = new List<Filter>();

                                filterTyeps.Add(filter);
                                mergedFilters.Add(filter, filterTyeps);
                            }
                        }
                    }
                }
            }

            // Remove TargetType tag from query if its all target types ex) Window Command.*
            // OK : windows_command.user IN("abc") 
            // Not OK : windows_command.user IN("abc") OR unix_command.user IN("abc")
            Dictionary<String, List<String>> predicatesList = new Dictionary<string, List<string>>();
            // An entry whose list is as long as the type count is written once without a type
            // prefix (ToAql(false)); otherwise each member is written with its prefix
            // (ToAql(true)). With two types that both hold a condition on field f, the list holds
            // 2 and one bare condition is written. If only one type holds it, the list holds 1 and
            // the prefixed form is used. With a single type, every condition is written bare.
            foreach (KeyValuePair<Filter, List<Filter>> filters in mergedFilters)
            {
                Predicate predicate = (filters.Key is NotFilter) ? (Predicate)((NotFilter)filters.Key).Filter : (Predicate)filters.Key;
                List<string> list;
                // Conditions are grouped by factory keyword, so conditions on the same field end
                // up next to each other in the output.
                if (!predicatesList.TryGetValue(predicate.Factory.Keyword, out list))
                {
                    list = new List<string>();
                    predicatesList.Add(predicate.Factory.Keyword, list);
                }
                if (filters.Value.Count == m_targetTypes.Count)
                {
                    // A negated condition is written as not(...) around the predicate's own AQL.
                    list.Add(String.Format((filters.Key is NotFilter) ? "not({0})" : "{0}", predicate.ToAql(false)));
                }
                else
                {
                    foreach (Filter filter in filters.Value)
                    {
                        predicate = (filter is NotFilter) ? (Predicate)((NotFilter)filter).Filter : (Predicate)filter;
                        list.Add(String.Format((filter is NotFilter) ? "not({0})" : "{0}", predicate.ToAql(true)));
                    }
                }
            }

            StringBuilder stringBuilder = new StringBuilder();
            bool firstCondition = true;
            foreach (KeyValuePair<string, List<string>> entry in predicatesList)
            {
                foreach (string str in entry.Value)
                {
                    // The first condition is preceded by a space and each later one by '; ', so
                    // conditions A, B and C give ' A; B; C'.
                    stringBuilder.AppendFormat(firstCondition ? " {0}" : "; {0}", str);
                    firstCondition = false;
                }
            }
            return stringBuilder.ToString();
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// A hash map that maps from TargetType.Keyword to TargetType itself
        /// </summary>
        protected System.Collections.Generic.Dictionary<string, TargetType> m_targetTypes = 
            new Dictionary<string, TargetType>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Plugins instance to hold all associated PredicateFactory, filters, and GroupFactory instance.
        /// </summary>
        private Plugins m_plugins;

        /// <summary>
        /// AQL statement for QuickWord
        /// </summary>
        private string m_quickQueryWord;

        /// <summary>
        /// Boolean value to checker QuickWord query type is OR or AND
        /// </summary>
        private bool m_isQuickQueryOrLogic = true;

        #endregion
    }
}
