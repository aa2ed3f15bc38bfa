/*
 * Holds help text for the predicate keywords, with members named as in KeywordsDisplay and
 * KeywordsCriteriaDisplay. Only Text, Command, Module, CommandName and SessionId carry text; the
 * rest are empty strings.
 */
using System;

namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    public static class KeywordsDescription
    {
        public const String Machine = "";
        public const String Time = "";
        public const String User = "";
        public const String AuditStore = "";
        /// <summary>
        /// Concatenating string literals is folded at compile time, so these multi-line values
        /// remain valid const fields.
        /// </summary>
        public const String Text = "For Example:\r\n" +
                                   "Type \"file1.docx\" to search for sessions where Microsoft Word was used to edit a document named \"file1.docx\";\r\n" +
                                   "or type \"--verbose\" to search for sessions where the UNIX command included the \"--verbose\" parameter.";
        /// <summary>
        /// Line breaks differ between entries: Command and CommandName use bare \n and end with
        /// \n\r\n, while Text and Module use \r\n. Code that splits on one separator gets different
        /// line counts per entry.
        /// </summary>
        public const String Command = "For Example:\r\n" +
                                   "Type a search phrase (dacontrol --enable) to search for sessions where the string \"dacontrol --enable\" was returned as output.\n" +
                                   "To search multiple phrases, enter each one on separate line.\n\r\n";
        public const String Module = "For Example:\r\n" +
                                     "Type \"Microsoft Word\" or \"Winword\" to search for sessions where the Microsoft Word was used.\r\n\r\n\r\n\r\n";
        public const String Comment = "";
        public const String State = "";
        public const String Review = "";
        public const String CommandName = "For Example:\r\n" +
                                   "Type a search phrase (dacontrol) to search for sessions where the UNIX command \"dacontrol\" was used.\n\r\n";
        public const String CommandTime = "";
        public const String Group = "";
        public const String SessionId = "Search by Session Id (GUID string format).";
        public const String ClientName = "";
    }
}
