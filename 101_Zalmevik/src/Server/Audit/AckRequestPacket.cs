namespace Zalmevik.Server.Audit
{
    /// <summary>
    /// Request for an ACK.
    /// </summary>
    public class AckRequestPacket : Packet
    {
    }
}
