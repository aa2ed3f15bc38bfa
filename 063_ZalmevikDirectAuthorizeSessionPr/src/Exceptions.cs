using System;
using System.ComponentModel;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Session.Process
{
    /// <summary>
    /// The named object does not exist.
    /// </summary>
    class NotFoundException : ZalmevikException
    {
        public NotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// An object of that name exists already.
    /// </summary>
    class AlreadyExistsException : ZalmevikException
    {
        public AlreadyExistsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Windows ran out of memory or quota for the call.
    /// </summary>
    class NotEnoughMemoryException : ZalmevikException
    {
        public NotEnoughMemoryException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    static class ExceptionHandler
    {
        private const int ERROR_NOT_ENOUGH_MEMORY = 8;
        private const int ERROR_OUTOFMEMORY = 14;
        private const int ERROR_NOT_ENOUGH_QUOTA = 1816;

        /// <summary>
        /// The typed exception for the Win32 error code; the exception itself when it has none.
        /// </summary>
        public static Exception TranslateWin32Exception(Win32Exception e)
        {
            switch (e.NativeErrorCode)
            {
                case ERROR_NOT_ENOUGH_MEMORY:
                case ERROR_OUTOFMEMORY:
                case ERROR_NOT_ENOUGH_QUOTA:
                    return new NotEnoughMemoryException(e.Message, e);
                default:
                    return e;
            }
        }
    }
}
