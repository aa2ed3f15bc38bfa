using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Base of the product's own exceptions.
    /// </summary>
    [Serializable]
    public class ZalmevikException : Exception
    {
        public ZalmevikException()
            : base()
        {
        }

        public ZalmevikException(string message)
            : base(message)
        {
        }

        public ZalmevikException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected ZalmevikException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// An exception for the calling thread's last Win32 error, with the message in front.
        /// </summary>
        public static ZalmevikException CreateWin32Exception(string message)
        {
            return CreateWin32Exception(message, Marshal.GetLastWin32Error());
        }

        public static ZalmevikException CreateWin32Exception(string message, int errorCode)
        {
            Win32Exception win32 = new Win32Exception(errorCode);
            string text = string.IsNullOrEmpty(message) ? win32.Message : SafeFormat.Format("{0}: {1}", message, win32.Message);
            return new ZalmevikException(text, win32);
        }

        /// <summary>
        /// Throws again the exceptions a catch-all must not swallow: thread abort, out of memory,
        /// stack overflow.
        /// </summary>
        public static void RethrowTerminationException(Exception e)
        {
            if (e is ThreadAbortException || e is OutOfMemoryException || e is StackOverflowException)
            {
                throw e;
            }
        }
    }
}
