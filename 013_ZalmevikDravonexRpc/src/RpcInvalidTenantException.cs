/*
 * A serializable exception carrying only a message, raised for invalid-tenant RPC errors.
 */
using System;

namespace Zalmevik.Dravonex.Rpc
{
    [Serializable]
    public class RpcInvalidTenantException : Exception
    {
        public RpcInvalidTenantException(string message)
            : base(message)
        {
        }
    }
}
