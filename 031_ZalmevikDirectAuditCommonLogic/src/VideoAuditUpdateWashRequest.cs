using System.IO;

using Zalmevik.Garratia;


namespace Zalmevik.DirectAudit.Common.Logic
{
    // http://en.wikipedia.org/wiki/Marker_(computing)
    // http://en.wikipedia.org/wiki/Recommended_Stream_Separator
    // http://en.wikipedia.org/wiki/Tag-length-value

    /// <summary>
    /// Video audit information update request message.
    /// </summary>
    public class VideoAuditUpdateWashRequest : WashSessionMessage
    {
        /// <summary>
        /// Video audit flag
        /// </summary>
        public bool videoAudit;

        /// <summary>
        /// Constructor.
        /// </summary>
        public VideoAuditUpdateWashRequest()
        {
            // Tag 4; its reply is 0x84.
            this.MessageType = MessageId.VideoAuditInfo;
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="simpleBinaryWriter">simpleBinaryWriter holding associated Stream.</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // The flag is the only field after the tag, so the message is the tag byte plus one
            // bool.
            simpleBinaryWriter.Write(videoAudit);

        }
        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="simpleBinaryReader">simpleBinaryReader holding associated Stream.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {

            // The read must match the single bool written, or the stream goes out of step for
            // whatever follows.
            videoAudit = simpleBinaryReader.ReadBool();
        }

        /// <summary>
        /// Converts video audit information update request to a string data.
        /// </summary>
        /// <returns>video audit information update request as string.</returns>
        public override string ToString() // to debug
        {
            return SafeFormat.Format(@"MessageType={0} videoAudit={1}", base.MessageType, videoAudit);
        }

    }
}
