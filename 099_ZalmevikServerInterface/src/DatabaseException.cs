using System;
using System.Runtime.Serialization;

namespace Zalmevik.Server.Interface
{
    /// <summary>
    /// A database plug-in's failure, with the driver's message. Details (error number, whether the
    /// change was in progress...) travel in Data, keyed by DatabaseExceptionField names.
    /// </summary>
    [Serializable]
    public class DatabaseException : Exception
    {
        public DatabaseException(string message) : base(message)
        {
        }

        protected DatabaseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
