namespace Zalmevik.Dravonex.Core.WindowsApi
{
    /// <summary>
    /// Windows error codes.
    /// </summary>
    /// <remarks>
    /// Do not extend this class with any public members.
    /// </remarks>
    internal static class ErrorCodes
    {
        /// <summary>
        /// Implements the ERROR_SUCCESS.
        /// </summary>
        internal const uint ERROR_SUCCESS = 0;
        /// <summary>
        /// Typed uint like the other codes, so comparisons against a uint Win32 error value need no
        /// cast.
        /// </summary>
        internal const uint ERROR_FILE_NOT_FOUND = 2;
        internal const uint ERROR_ACCESS_DENIED = 5;
        /// <summary>
        /// Implements the ERROR_INVALID_HANDLE.
        /// </summary>
        internal const uint ERROR_INVALID_HANDLE = 6;
        /// <summary>
        /// Implements the ERROR_INSUFFICIENT_BUFFER.
        /// </summary>
        internal const uint ERROR_INSUFFICIENT_BUFFER = 122;
        /// <summary>
        /// Implements the ERROR_ALREADY_EXISTS.
        /// </summary>
        internal const uint ERROR_ALREADY_EXISTS = 183;
        /// <summary>
        /// Declared int rather than uint, unlike the rest; comparing it with a uint error value
        /// needs a cast.
        /// </summary>
        internal const int ERROR_NO_MORE_ITEMS = 259;
    }
}
