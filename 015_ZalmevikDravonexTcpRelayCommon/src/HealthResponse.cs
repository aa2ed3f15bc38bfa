/*
 * Defines a health report made of counters and strings, plus a free-form statistics entity carried
 * as JSON. Success and Error are not written to the wire, so a received instance keeps the
 * constructor's true and empty values. ClientRtt is not part of the wire form either.
 */
using Newtonsoft.Json;
using System;
using System.IO;

using Zalmevik.Dravonex.Data;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    public class HealthResponse : ControlResponse
    {
        public ulong TotalConnects { get; set; }
        public ulong TotalDisconnects { get; set; }

        public ulong TotalIngress { get; set; }
        public ulong TotalEgress { get; set; }

        public ulong CurrentConnections { get; set; }
        public ulong CurrentClientConnections { get; set; }
        public ulong CurrentHostConnections { get; set; }
        public ulong CurrentAnonymousConnections { get; set; }
        public ulong CurrentHostSlotCount { get; set;  }

        public ulong TotalUptimeSeconds { get;  set; }

        public string LastNavelSample { get; set; }

        public TimeSpan ClientRtt { get; set; }

        public DataEntity AdditionalStats { get; set; }

        /// <summary>
        /// Besides serving senders, these defaults are all a deserialized instance has for Success,
        /// Error and, when the trailing JSON is missing, AdditionalStats.
        /// </summary>
        public HealthResponse() : base()
        {
            Success = true;
            Error = "";
            LastNavelSample = "";

            AdditionalStats = new DataEntity();
        }

        public override MessageTypeEnum MessageType => MessageTypeEnum.HealthResponse;

        /// <summary>
        /// Writes ten 8-byte counters (80 bytes) and then a string; Deserialize must mirror this
        /// exact order.
        /// </summary>
        protected override void Serialize(BinaryWriter writer)
        {
            writer.Write(TotalConnects);
            writer.Write(TotalDisconnects);
            writer.Write(TotalIngress);
            writer.Write(TotalEgress);
            writer.Write(CurrentConnections);
            writer.Write(CurrentClientConnections);
            writer.Write(CurrentHostConnections);
            writer.Write(CurrentAnonymousConnections);
            writer.Write(CurrentHostSlotCount);
            writer.Write(TotalUptimeSeconds);
            // Must be non-null for BinaryWriter, which is why the constructor sets it to an empty
            // string.
            writer.Write(LastNavelSample);

            // The entity travels as one length-prefixed JSON string produced by Newtonsoft.Json.
            writer.Write(JsonConvert.SerializeObject(AdditionalStats));
        }

        /// <summary>
        /// Does not call base.Deserialize, matching Serialize, which does not write the inherited
        /// fields.
        /// </summary>
        protected override void Deserialize(BinaryReader reader)
        {
            TotalConnects = reader.ReadUInt64();
            TotalDisconnects = reader.ReadUInt64();
            TotalIngress = reader.ReadUInt64();
            TotalEgress = reader.ReadUInt64();
            CurrentConnections = reader.ReadUInt64();
            CurrentClientConnections = reader.ReadUInt64();
            CurrentHostConnections = reader.ReadUInt64();
            CurrentAnonymousConnections = reader.ReadUInt64();
            CurrentHostSlotCount = reader.ReadUInt64();
            TotalUptimeSeconds = reader.ReadUInt64();
            LastNavelSample = reader.ReadString();

            // The JSON is optional at the end of the body; when it is absent, the empty DataEntity
            // from the constructor remains.
            if (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                AdditionalStats = JsonConvert.DeserializeObject<DataEntity>(reader.ReadString());
            }
        }
    }
}
