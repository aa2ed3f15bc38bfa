using System;

namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// Three inputs, an out parameter and a result; this shadows System.Func of the same arity
    /// inside this namespace.
    /// </summary>
    public delegate TR Func<in T1, in T2, in T3, TO, out TR>(T1 input1, T2 input2, T3 input3,
        out TO output);
    /// <summary>
    /// Defines an RPC endpoints created and controlled by JsonRpcService.
    /// </summary>
    public interface IRpcController
    {
        RpcContext RpcContext { get; }

        /// <summary>
        /// Invoked just before method call.
        /// </summary>
        /// <param name="context">Provides WCF and the called method full detail.</param>
        void PreInvoke(RpcContext context);

        /// <summary>
        /// Invoked after PreInvoke to determine if the call should be accepted or rejected.
        /// </summary>
        /// <param name="context">Provides WCF and the called method full detail.</param>
        /// <exception cref="System.UnauthorizedAccessException">Thrown when the call is not authorized.</exception>
        void Authorize(RpcContext context);

        /// <summary>
        /// Invoked after the method call.
        /// </summary>
        /// <param name="context">Provides WCF and the called method full detail.</param>
        void PostInvoke(RpcContext context);
    }
}
