/*
 * Defines a health query with two flags that control how much connection detail is requested.
 */
using System.IO;

namespace Zalmevik.Dravonex.TcpRelay.Common
{
    public class HealthRequest : ControlMessage
    {
        public bool IncludeConnections { get; set; }
        public bool IncludeConnectionsHistograms { get; set; }

        public HealthRequest()
        {
        }

        public HealthRequest(bool includeConnections, bool includeConnectionHistograms)
        {
            IncludeConnections = includeConnections;
            IncludeConnectionsHistograms = includeConnectionHistograms;
        }

        public override MessageTypeEnum MessageType => MessageTypeEnum.HealthRequest;

        protected override void Serialize(BinaryWriter writer)
        {
            writer.Write(IncludeConnections);
            writer.Write(IncludeConnectionsHistograms);
        }

        protected override void Deserialize(BinaryReader reader)
        {
            // If the body is empty, both flags are left false; when the body is present, the two
            // flags are always read as a pair in the order Serialize writes them.
            if (reader.BaseStream.Position != reader.BaseStream.Length)
            {
                IncludeConnections = reader.ReadBoolean();
                IncludeConnectionsHistograms = reader.ReadBoolean();
            }
        }
    }
}
