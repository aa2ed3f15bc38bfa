/*
 * Converts between raw RADIUS packets and RadiusOperation objects. ReadRequest checks the minimum
 * size and reads the 20-byte header. It then passes the rest to ReadArgs, which picks an AVP
 * subclass for each attribute by its type. MarshalReply goes the other way: it sums the AVP
 * lengths, writes the header and attribute bytes, and signs the packet with an MD5 over the packet
 * plus the client secret. Every AVP subclass writes the same type, length, value layout, and the
 * length byte counts the two header bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net;
using log4net;

namespace Zalmevik.Cloud.Core.RadiusServer
{
    /// <summary>
    /// GetLength must match the size of the array that GetBytes returns, because MarshalReply
    /// writes the summed GetLength values into the packet length field before writing the bytes.
    /// </summary>
    internal abstract class AVP
    {
        internal AvpId Type;

        internal abstract int GetLength();

        internal abstract byte[] GetBytes();

        protected abstract string ValueAsString(); 

        public override string ToString()
        {
            return $"({Type.ToString()} - {ValueAsString()})";
        } 
    }
    
    internal class AVPText: AVP
    {
        internal string Text;
        byte[] m_bytes;

        internal override int GetLength()
        {
            // The UTF-8 bytes are built once on first use and then reused. GetBytes depends on
            // this call having filled m_bytes.
            if (m_bytes == null)
            {
                m_bytes = Encoding.UTF8.GetBytes(Text);
            }
            // Example: Text "OK" is 2 UTF-8 bytes plus the type and length bytes, so 4.
            return 2 + m_bytes.Length;
        }

        internal override byte[] GetBytes()
        {
            int length = GetLength();

            byte[] payload = new byte[length];
            payload[0] = (byte)Type;
            payload[1] = (byte)length;
            Array.Copy(m_bytes, 0, payload, 2, length-2);

            return payload;
        }

        protected override string ValueAsString()
        {
            return Text;
        } 
    }

    internal class AVPBlob: AVP
    {
        internal byte[] Blob;

        internal override int GetLength() { return 2 + Blob.Length; }

        internal override byte[] GetBytes()
        {
            int length = GetLength();

            byte[] payload = new byte[length];
            payload[0] = (byte)Type;
            payload[1] = (byte)length;

            Array.Copy(Blob, 0, payload, 2, length - 2);

            return payload;
        }

        protected override string ValueAsString()
        {
            return $"Blob({Blob.Length})";
        }
    }

    internal class AVPAddress: AVP
    {
        internal IPAddress Address;

        internal override int GetLength() { return 6; }

        internal override byte[] GetBytes()
        {
            int length = GetLength();

            byte[] payload = new byte[length];
            payload[0] = (byte)Type;
            payload[1] = (byte)length;

            byte[] addr = Address.GetAddressBytes();
            // Only 4-byte IPv4 addresses can be written; an IPv6 address throws here.
            if (addr.Length != 4)
            {
                throw new Exception("oops");
            }
            Array.Copy(addr, 0, payload, 2, length-2);

            return payload;
        }

        protected override string ValueAsString()
        {
            return Address.ToString();
        }
    }

    internal class AVPInteger: AVP
    {
        internal UInt32 Value;

        internal override int GetLength() { return 6; }

        internal override byte[] GetBytes()
        {
            int length = GetLength();

            byte[] payload = new byte[length];
            payload[0] = (byte)Type;
            payload[1] = (byte)length;

            // The value is written big-endian, so 0xFFFFFFFE becomes FF FF FF FE after the two
            // header bytes.
            Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)Value)), 0, payload, 2, length-2);

            return payload;
        }

        protected override string ValueAsString()
        {
            return $"{Value}";
        }
    }

    internal static class Protocol
    {
        private const int REQUEST_MINLENGTH = 20;
        private const int AUTHENTICATOR_LENGTH = 16;

        private static ILog s_logger = LogManager.GetLogger("RadiusProtocol");

        private static IEnumerable<AVP> ReadArgs(BinaryReader br, int length)
        {
            var result = new List<AVP>();
            // Stops at the header's declared length rather than the end of the buffer, so any
            // bytes past that length are not read.
            while(br.BaseStream.Position < length)
            {
                var avp = (AvpId)br.ReadByte();
                // The wire length includes the type and length bytes, so a length of 8 leaves a
                // 6-byte value.
                int payloadLength = br.ReadByte() - 2;

                AVP arg = null;

                switch(avp)
                {
                    case AvpId.UserName:
                    case AvpId.State:
                        arg = DecodeText(payloadLength, br);
                        break;
                    case AvpId.UserPassword:
                        arg = DecodeBlob(payloadLength, br);
                        break;
                    case AvpId.NASIPAddress:
                        arg = DecodeAddress(payloadLength, br);
                        break;
                    case AvpId.NASPort:
                    case AvpId.ServiceType:
                    case AvpId.FramedProtocol:
                    case AvpId.NASPortType:
                        arg = DecodeInt(payloadLength, br);
                        break;
                    // Unrecognised types, including ProxyState, are kept as raw blobs so they can
                    // still be echoed back in a reply.
                    default:
                        arg = DecodeBlob(payloadLength, br);
                        s_logger.DebugFormat("Unsupported arg type {0} decoded as blob.", avp.ToString());
                        break;
                }

                arg.Type = avp;

                s_logger.DebugFormat("Arg: {0}", arg);
                result.Add(arg);
            }

            return result;
        }

        private static AVP DecodeInt(int len, BinaryReader br)
        {
            UInt32 data = (UInt32)IPAddress.HostToNetworkOrder(br.ReadInt32());
            return new AVPInteger(){Value = data};
        }

        private static AVP DecodeAddress(int len, BinaryReader br)
        {
            // Reads the four address bytes as one little-endian UInt32, which IPAddress(long) puts
            // back in wire order. Bytes 0A 00 00 05 become 10.0.0.5.
            IPAddress addr = new IPAddress(br.ReadUInt32());
            return new AVPAddress(){Address = addr};
        }

        private static AVP DecodeBlob(int len, BinaryReader br)
        {
            byte[] data = br.ReadBytes(len);
            return new AVPBlob(){Blob = data};
        }

        private static AVP DecodeText(int len, BinaryReader br)
        {
            byte[] textbytes = br.ReadBytes(len);
            string text = UTF8Encoding.UTF8.GetString(textbytes);

            return new AVPText(){Text = text};
        }

        internal static RadiusOperation ReadRequest(byte[] request)
        {
            // Twenty bytes is the fixed header: code, identifier, a two-byte length and the
            // 16-byte authenticator.
            if (request.Length < REQUEST_MINLENGTH)
            {
                throw new ArgumentException($"Request too short ({request.Length})", "RequestLength");
            }

            BinaryReader br = new BinaryReader(new MemoryStream(request));
 
            byte command = br.ReadByte();
            byte reqId = br.ReadByte();

            RadiusOperation op = new RadiusOperation((Cloud.Core.Interfaces.RadiusCommand)command, reqId);

            // The length field is big-endian on the wire and counts the whole packet, header
            // included.
            short declaredLength = IPAddress.NetworkToHostOrder(br.ReadInt16());
            // Stored on the operation because both password decoding and MarshalReply need the
            // request authenticator.
            op.Authenticator = br.ReadBytes(AUTHENTICATOR_LENGTH);
            var args =  ReadArgs(br, declaredLength);
            
            op.Args=args.ToList<AVP>();
      
            return op;
        }

        internal static byte[] MarshalReply(RadiusOperation replyOp, byte[] requestAuth, string secret)
        {
            var ms = new MemoryStream();
            var bw = new BinaryWriter(ms);
            
            bw.Write((byte)replyOp.Command);
            bw.Write(replyOp.ID);
           
            // Example: a single 4-byte ReplyMessage "OK" gives a length of 20 + 4 = 24.
            short length = (short)(REQUEST_MINLENGTH + replyOp.Args.Aggregate(0, (l, arg) => l += arg.GetLength()));
            // Swapped so that BinaryWriter's little-endian write puts the length on the wire in
            // network order on a little-endian host.
            length = IPAddress.HostToNetworkOrder(length);
            bw.Write(length);
            // The request authenticator fills the authenticator slot while the hash is computed,
            // so the signature covers it. The slot is overwritten with the hash afterwards.
            bw.Write(requestAuth);

            foreach(AVP arg in replyOp.Args)
            {
                bw.Write(arg.GetBytes());
            }

            byte[] secretByte = System.Text.Encoding.UTF8.GetBytes(secret);
            byte[] hashAllArray = new byte[ms.Length + secretByte.Length];
            Array.Copy(ms.ToArray(), hashAllArray, ms.Length);
            Array.Copy(secretByte, 0, hashAllArray, ms.Length, secretByte.Length);

            var md5 = System.Security.Cryptography.MD5.Create();
            // MD5 runs over the whole packet followed by the secret. Its 16-byte result then
            // overwrites bytes 4 to 19, the authenticator slot, in a fresh copy of the packet.
            var authenticatorHash = md5.ComputeHash(hashAllArray);
            var result = ms.ToArray();
            Array.Copy(authenticatorHash, 0, result, 4, AUTHENTICATOR_LENGTH);

            return result;
        }
    }
}
