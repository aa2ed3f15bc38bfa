/*
 * Carries a tenant id as a configuration message asking for diagnostics cloud permission.
 * Serialize writes the base message fields and then the tenant string, and Deserialize fills the
 * tenant from a reader.
 */
using Zalmevik.Garratia;
using static Zalmevik.DirectAuthorize.Agent.Common.DiagnosticsData;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Class for requesting cloud permission about mysuite diagnostics tool data
    /// </summary>
    public class DiagnosticsEndpointPermRequest : ConfigMessage
    {
        private string _tenant;

        /// <summary>
        /// The tenant id parameter
        /// </summary>
        public string Tenant
        {
            get => _tenant;
            set => _tenant = value;
        }

        public DiagnosticsEndpointPermRequest()
        {
            // Sets the message type so the base fields identify this request. The tenant stays
            // null until it is assigned.
            MessageType = MessageID.DiagnosticsEndpointPermRequest;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // The tenant is written after the base fields, so it is the last value in the stream.
            simpleBinaryWriter.Write(_tenant);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // Reads only the tenant string, which matches the value Serialize writes last.
            _tenant = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(MessageType='{0}', Tenant='{1}')", MessageType.ToString(), _tenant);
        }
    }
}
