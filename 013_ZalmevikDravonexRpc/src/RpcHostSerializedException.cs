using System;
using System.Runtime.Serialization;
using System.Reflection;

namespace Zalmevik.Dravonex.Rpc
{
    /// <summary>
    /// This provides a simple serializable exception for transmitting
    /// errors beteween the RpcClient and RpcServer instances
    /// </summary>
    [Serializable]
    public class RpcHostSerializedException
    {
        /// <summary>
        /// Creates an exception with the current date
        /// </summary>
        public RpcHostSerializedException()
        {
            // UTC keeps the recorded time free of the local time zone of whichever side created
            // the record.
            TimeStamp = DateTime.UtcNow;
        }

        /// <summary>
        /// Creates an exception with the provided message and the current date
        /// </summary>
        /// <param name="message"></param>
        public RpcHostSerializedException(string message)
            : this()
        {
            Message = message;
        }

        /// <summary>
        /// Creates a rpc exception with the current date, and the message and stacktrace
        /// of the provided exception.  This exception will only copy the stacktrace, but will store the
        /// actual exception if it is serialable
        /// </summary>
        /// <param name="ex"></param>
        public RpcHostSerializedException(Exception ex)
            : this(ex.Message)
        {
            // Only exceptions that declare the serialization constructor are kept whole; any other
            // travels as message and stack trace alone.
            if (IsSerialableException(ex))
            { InnerException = ex; }

            // The trace is copied even when the exception is kept, so it is still available if
            // InnerException is not set. It is null for an exception that was never thrown.
            StackTrace = ex.StackTrace;
        }

        /// <summary>
        /// Time that this exception was created
        /// </summary>
        public DateTime TimeStamp { get; set; }

        /// <summary>
        /// Message for the exception
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Stack trace of the originating exception
        /// </summary>
        public string StackTrace { get; set; }

        /// <summary>
        /// The actual exception that created this rpc exception
        /// </summary>
        public Exception InnerException { get; set; }

        /// <summary>
        /// String representation of this rpc exception.  If an exception is 
        /// stored, return that exceptions string representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            if (null == InnerException)
            {
                // {0} is the newline, so message "boom" gives "Error Message: boom", a newline,
                // "Stack Trace: " plus the trace, and a closing newline.
                return string.Format(
                    "Error Message: {1}{0}Stack Trace: {2}{0}",
                    Environment.NewLine,
                    Message,
                    StackTrace);
            }

            // The stored exception's own text already includes its type, message and trace, so
            // Message and StackTrace are not added.
            return InnerException.ToString();
        }


        // Check for exceptions that provide a serialization constructor
        private static bool IsSerialableException(Exception ex)
        {
            if (null == ex)
                return false;

            // Non-public is included because the constructor is usually protected, as in the two
            // exceptions here. Constructors are not inherited, so a subclass without its own
            // counts as not serializable.
            var ctor = ex.GetType().GetConstructor(
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public,
                null,
                s_serialzationCtorTypes,
                null);

            return (null != ctor);
        }

        /// <summary>
        /// Built once and shared by every lookup.
        /// </summary>
        private static readonly Type[] s_serialzationCtorTypes = 
        {
            typeof(SerializationInfo), typeof(StreamingContext)
        };
    }
}
