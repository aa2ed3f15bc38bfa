/*
 * Declares one call that takes a payload and extra parameters and returns a string.
 */
using System.Collections.Generic;

namespace Saas.Common
{
    public interface IProxyToCloud
    {
        string GetSamlTokenForWsTrust2005V2(string payload, Dictionary<string, string> additionalParams);
    }
}
