/*
 * Defines a control message that selects connections to drop, either by category or by id, carried
 * as an int target code and an id string.
 */
using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    public class Disconnect : ControlMessage
    {
        /// <summary>
        /// These values are sent as ordinal ints starting at 0 (None 0 to SpecificId 6), so their
        /// order is part of the wire format.
        /// </summary>
        public enum DisconnectTarget
        {
            None,
            AllClients,
            AllHosts,
            AllSubscribers,
            AllAnonymous,
            All,
            SpecificId
        }

        public DisconnectTarget Target { get; private set; }

        public string TargetId { get; private set; }

        public Disconnect()
        {
            Target = DisconnectTarget.None;
            TargetId = "";
        }

        public Disconnect(DisconnectTarget target)
        {
            Target = target;
            TargetId = "";
        }

        public Disconnect(DisconnectTarget target, string id)
        {
            Target = target;
            // A null id becomes empty because BinaryWriter rejects null strings when serializing.
            TargetId = id ?? "";
        }

        public override MessageTypeEnum MessageType => MessageTypeEnum.Disconnect;

        protected override void Serialize(BinaryWriter writer)
        {
            writer.Write((int)Target);
            writer.Write(TargetId);
        }

        protected override void Deserialize(BinaryReader reader)
        {
            // The int is cast without range checking, so an unknown code yields an undefined enum
            // value.
            Target = (DisconnectTarget)reader.ReadInt32();
            TargetId = reader.ReadString();
        }
    }

}
