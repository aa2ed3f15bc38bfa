using System.Collections.Generic;
using System.IO;

using Zalmevik.Garratia;


namespace Zalmevik.DirectAudit.Common.Logic
{
    // http://en.wikipedia.org/wiki/Marker_(computing)
    // http://en.wikipedia.org/wiki/Recommended_Stream_Separator
    // http://en.wikipedia.org/wiki/Tag-length-value

    /// <summary>
    /// Desktop information update request message.
    /// </summary>
    public class DesktopInfoUpdateWashRequest : WashSessionMessage
    {
        /// <summary>
        /// List of desktop data with respective desktop name and its guid.
        /// </summary>
        public List<DesktopData> Desktops { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DesktopInfoUpdateWashRequest()
        {
            // Tag 3; its reply is 0x83.
            this.MessageType = MessageId.DesktopInfoUpdate;
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="simpleBinaryWriter">simpleBinaryWriter holding associated Stream.</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // The list layout, including how an empty or null list is written, is set by WriteList
            // and must match ReadList in Deserialize.
            simpleBinaryWriter.WriteList<DesktopData>(Desktops);

        }
        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="simpleBinaryReader">simpleBinaryReader holding associated Stream.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {

            // The whole list is replaced on each read, not merged with any earlier value.
            Desktops = simpleBinaryReader.ReadList<DesktopData>();
        }

        /// <summary>
        /// Converts desktop information update request to a string data.
        /// </summary>
        /// <returns>desktop information update request as string.</returns>
        public override string ToString() // to debug
        {
            return SafeFormat.Format(@"MessageType={0}", base.MessageType);
        }

    }
}
