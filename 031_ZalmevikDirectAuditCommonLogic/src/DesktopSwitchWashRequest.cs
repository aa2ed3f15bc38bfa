using System;

using Zalmevik.Garratia;


namespace Zalmevik.DirectAudit.Common.Logic
{
    // http://en.wikipedia.org/wiki/Marker_(computing)
    // http://en.wikipedia.org/wiki/Recommended_Stream_Separator
    // http://en.wikipedia.org/wiki/Tag-length-value

    /// <summary>
    /// Desktop switch request.
    /// </summary>
    public class DesktopSwitchWashRequest : WashSessionMessage
    {
        /// <summary>
        /// Desktop data containing desktop name and its guid.
        /// </summary>
        public DesktopData Desktop { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public DesktopSwitchWashRequest()
        {
            // Tag 2, a request, so the reply flag bit is clear.
            this.MessageType = MessageId.DesktopSwitch;
        }

        /// <summary>
        /// Serialize
        /// </summary>
        /// <param name="simpleBinaryWriter">simpleBinaryWriter simpleBinaryWriter holding associated Stream of message.</param>
        public  override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // Desktop must be set before serializing, because both of its fields are read from it
            // here. The Guid goes first, then the Name.
            simpleBinaryWriter.Write(Desktop.Guid);
            simpleBinaryWriter.Write(Desktop.Name);
            // Reserved flag, currently always false.
            simpleBinaryWriter.Write(false);

        }

        /// <summary>
        /// Deserialize
        /// </summary>
        /// <param name="simpleBinaryReader">simpleBinaryReader simpleBinaryReader holding associated Stream of message.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // A fresh DesktopData is built on every read, so data from an earlier message is never
            // reused.
            Desktop = new DesktopData();
            Desktop.Guid = simpleBinaryReader.ReadGuid();
            Desktop.Name = simpleBinaryReader.ReadString();
            // Reserved flag, read and ignored.
            simpleBinaryReader.ReadBool();
        }

        /// <summary>
        /// Converts desktop switch request to a string data.
        /// </summary>
        /// <returns>desktop switch request as string.</returns>
        public override string ToString() // to debug
        {
            // Desktop must not be null here, so call this only on a message that was read or
            // filled in.
            return SafeFormat.Format(@"MessageType={0}, Desktop Name {1}, Desktop Guid {2} ", base.MessageType, Desktop.Name, Desktop.Guid);
        }

    }
}
