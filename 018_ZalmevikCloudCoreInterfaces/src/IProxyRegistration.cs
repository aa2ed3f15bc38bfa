/*
 * Registration contract with versioned results. It authenticates with a username and password,
 * registers from a v3 or v4 request, and returns the trusted root and server certificates.
 */
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public interface IProxyRegistration
    {
        AuthenticationResultv3 Authenticate(string username, string password);

        RegistrationResultv3 Register(RegistrationRequestv3 request);

        RegistrationResultv4 RegisterV2(RegistrationRequestv4 request);

        string GetTrustedRootCert();

        string GetServerCert();
    }
}
