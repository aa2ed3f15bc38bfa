extern alias audit;
using System;
using System.Text;
using System.IO;
using Zalmevik.Garratia;
using audit::Zalmevik.DirectAudit.AuditDatabase;

#pragma warning disable 1591

namespace Zalmevik.DirectAudit.Common.Logic
{
    public class ApplicationMessage
    {
        #region Factory method

        /// <summary>
        /// Create an ApplicationMessage object based on the bytes in the given byte array.
        /// </summary>
        /// <param name="data">The byte array from which an ApplicationMessage object is constructed.</param>
        /// <returns>The constructed ApplicationMessage object.</returns>
        public static ApplicationMessage CreateApplicationMessage(byte[] data)
        {
            // Create a memory reader to read the byte array
            MemoryReader argumentReader = new MemoryReader(data, 0, data.Length, true);
            
            // Get the application message type
            ApplicationMessageType applicationMessageType = (ApplicationMessageType) argumentReader.GetByte();

            // Create an object of the appropriate type
            switch (applicationMessageType)
            {
                case ApplicationMessageType.SessionPing3:
                    return new SessionPingMessage3(argumentReader);

                case ApplicationMessageType.SessionPing2:
                    return new SessionPingMessage2(argumentReader);

                case ApplicationMessageType.SessionPing:
                    return new SessionPingMessage(argumentReader);

                // An unknown type byte fails here and is never skipped, so a reader must know
                // every type a sender may emit.
                default:
                    throw new InvalidDataException(SafeFormat.Format("Unknown application message type: '{0}'", applicationMessageType));
            }
        } 
        #endregion
    }
}

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Periodic ping telling the coordinator that the given session is still in progress.  If we don't get this ping for
    /// a while, we'll assume that the session terminated in some abnormal way (e.g. after a gateway crash)
    /// </summary>
    public class SessionPingMessage : ApplicationMessage
    {
        public TimeSpan ExpirationInterval { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4, the gateway reports its status in this alive message.
        /// </summary>
        public AgentState AgentState { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4, the gateway reports its state description in this alive message.
        /// </summary>
        public string AgentStateDescription { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4, the gateway reports its start time in this alive message.
        /// </summary>
        public DateTime StartupTime { get; private set; }

        /// <summary>
        /// Construct an object with the timestamp set to the time when the message is sent.
        /// </summary>
        /// <param name="agentState">The current state of the gateway.</param>
        /// <param name="agentStateDescription">A message describing the gateway's current state.</param>
        /// <param name="startupTime">The timestamp when the gateway is started.</param>
        public SessionPingMessage(TimeSpan expirationInterval, AgentState agentState, string agentStateDescription, DateTime startupTime)
        {
            if (agentStateDescription == null)
            {
                throw new ArgumentNullException("agentStateDescription");
            }

            // Only a null description is rejected. On serialization, TotalSeconds is truncated to
            // an int, so fractional seconds are lost.
            ExpirationInterval = expirationInterval;
            AgentState = agentState;
            AgentStateDescription = agentStateDescription;
            StartupTime = startupTime;
        }

        /// <summary>
        /// Reconstruct an object from data in a byte stream.
        /// </summary>
        /// <param name="argumentReader">A MemoryReader instance that wraps the byte array containing the data from which this object is constructed.</param>
        internal SessionPingMessage(MemoryReader argumentReader)
        {
            // Read order must match ToArray exactly: expiration in whole seconds as Int32, state
            // as Int32, description, then timestamp.
            ExpirationInterval = TimeSpan.FromSeconds(argumentReader.GetInt32());
            AgentState = (AgentState)argumentReader.GetInt32();
            AgentStateDescription = argumentReader.GetString();
            StartupTime = argumentReader.GetTimestamp();
        }

        /// <summary>
        /// Returns an array of bytes containing the information needed to reconstruct the message.
        /// </summary>
        /// <returns>Array of bytes containing the information needed to reconstruct the message.</returns>
        public byte[] ToArray()
        {
            // Write the message content into a memory writer
            MemoryWriter writer = new MemoryWriter(true);

            // Indicate the message type
            writer.Put((byte)ApplicationMessageType.SessionPing);

            // The cast drops fractions, so 90.7 seconds is sent as 90 and read back as 00:01:30.
            writer.Put((int)ExpirationInterval.TotalSeconds);
            writer.Put((int)AgentState);
            writer.Put(AgentStateDescription);
            writer.Put(StartupTime);

            return writer.ToArray();
        }

        /// <summary>
        /// Produce a string containing all of the pertinent information stored in this object.
        /// </summary>
        /// <returns>A string containing all of the pertinent information stored in this object.</returns>
        public override string ToString()
        {
            return SafeFormat.Format("(ExpirationInterval = {0}, AgentState = {1}, AgentStateDescription = '{2}', StartupTime = {3})",
                                     (int)ExpirationInterval.TotalSeconds,
                                     AgentState,
                                     AgentStateDescription,
                                     StartupTime.ToLocalTime());
        }
    }

    /// <summary>
    /// Periodic ping telling the coordinator that the given session is still in progress.  If we don't get this ping for
    /// a while, we'll assume that the session terminated in some abnormal way (e.g. after a gateway crash)
    /// </summary>
    public class SessionPingMessage2 : ApplicationMessage
    {
        /// <summary>
        /// Version 2 repeats version 1's layout and adds the uptime as an Int64 tick count at the
        /// end.
        /// </summary>
        public TimeSpan ExpirationInterval { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4, the gateway reports its status in this alive message.
        /// </summary>
        public AgentState AgentState { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4, the gateway reports its state description in this alive message.
        /// </summary>
        public string AgentStateDescription { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4, the gateway reports its start time in this alive message.
        /// </summary>
        public DateTime StartupTime { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4 SR1, the gateway reports its running time in this alive message.
        /// </summary>
        public long UpTimeTicks { get; private set; }

        /// <summary>
        /// Construct an object with the timestamp set to the time when the message is sent.
        /// </summary>
        /// <param name="agentState">The current state of the gateway.</param>
        /// <param name="agentStateDescription">A message describing the gateway's current state.</param>
        /// <param name="startupTime">The timestamp when the gateway is started.</param>
        public SessionPingMessage2(TimeSpan expirationInterval, AgentState agentState, string agentStateDescription, DateTime startupTime, long upTimeTicks)
        {
            if (agentStateDescription == null)
            {
                throw new ArgumentNullException("agentStateDescription");
            }

            ExpirationInterval = expirationInterval;
            AgentState = agentState;
            AgentStateDescription = agentStateDescription;
            StartupTime = startupTime;
            UpTimeTicks = upTimeTicks;
        }

        /// <summary>
        /// Reconstruct an object from data in a byte stream.
        /// </summary>
        /// <param name="argumentReader">A MemoryReader instance that wraps the byte array containing the data from which this object is constructed.</param>
        internal SessionPingMessage2(MemoryReader argumentReader)
        {
            ExpirationInterval = TimeSpan.FromSeconds(argumentReader.GetInt32());
            AgentState = (AgentState)argumentReader.GetInt32();
            AgentStateDescription = argumentReader.GetString();
            StartupTime = argumentReader.GetTimestamp();
            // Uptime is the last field and is read after the timestamp. Moving it breaks
            // compatibility with existing senders.
            UpTimeTicks = argumentReader.GetInt64();
        }

        /// <summary>
        /// Returns an array of bytes containing the information needed to reconstruct the message.
        /// </summary>
        /// <returns>Array of bytes containing the information needed to reconstruct the message.</returns>
        public byte[] ToArray()
        {
            // Write the message content into a memory writer
            MemoryWriter writer = new MemoryWriter(true);

            // Indicate the message type
            writer.Put((byte)ApplicationMessageType.SessionPing2);

            writer.Put((int)ExpirationInterval.TotalSeconds);
            writer.Put((int)AgentState);
            writer.Put(AgentStateDescription);
            writer.Put(StartupTime);
            // Ticks are 100 ns units, so 36,000,000,000 ticks is one hour in ToString.
            writer.Put(UpTimeTicks);

            return writer.ToArray();
        }

        /// <summary>
        /// Produce a string containing all of the pertinent information stored in this object.
        /// </summary>
        /// <returns>A string containing all of the pertinent information stored in this object.</returns>
        public override string ToString()
        {
            return SafeFormat.Format("(ExpirationInterval = {0}, AgentState = {1}, AgentStateDescription = '{2}', StartupTime = {3}, UpTime = {4})",
                (int) ExpirationInterval.TotalSeconds,
                AgentState,
                AgentStateDescription,
                StartupTime.ToLocalTime(),
                TimeSpan.FromTicks(UpTimeTicks));
        }
    }

    /// <summary>
    /// Periodic ping telling the coordinator that the given session is still in progress.  If we don't get this ping for
    /// a while, we'll assume that the session terminated in some abnormal way (e.g. after a gateway crash)
    /// </summary>
    public class SessionPingMessage3 : ApplicationMessage
    {
        /// <summary>
        /// Version 3 repeats version 2's layout and adds the agent version string at the end.
        /// </summary>
        public TimeSpan ExpirationInterval { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4, the gateway reports its status in this alive message.
        /// </summary>
        public AgentState AgentState { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4, the gateway reports its state description in this alive message.
        /// </summary>
        public string AgentStateDescription { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4, the gateway reports its start time in this alive message.
        /// </summary>
        public DateTime StartupTime { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 1.4 SR1, the gateway reports its running time in this alive message.
        /// </summary>
        public long UpTimeTicks { get; private set; }

        /// <summary>
        /// Starting with DirectAudit 2018.2, the gateway reports its running version in this session alive message. 
        /// </summary>
        public string AgentVersion { get; private set; }

        /// <summary>
        /// Construct an object with the timestamp set to the time when the message is sent.
        /// </summary>
        /// <param name="agentState">The current state of the gateway.</param>
        /// <param name="agentStateDescription">A message describing the gateway's current state.</param>
        /// <param name="startupTime">The timestamp when the gateway is started.</param>
        public SessionPingMessage3(TimeSpan expirationInterval, AgentState agentState, string agentStateDescription, DateTime startupTime, long upTimeTicks, string version)
        {
            if (agentStateDescription == null)
            {
                throw new ArgumentNullException("agentStateDescription");
            }

            ExpirationInterval = expirationInterval;
            AgentState = agentState;
            AgentStateDescription = agentStateDescription;
            StartupTime = startupTime;
            UpTimeTicks = upTimeTicks;
            // Unlike the description, a null version is not rejected here.
            AgentVersion = version;
        }

        /// <summary>
        /// Reconstruct an object from data in a byte stream.
        /// </summary>
        /// <param name="argumentReader">A MemoryReader instance that wraps the byte array containing the data from which this object is constructed.</param>
        internal SessionPingMessage3(MemoryReader argumentReader)
        {
            ExpirationInterval = TimeSpan.FromSeconds(argumentReader.GetInt32());
            AgentState = (AgentState)argumentReader.GetInt32();
            AgentStateDescription = argumentReader.GetString();
            StartupTime = argumentReader.GetTimestamp();
            UpTimeTicks = argumentReader.GetInt64();
            // The version string is the last field and must stay after the uptime ticks.
            AgentVersion = argumentReader.GetString();
        }

        /// <summary>
        /// Returns an array of bytes containing the information needed to reconstruct the message.
        /// </summary>
        /// <returns>Array of bytes containing the information needed to reconstruct the message.</returns>
        public byte[] ToArray()
        {
            // Write the message content into a memory writer
            MemoryWriter writer = new MemoryWriter(true);

            // Indicate the message type
            writer.Put((byte)ApplicationMessageType.SessionPing3);

            writer.Put((int)ExpirationInterval.TotalSeconds);
            writer.Put((int)AgentState);
            writer.Put(AgentStateDescription);
            writer.Put(StartupTime);
            writer.Put(UpTimeTicks);
            writer.Put(AgentVersion);

            return writer.ToArray();
        }

        /// <summary>
        /// Produce a string containing all of the pertinent information stored in this object.
        /// </summary>
        /// <returns>A string containing all of the pertinent information stored in this object.</returns>
        public override string ToString()
        {
            return SafeFormat.Format("(ExpirationInterval = {0}, AgentState = {1}, AgentStateDescription = '{2}', StartupTime = {3}, UpTime = {4}, AgentVersion = {5})",
                (int)ExpirationInterval.TotalSeconds,
                AgentState,
                AgentStateDescription,
                StartupTime.ToLocalTime(),
                TimeSpan.FromTicks(UpTimeTicks),
                AgentVersion);
        }
    }
}
#pragma warning restore 1591
