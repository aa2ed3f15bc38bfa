/*
 * Contract for a sender that has a connection id, starts from a DataEntity context, sends
 * DataEntity packets and closes.
 */
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Server.Common.RDP
{
    public interface IRdpNetworkSender
    {
        string ConnectionId
        {
            get;
            set;
        }

        void Start(DataEntity context);

        void SendPacket(DataEntity packet);

        void Close();
    }
}
