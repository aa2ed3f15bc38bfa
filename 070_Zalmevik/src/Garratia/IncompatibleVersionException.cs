using System;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// A serialized value was written by a newer version of its class than the one reading it
    /// </summary>
    [Serializable]
    public class IncompatibleVersionException : ZalmevikException
    {
        public IncompatibleVersionException(object reader, short supportedVersion, short foundVersion)
            : base(string.Format("{0} supports version {1} but found version {2}",
                reader == null ? "<null>" : reader.GetType().Name, supportedVersion, foundVersion))
        {
            SupportedVersion = supportedVersion;
            FoundVersion = foundVersion;
        }

        public short SupportedVersion { get; private set; }
        public short FoundVersion { get; private set; }
    }
}
