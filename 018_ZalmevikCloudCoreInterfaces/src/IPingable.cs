using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// Ping must return at once, so it must not do any slow work.
    /// </summary>
    public interface IPingable
    {
        /// <summary>
        /// Tests connection to the server and should return immediately.
        /// </summary>
        /// <returns></returns>
        bool Ping();
    }
}
