using Zalmevik.Dravonex.Data;

namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// Keys read from a DataEntity by SetCallConfig.
    /// </summary>
    public enum RpcEndpointSettings
    {
        OperationTimeoutSeconds = 0
    }
    /// <summary>
    /// Defines methods for contacting an RPC server.
    /// </summary>
    public interface IRpcEndpoint
    {
        /// <summary>
        /// Applies per-call settings such as the operation timeout before calls are made.
        /// </summary>
        void SetCallConfig(DataEntity configEntity);
        /// <summary>
        /// Invokes an RPC method implemented by this object.  Intended for use with reflection.
        /// </summary>
        /// <param name="methodName">Function name to invoke.</param>
        /// <param name="callInfo">Call information serialized as JSON in <see cref="RpcCallInfo"/> format.</param>
        /// <param name="args">Function arguments (JSON formattted array).</param>
        /// <returns>Serialized result of method invocation in RpcResults format.  Never returns null. If invocation fails, an error result is returned.</returns>
        string ExecuteJsonMethod(string methodName, string callInfo, string args);
    }

}
