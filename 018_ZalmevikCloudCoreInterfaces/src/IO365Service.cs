/*
 * Contract that turns a WS-Trust 2005 payload into a SAML token string; the V11 variant also takes
 * extra string parameters.
 */
using System.Collections.Generic;
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public interface IO365Service
    {
        string GetSamlTokenForWsTrust2005Payload(string payload);

        string GetSamlTokenForWsTrust2005PayloadV11(string payload, Dictionary<string, string> additionalParams);
    }
}
