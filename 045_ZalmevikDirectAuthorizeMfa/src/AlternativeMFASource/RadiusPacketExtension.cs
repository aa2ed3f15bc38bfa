/*
 * Formats a RADIUS packet for logging as its packet type followed by every attribute as " Type: t,
 * Value: v", appended in list order.
 */
using System;
using System.Text;
using FP.Radius;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public static class RadiusPacketExtension
    {
        public static string Verbose(this RadiusPacket packet)
        {
            StringBuilder att = new StringBuilder();
            packet.Attributes.ForEach(a=>att.Append(string.Format(" Type: {0}, Value: {1}", a.Type, a.Value)));
            return string.Format("PacketType: {0}, Attributes: {1}", packet.PacketType, att.ToString());
        }
    }
}
