namespace Zalmevik.DirectAudit.Common
{
    /// <summary>
    /// Database roles the procedures grant EXECUTE to (StoredProcedureAttribute.ExecuteBy).
    /// </summary>
    public static class DatabaseSchema
    {
        /// <summary>The collector service's role.</summary>
        public const string AuthorizedUserCollector = "collector";
    }
}
