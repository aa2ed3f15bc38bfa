namespace Zalmevik.Server.Discovery
{
    using Zalmevik.Server.Interface;
    using Zalmevik.Dravonex.Data;

    /// <summary>
    /// Interface for the ISearcher
    /// Initialize and Next methods are required in order to create a MSIL component.
    /// </summary>
    public interface ISystemSearcher
    {
        /// <summary>
        /// Initialize the searcher with DiscoveryBucket profile and log processing
        /// </summary>
        /// <param name="bucket">Discovery input profile</param>
        /// <param name="logger">Logging</param>
        void Initialize(DiscoveryBucket bucket, Logger logger);

        /// <summary>
        /// Move to the next DataEntity
        /// </summary>
        /// <returns>DataEntity depending on different operation or null if end of search </returns>
        DataEntity Next();
    }
}
