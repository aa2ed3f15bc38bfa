namespace Zalmevik.Cloud.Mobile.Interfaces
{
    /// <summary>
    /// Unknown sits at int.MaxValue so it stays clear of real status values.
    /// </summary>
    public enum ScepPkiStatus
    {
        /// <summary>
        /// Successful operation
        /// </summary>
        Success = 0,

        /// <summary>
        /// Operation failed
        /// </summary>
        Failure = 2,

        /// <summary>
        /// pending to get certificate
        /// </summary>
        Pending = 3,

        /// <summary>
        /// Undefined PKI status which wouldn't be used
        /// </summary>
        Unknown = 0x7fffffff,
    }
}
