namespace Zalmevik.Garratia.Core.NamedPipe
{
    // Interface for the channel manager class which will accept requests from IServerChannel
    // interface and forward to the server object.
    public interface IChannelManager
    {
        void Initialize();

        void Stop();

        string HandleRequest(string request);

        bool Listen { get; set; }

        void WakeUp();

        void RemoveServerChannel(object param);
    }
}
