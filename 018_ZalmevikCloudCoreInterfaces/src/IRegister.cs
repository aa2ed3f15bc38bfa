/*
 * Contract for registering a customer proxy. It authenticates a user against a forest and offers
 * several registration methods, each taking a different request type. It also fetches tenant pod
 * data for registration and returns the trusted root and server certificates.
 */
using System.ServiceModel;
using Zalmevik.Dravonex.Data;

namespace Zalmevik.Cloud.Core.Interfaces
{
    public interface IRegister
    {
        AuthenticationResult Authenticate(string username, string password, string forest);

        RegistrationResult RegisterCustomerProxy(RegistrationData arguments);

        RegistrationResult RegisterCustomerProxyGranted(RegistrationData arguments);

        string GetTrustedRootCert();

        string GetServerCert();

        RegisterTenantPodData GetTenantPodDataToRegister(TenantPodDataRequest request);

        RegistrationResult RegisterCustomerProxyV2(RegistrationDataV2 data);

        RegistrationResult RegisterCustomerProxyV4(RegistrationDataV4 data);
    }
}
