namespace Zalmevik.Cloud.iOS.Interfaces
{
    /// <summary>
    /// Values are implicit, 0 to 2; add new members at the end so that existing values do not
    /// shift.
    /// </summary>
    public enum CreateMachineResultCode
    {
        /// <summary>
        /// Success
        /// </summary>
        Success = 0,

        /// <summary>
        /// Unknown Failure
        /// </summary>
        UnknownFailure,

        /// <summary>
        /// Duplicated Object
        /// </summary>
        DuplicatedObject,
        DeviceAttributeIsNotUnique,
        CannotRenameDevice,
    }
}
