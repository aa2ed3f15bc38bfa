/*
 * Describes the start of a terminal session: a GUID, a timestamp, seven strings, an argument list
 * and an optional trailing cloud user. Serialize writes these in field order, with the arguments
 * as a 4-byte count followed by one string each, and Deserialize reads them back in the same
 * order. The cloud user is read only when bytes remain, so a sender that stops after the arguments
 * still parses.
 */
using System;

namespace Zalmevik.Server.Audit
{
    public class StartTerminalSessionPacket : Packet
    {
        protected Guid m_guid;  // unique id for every terminal session
        protected DateTime m_timestamp;
        protected string m_username;
        protected string m_gecos;
        protected string m_adname;
        protected string m_sid;
        protected string m_ttyname;
        protected string m_remoteip;
        protected string m_remotename;
        /// <summary>
        /// Must be non-null for Serialize, which reads its Length. Each element is written as a
        /// string, so each must be non-null too.
        /// </summary>
        protected string[] m_arguments;
        protected string m_cloudUser;
        
        public Guid Guid
        {
            get
            {
                return m_guid;
            }
        }

        public DateTime Timestamp
        {
            get
            {
                return m_timestamp;
            }
        }

        public string Username
        {
            get
            {
                return m_username;
            }
        }

        public string Gecos
        {
            get
            {
                return m_gecos;
            }
        }

        public string ADName
        {
            get
            {
                return m_adname;
            }
        }

        public string SID
        {
            get
            {
                return m_sid;
            }
        }

        public string TtyName
        {
            get
            {
                return m_ttyname;
            }
        }

        public string RemoteIP
        {
            get
            {
                return m_remoteip;
            }
        }

        public string RemoteName
        {
            get
            {
                return m_remotename;
            }
        }

        public string[] Arguments
        {
            get
            {
                return m_arguments;
            }
        }

        public string CloudUser
        {
            get
            {
                return m_cloudUser;
            }
        }

        public StartTerminalSessionPacket()
        {
        }

        /// <summary>
        /// This overload supplies an empty cloud user, so Serialize always emits that trailing
        /// field.
        /// </summary>
        public StartTerminalSessionPacket(Guid guid, DateTime timestamp, string username, string gecos, string adname, string sid, string ttyname, string remoteip, string remotename, string[] arguments)
            : this(guid, timestamp, username, gecos, adname, sid, ttyname, remoteip, remotename, arguments, string.Empty)
        {
        }

        public StartTerminalSessionPacket(Guid guid, DateTime timestamp, string username, string gecos, string adname, string sid, string ttyname, string remoteip, string remotename, string[] arguments, string cloudUser)
        {
            m_guid = guid;
            m_timestamp = timestamp;
            m_username = username;
            m_gecos = gecos;
            m_adname = adname;
            m_sid = sid;
            m_ttyname = ttyname;
            m_remoteip = remoteip;
            m_remotename = remotename;
            m_arguments = arguments;
            m_cloudUser = cloudUser;
        }

        /// <summary>
        /// All seven string fields must be non-null; only a null cloud user is replaced, with an
        /// empty string.
        /// </summary>
        public override byte[] Serialize()
        {
            WriteGuid(m_guid);
            WriteTimestamp(m_timestamp);
            WriteString(m_username);
            WriteString(m_gecos);
            WriteString(m_adname);
            WriteString(m_sid);
            WriteString(m_ttyname);
            WriteString(m_remoteip);
            WriteString(m_remotename);
            WriteInteger(m_arguments.Length);
            foreach(string arg in m_arguments)
            {
                WriteString(arg);
            }
            // Add cloud user
            WriteString(m_cloudUser ?? string.Empty);
            return base.Serialize();
        }

        public override void Deserialize(byte[] buffer, int ptr)
        {
            // The timestamp takes 8 bytes after the 16-byte GUID, and each string then costs 4
            // bytes plus its UTF-8 length.
            base.Deserialize(buffer, ptr);
            m_guid = ReadGuid();
            m_timestamp = ReadTimestamp();
            m_username = ReadString();
            m_gecos = ReadString();
            m_adname = ReadString();
            m_sid = ReadString();
            m_ttyname = ReadString();
            m_remoteip = ReadString();
            m_remotename = ReadString();
            // Example: with 10 bytes left after the count, 10 / 4 = 2, so an argc of 3 is rejected
            // before any array is allocated.
            int argc = ReadInteger();
            // Every argument is a length-prefixed string and takes at least 4 bytes.
            if (argc < 0 || argc > (m_buffer.Length - m_ptr) / 4)
            {
                throw new CorruptedPacketException($"Invalid argument count {argc} at {m_ptr}");
            }

            m_arguments = new string[argc];
            for(int i = 0; i < argc; ++i)
            {
                m_arguments[i] = ReadString();
            }
            // IsAtEnd compares with the end of the whole buffer, so the cloud user counts as
            // absent only when this packet ends it. When it is absent, m_cloudUser stays null
            // rather than empty.
            if (!IsAtEnd())
            {
                m_cloudUser = ReadString();
            }
        }
    }
}
