namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// The client channel of <see cref="IWcfRpc"/>: the contract plus the channel's open/close/state.
    /// </summary>
    public interface IWcfRpcChannel : IWcfRpc, System.ServiceModel.IClientChannel
    {
    }
}
