namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// A list of error codes corresponding to GetDirectoryObject's 
    /// potential results.
    /// </summary>
    public enum GetDirectoryObjectErrorCode
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success = 0,

        /// <summary>
        /// A non-descriptive error code for generic errors.
        /// </summary>
        GenericError = 1,
        
        /// <summary>
        /// The object was not found, or an inaccessible container
        /// was specified.
        /// </summary>
        ObjectNotFound = 2,

        /// <summary>
        /// The object was not found because it lies in another forest,
        /// either in a tree trusted by the user's current forest, or in
        /// the user's most recently viewed forest.
        /// </summary>
        ForeignObjectNotFound = 3,
        
        /// <summary>
        /// The object returned did not have a SID (this could cause
        /// problems in subsequent lookups due to the use of a pass
        /// through account).
        /// </summary>
        ForeignObjectWithoutSid = 4,

        /// <summary>
        /// Artificial code indicating that we have not yet done
        /// a GetDirectoryObjects call.  
        /// </summary>
        NotYetLookedUp = 5,

        /// <summary>
        /// The lookup took longer than allowed and was given up.
        /// </summary>
        TimeThresholdPassed = 6,

        /// <summary>
        /// The object lies in another forest and was not found there by its SID.
        /// </summary>
        ForeignObjectNotFoundBySid = 7
    }
}
