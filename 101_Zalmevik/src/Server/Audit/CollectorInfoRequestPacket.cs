namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// Request for information of collectors currently connected.
    /// </summary>
    public class CollectorInfoRequestPacket : Packet
    {
    }
}
