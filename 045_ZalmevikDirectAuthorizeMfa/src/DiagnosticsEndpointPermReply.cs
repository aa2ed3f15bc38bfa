using Zalmevik.Garratia;
using static Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData;
using System;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Class for replying cloud permission about mysuite diagnostics tool data
    /// </summary>
    public class DiagnosticsEndpointPermReply : ConfigMessage
    {
        private EndpointCloudPermission _data;

        /// <summary>
        /// The permission data which contains what tenant the endpoint can submit the diag data
        /// </summary>
        public EndpointCloudPermission Data
        {
            get => _data;
            set => _data = value;
        }

        public DiagnosticsEndpointPermReply()
        {
            MessageType = MessageID.DiagnosticsEndpointPermReply;
            // Data starts as an empty permission object, so a fresh reply never serializes a null
            // payload unless Data is set to null.
            Data = new EndpointCloudPermission();
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // Written after the base header so the reply body follows the common message fields.
            simpleBinaryWriter.Write(_data);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Replaces the default Data object with the one read; the base header is not read
            // here.
            _data = simpleBinaryReader.Read<EndpointCloudPermission>();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Data='{1}')", MessageType.ToString(),
                _data == null ? "<none>" : _data.ToString());
        }
    }
}
