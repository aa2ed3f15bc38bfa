using Zalmevik.Garratia;
using Newtonsoft.Json;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Rest request that parameterized by MFA device ID
    /// </summary>
    public class MFADevice : IRestJsonRequest
    {
        /// <summary>
        /// Device identifier
        /// </summary>
        [JsonProperty("DeviceID")]
        public string DeviceId { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Empty IDs print as a placeholder in logs.
            return SafeFormat.Format(
                "(DeviceId='{0}')", 
                DeviceId.NoneIfNullOrEmpty());
        }
    }
}
