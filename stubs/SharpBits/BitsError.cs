// Stand-in for SharpBits.Base (a managed wrapper of the Windows BITS COM API), which no registry
// serves: only the error record a failed BITS job reports, with the members the connector reads.
namespace SharpBits.Base
{
    public enum BitsErrorContext
    {
        None = 0,
        Unknown = 1,
        GeneralQueueManager = 2,
        QueueManagerNotification = 3,
        LocalFile = 4,
        RemoteFile = 5,
        GeneralTransport = 6,
        RemoteApplication = 7
    }

    public class BitsFile
    {
        public BitsFile(string remoteName, string localName)
        {
            RemoteName = remoteName;
            LocalName = localName;
        }

        public string RemoteName { get; private set; }
        public string LocalName { get; private set; }
    }

    public class BitsError
    {
        public BitsError(BitsFile file, BitsErrorContext errorContext, int errorCode, string description, string contextDescription, string protocol)
        {
            File = file;
            ErrorContext = errorContext;
            ErrorCode = errorCode;
            Description = description;
            ContextDescription = contextDescription;
            Protocol = protocol;
        }

        public BitsFile File { get; private set; }
        public BitsErrorContext ErrorContext { get; private set; }
        public int ErrorCode { get; private set; }
        public string Description { get; private set; }
        public string ContextDescription { get; private set; }
        public string Protocol { get; private set; }
    }
}
