using System.Collections.Generic;
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// IwaProxy interface
    /// </summary>
    public interface IIwaProxy
    {
        /// <summary>
        /// Settings bootload for proxy.
        /// </summary>
        /// <param name="settings"></param>
        void HeresYourSettings(Dictionary<string, string> settings);
    }
}
