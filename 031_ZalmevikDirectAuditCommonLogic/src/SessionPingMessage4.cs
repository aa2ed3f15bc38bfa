extern alias audit;
using Cfw = Zalmevik.Garratia;
namespace Zalmevik.DirectAudit.Common.Logic
{
    #region using
    using System;
    using System.Runtime.Serialization;
    using audit::Zalmevik.DirectAudit.AuditDatabase;
    #endregion

    /// <summary>
    /// This class implements the serialization of the V4 payload for the Session Ping message.
    /// Serialization is implemented using JSON rather than byte-packing.
    /// Since  Session Ping are binary messages and thus cannot be stored in the offline store,
    /// we use a JSON string to transport the data.
    /// 
    /// JSON is better than byte-packing because we can incrementally add new pings (i.e., next time
    /// it will not be a new version, but rather a superset of the present one).
    /// </summary>
    public class SessionPingMessage4 : ApplicationMessage
    {
            #region public properties
            /// <summary>
            /// Statistics from the upstream slave that are send as payload to the master
            /// (note that the statistics don't go to Sercretary!)
            /// We are using a nested class to avoid generation of a second JSON serializer class during JIT
            /// </summary>
            public MessagePayload Payload
            {
                get
                {
                    return m_payload;
                }
            }
            #endregion

            /// <summary>
            /// Builds an outgoing ping; nullable statistics stay null when the agent has no value
            /// to report, so they can be omitted or left unset for the receiver.
            /// </summary>
            public SessionPingMessage4(
                                                    TimeSpan expirationInterval,
                                                    AgentState agentState,
                                                    string agentStateDescription,
                                                    long startupTime,
                                                    long upTimeTicks,
                                                    string version,
                                                    string hostname,
                                                    string site,
                                                    long? sessionOfflineStoreSize,
                                                    long? audittrailOfflineStoreSize,
                                                    long? fbSessionOfflineStoreSize,
                                                    byte? freeDiskSpace,
                                                    byte? sessionAuditing,
                                                    byte? deploymentType,
                                                    byte? advancedMonitoring,
                                                    int? despoolRate = null)
            {
                // Only the state description is checked; every other reference argument may be
                // null and is serialized as such.
                if (agentStateDescription == null) { throw new ArgumentNullException("agentStateDescription"); }

                m_payload = new MessagePayload();
                // Fractional seconds are truncated, e.g. an interval of 90.9 s becomes 90.
                m_payload.UpdateInterval = (int)expirationInterval.TotalSeconds;
                // The enum is narrowed to a short, so AgentState values must fit in 16 bits to
                // survive the round trip.
                m_payload.State = (short)agentState;
                m_payload.StateDescription = agentStateDescription;
                m_payload.StartupTime = startupTime;
                m_payload.UpTime = upTimeTicks;
                m_payload.AgentVersion = version;
                m_payload.Hostname = hostname;
                m_payload.Site = site;
                m_payload.SessionOfflineStoreSize = sessionOfflineStoreSize;
                m_payload.AuditTrailOfflineStoreSize= audittrailOfflineStoreSize;
                m_payload.FbSessionOfflineStoreSize = fbSessionOfflineStoreSize;
                m_payload.FreeDiskSpace = freeDiskSpace;
                m_payload.SessionAuditing = sessionAuditing;
                m_payload.DeploymentType = deploymentType;
                m_payload.AdvancedMonitoring = advancedMonitoring;
                m_payload.DespoolRate = despoolRate;
            }

            #region serialization
            /// <summary>
            /// Creates and initializes the message instance by deseralizing the received binary (MemoryReader form).
            /// </summary>
            /// <param name="argumentReader"></param>
            internal SessionPingMessage4(Cfw.MemoryReader argumentReader)
            {
                try
                {
                    // The payload is read as a single string; the leading V4 identifier byte
                    // written by ToArray is not read here.
                    m_payloadJSON = argumentReader.GetString();
                    Cfw.Log.Verbose("SessionPingMessage4 - Received: {0}", m_payloadJSON);
                    // Any failure leaves m_payload null (and m_payloadJSON null if GetString
                    // threw), so readers of Payload must handle null.
                    m_payload = Cfw.JSONHelper.SimpleDeserialize<MessagePayload>(m_payloadJSON);
                }
                catch (Exception ex)
                {
                    // Note: we dont want to disturb the communication channel.
                    // Since the ping message is not significant, we just log the error
                    // and don't bother notifying the sender (note that we have no
                    // public API to return error anyways)
                    Cfw.Log.Warning("Unexpected error processing SessionPingMessage4. {0}", ex);
                }
            }
            #endregion

            /// <summary>
            /// Serialize this instance to an array of bytes.
            /// </summary>
            /// <returns>Serialized message.</returns>
            public byte[] ToArray()
            {
                Cfw.MemoryWriter mwriter = new Cfw.MemoryWriter(true);

                // The identifier byte must precede the JSON string so the receiver can choose the
                // V4 constructor before reading the payload.
                mwriter.Put((byte)MessageIdentifier.V4);
                // The JSON is rebuilt on every call and cached so ToString shows what was last
                // sent.
                this.m_payloadJSON = Cfw.JSONHelper.SimpleSerialize(this.m_payload);
                mwriter.Put(this.m_payloadJSON);
                Cfw.Log.Verbose("SessionPingMessage4 - Sending: {0}", m_payloadJSON);
                return mwriter.ToArray();
            }


            /// <summary>
            /// Returns a string that represents the current object - usage primarily for logging
            /// </summary>
            /// <returns>
            /// A string that represents the current object.
            /// </returns>
            public override string ToString()
            {
                // Before the first ToArray on a locally built message, nothing has been serialized
                // yet, so "<NULL>" is shown.
                return this.m_payloadJSON ?? "<NULL>";
            }

            /// <summary>
            /// Nested class for the payload (which is serializable to/from JSON)
            /// This payload is transported as a single string belonging to the V4 
            /// Session Ping message
            /// </summary>
            [DataContract]
            public class MessagePayload
            {
                #region data members
                /// <summary>
                /// Interval - in seconds - the server expects the processes to resend a
                /// Session Ping message. After the interval expires and no new Session Ping
                /// message has been sent to the server from the process, the server
                /// will assume the ping is not active.
                /// </summary>
                [DataMember]
                public int UpdateInterval;

                /// <summary>
                /// <see cref="Zalmevik.DirectAudit.AuditDatabase.AgentState"/>
                /// </summary>
                [DataMember]
                public Int16 State;
                /// <summary>
                /// The human readable text description of the supplied <see cref="State"/>.
                /// For example, if the supplied state is running, this description may
                /// contain (a coded version of) the configuration version string.
                /// I.e., if the supplied State is running, the server assumes the description
                /// is the configuration version.
                /// Note that the statistics don't go to Sercretary!
                /// </summary>
                [DataMember]
                public string StateDescription;

                /// <summary>
                /// Contains the start time of the reporting process (UTC based), measured with
                /// the System.Diagnostics.Stopwatch class.
                /// </summary>
                [DataMember]
                public long StartupTime;

                /// <summary>
                /// Time elapsed since process has been started. To calc uptime, use
                /// the recommended elapsed time formatter TimeSpan.FromTicks(long).
                /// Default value: Environment.TickCount
                /// </summary>
                [DataMember]
                public long UpTime;

                /// <summary>
                /// Version enumerator of the corresponding process (e.g., Agent)
                /// Format is: MAJOR:1..255, MINOR: 0..255, REVISION: 0..9999
                /// </summary>
                [DataMember]
                public string AgentVersion;

                /// <summary>
                /// NetBIOS name of the host (Computer Name).
                /// </summary>
                [DataMember]
                public string Hostname;

                /// <summary>
                /// Contains the AD site the process currently runs in or
                /// default site list is empty.
                /// If it contains more than one guid (due to links between
                /// multiple sites), those site GUIDs are separated by comma.
                /// </summary>
                [DataMember]
                public string Site;

                /// <summary>
                /// Size of the local file offline session store.
                /// </summary>
                [DataMember]
                public Nullable<long> SessionOfflineStoreSize;

                /// <summary>
                /// Size of the local file offline audit trail store.
                /// </summary>
                [DataMember]
                public Nullable<long> AuditTrailOfflineStoreSize;

                /// <summary>
                /// Size of the local file offline file blob session store.
                /// </summary>
                [DataMember]
                public Nullable<long> FbSessionOfflineStoreSize;

                // derived from the actual local SessionOfflineStoreSize as a percent of free (left) space
                [DataMember]
                public Nullable<byte> FreeDiskSpace;

                /// <summary>
                /// Session monitoring setting on the agent
                /// 0 - disable
                /// 1 - one-way
                /// 2 - two-way
                /// </summary>
                [DataMember]
                public Nullable<byte> SessionAuditing;

                /// <summary>
                /// Install flag of AdvancedMonitoring:
                /// 0 - Standard install
                /// 1 - Advanced monotoring install
                /// </summary>
                [DataMember]
                public Nullable<byte> DeploymentType;

                /// <summary>
                /// Enable/Disable Advanced monitoring in the agent side:
                /// 0 - Disable
                /// 1 - Enable
                /// </summary>
                [DataMember]
                public Nullable<byte> AdvancedMonitoring;

                /// <summary>
                /// Can be overwritten by ping from slave
                /// </summary>
                [DataMember]
                public Nullable<int> DespoolRate;
                #endregion data members
            }

        #region data members
        // V4 payload does not have to be structured - its very flexible
        private string m_payloadJSON;

        /// <summary>
        /// JSON serializable container for the data elements.
        /// Can be a nullable string.
        /// Note that the JSON representation contains class information
        /// and thus we require the deserialized to match the serializer.
        /// </summary>
        private MessagePayload m_payload;
        #endregion
    }
}
