using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// The AQL grammar: the patterns of each clause and predicate, and the parse of a whole
    /// statement into a tree of named nodes (what AqlCommand.ToString writes and AqlCommand
    /// reads back).
    ///   [version] type= t1, t2; groupby= g1, g2; orderby= f1 ASC, f2 DESC criterion; criterion; ...
    /// A criterion is a predicate ("field op value", "target.field op value") or not(predicate).
    /// A statement with no clause and no predicate is a quick query: words (or "phrases"), all of
    /// them required, or a list joined by OR.
    /// </summary>
    public static class AqlRules
    {
        public const string AQL_VERSION = "aql1.0";

        public const string ID_PATTERN = @"[A-Za-z_][A-Za-z0-9_\-]*";
        public const string FIELD_PATTERN = @"[A-Za-z_][A-Za-z0-9_]*(?:\.[A-Za-z_][A-Za-z0-9_]*)?";

        public const string TYPE_HEADER_PATTERN = @"type";
        public const string GROUPBY_HEADER_PATTERN = @"groupby";
        public const string ORDERBY_HEADER_PATTERN = @"orderby";

        public const string TYPE_PATTERN = TYPE_HEADER_PATTERN + @"\s*(?:=|:)\s*" + ID_PATTERN + @"(?:\s*,\s*" + ID_PATTERN + @")*";
        public const string GROUPBY_PATTERN = GROUPBY_HEADER_PATTERN + @"\s*(?:=|:)\s*" + ID_PATTERN + @"(?:\s*,\s*" + ID_PATTERN + @")*";
        public const string ORDERBY_PATTERN = ORDERBY_HEADER_PATTERN + @"\s*(?:=|:)\s*" + FIELD_PATTERN + @"(?:\s+(?:ASC|DESC|asc|desc))?(?:\s*,\s*" + FIELD_PATTERN + @"(?:\s+(?:ASC|DESC|asc|desc))?)*";

        public const string PREDEFINED_TIME = "today|yesterday|this week|last week|this month|last month|this year|last year";

        private const string IS = @"^\s*" + FIELD_PATTERN + @"\s+is\s+(?:not\s+)?";

        public const string DATETIME_BEFORE_PATTERN = IS + @"before\s+(?<time>.+?)\s*$";
        public const string DATETIME_AFTER_PATTERN = IS + @"after\s+(?<time>.+?)\s*$";
        public const string DATETIME_BETWEEN_PATTERN = IS + @"between\s+(?<time>.+?)\s+and\s+(?<time>.+?)\s*$";
        public const string DATETIME_PAST_PATTERN = IS + @"in_past\s+(?<period>\d+\s*(?:day|hour|minute)s?)\s*$";
        public const string DATETIME_PREDEFINE_PATTERN = IS + @"(?<predefined>" + PREDEFINED_TIME + @")\s*$";

        public const string ENUM_EQUAL_PATTERN = @"^\s*" + FIELD_PATTERN + @"\s*=\s*(?<enum>[A-Za-z0-9_\-]+)\s*$";
        public const string ENUM_NOTEQUAL_PATTERN = @"^\s*" + FIELD_PATTERN + @"\s*!=\s*(?<enum>[A-Za-z0-9_\-]+)\s*$";

        public const string NUM_GT_PATTERN = @"^\s*" + FIELD_PATTERN + @"\s*>\s*(?<number>\d+)\s*$";
        public const string NUM_LT_PATTERN = @"^\s*" + FIELD_PATTERN + @"\s*<\s*(?<number>\d+)\s*$";

        /// <summary>
        /// field = "a", "b" (any of), field != "a" (none of), field *= "a", "b" (all of). A phrase
        /// is written in doubled quotes: ""a b"".
        /// </summary>
        public const string AD_STRING_EQUAL_PATTERN = @"^\s*" + FIELD_PATTERN
            + @"\s*(?:(?<string_not_equal>!=)|(?<string_contain_all_equal>\*=)|=)\s*"
            + @"""+(?<string>[^""]*)""+(?:\s*,\s*""+(?<string>[^""]*)""+)*\s*$";

        /// <summary>
        /// Quick query words joined by OR: a OR "a phrase" OR b.
        /// </summary>
        public const string QUICK_OR_CLAUSE_PATTERN = @"^\s*(?:""(?<quickword_or>[^""]*)""|(?<quickword_or>[^\s""]+))"
            + @"(?:\s+OR\s+(?:""(?<quickword_or>[^""]*)""|(?<quickword_or>[^\s""]+)))+\s*$";

        private const string PREDICATE_PATTERN = @"^\s*(?<field>" + FIELD_PATTERN + @")\s*(?:!=|\*=|=|<|>|\s+is\s)";
        private const string NOT_PATTERN = @"^\s*not\s*\((?<predicate>.*)\)\s*$";
        private const string ORDERBY_ITEM_PATTERN = @"(?<orderby_column>" + FIELD_PATTERN + @")(?:\s+(?<orderby_order>ASC|DESC|asc|desc))?";

        /// <summary>
        /// A complete AQL prefix: optional version, clauses and criteria up to a ';'.
        /// </summary>
        public const string AQL_PATTERN = @"^\s*(?:" + AQL_VERSION + @"\s+)?(?:(?:" + TYPE_PATTERN + "|" + GROUPBY_PATTERN + "|" + ORDERBY_PATTERN + "|" + FIELD_PATTERN + @"\s*(?:!=|\*=|=|<|>|\s+is\s)[^;]*)\s*;\s*)+$";

        /// <summary>
        /// One node of the parsed statement: its rule name, the text it stands for and the nodes
        /// inside it.
        /// </summary>
        public class AqlTreeNode
        {
            private readonly List<AqlTreeNode> m_children = new List<AqlTreeNode>();

            public AqlTreeNode(string name, string capturedText)
            {
                Name = name;
                CapturedText = capturedText;
            }

            public string Name { get; private set; }

            public string CapturedText { get; private set; }

            public List<AqlTreeNode> Children
            {
                get { return m_children; }
            }
        }

        /// <summary>
        /// Parses an AQL statement. The root's children are "version", one "type" per target
        /// keyword, one "groupby" per group keyword, one "orderby" per order column (children
        /// "orderby_column", "orderby_order"), "predicate" (child "field") and "not" (child
        /// "predicate") per criterion; or, for a quick query, "quickword_or_clause" or one
        /// "quickword_and" per word.
        /// </summary>
        public static AqlTreeNode ParseTree(string aqlStatement, out bool quickwordFound)
        {
            quickwordFound = false;
            var root = new AqlTreeNode("aql", aqlStatement);
            string text = (aqlStatement ?? string.Empty).Trim();

            Match version = Regex.Match(text, @"^" + Regex.Escape(AQL_VERSION) + @"(?=\s|$)");
            if (version.Success)
            {
                root.Children.Add(new AqlTreeNode("version", version.Value));
                text = text.Substring(version.Length).Trim();
            }

            var rest = new List<string>();
            foreach (string part in SplitCriteria(text))
            {
                Match clause = Regex.Match(part, @"^(?<header>type|groupby|orderby)\s*(?:=|:)\s*(?<list>.*)$", RegexOptions.Singleline);
                if (!clause.Success)
                {
                    rest.Add(part);
                    continue;
                }

                string header = clause.Groups["header"].Value;
                string list = clause.Groups["list"].Value;
                if (header == "orderby")
                {
                    // No ';' follows the order clause: the first criterion starts after the last
                    // "column [ASC|DESC]" item.
                    Match items = Regex.Match(list, @"^\s*" + ORDERBY_ITEM_PATTERN + @"(?:\s*,\s*" + ORDERBY_ITEM_PATTERN + @")*");
                    if (!items.Success)
                    {
                        throw new AqlBadFormatException(new AqlBadFormatError(0, string.Format("Invalid order clause: '{0}'", part)));
                    }
                    CaptureCollection columns = items.Groups["orderby_column"].Captures;
                    foreach (Capture column in columns)
                    {
                        var orderby = new AqlTreeNode("orderby", column.Value);
                        orderby.Children.Add(new AqlTreeNode("orderby_column", column.Value));
                        foreach (Capture order in items.Groups["orderby_order"].Captures)
                        {
                            // The order belongs to the column it follows, before the next column.
                            int next = NextIndex(columns, column);
                            if (order.Index > column.Index && order.Index < next)
                            {
                                orderby.Children.Add(new AqlTreeNode("orderby_order", order.Value));
                            }
                        }
                        root.Children.Add(orderby);
                    }
                    string remainder = list.Substring(items.Length).Trim();
                    if (remainder.Length > 0)
                    {
                        rest.Add(remainder);
                    }
                    continue;
                }

                foreach (string item in list.Split(','))
                {
                    string keyword = item.Trim();
                    if (!Regex.IsMatch(keyword, "^" + ID_PATTERN + "$"))
                    {
                        throw new AqlBadFormatException(new AqlBadFormatError(0, string.Format("Invalid {0} clause: '{1}'", header, part)));
                    }
                    root.Children.Add(new AqlTreeNode(header, keyword));
                }
            }

            bool hasClause = root.Children.Exists(node => node.Name != "version");
            bool allCriteria = rest.TrueForAll(part => Regex.IsMatch(part, NOT_PATTERN) || Regex.IsMatch(part, PREDICATE_PATTERN));

            if (!hasClause && !allCriteria)
            {
                // Quick query
                quickwordFound = true;
                string words = string.Join(" ", rest.ToArray());
                if (Regex.IsMatch(words, QUICK_OR_CLAUSE_PATTERN))
                {
                    root.Children.Add(new AqlTreeNode("quickword_or_clause", words));
                }
                else
                {
                    foreach (Match word in Regex.Matches(words, @"""(?<word>[^""]*)""|(?<word>[^\s""]+)"))
                    {
                        root.Children.Add(new AqlTreeNode("quickword_and", word.Groups["word"].Value));
                    }
                }
                return root;
            }

            foreach (string part in rest)
            {
                Match not = Regex.Match(part, NOT_PATTERN);
                if (not.Success)
                {
                    var notNode = new AqlTreeNode("not", part);
                    notNode.Children.Add(CreatePredicateNode(not.Groups["predicate"].Value.Trim()));
                    root.Children.Add(notNode);
                }
                else
                {
                    root.Children.Add(CreatePredicateNode(part));
                }
            }
            return root;
        }

        private static AqlTreeNode CreatePredicateNode(string text)
        {
            Match predicate = Regex.Match(text, PREDICATE_PATTERN);
            if (!predicate.Success)
            {
                throw new AqlBadFormatException(new AqlBadFormatError(0, string.Format("Invalid query criteria: '{0}'", text)));
            }
            var node = new AqlTreeNode("predicate", text);
            node.Children.Add(new AqlTreeNode("field", predicate.Groups["field"].Value));
            return node;
        }

        private static int NextIndex(CaptureCollection captures, Capture capture)
        {
            foreach (Capture other in captures)
            {
                if (other.Index > capture.Index)
                {
                    return other.Index;
                }
            }
            return int.MaxValue;
        }

        /// <summary>
        /// Splits at each ';' that is outside double quotes.
        /// </summary>
        private static IEnumerable<string> SplitCriteria(string text)
        {
            int start = 0;
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (text[i] == ';' && !quoted))
                {
                    string part = text.Substring(start, i - start).Trim();
                    if (part.Length > 0)
                    {
                        yield return part;
                    }
                    start = i + 1;
                }
                else if (text[i] == '"')
                {
                    quoted = !quoted;
                }
            }
        }
    }
}
