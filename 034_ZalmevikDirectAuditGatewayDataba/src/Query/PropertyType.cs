namespace Zalmevik.DirectAudit.GatewayDatabase.Query
{
    /// <summary>
    /// Value type of a group property.
    /// </summary>
    public enum PropertyType
    {
        /// <summary>
        /// Text value.
        /// </summary>
        String = 0,

        /// <summary>
        /// Integer value.
        /// </summary>
        Integer = 1,

        /// <summary>
        /// Floating point value.
        /// </summary>
        Float = 2,

        /// <summary>
        /// Date and time value.
        /// </summary>
        DateTime = 3,

        /// <summary>
        /// Boolean value.
        /// </summary>
        Boolean = 4,

        /// <summary>
        /// Enumeration value.
        /// </summary>
        Enumeration = 5,
    }
}
