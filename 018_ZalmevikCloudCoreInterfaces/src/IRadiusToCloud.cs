using Zalmevik.Dravonex.Data;
using System.ServiceModel;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// This passes RADIUS requests on to the cloud.
    /// </summary>
    public interface IRadiusToCloud
    {

        #region IRadiusToCloud Members

        /// <summary>
        /// Outward-facing authentication method for local radius servers.
        /// </summary>
        /// <param name="clientAddress">IP address of the client device.</param>
        /// <param name="user">The user to authenticate.</param>
        /// <param name="password">The user's password.</param>
        /// <returns>DataEntity representing the Reply</returns>
        DataEntity Authenticate(string clientAddress, string user, string password);

        /// <summary>
        /// All inputs are packed into one DataEntity, so new fields do not change the signature.
        /// </summary>
        DataEntity AuthenticateV2(DataEntity requestInfo);

        /// <summary>
        /// Outward-facing challenge method for local radius servers. We don't
        /// cascade the AuthID to the cloud, just the token.
        /// </summary>
        /// <param name="clientAddress">IP address of the client device.</param>
        /// <param name="stateId">The CLOUD SERVER issued State ID from a previous AccessChallenge.
        /// Should not be ID from radius protocol independent calls.</param>
        /// <param name="user">The user to issue the challenge for.</param>
        /// <param name="answer">The user's answer to the challenge.</param>
        /// <returns>DataEntity representing the Reply</returns>
        DataEntity Challenge(string clientAddress, string stateId, string user, string answer);

        /// <summary>
        /// This is the DataEntity form of Challenge.
        /// </summary>
        DataEntity ChallengeV2(DataEntity requestInfo);

        #endregion
    }
}
