using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// This returns the SAML token as a string.
    /// </summary>
    public interface ICoreSamlService
    {
        /// <summary>
        /// Return a SAML token for the given CPS user and application ID
        /// </summary>
        /// <param name="user"></param>
        /// <param name="application"></param>
        /// <returns></returns>
        string GetSamlToken(string user, string application);
    }
}
