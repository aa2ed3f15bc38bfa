using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// A failure kept in a cache in place of a value (negative cache): it is stored and read back with
    /// the cache and thrown again to whoever asks for the value.
    /// </summary>
    public class Error : Serializable
    {
        private const short Version = 1;

        public Error()
        {
        }

        public Error(Exception exception)
        {
            TypeName = exception.GetType().FullName;
            Message = exception.Message;
            m_exception = exception;
        }

        public string TypeName { get; private set; }
        public string Message { get; private set; }

        private Exception m_exception;

        /// <summary>
        /// The exception to throw for this error; after a round trip through the cache it is a
        /// ZalmevikException carrying the original message
        /// </summary>
        public Exception Exception
        {
            get { return m_exception ?? (m_exception = new ZalmevikException(Message)); }
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Version);
            simpleBinaryWriter.Write(TypeName);
            simpleBinaryWriter.Write(Message);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            short version = simpleBinaryReader.ReadInt16();
            if (version > Version)
                throw new IncompatibleVersionException(this, Version, version);
            TypeName = simpleBinaryReader.ReadString();
            Message = simpleBinaryReader.ReadString();
            m_exception = null;
        }

        public override string ToString()
        {
            return SafeFormat.Format("({0}: {1})", TypeName, Message);
        }
    }
}
