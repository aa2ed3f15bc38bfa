namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Separators used to build the list values the audit event procedures take, e.g. "A;B" for
    /// event types and "(3,5)" for event ids.
    /// </summary>
    internal static class StringUtility
    {
        public const string SEMICOLON = ";";
        public const string COMMA = ",";
        public const string LEFT_PAREN = "(";
        public const string RIGHT_PAREN = ")";
    }
}
