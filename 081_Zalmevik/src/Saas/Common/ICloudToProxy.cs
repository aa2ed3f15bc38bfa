/*
 * Declares one member, SetConfig, which receives configuration as string pairs.
 */
using System.Collections.Generic;

namespace Saas.Common
{
    public interface ICloudToProxy
    {
        void SetConfig(Dictionary<string, string> dict);
    }
}
