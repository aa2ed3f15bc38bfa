using Zalmevik.Garratia.Vegas.Common;

namespace Zalmevik.Garratia.Vegas.Client
{
    /// <summary>
    /// Handler for BoundStateChanged event for Broker.
    /// </summary>
    public delegate void BoundStateChangedHandler(ServiceEndpoint serviceEndpoint);
}
