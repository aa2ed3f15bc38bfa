using System.Collections.Generic;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// The connector's on-premises event sink: tools on the network hand events to a connector,
    /// one at a time or as a batch.
    /// </summary>
    public interface IInternalService : IPingable
    {
        void WriteEvent(IDictionary<string, object> ev);

        void WriteEvents(IEnumerable<IDictionary<string, object>> events);
    }
}
