namespace Zalmevik.DirectAudit.Common.SqlClr
{
    /// <summary>
    /// Direction of a parameter passed to or from a method.
    /// </summary>
    public enum Direction
    {
        /// <summary>
        /// Passes data to the method
        /// </summary>
        Input,

        /// <summary>
        /// Returns data from the method
        /// </summary>
        Output,
    }

    /// <summary>
    /// Kinds of internal database.
    /// </summary>
    public enum InternalDatabaseType
    {
        Management,
        Audit
    }


}
