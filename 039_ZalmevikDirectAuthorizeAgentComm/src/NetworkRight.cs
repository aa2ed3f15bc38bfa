using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Encapsulates the decision to authorized remote network access.
    /// </summary>
    /// <remarks>
    /// Kept separate from Right to make Right a more modular base class, allowing client-server version mismatches.
    /// </remarks>
    public class NetworkRight : Right
    {
        /// <summary>
        /// Format version of the data this class appends after the base Right fields; raise it when
        /// fields are added here.
        /// </summary>
        private const short Version = 1;

        /// <summary>
        /// Serializes the specified binary writer.
        /// </summary>
        /// <param name="simpleBinaryWriter">The binary writer.</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // Base fields come first and the version trailer after them, so Deserialize must read
            // the base before the version.
            base.Serialize(simpleBinaryWriter);

            simpleBinaryWriter.Write(Version);
        }

        /// <summary>
        /// Deserializes the specified binary reader.
        /// </summary>
        /// <param name="simpleBinaryReader">The binary reader.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            base.Deserialize(simpleBinaryReader);

            // Readers accept data of this version or older; newer data is refused rather than read
            // with an unknown layout.
            var version = simpleBinaryReader.ReadInt16();
            if (version > Version)
            {
                // Thrown when the writer used a higher version than this class knows, for example
                // 2 against 1.
                throw new IncompatibleVersionException(this, Version, version);
            }
        }
    }
}
