namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Lets a long operation (service control, zone change, diagnostics) stop when its caller cancels
    /// </summary>
    public interface ICancellationToken
    {
        /// <summary>
        /// Throws OperationCanceledException once the caller has asked to cancel
        /// </summary>
        void ThrowIfCancellationRequested();
    }
}
