using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Zalmevik.Cloud.Core.ProxyLib
{
    /// <summary>
    /// No domain controller (or domain) could be found or used for an operation. Built from the
    /// failures met on each controller, the first of them is the inner exception.
    /// </summary>
    [Serializable]
    public class DomainControllerNotFoundException : ApplicationException
    {
        public DomainControllerNotFoundException(string message) : base(message) { }

        public DomainControllerNotFoundException(IEnumerable<Exception> exceptions)
            : base("No domain controller could be used: " + string.Join("; ", (exceptions ?? Enumerable.Empty<Exception>()).Select(e => e.Message)),
                   (exceptions ?? Enumerable.Empty<Exception>()).FirstOrDefault())
        {
            Exceptions = (exceptions ?? Enumerable.Empty<Exception>()).ToList();
        }

        protected DomainControllerNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public IList<Exception> Exceptions { get; private set; }
    }
}
