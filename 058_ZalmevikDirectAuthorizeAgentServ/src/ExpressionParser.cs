/*
 * Evaluates filter expressions and breaks them into criteria. An expression is a "#version#"
 * prefix followed by bracketed comparisons such as ($(Name)=="value"), joined by && and ||. Parse
 * checks the prefix, then InnerParse uses a shunting-yard pass to turn the body into a postfix
 * list of FilterExpression items, each holding a variable name, a literal value or an operator.
 * Evaluate walks that list with a stack, takes variable values from a parameter dictionary, and
 * lets FilterExpression and its nested Operand compare the values as booleans, versions, decimals
 * or strings. GetCriteriaList walks the same postfix list, but instead of computing a result it
 * groups comparisons into dictionaries that && merges and || turns into caller-built criteria
 * objects. Internal syntax and form errors are caught in the public methods and rethrown as
 * ApplicationException; the optional static Logger receives verbose traces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalmevik.DirectAuthorize.Session.Common;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// Class to parse the expression to get required values and filter out the unmatched events
    /// </summary>
    internal static class ExpressionParser
    {
        #region Constants
        /// <summary>
        /// Highest expression version accepted. Parse throws NotSupportedException when the "#n#"
        /// prefix holds a larger number, while 0 and negative numbers pass.
        /// </summary>
        public const int CURRENT_VERSION = 1;

        /// <summary>
        /// Comparison operators without the ':' prefix ignore case (OrdinalIgnoreCase), and their
        /// ':'-prefixed twins below use Ordinal comparison. For example, ($(A)=="abc") is true when
        /// A is "ABC", but ($(A):=="abc") is false.
        /// </summary>
        public const string OPERATOR_EQUALS = "==";

        public const string OPERATOR_EQUALS_CASE_SENSITIVE = ":==";

        public const string OPERATOR_NOT_EQUALS = "!=";

        public const string OPERATOR_NOT_EQUALS_CASE_SENSITIVE = ":!=";

        /// <summary>
        /// Contains and not-contains search the raw text with IndexOf, whatever type Operand.Create
        /// infers for the values.
        /// </summary>
        public const string OPERATOR_CONTAINS = "~~";

        public const string OPERATOR_CONTAINS_CASE_SENSITIVE = ":~~";

        public const string OPERATOR_NOT_CONTAINS = "!~";

        public const string OPERATOR_NOT_CONTAINS_CASE_SENSITIVE = ":!~";

        /// <summary>
        /// InnerParse reads an operator as one run of characters up to the next letter, digit or
        /// special character, so "&gt;=" and "&lt;=" arrive whole rather than as "&gt;" followed by
        /// "=".
        /// </summary>
        public const string OPERATOR_GREATER_THAN = ">";

        public const string OPERATOR_GREATER_THAN_OR_EQUALS = ">=";

        public const string OPERATOR_SMALLER_THAN = "<";

        public const string OPERATOR_SMALLER_THAN_OR_EQUALS = "<=";

        /// <summary>
        /// Starts-with and ends-with have no case-sensitive variant; both compare with
        /// OrdinalIgnoreCase.
        /// </summary>
        public const string OPERATOR_STARTS_WITH = "@=";

        public const string OPERATOR_ENDS_WITH = "%=";

        /// <summary>
        /// An expression must begin with this character, a version number and this character again,
        /// as in "#1#(...)". Parse strips that prefix before InnerParse sees the text.
        /// </summary>
        private const char CHAR_VERSION_PREFIX = '#';

        /// <summary>
        /// A variable reference is written $(Name): this prefix, the open bracket, a name that
        /// starts with a letter and continues with letters or digits only, then the close bracket.
        /// </summary>
        private const char CHAR_MACRO_NAME_PREFIX = '$';

        private const char CHAR_MACRO_NAME_OPEN = '(';

        private const char CHAR_MACRO_NAME_CLOSE = ')';

        /// <summary>
        /// Literal values are enclosed in double quotes. Inside them a backslash escapes only a
        /// quote or another backslash; any other backslash is kept as written.
        /// </summary>
        private const char CHAR_VALUE_QUOTE = '"';

        private const char CHAR_VALUE_BACKSLASH = '\\';

        /// <summary>
        /// || binds loosest (priority 0) and &amp;&amp; next (priority 1), so in A &amp;&amp; B ||
        /// C the &amp;&amp; is applied first.
        /// </summary>
        private const string OPERATOR_OR = "||";

        private const string OPERATOR_AND = "&&";

        /// <summary>
        /// These bracket strings appear only in Priority, which ranks them -1 so that no operator
        /// ever pops an open-bracket marker off the operator stack.
        /// </summary>
        private const string CONDITION_OPEN = "(";

        private const string CONDITION_CLOSE = ")";

        #endregion

        #region Fields
        /// <summary>
        /// Characters that end an operator run in InnerParse. A macro, a bracket or a quote begins
        /// a new token, so in ==$(B) the run stops before the '$'.
        /// </summary>
        private static readonly char[] SPECIAL_CHARS = { CHAR_MACRO_NAME_PREFIX, CHAR_MACRO_NAME_OPEN, CHAR_MACRO_NAME_CLOSE, CHAR_VALUE_QUOTE };

        /// <summary>
        /// Characters that a preceding backslash makes literal inside a quoted value.
        /// </summary>
        private static readonly char[] VALUE_ESCAPED_CHARS = { CHAR_VALUE_QUOTE, CHAR_VALUE_BACKSLASH };

        /// <summary>
        /// Operators ranked at priority 2 by Priority, above &amp;&amp; and ||. Operator text that
        /// is not in this list and is not a bracket, &amp;&amp; or || makes Priority throw when it
        /// is ranked.
        /// </summary>
        private static readonly string[] COMPARISON_OPERATORS =
        {
            OPERATOR_EQUALS, OPERATOR_EQUALS_CASE_SENSITIVE, OPERATOR_NOT_EQUALS, OPERATOR_NOT_EQUALS_CASE_SENSITIVE,
            OPERATOR_CONTAINS, OPERATOR_CONTAINS_CASE_SENSITIVE, OPERATOR_NOT_CONTAINS, OPERATOR_NOT_CONTAINS_CASE_SENSITIVE,
            OPERATOR_GREATER_THAN, OPERATOR_GREATER_THAN_OR_EQUALS, OPERATOR_SMALLER_THAN, OPERATOR_SMALLER_THAN_OR_EQUALS, OPERATOR_STARTS_WITH, OPERATOR_ENDS_WITH
        };

        /// <summary>
        /// Unversioned filter texts that Parse would reject because they do not begin with '#';
        /// they are used only as lookup keys in LEGACY_WINAPP_FILTER_MAP. Their backslashes are
        /// single in the expression text, and the quote parser keeps them as literal characters
        /// because they are not followed by a quote or another backslash.
        /// </summary>
        private static readonly string[] LEGACY_WINAPP_FILTERS =
        {
            "(($(Path)==\"%systemroot%\")||($(Path)==\"%system32%\")||($(Path)==\"%program files%\")||($(Path)==\"%program files(x86)%\"))&&($(FileName)==\"mmc.exe\")"
            + "&&(($(Argument)~~\"%systemroot%\\system32\\comexp.msc\")||($(Argument)~~\"%systemroot%\\syswow64\\comexp.msc\")"
            + "||($(Argument)~~\"%systemroot%\\system32\\com\\comexp.msc\")||($(Argument)~~\"%systemroot%\\syswow64\\com\\comexp.msc\"))",

            "(($(Path)==\"%systemroot%\")||($(Path)==\"%system32%\")||($(Path)==\"%program files%\")||($(Path)==\"%program files(x86)%\"))"
            + "&&(($(FileName)==\"dfrgui.exe\")||(($(FileName)==\"mmc.exe\")&&(($(Argument)~~\"%systemroot%\\system32\\dfrg.msc\")||($(Argument)~~\"%systemroot%\\syswow64\\dfrg.msc\"))))",

            "(($(Path)==\"%systemroot%\")||($(Path)==\"%system32%\")||($(Path)==\"%program files%\")||($(Path)==\"%program files(x86)%\"))&&($(FileName)==\"mmc.exe\")"
            + "&&(($(Argument)~~\"%systemroot%\\system32\\eventvwr.msc\")||($(Argument)~~\"%systemroot%\\syswow64\\eventvwr.msc\"))",

            "(($(Path)==\"%systemroot%\")||($(Path)==\"%system32%\")||($(Path)==\"%program files%\")||($(Path)==\"%program files(x86)%\"))&&($(FileName)==\"mmc.exe\")"
            + "&&($(Argument)~~\"%systemroot%\\system32\\secpol.msc\")",

            "(($(Path)==\"%systemroot%\")||($(Path)==\"%system32%\")||($(Path)==\"%program files%\")||($(Path)==\"%program files(x86)%\"))&&($(FileName)==\"mmc.exe\")"
            + "&&(($(Argument)~~\"%systemroot%\\system32\\lusrmgr.msc\")||($(Argument)~~\"%systemroot%\\syswow64\\lusrmgr.msc\"))",

            "(($(Path)==\"%systemroot%\")||($(Path)==\"%system32%\")||($(Path)==\"%program files%\")||($(Path)==\"%program files(x86)%\"))&&($(FileName)==\"mmc.exe\")"
            + "&&(($(Argument)~~\"%systemroot%\\system32\\perfmon.msc\")||($(Argument)~~\"%systemroot%\\syswow64\\perfmon.msc\"))",

            "(($(Path)==\"%systemroot%\")||($(Path)==\"%system32%\")||($(Path)==\"%program files%\")||($(Path)==\"%program files(x86)%\"))&&($(FileName)==\"mmc.exe\")"
            + "&&(($(Argument)~~\"%systemroot%\\system32\\taskschd.msc\")||($(Argument)~~\"%systemroot%\\syswow64\\taskschd.msc\"))",

            "(($(Path)==\"%systemroot%\")||($(Path)==\"%system32%\")||($(Path)==\"%program files%\")||($(Path)==\"%program files(x86)%\"))&&(($(FileName)==\"mmc.exe\")&&(($(Argument)~~\"%systemroot%\\system32\\servermanager.msc\")"
            + "||($(Argument)~~\"%systemroot%\\syswow64\\servermanager.msc\"))||($(FileName)==\"ServerManagerLauncher.exe\")||($(FileName)==\"ServerManager.exe\")||($(FileName)==\"CompMgmtLauncher.exe\")"
            + "||(($(FileName)==\"mshta.exe\")&&(($(Argument)~~\"res://%systemroot%\\system32\\mys.dll/mys.hta\")"
            + "||($(Argument)~~\"res://%systemroot%\\syswow64\\mys.dll/mys.hta\"))))",

            "(($(Path)==\"%systemroot%\")||($(Path)==\"%system32%\")||($(Path)==\"%program files%\")||($(Path)==\"%program files(x86)%\"))"
            + "&&($(FileName)==\"mmc.exe\")&&(($(Argument)~~\"%systemroot%\\system32\\tsconfig.msc\")"
            + "||($(Argument)~~\"%systemroot%\\system32\\tscc.msc\"))",

            "(($(Path)==\"%systemroot%\")||($(Path)==\"%system32%\")||($(Path)==\"%program files%\")||($(Path)==\"%program files(x86)%\"))"
            + "&&($(FileName)==\"mmc.exe\")&&(($(Argument)~~\"%systemroot%\\system32\\WF.msc\")"
            + "||($(Argument)~~\"%systemroot%\\syswow64\\WF.msc\"))"
        };

        /// <summary>
        /// Versioned replacements for the legacy filters, index for index. Each four-backslash
        /// sequence in the C# source is two backslashes in the expression text, which the quote
        /// parser collapses to one, so a path value reads %systemroot%\system32\ after parsing. A
        /// semicolon-separated list of paths stays a single value, because InnerParse does not
        /// split quoted text.
        /// </summary>
        private static readonly string[] PREDEFINED_WINAPP_FILTERS =
        {
                "#1#($(FileType)==\"MSC\")&&($(FileName)==\"comexp.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\;%systemroot%\\\\system32\\\\com\\\\;%systemroot%\\\\syswow64\\\\com\\\\\")&&($(Argument)==\"\")",
                "#1#(($(FileType)==\"EXE\")&&($(FileName)==\"dfrgui.exe\")&&($(Path)==\"SYSTEMPATH\"))"
                + "||(($(FileType)==\"MSC\")&&($(FileName)==\"dfrg.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"\"))",
                "#1#($(FileType)==\"MSC\")&&($(FileName)==\"eventvwr.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"/s\")",
                "#1#($(FileType)==\"MSC\")&&($(FileName)==\"secpol.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\\")&&($(Argument)==\"/s\")",
                "#1#($(FileType)==\"MSC\")&&($(FileName)==\"lusrmgr.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"\")",
                "#1#($(FileType)==\"MSC\")&&($(FileName)==\"perfmon.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"/s\")",
                "#1#($(FileType)==\"MSC\")&&($(FileName)==\"taskschd.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"/s\")",
                "#1#(($(FileType)==\"MSC\")&&($(FileName)==\"servermanager.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"\"))"
                + "||(($(FileType)==\"EXE\")&&($(FileName)==\"ServerManagerLauncher.exe\")&&($(Path)==\"SYSTEMPATH\"))"
                + "||(($(FileType)==\"EXE\")&&($(FileName)==\"ServerManager.exe\")&&($(Path)==\"SYSTEMPATH\"))"
                + "||(($(FileType)==\"EXE\")&&($(FileName)==\"CompMgmtLauncher.exe\")&&($(Path)==\"SYSTEMPATH\"))"
                + "||(($(FileType)==\"EXE\")&&($(FileName)==\"mshta.exe\")&&($(Path)==\"SYSTEMPATH\")&&($(Argument)~~\"res://%systemroot%\\\\system32\\\\mys.dll/mys.hta\"))"
                + "||(($(FileType)==\"EXE\")&&($(FileName)==\"mshta.exe\")&&($(Path)==\"SYSTEMPATH\")&&($(Argument)~~\"res://%systemroot%\\\\syswow64\\\\mys.dll/mys.hta\"))"
                + "||(($(FileType)==\"EXE\")&&($(FileName)==\"cys.exe\")&&($(Path)==\"SYSTEMPATH\"))",
                "#1#(($(FileType)==\"MSC\")&&($(FileName)==\"tsconfig.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"\"))"
                + "||(($(FileType)==\"MSC\")&&($(FileName)==\"tscc.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\\")&&($(Argument)==\"/s\"))",
                "#1#($(FileType)==\"MSC\")&&($(FileName)==\"WF.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"\")"
        };

        /// <summary>
        /// Source expressions paired with the filters above, index for index. Each || branch
        /// repeats its filter's conditions and adds a $(Description) equality test, so
        /// GetCriteriaList on one of these yields one criteria per branch, each with a Description
        /// entry.
        /// </summary>
        private static readonly string[] PREDEFINED_WINAPP_SOURCES =
        {
                "#1#($(Description)==\"Default\")&&($(FileType)==\"MSC\")&&($(FileName)==\"comexp.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\;%systemroot%\\\\system32\\\\com\\\\;%systemroot%\\\\syswow64\\\\com\\\\\")&&($(Argument)==\"\")",
                "#1#(($(Description)==\"Default\")&&($(FileType)==\"EXE\")&&($(FileName)==\"dfrgui.exe\")&&($(Path)==\"SYSTEMPATH\"))"
                + "||(($(Description)==\"Legacy\")&&($(FileType)==\"MSC\")&&($(FileName)==\"dfrg.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"\"))",
                "#1#($(Description)==\"Default\")&&($(FileType)==\"MSC\")&&($(FileName)==\"eventvwr.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"/s\")",
                "#1#($(Description)==\"Default\")&&($(FileType)==\"MSC\")&&($(FileName)==\"secpol.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\\")&&($(Argument)==\"/s\")",
                "#1#($(Description)==\"Default\")&&($(FileType)==\"MSC\")&&($(FileName)==\"lusrmgr.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"\")",
                "#1#($(Description)==\"Default\")&&($(FileType)==\"MSC\")&&($(FileName)==\"perfmon.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"/s\")",
                "#1#($(Description)==\"Default\")&&($(FileType)==\"MSC\")&&($(FileName)==\"taskschd.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"/s\")",
                "#1#(($(Description)==\"Default\")&&($(FileType)==\"MSC\")&&($(FileName)==\"servermanager.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"\"))"
                + "||(($(Description)==\"Windows 2008 R2\")&&($(FileType)==\"EXE\")&&($(FileName)==\"ServerManagerLauncher.exe\")&&($(Path)==\"SYSTEMPATH\"))"
                + "||(($(Description)==\"Windows 2012\")&&($(FileType)==\"EXE\")&&($(FileName)==\"ServerManager.exe\")&&($(Path)==\"SYSTEMPATH\"))"
                + "||(($(Description)==\"Windows 2008\")&&($(FileType)==\"EXE\")&&($(FileName)==\"CompMgmtLauncher.exe\")&&($(Path)==\"SYSTEMPATH\"))"
                + "||(($(Description)==\"Windows 2003 or 2003 R2\")&&($(FileType)==\"EXE\")&&($(FileName)==\"mshta.exe\")&&($(Path)==\"SYSTEMPATH\")&&($(Argument)~~\"res://%systemroot%\\\\system32\\\\mys.dll/mys.hta\"))"
                + "||(($(Description)==\"Windows 2003 or 2003 R2 (WOW)\")&&($(FileType)==\"EXE\")&&($(FileName)==\"mshta.exe\")&&($(Path)==\"SYSTEMPATH\")&&($(Argument)~~\"res://%systemroot%\\\\syswow64\\\\mys.dll/mys.hta\"))"
                + "||(($(Description)==\"Configure Your Server Wizard\")&&($(FileType)==\"EXE\")&&($(FileName)==\"cys.exe\")&&($(Path)==\"SYSTEMPATH\"))",
                "#1#(($(Description)==\"Windows 2008 or later\")&&($(FileType)==\"MSC\")&&($(FileName)==\"tsconfig.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"\"))"
                + "||(($(Description)==\"Windows 2003/Windows 2003 R2\")&&($(FileType)==\"MSC\")&&($(FileName)==\"tscc.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\\")&&($(Argument)==\"/s\"))",
                "#1#($(Description)==\"Default\")&&($(FileType)==\"MSC\")&&($(FileName)==\"WF.msc\")&&($(Path)==\"%systemroot%\\\\system32\\\\;%systemroot%\\\\syswow64\\\\\")&&($(Argument)==\"\")"
        };

        /// <summary>
        /// Keys are the legacy texts; each value holds the replacement filter at index 0 and the
        /// replacement source at index 1, read in that order by ResolveLegacyApplicationFilter.
        /// Lookup uses the default case-sensitive string comparer, so only an exact copy of a
        /// legacy text matches.
        /// </summary>
        private static readonly Dictionary<string, string[]> LEGACY_WINAPP_FILTER_MAP =
            new Dictionary<string, string[]>
            {
                { LEGACY_WINAPP_FILTERS[0], new[] { PREDEFINED_WINAPP_FILTERS[0], PREDEFINED_WINAPP_SOURCES[0] } },
                { LEGACY_WINAPP_FILTERS[1], new[] { PREDEFINED_WINAPP_FILTERS[1], PREDEFINED_WINAPP_SOURCES[1] } },
                { LEGACY_WINAPP_FILTERS[2], new[] { PREDEFINED_WINAPP_FILTERS[2], PREDEFINED_WINAPP_SOURCES[2] } },
                { LEGACY_WINAPP_FILTERS[3], new[] { PREDEFINED_WINAPP_FILTERS[3], PREDEFINED_WINAPP_SOURCES[3] } },
                { LEGACY_WINAPP_FILTERS[4], new[] { PREDEFINED_WINAPP_FILTERS[4], PREDEFINED_WINAPP_SOURCES[4] } },
                { LEGACY_WINAPP_FILTERS[5], new[] { PREDEFINED_WINAPP_FILTERS[5], PREDEFINED_WINAPP_SOURCES[5] } },
                { LEGACY_WINAPP_FILTERS[6], new[] { PREDEFINED_WINAPP_FILTERS[6], PREDEFINED_WINAPP_SOURCES[6] } },
                { LEGACY_WINAPP_FILTERS[7], new[] { PREDEFINED_WINAPP_FILTERS[7], PREDEFINED_WINAPP_SOURCES[7] } },
                { LEGACY_WINAPP_FILTERS[8], new[] { PREDEFINED_WINAPP_FILTERS[8], PREDEFINED_WINAPP_SOURCES[8] } },
                { LEGACY_WINAPP_FILTERS[9], new[] { PREDEFINED_WINAPP_FILTERS[9], PREDEFINED_WINAPP_SOURCES[9] } }
            };



        /// <summary>
        /// The logger.
        /// </summary>
        public static ILogger Logger { get; set; }


        /// <summary>
        /// One postfix item produced by InnerParse, with exactly one of VariableName, ParsedValue
        /// or Operator set. Evaluate and GetCriteriaList test ParsedValue first (non-null, so an
        /// empty quoted value still counts), then a non-empty VariableName, and otherwise treat the
        /// item as an operator.
        /// </summary>
        private class FilterExpression
        {

            /// <summary>
            /// Only one property is set per item, so the null ones format as empty text and the
            /// result is just the name, the value or the operator.
            /// </summary>
            public override string ToString()
            {
                return string.Format("{0}{1}{2}",
                 this.VariableName,
                 this.ParsedValue,
                 this.Operator);
            }

            /// <summary>
            /// Gets or sets Name
            /// </summary>
            public string VariableName { get; set; }

            /// <summary>
            /// Gets or sets ValueCondition
            /// </summary>
            public string ParsedValue { get; set; }

            /// <summary>
            /// Gets or sets Operator
            /// </summary>
            public string Operator { get; set; }

            /// <summary>
            /// Applies this item's operator to two operands taken from the evaluation stack, with
            /// val1 as the left one. Both are re-typed by Operand.Create from their ToString text,
            /// so a bool pushed by an earlier comparison becomes "True" or "False" and is typed
            /// Boolean for &amp;&amp; and ||.
            /// </summary>
            public bool Evaluate(object val1, object val2)
            {
                bool result;
                // A null on either side yields false for every operator, including != and !~, so a
                // parameter that is present with a null value never satisfies any test.
                if (val1 == null || val2 == null)
                {
                    Verbose("Return false because at least one of the values is null: {0} {1} {2} ", val1 ?? "<null>", this.Operator, val2 ?? "<null>");
                    result = false;
                }
                else
                {
                    // The type is inferred for each value separately, so the two sides may get
                    // different types; ordering operators then throw, while equality falls back to
                    // comparing text.
                    Operand operand1 = Operand.Create(val1);
                    Operand operand2 = Operand.Create(val2);

                    Verbose("Evaluating expression: {0} {1} {2} ", operand1, this.Operator, operand2);

                    // InvalidOperationException thrown by Operand for mismatched or unsupported
                    // types is not converted here. It leaves ExpressionParser.Evaluate unwrapped,
                    // since that method translates only InvalidSyntaxException and
                    // NotSupportedException.
                    switch (this.Operator)
                    {
                        case OPERATOR_GREATER_THAN:
                            result = operand1 > operand2;
                            break;
                        case OPERATOR_GREATER_THAN_OR_EQUALS:
                            result = operand1 >= operand2;
                            break;
                        case OPERATOR_SMALLER_THAN:
                            result = operand1 < operand2;
                            break;
                        case OPERATOR_SMALLER_THAN_OR_EQUALS:
                            result = operand1 <= operand2;
                            break;
                        case OPERATOR_EQUALS:
                            // Case-insensitive equality: strings compare with OrdinalIgnoreCase,
                            // while two booleans, decimals or versions compare by value, so "007"
                            // equals "7".
                            result = operand1.Equals(operand2, StringComparison.OrdinalIgnoreCase);
                            break;
                        case OPERATOR_NOT_EQUALS:
                            result = !operand1.Equals(operand2, StringComparison.OrdinalIgnoreCase);
                            break;
                        case OPERATOR_CONTAINS:
                            // Contains ignores the inferred type and searches the raw text, so
                            // "10.5" contains "0.5".
                            result = operand1.Contains(operand2, StringComparison.OrdinalIgnoreCase);
                            break;
                        case OPERATOR_NOT_CONTAINS:
                            result = !operand1.Contains(operand2, StringComparison.OrdinalIgnoreCase);
                            break;
                        case OPERATOR_STARTS_WITH:
                            result = operand1.StartsWith(operand2, StringComparison.OrdinalIgnoreCase);
                            break;
                        case OPERATOR_ENDS_WITH:
                            result = operand1.EndsWith(operand2, StringComparison.OrdinalIgnoreCase);
                            break;
                        case OPERATOR_EQUALS_CASE_SENSITIVE:
                            result = operand1.Equals(operand2, StringComparison.Ordinal);
                            break;
                        case OPERATOR_NOT_EQUALS_CASE_SENSITIVE:
                            result = !operand1.Equals(operand2, StringComparison.Ordinal);
                            break;
                        case OPERATOR_CONTAINS_CASE_SENSITIVE:
                            result = operand1.Contains(operand2, StringComparison.Ordinal);
                            break;
                        case OPERATOR_NOT_CONTAINS_CASE_SENSITIVE:
                            result = !operand1.Contains(operand2, StringComparison.Ordinal);
                            break;
                        // && and || receive the results of earlier comparisons as operands, and
                        // both must be typed Boolean or Operand throws. Both sides have already
                        // been evaluated, so there is no short-circuiting.
                        case OPERATOR_OR:
                            result = operand1.Or(operand2);
                            break;
                        case OPERATOR_AND:
                            result = operand1.And(operand2);
                            break;
                        // Operator text that matches none of the known operators throws
                        // InvalidSyntaxException, which Evaluate turns into an
                        // ApplicationException.
                        default:
                            throw new InvalidSyntaxException("Invalid operator: " + this.Operator);
                    }
                }
                return result;
            }
            /// <summary>
            /// Typed wrapper around the text of one operand. The text is kept as given and parsed
            /// again in each comparison through GetBoolean, GetDecimal or GetVersion; the ValueType
            /// chosen once by Create decides which parser is used.
            /// </summary>
            private class Operand
            {
                #region Constructors

                /// <summary>
                /// Formats as value(Type), for example 5(Decimal), for the verbose evaluation
                /// trace.
                /// </summary>
                public override string ToString()
                {
                    return string.Format("{0}({1})", this.m_value, Enum.GetName(typeof(ValueType), this.m_type));
                }

                /// <summary>
                /// Picks the type by trying parsers in a fixed order: Boolean, then Version, then
                /// Decimal, then String. The order matters. "1.5" has two components, so it becomes
                /// a Version rather than a Decimal, and comparing it with "2" (a Decimal, since one
                /// component is not a valid Version) throws a type mismatch. "12" becomes Decimal,
                /// "-3" Decimal because Version rejects it, and "abc" String.
                /// </summary>
                public static Operand Create(object val)
                {
                    if (val == null)
                    {
                        throw new InvalidOperationException("Operand is null");
                    }

                    string value = val.ToString();

                    // bool.TryParse accepts "true" and "false" in any letter case, so "TRUE" is
                    // typed Boolean.
                    if (bool.TryParse(value, out var boolValue))
                    {
                        return new Operand(value, ValueType.Boolean);
                    }

                    // The Version constructor throws for fewer than two or more than four
                    // components, non-numeric parts or negative parts; any such failure moves on
                    // to the decimal test.
                    try
                    {
                        Version versionValue = new Version(val.ToString());
                        return new Operand(value, ValueType.Version);
                    }
                    catch (Exception)
                    {

                    }

                    // decimal.TryParse reads the text using the current culture's number format.
                    if (decimal.TryParse(val.ToString(), out var decimalValue))
                    {
                        return new Operand(value, ValueType.Decimal);
                    }

                    // Anything else, including empty text, becomes a String. A String supports
                    // equality, contains, starts-with and ends-with, but not ordering or logical
                    // operators.
                    return new Operand(value, ValueType.String);
                }

                private Operand(string value, ValueType type)
                {
                    this.m_value = value;
                    this.m_type = type;
                }

                #endregion

                #region Type Range Check

                /// <summary>
                /// Ordering operators accept only Decimal and Version operands; a Boolean or String
                /// side throws InvalidOperationException before any value is parsed.
                /// </summary>
                private static void VerifyComparisonType(Operand operand)
                {
                    if (operand.m_type != ValueType.Decimal &&
                        operand.m_type != ValueType.Version)
                    {
                        throw new InvalidOperationException(
                            string.Format("Invalid operand type for comparison ({0})", operand.m_type));
                    }
                }

                /// <summary>
                /// Passes for each of the four ValueType members currently defined; the contains,
                /// starts-with and ends-with checks below list the same four.
                /// </summary>
                private static void VerifyEqualityType(Operand operand)
                {
                    if (operand.m_type != ValueType.Boolean &&
                        operand.m_type != ValueType.Decimal &&
                        operand.m_type != ValueType.String &&
                        operand.m_type != ValueType.Version)
                    {
                        throw new InvalidOperationException(
                            string.Format("Invalid operand type for equals ({0})", operand.m_type));
                    }
                }

                private static void VerifyContainsType(Operand operand)
                {
                    if (operand.m_type != ValueType.Boolean &&
                        operand.m_type != ValueType.Decimal &&
                        operand.m_type != ValueType.String &&
                        operand.m_type != ValueType.Version)
                    {
                        throw new InvalidOperationException(
                            string.Format("Invalid operand type for contains ({0})", operand.m_type));
                    }
                }

                private static void VerifyStartsWithType(Operand operand)
                {
                    if (operand.m_type != ValueType.Boolean &&
                        operand.m_type != ValueType.Decimal &&
                        operand.m_type != ValueType.String &&
                        operand.m_type != ValueType.Version)
                    {
                        throw new InvalidOperationException(
                            string.Format("Invalid operand type for starts with ({0})", operand.m_type));
                    }
                }

                private static void VerifyEndsWithType(Operand operand)
                {
                    if (operand.m_type != ValueType.Boolean &&
                        operand.m_type != ValueType.Decimal &&
                        operand.m_type != ValueType.String &&
                        operand.m_type != ValueType.Version)
                    {
                        throw new InvalidOperationException(
                            string.Format("Invalid operand type for ends with ({0})", operand.m_type));
                    }
                }

                /// <summary>
                /// &amp;&amp; and || need both sides to be Boolean, which holds when both come from
                /// earlier comparisons or from quoted "true"/"false" values.
                /// </summary>
                private static void VerifyLogicalType(Operand operand)
                {
                    if (operand.m_type != ValueType.Boolean)
                    {
                        throw new InvalidOperationException(
                            string.Format("Invalid operand type for logical operation ({0})", operand.m_type));
                    }
                }

                #endregion

                #region Value Validaton

                /// <summary>
                /// Callers reach this only after checking that the operand is typed Boolean, so the
                /// text already parsed once in Create.
                /// </summary>
                private static bool GetBoolean(string value)
                {
                    if (bool.TryParse(value, out var boolValue))
                    {
                        return boolValue;
                    }

                    throw new InvalidOperationException(
                        string.Format("Invalid boolean value: {0}", value));
                }

                private static decimal GetDecimal(string value)
                {
                    if (decimal.TryParse(value, out var decimalValue))
                    {
                        return decimalValue;
                    }

                    throw new InvalidOperationException(
                        string.Format("Invalid decimal value: {0}", value));
                }

                /// <summary>
                /// Any constructor failure is reported as InvalidOperationException naming the
                /// offending text; the original exception is not attached as the inner exception.
                /// </summary>
                private static Version GetVersion(string value)
                {
                    try
                    {
                        return new Version(value);
                    }
                    catch
                    {
                        throw new InvalidOperationException(
                            string.Format("Invalid version value: {0}", value));
                    }
                }

                #endregion

                #region Operators

                /// <summary>
                /// Both operands must share one type. Two Decimals compare numerically and two
                /// Versions compare component by component, so "1.10" &gt;= "1.9" is true, although
                /// as decimals 1.10 is less than 1.9.
                /// </summary>
                private bool InnerGreaterThanOrEquals(Operand operand)
                {
                    // Mixed types, such as a Decimal "2" against a Version "1.5", throw instead of
                    // falling back to text.
                    if (this.m_type != operand.m_type)
                    {
                        throw new InvalidOperationException(
                            string.Format("Operand type not match for greater than or equals ({0} vs {1})", this.m_type, operand.m_type));
                    }

                    if (this.m_type == ValueType.Decimal)
                    {
                        decimal value1 = GetDecimal(this.m_value);
                        decimal value2 = GetDecimal(operand.m_value);
                        return value1 >= value2;
                    }

                    if (this.m_type == ValueType.Version)
                    {
                        Version version1 = GetVersion(this.m_value);
                        Version version2 = GetVersion(operand.m_value);
                        // Built from the two helpers, which treat an undefined Build or Revision
                        // as 0, so "1.2" >= "1.2.0" holds.
                        return VersionGreaterThan(version1, version2) || VersionEquals(version1, version2);
                    }

                    throw new InvalidOperationException(
                            string.Format("Invalid operand type for greater than or equals ({0})", this.m_type));
                }

                /// <summary>
                /// Strict greater-than: equal Versions such as "1.2" and "1.2.0" return false.
                /// </summary>
                private bool InnerGreaterThan(Operand operand)
                {
                    if (this.m_type != operand.m_type)
                    {
                        throw new InvalidOperationException(
                            string.Format("Operand type not match for greater than ({0} vs {1})", this.m_type, operand.m_type));
                    }

                    if (this.m_type == ValueType.Decimal)
                    {
                        decimal value1 = GetDecimal(this.m_value);
                        decimal value2 = GetDecimal(operand.m_value);
                        return value1 > value2;
                    }

                    if (this.m_type == ValueType.Version)
                    {
                        Version version1 = GetVersion(this.m_value);
                        Version version2 = GetVersion(operand.m_value);
                        return VersionGreaterThan(version1, version2);
                    }

                    throw new InvalidOperationException(
                            string.Format("Invalid operand type for greater than ({0})", this.m_type));
                }

                private bool InnerSmallerThanOrEquals(Operand operand)
                {
                    if (this.m_type != operand.m_type)
                    {
                        throw new InvalidOperationException(
                            string.Format("Operand type not match for smaller than or equals ({0} vs {1})", this.m_type, operand.m_type));
                    }

                    if (this.m_type == ValueType.Decimal)
                    {
                        decimal value1 = GetDecimal(this.m_value);
                        decimal value2 = GetDecimal(operand.m_value);
                        return value1 <= value2;
                    }

                    if (this.m_type == ValueType.Version)
                    {
                        Version version1 = GetVersion(this.m_value);
                        Version version2 = GetVersion(operand.m_value);
                        return VersionSmallerThan(version1, version2) || VersionEquals(version1, version2);
                    }

                    throw new InvalidOperationException(
                            string.Format("Invalid operand type for smaller than or equals ({0})", this.m_type));
                }

                /// <summary>
                /// Same shape as the greater-than methods with the comparison reversed; &lt;= on
                /// Versions again accepts equality through VersionEquals.
                /// </summary>
                private bool InnerSmallerThan(Operand operand)
                {
                    if (this.m_type != operand.m_type)
                    {
                        throw new InvalidOperationException(
                            string.Format("Operand type not match for smaller than ({0} vs {1})", this.m_type, operand.m_type));
                    }

                    if (this.m_type == ValueType.Decimal)
                    {
                        decimal value1 = GetDecimal(this.m_value);
                        decimal value2 = GetDecimal(operand.m_value);
                        return value1 < value2;
                    }

                    if (this.m_type == ValueType.Version)
                    {
                        Version version1 = GetVersion(this.m_value);
                        Version version2 = GetVersion(operand.m_value);
                        return VersionSmallerThan(version1, version2);
                    }

                    throw new InvalidOperationException(
                            string.Format("Invalid operand type for smaller than ({0})", this.m_type));
                }

                /// <summary>
                /// Type-aware equality. Differing types compare as text with the given comparison;
                /// matching Boolean, Decimal or Version types compare parsed values. The comparison
                /// type therefore affects only String operands and mixed pairs, so "TRUE" :==
                /// "true" is true because both sides are Boolean.
                /// </summary>
                private bool InnerEquals(Operand operand, StringComparison comparisonType)
                {
                    // Mixed types fall back to text: "10" (Decimal) against "10.0" (Version)
                    // compares "10" with "10.0" and is false.
                    if (this.m_type != operand.m_type)
                    {
                        return string.Equals(this.m_value, operand.m_value, comparisonType);
                    }

                    if (this.m_type == ValueType.Boolean)
                    {
                        bool value1 = GetBoolean(this.m_value);
                        bool value2 = GetBoolean(operand.m_value);
                        return value1 == value2;
                    }

                    if (this.m_type == ValueType.Decimal)
                    {
                        decimal value1 = GetDecimal(this.m_value);
                        decimal value2 = GetDecimal(operand.m_value);
                        return value1 == value2;
                    }

                    if (this.m_type == ValueType.Version)
                    {
                        Version version1 = GetVersion(this.m_value);
                        Version version2 = GetVersion(operand.m_value);
                        return VersionEquals(version1, version2);
                    }

                    return string.Equals(this.m_value, operand.m_value, comparisonType);
                }

                /// <summary>
                /// Plain substring test on the stored text. An empty right-hand value is found in
                /// any string, so ~~ "" is true for every left value.
                /// </summary>
                private bool InnerContains(Operand operand, StringComparison comparisonType)
                {
                    string str1 = this.m_value;
                    string str2 = operand.m_value;

                    return str1.IndexOf(str2, comparisonType) >= 0;
                }

                /// <summary>
                /// As with Contains, an empty right-hand value makes starts-with true for any left
                /// value.
                /// </summary>
                private bool InnerStartsWith(Operand operand, StringComparison comparisonType)
                {
                    string str1 = this.m_value;
                    string str2 = operand.m_value;

                    return str1.StartsWith(str2, comparisonType);
                }

                private bool InnerEndsWith(Operand operand, StringComparison comparisonType)
                {
                    string str1 = this.m_value;
                    string str2 = operand.m_value;

                    return str1.EndsWith(str2, comparisonType);
                }

                private bool InnerAnd(Operand operand)
                {
                    if (this.m_type != operand.m_type)
                    {
                        throw new InvalidOperationException(
                            string.Format("Operand type not match for AND ({0} vs {1})", this.m_type, operand.m_type));
                    }

                    if (this.m_type == ValueType.Boolean)
                    {
                        bool value1 = GetBoolean(this.m_value);
                        bool value2 = GetBoolean(operand.m_value);
                        return value1 && value2;
                    }

                    throw new InvalidOperationException(
                            string.Format("Invalid operand type for AND ({0})", this.m_type));
                }

                /// <summary>
                /// Same rules as InnerAnd: only two Booleans combine, and any other pairing throws.
                /// </summary>
                private bool InnerOr(Operand operand)
                {
                    if (this.m_type != operand.m_type)
                    {
                        throw new InvalidOperationException(
                            string.Format("Operand type not match for OR ({0} vs {1})", this.m_type, operand.m_type));
                    }

                    if (this.m_type == ValueType.Boolean)
                    {
                        bool value1 = GetBoolean(this.m_value);
                        bool value2 = GetBoolean(operand.m_value);
                        return value1 || value2;
                    }

                    throw new InvalidOperationException(
                            string.Format("Invalid operand type for OR ({0})", this.m_type));
                }

                private static bool VersionGreaterThan(Version version1, Version version2)
                {
                    if (Math.Max(version1.Major, 0) > Math.Max(version2.Major, 0))
                        return true;

                    if (Math.Max(version1.Major, 0) == Math.Max(version2.Major, 0))
                    {
                        if (Math.Max(version1.Minor, 0) > Math.Max(version2.Minor, 0))
                            return true;

                        if (Math.Max(version1.Minor, 0) == Math.Max(version2.Minor, 0))
                        {
                            if (Math.Max(version1.Build, 0) > Math.Max(version2.Build, 0))
                                return true;

                            if (Math.Max(version1.Build, 0) == Math.Max(version2.Build, 0)
                                && Math.Max(version1.Revision, 0) > Math.Max(version2.Revision, 0))
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Mirror of VersionGreaterThan with each comparison reversed.
                /// </summary>
                private static bool VersionSmallerThan(Version version1, Version version2)
                {
                    if (Math.Max(version1.Major, 0) < Math.Max(version2.Major, 0))
                        return true;

                    if (Math.Max(version1.Major, 0) == Math.Max(version2.Major, 0))
                    {
                        if (Math.Max(version1.Minor, 0) < Math.Max(version2.Minor, 0))
                            return true;

                        if (Math.Max(version1.Minor, 0) == Math.Max(version2.Minor, 0))
                        {
                            if (Math.Max(version1.Build, 0) < Math.Max(version2.Build, 0))
                                return true;

                            if (Math.Max(version1.Build, 0) == Math.Max(version2.Build, 0)
                                && Math.Max(version1.Revision, 0) < Math.Max(version2.Revision, 0))
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }

                /// <summary>
                /// Compares all four components with undefined ones counted as 0; the order of the
                /// checks does not change the result.
                /// </summary>
                private static bool VersionEquals(Version version1, Version version2)
                {
                    return Math.Max(version1.Build, 0) == Math.Max(version2.Build, 0)
                        && Math.Max(version1.Major, 0) == Math.Max(version2.Major, 0)
                        && Math.Max(version1.Minor, 0) == Math.Max(version2.Minor, 0)
                        && Math.Max(version1.Revision, 0) == Math.Max(version2.Revision, 0);
                }

                #region Operator_>=

                /// <summary>
                /// The type checks run before the value comparison, so a String or Boolean side
                /// fails with an "Invalid operand type" message rather than a type-mismatch one.
                /// </summary>
                public static bool operator >=(Operand operand1, Operand operand2)
                {
                    // Value range check
                    VerifyComparisonType(operand1);
                    VerifyComparisonType(operand2);

                    // Value compare
                    return operand1.InnerGreaterThanOrEquals(operand2);
                }

                #endregion

                #region Operator_>

                public static bool operator >(Operand operand1, Operand operand2)
                {
                    // Value range check
                    VerifyComparisonType(operand1);
                    VerifyComparisonType(operand2);

                    // Value compare
                    return operand1.InnerGreaterThan(operand2);
                }

                #endregion

                #region Operator_<=

                public static bool operator <=(Operand operand1, Operand operand2)
                {
                    // Value range check
                    VerifyComparisonType(operand1);
                    VerifyComparisonType(operand2);

                    // Value compare
                    return operand1.InnerSmallerThanOrEquals(operand2);
                }

                #endregion

                #region Operator_<

                public static bool operator <(Operand operand1, Operand operand2)
                {
                    // Value range check
                    VerifyComparisonType(operand1);
                    VerifyComparisonType(operand2);

                    // Value compare
                    return operand1.InnerSmallerThan(operand2);
                }

                #endregion



                #region Equals

                /// <summary>
                /// Used for == and != and their case-sensitive variants in FilterExpression. The
                /// comparison type is passed through to the text fallback in InnerEquals.
                /// </summary>
                public bool Equals(Operand operand, StringComparison comparisonType)
                {
                    // Value range check
                    VerifyEqualityType(this);
                    VerifyEqualityType(operand);

                    // Value compare
                    return InnerEquals(operand, comparisonType);
                }

                #endregion



                #region Contains

                /// <summary>
                /// The type checks pass for every defined ValueType, so Contains always goes on to
                /// compare the raw text.
                /// </summary>
                public bool Contains(Operand operand, StringComparison comparisonType)
                {
                    // Value range check
                    VerifyContainsType(this);
                    VerifyContainsType(operand);

                    // Value compare
                    return InnerContains(operand, comparisonType);
                }

                #endregion

                #region StartsWith

                /// <summary>
                /// Prefix tests also run on the raw text, so "1.20" starts with "1.2", although as
                /// Versions the two differ.
                /// </summary>
                public bool StartsWith(Operand operand, StringComparison comparisonType)
                {
                    // Value range check
                    VerifyStartsWithType(this);
                    VerifyStartsWithType(operand);

                    // Value compare
                    return InnerStartsWith(operand, comparisonType);
                }

                #endregion

                #region EndsWith

                public bool EndsWith(Operand operand, StringComparison comparisonType)
                {
                    // Value range check
                    VerifyEndsWithType(this);
                    VerifyEndsWithType(operand);

                    // Value compare
                    return InnerEndsWith(operand, comparisonType);
                }

                #endregion

                #region Operator_&&

                /// <summary>
                /// Called for &amp;&amp; in FilterExpression.Evaluate after both sides were
                /// computed and converted back to "True"/"False" text.
                /// </summary>
                public bool And(Operand operand)
                {
                    // Value range check
                    VerifyLogicalType(this);
                    VerifyLogicalType(operand);

                    // Value compare
                    return InnerAnd(operand);
                }

                #endregion

                #region Operator_||

                /// <summary>
                /// Called for || once both sides are already computed Booleans.
                /// </summary>
                public bool Or(Operand operand)
                {
                    // Value range check
                    VerifyLogicalType(this);
                    VerifyLogicalType(operand);

                    // Value compare
                    return InnerOr(operand);
                }

                #endregion

                /// <summary>
                /// Object equality reuses InnerEquals with Ordinal comparison, so two Decimals "7"
                /// and "007" are equal here although their texts differ.
                /// </summary>
                public override bool Equals(object obj)
                {
                    return obj != null && GetType() == obj.GetType() && InnerEquals((Operand)obj, StringComparison.Ordinal);
                }

                public override int GetHashCode()
                {
                    return base.GetHashCode();
                }

                #endregion

                /// <summary>
                /// Original text of the operand, parsed again by each comparison.
                /// </summary>
                private readonly string m_value;

                /// <summary>
                /// Type decided once by Create; it selects the parser and which operators are
                /// allowed.
                /// </summary>
                private readonly ValueType m_type;

                private enum ValueType
                {
                    Boolean,
                    Decimal,
                    String,
                    Version,
                }
            }

        }

        #endregion

        /// <summary>
        /// Raised for malformed expression text. It is private to ExpressionParser, and Evaluate
        /// and GetCriteriaList translate it into ApplicationException.
        /// </summary>
        [Serializable]
        private class InvalidSyntaxException : Exception
        {
            public InvalidSyntaxException() { }
            public InvalidSyntaxException(string message) : base(message) { }
            public InvalidSyntaxException(string message, Exception inner) : base(message, inner) { }
            protected InvalidSyntaxException(
              System.Runtime.Serialization.SerializationInfo info,
              System.Runtime.Serialization.StreamingContext context)
                : base(info, context) { }
        }

        #region Exceptions

        /// <summary>
        /// Raised by GetCriteriaList when the postfix items do not form comparisons joined by
        /// &amp;&amp; and || in a shape it can convert; only that method catches it.
        /// </summary>
        [Serializable]
        private class IncorrectFormException : Exception
        {
            public IncorrectFormException() { }
            public IncorrectFormException(string message) : base(message) { }
            public IncorrectFormException(string message, Exception inner) : base(message, inner) { }
            protected IncorrectFormException(
                System.Runtime.Serialization.SerializationInfo info,
                System.Runtime.Serialization.StreamingContext context)
                : base(info, context) { }
        }

        #endregion

        #region MyRegion

        /// <summary>
        /// Verbose tracing is optional: with Logger unset every call does nothing. The arguments
        /// are passed to the logger unformatted.
        /// </summary>
        private static void Verbose(string message, params object[] args)
        {
            if (Logger != null)
            {
                Logger.Verbose(message, args);
            }
        }

        /// <summary>
        /// With an Exception argument this overload is chosen over the params one, so the exception
        /// reaches the logger as an exception rather than as a format argument.
        /// </summary>
        private static void Verbose(string message, Exception ex)
        {
            if (Logger != null)
            {
                Logger.Verbose(message, ex);
            }
        }

        #endregion

        /// <summary>
        /// Evaluate the expression
        /// </summary>
        /// <param name="expression">parsed expression</param>
        /// <param name="parameters">parameters required to evaluate</param>
        /// <returns>evaluate result</returns>
        public static bool Evaluate(string expression, Dictionary<string, object> parameters)
        {
            // Parses the expression into postfix order and evaluates it with an object stack.
            // Values push their text, variables push the caller's parameter object, and each
            // operator replaces its two operands with a bool. Example:
            // #1#(($(A)=="x")&&($(B)>"3")) with A set to "X" and B to 5 gives A x == B 3 > &&,
            // which reduces to True, True, then True.
            try
            {
                // Parse expression to Evaluable and put operands and result in stack
                Stack<object> st = new Stack<object>();

                // Parse throws InvalidSyntaxException or NotSupportedException for a bad prefix or
                // body; both are caught below.
                List<FilterExpression> conditions = Parse(expression);
                foreach (FilterExpression con in conditions)
                {
                    // operand is a value
                    if (con.ParsedValue != null)
                    {
                        // Literal values are pushed as strings, so numbers and versions are
                        // inferred again from the text by Operand.Create.
                        st.Push(con.ParsedValue);
                        continue;
                    }

                    // operand is a variable
                    if (!string.IsNullOrEmpty(con.VariableName))
                    {
                        // Every referenced variable must be a key in parameters. A missing key
                        // throws InvalidOperationException, which this method does not translate.
                        if (!parameters.ContainsKey(con.VariableName))
                        {
                            throw new InvalidOperationException("Cannot get the value of " + con.VariableName);
                        }

                        // The parameter object itself is pushed; a null value here later makes its
                        // comparison false instead of throwing.
                        st.Push(parameters[con.VariableName]);
                        continue;
                    }

                    // operator
                    // The stack is a LIFO stack. The top most element was pushed last.
                    // e.g. for "a == 1", when "a" is pushed first and "1" is pushed last,
                    // the first pop is "1" and the second pop is "a".
                    // So the "val2" be computed before "val1" in below statement
                    object val2 = st.Pop();
                    // Popping the right operand first and then the left keeps the order the
                    // comparison needs, which matters for ordering, contains, starts-with and
                    // ends-with. With fewer than two items on the stack, Pop throws
                    // InvalidOperationException.
                    object val1 = st.Pop();
                    // The bool result is pushed back so that an enclosing && or || can consume it
                    // as an operand.
                    object result = con.Evaluate(val1, val2);
                    st.Push(result);
                }

                // An empty expression produces no items, so this Pop throws
                // InvalidOperationException on the empty stack.
                object finalResult = st.Pop();

                // Leftover items mean the operators did not consume all operands, for example two
                // bracketed comparisons with no && or || between them.
                if (st.Any())
                {
                    // can't evaluate
                    throw new InvalidSyntaxException("The operands are not consumed completely.");
                }

                // The last item must read as a boolean. A lone value, or a variable whose value is
                // not "true" or "false", fails here.
                if (!bool.TryParse(finalResult.ToString(), out var status))
                {
                    // can't evaluate
                    throw new InvalidSyntaxException("The expression cannot be evaluated.");
                }

                return status;
            }
            catch (InvalidSyntaxException exception)
            {
                Verbose("Failed to get the criteria list from filter with invalid syntax.", exception);
                // Callers see an ApplicationException carrying a resource message, with the
                // internal exception kept as InnerException.
                throw new ApplicationException(Properties.Resources.ErrorApplicationFilterInvalidSyntax, exception);
            }
            catch (NotSupportedException exception)
            {
                Verbose("Failed to get the criteria list from unsupported filter.", exception);
                throw new ApplicationException(Properties.Resources.ErrorApplicationFilterNotSupported, exception);
            }
        }

        /// <summary>
        /// Get the criteria list from expression
        /// </summary>
        /// <typeparam name="TCriteria">type of criteria</typeparam>
        /// <param name="expression">expression</param>
        /// <param name="createFunc">the function that creates a criteria instance</param>
        /// <returns>Criteria list</returns>
        public static IList<TCriteria> GetCriteriaList<TCriteria>(string expression,
            Func<Dictionary<string, KeyValuePair<string, string>>, TCriteria> createFunc)
        {
            // Converts a filter expression into a list of criteria. Each comparison becomes a
            // one-entry dictionary from variable name to (operator, value), && merges
            // dictionaries, and || closes criteria off through createFunc, giving one criteria per
            // top-level || branch in expression order. Example:
            // #1#(($(A)=="1")&&($(B)!="2"))||($(C)=="3") gives A 1 == B 2 != && C 3 == ||, which
            // produces {A:(==,1), B:(!=,2)} and then {C:(==,3)}.
            try
            {
                // Throw exception if the parameter TCriteria is an incorrect form.
                if (typeof(TCriteria) == typeof(Dictionary<string, KeyValuePair<string, string>>))
                    throw new IncorrectFormException("TCriteria should not be a Dictionary<string, KeyValuePair<string, string>>");

                // A null or empty expression yields an empty list without parsing. Whitespace-only
                // text goes to Parse, which returns no items, so it also ends with an empty list.
                if (string.IsNullOrEmpty(expression))
                {
                    return new List<TCriteria>();
                }

                Verbose(string.Format("Get criteria list from expression: {0}", expression));

                List<FilterExpression> conditions = Parse(expression);
                // The stack mixes three kinds of item: strings (names and values), pending
                // dictionaries for && groups, and finished TCriteria from ||. That is why
                // TCriteria must not be the dictionary type: the is TCriteria tests could not tell
                // a finished criteria from a pending group.
                Stack<object> evaluationStack = new Stack<object>();
                foreach (FilterExpression condition in conditions)
                {
                    // Values are pushed as plain strings; the comparison step tells them apart
                    // from names only by position, the left one being the name.
                    if (condition.ParsedValue != null)
                    {
                        evaluationStack.Push(condition.ParsedValue);
                        continue;
                    }

                    if (!string.IsNullOrEmpty(condition.VariableName))
                    {
                        // Variable names are pushed as bare strings, just like values.
                        evaluationStack.Push(condition.VariableName);
                        continue;
                    }

                    // && needs two pending dictionaries. A finished TCriteria on either side, as
                    // in (A||B)&&C, is not a dictionary and fails as incorrect form, so || may
                    // appear only above && groups.
                    if (condition.Operator == OPERATOR_AND)
                    {
                        try
                        {
                            // Pop on a stack with too few items throws InvalidOperationException,
                            // which is caught below and rethrown as IncorrectFormException.
                            object operand2 = evaluationStack.Pop();
                            object operand1 = evaluationStack.Pop();

                            Dictionary<string, KeyValuePair<string, string>> operand2Dictionary = operand2 as Dictionary<string, KeyValuePair<string, string>>;

                            if (operand2Dictionary == null)
                            {
                                throw new IncorrectFormException("Expression is not in a correct form.");
                            }

                            Dictionary<string, KeyValuePair<string, string>> operand1Dictionary = operand1 as Dictionary<string, KeyValuePair<string, string>>;
                            if (operand1Dictionary == null)
                            {
                                throw new IncorrectFormException("Expression is not in a correct form.");
                            }

                            // Entries of the right group are copied into the left one only for
                            // names the left group lacks, so the first condition on a name wins:
                            // ($(U)=="a")&&($(U)!="b") keeps only U:(==,a).
                            foreach (KeyValuePair<string, KeyValuePair<string, string>> op2Variable in operand2Dictionary)
                            {
                                if (!operand1Dictionary.ContainsKey(op2Variable.Key))
                                {
                                    operand1Dictionary.Add(op2Variable.Key, new KeyValuePair<string, string>(op2Variable.Value.Key, op2Variable.Value.Value));
                                }
                            }

                            // Add into operand1Dictionary
                            evaluationStack.Push(operand1Dictionary);
                        }
                        catch (InvalidOperationException exception)
                        {
                            // Stack underflow inside the && step is reported as incorrect form
                            // rather than as the raw InvalidOperationException.
                            throw new IncorrectFormException(exception.Message, exception);
                        }

                        continue;
                    }

                    // || turns its operands into criteria. The left one may already be a TCriteria
                    // from an earlier || in a chain; the right one must still be a dictionary.
                    // With A||B||C the postfix A B || C || leaves three criteria on the stack,
                    // since each || pushes both sides back.
                    if (condition.Operator == OPERATOR_OR)
                    {
                        try
                        {
                            object operand2 = evaluationStack.Pop();
                            object operand1 = evaluationStack.Pop();

                            // A left operand already converted by a previous || is pushed back
                            // unchanged, so it is not passed to createFunc a second time.
                            if (operand1 is TCriteria)
                            {
                                evaluationStack.Push(operand1);
                            }
                            else
                            {
                                Dictionary<string, KeyValuePair<string, string>> operand1Dictionary = operand1 as Dictionary<string, KeyValuePair<string, string>>;
                                if (operand1Dictionary == null)
                                {
                                    throw new IncorrectFormException("Expression is not in a correct form.");
                                }

                                // createFunc receives the merged dictionary; an
                                // InvalidOperationException it throws is also reported as
                                // incorrect form.
                                evaluationStack.Push(createFunc(operand1Dictionary));
                            }

                            // Convert Dictionary to TCriteria
                            Dictionary<string, KeyValuePair<string, string>> operand2Dictionary = operand2 as Dictionary<string, KeyValuePair<string, string>>;
                            // The right side must still be a dictionary, so a || whose right side
                            // is itself an || result, as in A||(B||C), fails as incorrect form.
                            if (operand2Dictionary == null)
                            {
                                throw new IncorrectFormException("Expression is not in a correct form.");
                            }
                            evaluationStack.Push(createFunc(operand2Dictionary));
                        }
                        catch (InvalidOperationException exception)
                        {
                            throw new IncorrectFormException(exception.Message, exception);
                        }

                        continue;
                    }

                    // For comparison operators
                    try
                    {
                        // A comparison pops its value and then its name, and both must be strings.
                        // An operand that is already a dictionary or a criteria, or a left side
                        // with an empty name, fails as incorrect form; an empty quoted value is
                        // allowed.
                        string val = evaluationStack.Pop() as string;
                        string var = evaluationStack.Pop() as string;

                        if (!string.IsNullOrEmpty(var) && val != null)
                        {
                            Dictionary<string, KeyValuePair<string, string>> operand = new Dictionary<string, KeyValuePair<string, string>>();
                            // The operator text is stored as given, so case-sensitive variants
                            // keep their ':' prefix for the criteria builder.
                            operand.Add(var, new KeyValuePair<string, string>(condition.Operator, val));
                            evaluationStack.Push(operand);
                        }
                        else
                        {
                            throw new IncorrectFormException("Expression is not in a correct form.");
                        }
                    }
                    catch (InvalidOperationException exception)
                    {
                        // Too few items for a comparison is also reported as incorrect form.
                        throw new IncorrectFormException(exception.Message, exception);
                    }
                }

                // If there is only one criteria in the expression, ex:
                // 1. app=="app1"
                // 2. user=="user1" && user!="user2" && user!="user3"
                // 3. group=="group1" && group=="group2" && group!="group3" && (TIME >= "20170221-060000" && TIME <= "20170221-180000")
                // 4. TIME >= "20170221-060000" && TIME <= "20170221-180000"
                if (evaluationStack.Count == 1)
                {
                    // A single dictionary left over means the expression had no top-level ||, so
                    // it is converted here; a single TCriteria is pushed back unchanged.
                    object operand = evaluationStack.Pop();
                    Dictionary<string, KeyValuePair<string, string>> operandDictionary = operand as Dictionary<string, KeyValuePair<string, string>>;
                    if (operandDictionary == null)
                    {
                        // A lone string, from an expression with no operator, is pushed back for
                        // the check below, which rejects it.
                        evaluationStack.Push(operand);
                    }
                    else
                    {
                        evaluationStack.Push(createFunc(operandDictionary));
                    }
                }

                // When items remain, every one must already be a criteria. A leftover string or
                // dictionary, such as two bracketed comparisons with no operator between them, is
                // reported as invalid syntax.
                if (evaluationStack.Any() && !evaluationStack.All(c => c is TCriteria))
                {
                    // can't merge
                    throw new InvalidSyntaxException("The expression cannot be evaluated.");
                }

                // Enumerating a Stack yields the most recently pushed item first, so Reverse
                // restores expression order: for A||B||C the list is A, B, C.
                return evaluationStack.Reverse().OfType<TCriteria>().ToList();
            }
            catch (InvalidSyntaxException exception)
            {
                Verbose("Failed to get the criteria list.", exception);
                // Each internal failure kind maps to its own resource message, and the original
                // exception stays as InnerException.
                throw new ApplicationException(Properties.Resources.ErrorApplicationFilterInvalidSyntax, exception);
            }
            catch (IncorrectFormException exception)
            {
                Verbose("Failed to get the criteria list.", exception);
                throw new ApplicationException(Properties.Resources.ErrorApplicationFilterIncorrectForm, exception);
            }
            catch (NotSupportedException exception)
            {
                Verbose("Failed to get the criteria list.", exception);
                throw new ApplicationException(Properties.Resources.ErrorApplicationFilterNotSupported, exception);
            }
        }


        /// <summary>
        /// Resolve the legacy application filter
        /// </summary>
        /// <param name="applicationFilter">application filter</param>
        /// <param name="applicationSource">application source</param>
        /// <returns>application filter</returns>
        public static string ResolveLegacyApplicationFilter(string applicationFilter, ref string applicationSource)
        {
            // Swaps a legacy filter text for its versioned filter and, through ref, replaces
            // applicationSource with the matching source expression. Any other text, including an
            // already versioned one, is returned unchanged and applicationSource keeps the
            // caller's value. A null applicationFilter makes the dictionary lookup throw
            // ArgumentNullException.
            string filter = applicationFilter;
            if (LEGACY_WINAPP_FILTER_MAP.ContainsKey(applicationFilter))
            {
                filter = LEGACY_WINAPP_FILTER_MAP[applicationFilter][0];
                // The filter and the source come from the same map entry, so they always form a
                // matching pair.
                applicationSource = LEGACY_WINAPP_FILTER_MAP[applicationFilter][1];
                Verbose("Legacy application filter found, replaced with new filter format.");
            }

            return filter;
        }

        /// <summary>
        /// Parse the expression
        /// </summary>
        /// <param name="expString">expression</param>
        /// <returns>list of Parsed Conditions</returns>
        private static List<FilterExpression> Parse(string expString)
        {
            // Surrounding whitespace is ignored, and null or blank input yields an empty list,
            // which each public caller handles in its own way.
            expString = expString?.Trim();
            if (string.IsNullOrEmpty(expString))
            {
                return new List<FilterExpression>();
            }

            // check expression version
            if (expString.StartsWith(CHAR_VERSION_PREFIX.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                // The prefix needs at least "#n#" plus one character of body; anything shorter, or
                // anything without '#' first, falls through to the invalid-format throw.
                if (expString.Length > 2)
                {
                    // The second '#' must come after at least one version character and before the
                    // last character, so "##..." and a bare "#1#" with no body are both rejected.
                    int indexOfSecondVersionPrefix = expString.IndexOf(CHAR_VERSION_PREFIX, 1);

                    if (indexOfSecondVersionPrefix > 1 && indexOfSecondVersionPrefix < expString.Length - 1)
                    {
                        int lengthOfVersion = indexOfSecondVersionPrefix - 1;

                        string strVersion = expString.Substring(1, lengthOfVersion);
                        // The text between the two '#' must be an integer, so "#v1#" fails as
                        // invalid syntax.
                        if (!int.TryParse(strVersion, out var expVersion))
                        {
                            throw new InvalidSyntaxException("Version is not an integer.");
                        }

                        // A version above CURRENT_VERSION is reported as NotSupportedException,
                        // which both public methods map to the not-supported message rather than
                        // the syntax one.
                        if (expVersion > CURRENT_VERSION)
                        {
                            throw new NotSupportedException("This version is not supported.");
                        }

                        // Only the body after the second '#' is tokenized.
                        return InnerParse(expString.Substring(indexOfSecondVersionPrefix + 1));
                    }
                }
            }

            // Reached for any text that does not start with '#' or has a malformed prefix,
            // including the unversioned legacy filters.
            throw new InvalidSyntaxException("The expression is not in a valid format.");
        }

        /// <summary>
        /// Parse the expression to get conditions
        /// </summary>
        /// <param name="expString">expression</param>
        /// <returns>list of Parsed Conditions</returns>
        private static List<FilterExpression> InnerParse(string expString)
        {
            // Tokenizes the body and reorders it into postfix with a shunting-yard pass. A macro
            // or quoted token is held in val until the next operator or close bracket: before an
            // operator it is emitted as a VariableName, before ')' as a ParsedValue. The position
            // decides the role, not the syntax, and each comparison is expected inside brackets so
            // that its right-hand value is emitted. Example: ($(A)=="x") gives VariableName A,
            // ParsedValue x, Operator ==.
            List<FilterExpression> plist = new List<FilterExpression>();
            // Open-bracket count, used to reject a ')' with no matching '(' and an unclosed '(' at
            // the end.
            int level = 0; // number of open bracket
            // Pending operand text from the last macro or quote. Null means none is pending, while
            // an empty string from "" still counts as one.
            string val = null;
            // Operator stack holding "(" markers and operator texts that wait to be emitted by
            // priority.
            Stack<string> st = new Stack<string>();

            for (int i = 0; i < expString.Length; i++)
            {
                // Advances i past whitespace and stops the loop at the end of the text, so
                // whitespace between tokens is ignored outside quotes.
                if (!SkipSpaces(expString, ref i))
                {
                    break;
                }

                char curCh = expString[i];

                // macro name
                if (curCh == CHAR_MACRO_NAME_PREFIX)
                {
                    // A '$' must be followed by '(' and a name; a '$' as the last character is
                    // rejected.
                    if (i == expString.Length - 1)
                    {
                        throw new InvalidSyntaxException("Macro name is not closed properly.");
                    }

                    char nextCh = expString[i + 1];
                    if (nextCh != CHAR_MACRO_NAME_OPEN)
                    {
                        throw new InvalidSyntaxException(string.Format("'{0}' is expected after '{1}'.", CHAR_MACRO_NAME_OPEN, CHAR_MACRO_NAME_PREFIX));
                    }

                    // Scans the name from just after "$(" up to the next ')'. A nested '(' or a
                    // missing ')' is an error.
                    int startIndex = i + 2;
                    int actualStartIndex = startIndex;
                    StringBuilder sb = new StringBuilder();

                    bool macroNameProperlyClosed = false;
                    while (startIndex < expString.Length)
                    {
                        char charAtStartIndex = expString[startIndex];
                        if (charAtStartIndex == CHAR_MACRO_NAME_OPEN)
                        {
                            throw new InvalidSyntaxException("Macro name is not closed properly.");
                        }

                        if (charAtStartIndex == CHAR_MACRO_NAME_CLOSE)
                        {
                            // "$()" with no name is rejected.
                            if (sb.ToString().Trim().Length == 0)
                            {
                                throw new InvalidSyntaxException("Macro name is empty.");
                            }

                            val = sb.ToString().Trim();
                            macroNameProperlyClosed = true;
                            break;
                        }

                        // The first character must be a letter and later ones letters or digits;
                        // spaces inside the name are rejected, so $(File Name) fails.
                        if (startIndex == actualStartIndex)
                        {
                            if (!char.IsLetter(charAtStartIndex))
                            {
                                throw new InvalidSyntaxException("Macro name must start with a letter.");
                            }
                        }
                        else
                        {
                            if (!char.IsLetterOrDigit(charAtStartIndex))
                            {
                                throw new InvalidSyntaxException("Macro name contains character which is not an alphabet or digit.");
                            }
                        }

                        sb.Append(charAtStartIndex);
                        startIndex++;
                    }

                    if (!macroNameProperlyClosed)
                    {
                        throw new InvalidSyntaxException("Macro name is not closed properly.");
                    }

                    // i now points at the macro's ')', which must not be read again as a closing
                    // bracket; the for loop's increment moves past it.
                    i = startIndex;
                }
                // open bracket
                else if (curCh == CHAR_MACRO_NAME_OPEN)
                {
                    // An open bracket is pushed as a marker that stops operator popping until its
                    // matching ')'.
                    level++;
                    st.Push(curCh.ToString());
                }
                // close bracket
                else if (curCh == CHAR_MACRO_NAME_CLOSE)
                {
                    // Closing more brackets than were opened is an error.
                    if (level == 0)
                    {
                        throw new InvalidSyntaxException("Brackets are not open.");
                    }

                    level--;

                    // var (left operand/right operand)
                    if (val != null)
                    {
                        // A pending operand right before ')' is the right-hand side of a
                        // comparison and is emitted as a value.
                        plist.Add(new FilterExpression
                        {
                            ParsedValue = val
                        });
                    }

                    val = null;

                    // push option from st to plist
                    try
                    {
                        // Emits operators down to the nearest "(" marker; Peek on an emptied stack
                        // throws InvalidOperationException, which is reported as unbalanced
                        // brackets.
                        while (!st.Peek().Equals(CHAR_MACRO_NAME_OPEN.ToString()))
                        {
                            plist.Add(new FilterExpression
                            {
                                Operator = st.Pop()
                            });
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        throw new InvalidSyntaxException("Brackets are not properly closed.");
                    }

                    // remove the open bracket.
                    st.Pop();
                }
                // quote
                else if (curCh == CHAR_VALUE_QUOTE)
                {
                    // Reads a quoted value from the character after the opening quote to the next
                    // unescaped quote, and i ends on the closing quote. A backslash before a quote
                    // or a backslash is dropped and the next character kept, so the text a\"b
                    // gives a"b.
                    int startIndex = i + 1;

                    bool quoteProperlyClosed = false;
                    StringBuilder sb = new StringBuilder();
                    while (startIndex < expString.Length)
                    {
                        char charAtStartIndex = expString[startIndex];
                        if (charAtStartIndex == CHAR_VALUE_BACKSLASH)
                        {
                            int nextIndex = startIndex + 1;
                            // A backslash as the very last character of the expression is
                            // rejected.
                            if (nextIndex == expString.Length)
                            {
                                throw new InvalidSyntaxException("Already reached to the end of string.");
                            }

                            if (VALUE_ESCAPED_CHARS.Contains(expString[nextIndex]))
                            {
                                sb.Append(expString[nextIndex]);
                                startIndex = startIndex + 2;
                                continue;
                            }
                        }
                        else if (charAtStartIndex == CHAR_VALUE_QUOTE)
                        {
                            // An unescaped quote ends the value; i is set to this index
                            // afterwards.
                            quoteProperlyClosed = true;
                            break;
                        }

                        // Any other character, including a backslash not followed by a quote or
                        // backslash, is copied as is, so a\s stays a\s.
                        sb.Append(charAtStartIndex);
                        startIndex++;
                    }

                    if (!quoteProperlyClosed)
                    {
                        throw new InvalidSyntaxException("Quote is not properly closed.");
                    }

                    // The value is trimmed, so " x " and "x" are the same value, and spaces at
                    // either end can never be matched.
                    val = sb.ToString().Trim();
                    i = startIndex;
                }
                //Special Char Operator
                else if (!char.IsLetterOrDigit(curCh))
                {
                    // Any other non-letter, non-digit character starts an operator. The pending
                    // operand, if there is one, is its left side and is emitted as a variable
                    // name.
                    string op = curCh.ToString();

                    // var (left operand)
                    if (val != null)
                    {
                        plist.Add(new FilterExpression()
                        {
                            VariableName = val
                        });
                    }

                    val = null;


                    // Collects the operator run up to the next letter, digit, '$', bracket or
                    // quote, then backs up one so that the for loop's increment lands on that
                    // character.
                    StringBuilder sb = new StringBuilder();
                    int startIndex = i;
                    while (startIndex < expString.Length)
                    {
                        char charAtStartIndex = expString[startIndex];
                        if (char.IsLetterOrDigit(charAtStartIndex) || SPECIAL_CHARS.Contains(charAtStartIndex))
                        {
                            startIndex = startIndex - 1;
                            break;
                        }

                        sb.Append(charAtStartIndex);
                        startIndex++;
                    }

                    // An operator run that reaches the end of the text, with nothing after it, is
                    // rejected.
                    if (startIndex == expString.Length)
                    {
                        throw new InvalidSyntaxException("Already reached to the end of string.");
                    }

                    if (sb.Length == 0)
                    {
                        throw new InvalidSyntaxException("An operator is expected.");
                    }

                    // Spaces absorbed into the run are trimmed, so "== " becomes "=="; spaces
                    // inside the run stay, and "= =" is not a known operator.
                    op = sb.ToString().Trim();
                    i = startIndex;

                    // Operators of equal or higher priority are emitted first, which makes && and
                    // || left-associative: A && B && C becomes A B && C &&. Brackets rank -1 and
                    // are never popped here.
                    while (st.Count > 0 && Priority(st.Peek()) >= Priority(op))
                    {
                        plist.Add(new FilterExpression
                        {
                            Operator = st.Pop()
                        });
                    }

                    // The new operator waits on the stack until a lower-priority operator, a ')'
                    // or the end of the text emits it.
                    st.Push(op);
                }
                // Left over char treat as error.
                else
                {
                    // Letters or digits outside a macro or quote, such as a bare name or number,
                    // are rejected.
                    throw new InvalidSyntaxException("Invalid character is found.");
                }
            }

            // remaining variables
            if (level > 0)
            {
                // An unmatched '(' at the end is rejected.
                throw new InvalidSyntaxException("Brackets are not properly closed.");
            }

            while (st.Count > 0)
            {
                // Operators left after the last token are emitted from the top of the stack down,
                // so for bracketed comparisons A || B && C the postfix ends with && and then ||.
                plist.Add(new FilterExpression
                {
                    Operator = st.Pop()
                });
            }

            return plist;
        }

        /// <summary>
        /// Moves index to the first non-whitespace character at or after it, and returns false when
        /// none is left.
        /// </summary>
        private static bool SkipSpaces(string expression, ref int index)
        {
            while (index < expression.Length)
            {
                char ch = expression[index];

                if (!char.IsWhiteSpace(ch))
                {
                    break;
                }

                index++;
            }

            return index < expression.Length;
        }

        /// <summary>
        /// Ranks operator text for the shunting-yard step: || 0, &amp;&amp; 1, comparisons 2,
        /// brackets -1. Any other text, including null or empty text, throws
        /// InvalidSyntaxException.
        /// </summary>
        private static int Priority(string x)
        {
            if (!string.IsNullOrEmpty(x))
            {
                if (x.Equals(OPERATOR_OR))
                    return 0;

                // &&
                if (x.Equals(OPERATOR_AND))
                    return 1;

                // >, < ,<=, >=, ==, !=, ~~, !~
                if (COMPARISON_OPERATORS.Contains(x))
                    return 2;

                if (x.Equals(CONDITION_OPEN) ||
                    x.Equals(CONDITION_CLOSE))
                    return -1; // not exist
            }

            throw new InvalidSyntaxException("Unknown operator: " + x);
        }
    }
}
