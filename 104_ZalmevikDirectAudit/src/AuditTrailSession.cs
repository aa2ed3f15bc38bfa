/*
 * Carries audit trail events from one source onto an asynchronous broker channel. The constructor
 * opens the channel with a fresh session GUID and writes an opening packet tagged 1;
 * AddAuditTrailEvent writes a packet tagged 2 per event, and CloseChannel writes one tagged 3 with
 * the current UTC ticks before closing. With a TCP connection, Run loops on a message-type byte:
 * event messages are read into the m_ fields by ReadAuditTrailEvent and forwarded, version
 * messages are answered with AuditTrailModVersion.version, and the loop ends when a read throws.
 * Without a connection, only AddAuditTrailEvent and CloseChannel do work.
 */
using System;
using System.IO;
using System.Security.Principal;
using Zalmevik.Garratia;
using Zalmevik.Garratia.Vegas.Client;
using Zalmevik.DirectAudit.Common.Logic;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.Garratia.Vegas.Common;
using Zalmevik.DirectAudit.Common.Logic.Api.DB;

namespace Zalmevik.DirectAudit
{
    internal class AuditTrailSession : IDisposable
    {
        /// <summary>
        /// Null after CloseChannel; ChannelWrite then skips writes, but AddAuditTrailEvent calls
        /// StartPacket on it first, so it must only be called while the channel is open.
        /// </summary>
        private AsyncChannel m_channel;
        private readonly Broker m_broker;
        /// <summary>
        /// Null for sessions created without a client and after Dispose; ReadAuditTrailEvent throws
        /// when it is null.
        /// </summary>
        private TcpConnection m_conn;
        private WashModule m_WashModule;
        /// <summary>
        /// Starts as a random GUID naming the channel; each event read from a client overwrites it
        /// with that event's mapped audit session GUID, or Guid.Empty.
        /// </summary>
        private Guid m_sessionGuid;
        /// <summary>
        /// Fields of the most recently read event, filled by ReadAuditTrailEvent and forwarded by
        /// Run right after.
        /// </summary>
        private string m_product;
        private string m_category;
        private int m_eventId;
        private DateTime m_time;
        private string m_machine;
        private string m_userName;
        private string m_userSid;
        private string m_parameters;
        private int m_processSessionID;

        internal Guid SessionGuid
        {
            get
            {
                return m_sessionGuid;
            }
            set
            {
                m_sessionGuid = value;
            }
        }

        public WashModule WashModule
        {
            get { return m_WashModule; }
            set { m_WashModule = value; }
        }

        int m_AuditTrailAPIVersion;
        /// <summary>
        /// Constructor will open channel if unable to open it he will throw an excepetion.
        /// In that case this object may be assumed unusable and must be Disposed.
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="broker"></param>
        internal AuditTrailSession(TcpConnection conn, Broker broker)
        {
            m_broker = broker;
            m_conn = conn;
            MemoryWriter arguments = new MemoryWriter(true);
            arguments.Put((byte)1);
            // Must be set before OpenChannel, which passes it to the broker as the channel's
            // session ID.
            m_sessionGuid = Guid.NewGuid();
            arguments.Put(m_sessionGuid);
            OpenChannel(arguments);
            MemoryWriter mw = m_channel.StartPacket(true);
            mw.Put((byte)1);
            ChannelWrite(mw);
        }

        /// <summary>
        /// Read an audit trail event
        /// </summary>
        private void ReadAuditTrailEvent()
        {
            // The ten reads must follow the client's write order exactly; one field out of step
            // misreads every later field.
            if (m_conn != null)
            {
                // This message consists of the following fields:
                // Product, Category, Event ID, Time, Machine, UserName, UserSid,
                // Session ID, Process Session ID, Parameters.
                m_product = m_conn.ReadString();
                m_category = m_conn.ReadString();
                m_eventId = m_conn.ReadInt();
                m_time = m_conn.ReadDateTime();
                m_machine = m_conn.ReadString();
                m_userName = m_conn.ReadString();
                m_userSid = m_conn.ReadString();
                // The Windows session number arrives as text, for example "3", and is mapped to an
                // audit session GUID below.
                string sessionIDFromTS = m_conn.ReadString();
                m_processSessionID = m_conn.ReadInt();
                m_parameters = m_conn.ReadString().Trim();
                m_sessionGuid = GetDAIdforSessionID(sessionIDFromTS);
                Log.Verbose("Audit trail event received: " +
                    "prod={0} cat={1} id={2} time={3} machine={4} usr={5} usid={6} session={7}, ProcessSessionId={8}, " +
                     "param={9}", m_product, m_category, m_eventId, m_time, m_machine, m_userName, m_userSid, m_sessionGuid.ToString(), m_processSessionID, m_parameters

                );
            }
            else
            {
                throw new Exception("TcpConnection not initialized.");
            }
        }

        /// <summary>
        /// Disposing the connection makes a read blocked in Run fail, which ends the loop and
        /// closes the channel.
        /// </summary>
        internal void Stop()
        {
            if (m_conn != null)
                m_conn.Dispose();
        }

        /// <summary>
        /// GetNextMessage
        /// </summary>
        public AuditTrailMessage GetNextMessage()
        {
            // Any byte casts to the enum; values it doesn't name fall to Run's unknown-message
            // branch.
            if (m_conn != null)
                return (AuditTrailMessage)m_conn.ReadByte();
            else
                return AuditTrailMessage.Unknown;
        }

        /// <summary>
        /// Run
        /// This has a lot of reading from the TCP socket so when it exits then we are done so it closes the channel.
        /// </summary>
        internal void Run()
        {
            try
            {
                // Ends only through an exception; each one is logged rather than rethrown.
                while (true)
                {
                    AuditTrailMessage msg = GetNextMessage();
                    if (msg == AuditTrailMessage.AddAuditTrail)
                    {
                        ReadAuditTrailEvent();
                        AddAuditTrailEvent(m_product, m_category, m_eventId, m_time, m_machine, m_userName, m_userSid,
                            m_sessionGuid, m_processSessionID, m_parameters);
                    }
                    else if (msg == AuditTrailMessage.VersionExchange)
                    {
                        // Reads the client's version as an int and replies with the module's
                        // version, flushed at once so the client's read completes.
                        m_AuditTrailAPIVersion = m_conn.ReadInt();
                        m_conn.Write(AuditTrailModVersion.version);
                        m_conn.WriteFlush();
                        Log.Information("Audit TrailApi version:  {0}, Audit Trail Module version: {1}",m_AuditTrailAPIVersion,AuditTrailModVersion.version); 
                    }
                    else
                    {
                        // The loop carries on, so the next byte is read as the next message type.
                        Log.Trace("unknown message type received: {0}", msg);
                    }
                }
            }
            catch (EndOfStreamException)
            {
                Log.Verbose("EndOfStream exception");
            }
            catch (IOException ioe)
            {
                Log.Verbose("I/O exception: {0}", ioe);
            }
            catch (Exception e)
            {
                Log.Verbose("rfb connection died {0}", e);
            }
            finally
            {
                // Runs however the loop ends, sending the closing packet unless the channel is
                // already closed.
                CloseChannel();
            }
        }

        #region IDisposable Members

        private bool m_disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// m_disposed makes repeated calls no-ops; the channel is disposed only if CloseChannel has
        /// not already cleared it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    if (m_conn != null)
                    {
                        m_conn.Dispose();
                        m_conn = null;
                    }
                    if (m_channel != null)
                    {
                        m_channel.Dispose();
                    }
                }
                m_disposed = true;
            }
        }
        #endregion

        private void ChannelWrite(MemoryWriter mw)
        {
            if (m_channel != null) m_channel.Write(mw);
        }

        /// <summary>
        /// AddAuditTrailEvent
        /// </summary>
        internal void AddAuditTrailEvent(string product, string category, int eventId, DateTime eventTime,
            string machine, string userName, string userSid, Guid sessionGuid, int processSessionId, string parameters)
        {
            // The tag byte marks an event; the fields follow the client message's order, except
            // the session is sent as a GUID rather than text.
            MemoryWriter mw = m_channel.StartPacket(true);

            // This message consists of the following fields:
            // Product, Category, Event ID, Time, Machine, UserName, UserSid,
            // Session Guid, Process Session ID, Parameters.
            mw.Put((byte)2);
            mw.Put(product);
            mw.Put(category);
            mw.Put(eventId);
            mw.Put(eventTime);
            mw.Put(machine);
            mw.Put(userName);
            mw.Put(userSid);
            mw.Put(sessionGuid);
            mw.Put(processSessionId);
            mw.Put(parameters);

            ChannelWrite(mw);
        }

        /// <summary>
        /// OpenChannel
        /// </summary>
        private void OpenChannel(MemoryWriter arguments)
        {
            // Same GUID the module registers with the broker in OnStart.
            Guid auditTrailGuid = new Guid("{9EB91FEA-BE61-45e7-A13D-0A0F8DD0D366}");
            m_channel = m_broker.OpenAsyncChannel(auditTrailGuid, m_sessionGuid, arguments.ToArray());
        }

        /// <summary>
        /// Clearing m_channel makes a second call a no-op, so Run's finally and OnStop can both
        /// call it.
        /// </summary>
        internal void CloseChannel()
        {
            if (m_channel != null)
            {
                MemoryWriter mw = m_channel.StartPacket(true);
                mw.Put((byte)3);
                mw.Put(DateTime.UtcNow.Ticks);
                ChannelWrite(mw);
                m_channel.Close();
                m_channel = null;
            }
        }

        /// <summary>
        /// Returns Guid.Empty unless the trimmed text is a number in Int16 range with an entry in
        /// the wash module's session details; "2" with an entry for 2 gives that entry's GUID,
        /// while "abc" or "40000" throws inside the try and gives Guid.Empty, as does any text when
        /// no wash module is set.
        /// </summary>
        private Guid GetDAIdforSessionID(string sessionString)
        {
            Guid returnableGuid = Guid.Empty;
            sessionString = sessionString.Trim();
            if (!string.IsNullOrEmpty(sessionString))
            {
                Log.Verbose("Finding DA Session ID for Windows Session id {0}", sessionString);
                try
                {
                    Int16 session = Convert.ToInt16(sessionString);
                    if (m_WashModule != null)
                    {
                        System.Collections.Generic.Dictionary<int, WashModule.WashSessionData> sessionDetails = m_WashModule.GetSessionDetails();
                        if (sessionDetails.ContainsKey(session))
                        {
                            returnableGuid = (sessionDetails[session]).SessionGuid;
                            Log.Verbose("Got DA Session ID {0} is  Windows Session id {1}", sessionString, returnableGuid);
                        }
                        else
                        {
                            Log.Verbose("Could not find the DA session id for {0}, Setting Empty ID  ", sessionString);
                        }
                    }
                }
                catch (Exception)
                {
                    Log.Verbose("Not a valid Windows Session ID.  {0}", returnableGuid);
                }
            }
            return returnableGuid;
        }
    }
}
