/*
 * Per-keyword help text under the same 22 member names as the display classes. The longer entries
 * embed escape-sequence line breaks, so each constant is already laid out over several lines and
 * any trailing breaks are part of the value.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Query.Predicates
{
    public static class KeywordsDescription
    {
        public const string Machine = "";
        public const string Time = "";
        public const string User = "";
        public const string AuditStore = "";

        public const string Text = "For Example:\r\nType \"file1.docx\" to search for sessions where Microsoft Word was used to edit a document named \"file1.docx\";\r\nor type \"--verbose\" to search for sessions where the UNIX command included the \"--verbose\" parameter.";
        /// <summary>
        /// Tells users to enter several phrases one per line, so any change to how this keyword's
        /// input is split should keep this text in step.
        /// </summary>
        public const string Command = "For Example:\r\nType a search phrase (dacontrol --enable) to search for sessions where the string \"dacontrol --enable\" was returned as output.\nTo search multiple phrases, enter each one on separate line.\n\r\n";
        public const string Module = "For Example:\r\nType \"Microsoft Word\" or \"Winword\" to search for sessions where the Microsoft Word was used.\r\n\r\n\r\n\r\n";
        public const string Comment = "";
        public const string State = "";
        public const string Review = "";
        public const string CommandName = "For Example:\r\nType a search phrase (dacontrol) to search for sessions where the UNIX command \"dacontrol\" was used.\n\r\n";
        public const string CommandTime = "";
        public const string Group = "";
        /// <summary>
        /// SessionId input is described as a GUID string and SessionSize input as kilobytes, so any
        /// conversion of those inputs has to match these units.
        /// </summary>
        public const string SessionId = "Search by Session Id (GUID string format).";
        public const string ClientName = "";
        public const string DisplayName = "";
        public const string SessionSize = "Search by Session's size on disk (in Kilobytes).";

        public const string FileName = "";
        public const string AccessType = "";
        public const string Account = "";
        public const string Tty = "";
        public const string EndTime = "";
    }
}
