using System;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// An object of that name exists already.
    /// </summary>
    public class AlreadyExistsException : ZalmevikException
    {
        public AlreadyExistsException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The zone a handle names is not in the role store.
    /// </summary>
    public class ZoneNotFoundException : ZalmevikException
    {
        public ZoneNotFoundException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// A service-for-user (S4U) logon or its token information failed.
    /// </summary>
    public class S4uException : ZalmevikException
    {
        public S4uException(string message) : base(message)
        {
        }

        public S4uException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
