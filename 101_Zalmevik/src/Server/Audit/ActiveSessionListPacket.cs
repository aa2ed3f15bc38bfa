/*
 * Carries a list of session GUIDs on the wire as a 4-byte count followed by 16 bytes per GUID.
 * Serialize needs a non-null list, and only the list constructor sets one.
 */
using System;
using System.Collections.Generic;

namespace Zalmevik.Server.Audit
{
    public class ActiveSessionListPacket : Packet
    {
        protected List<Guid> m_guids;

        public List<Guid> Guids
        {
            get
            {
                return m_guids;
            }
        }

        public ActiveSessionListPacket()
        {
        }

        public ActiveSessionListPacket(List<Guid> guids)
        {
            m_guids = guids;
        }

        public override byte[] Serialize()
        {
            WriteInteger(m_guids.Count);
            foreach (Guid g in m_guids)
            {
                WriteGuid(g);
            }

            return base.Serialize();
        }

        /// <summary>
        /// A count of zero or less gives an empty list. A count larger than the data left fails
        /// with CorruptedPacketException at the first GUID that does not fit.
        /// </summary>
        public override void Deserialize(byte[] buffer, int ptr)
        {
            base.Deserialize(buffer, ptr);
            int count = ReadInteger();
            m_guids = new List<Guid>();
            for (int i = 0; i < count; ++i)
            {
                m_guids.Add(ReadGuid());
            }
        }
    }
}
