using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;
using Newtonsoft.Json;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Add device request. A JSON representation of this struct is POSTed
    /// to the pod.
    /// </summary>
    public class AddDeviceRequest : IRestJsonRequest
    {
        /// <summary>
        /// Serial number of the device
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Name of the device
        /// </summary>
        public string DeviceName { get; set; }

        /// <summary>
        /// Model of the device
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Model name of the device
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// Type of the device
        /// </summary>
        public string DeviceType { get; set; }

        /// <summary>
        /// Locale of the device, e.g. en-US
        /// </summary>
        public string DeviceLocale { get; set; }

        /// <summary>
        /// Time zone of the device, e.g. America/New_York
        /// </summary>
        public string TimeZone { get; set; }

        /// <summary>
        /// Gets or sets the device capacity.
        /// </summary>
        /// <value>
        /// The device capability (in bytes).
        /// </value>
        [JsonProperty("DeviceCapacity", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceCapacity { get; set; }

        /// <summary>
        /// Gets or sets the device memory.
        /// </summary>
        /// <value>
        /// The device memory (in bytes).
        /// </value>
        [JsonProperty("DeviceMemory", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceMemory { get; set; }

        /// <summary>
        /// Manufacturer of the device
        /// </summary>
        public string Manufacturer { get; set; }

        /// <summary>
        /// OS platform of the device
        /// </summary>
        public string OSPlatform { get; set; }

        /// <summary>
        /// OS version of the device
        /// </summary>
        public string OSVersion { get; set; }

        /// <summary>
        /// OS build of the device
        /// </summary>
        public string OSBuild { get; set; }

        /// <summary>
        /// Version of the mobile manager
        /// </summary>
        public string MobileManagerVersion { get; set; }

        /// <summary>
        /// BIOS version of the device
        /// </summary>
        public string BiosVersion { get; set; }

        /// <summary>
        /// Device identifier
        /// </summary>
        [JsonProperty("DeviceID", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceId { get; set; }

        /// <summary>
        /// Whether the device is enrolled as corporate
        /// </summary>
        public bool AsCorporate { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Null or empty fields print as a placeholder so every field appears in the log.
            return SafeFormat.Format(
                    "(Serial='{0}', DeviceName='{1}', Model='{2}', ModelName='{3}', DeviceType='{4}', DeviceLocale='{5}', TimeZone='{6}', DeviceCapacity='{7}', DeviceMemory='{8}', Manufacturer='{9}', OSPlatform='{10}', OSVersion='{11}', OSBuild='{12}', MobileManagerVersion='{13}', BiosVersion='{14}', DeviceId='{15}')",
                    Serial.NoneIfNullOrEmpty(),
                    DeviceName.NoneIfNullOrEmpty(),
                    Model.NoneIfNullOrEmpty(),
                    ModelName.NoneIfNullOrEmpty(),
                    DeviceType.NoneIfNullOrEmpty(),
                    DeviceLocale.NoneIfNullOrEmpty(),
                    TimeZone.NoneIfNullOrEmpty(),
                    DeviceCapacity.NoneIfNullOrEmpty(),
                    DeviceMemory.NoneIfNullOrEmpty(),
                    Manufacturer.NoneIfNullOrEmpty(),
                    OSPlatform.NoneIfNullOrEmpty(),
                    OSVersion.NoneIfNullOrEmpty(),
                    OSBuild.NoneIfNullOrEmpty(),
                    MobileManagerVersion.NoneIfNullOrEmpty(),
                    BiosVersion.NoneIfNullOrEmpty(),
                    DeviceId.NoneIfNullOrEmpty());
        }
    }

    /// <summary>
    /// Pre windows agent enroll request
    /// </summary>
    public class PreWinAgentEnrollRequest : IRestJsonRequest
    {
        /// <summary>
        /// Device identifier
        /// </summary>
        [JsonProperty("DeviceID", NullValueHandling = NullValueHandling.Ignore)]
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

    /// <summary>
    /// Pre windows personalize request
    /// </summary>
    public class PreWinPersonalizeRequest : IRestJsonRequest
    {
        /// <summary>
        /// Device identifier
        /// </summary>
        [JsonProperty("DeviceID", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceId { get; set; }

        /// <summary>
        /// Serial number of the machine
        /// </summary>
        public string Serial { get; set; }

        /// <summary>
        /// Model number of the machine
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Model name of the machine
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// OS version of the machine
        /// </summary>
        public string OSVersion { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Null or empty fields print as a placeholder so every field appears in the log.
            return SafeFormat.Format(
                    "(DeviceID='{0}', Serial='{1}', Model='{2}', ModelName='{3}', OSVersion='{4}')",
                    DeviceId.NoneIfNullOrEmpty(),
                    Serial.NoneIfNullOrEmpty(),
                    Model.NoneIfNullOrEmpty(),
                    ModelName.NoneIfNullOrEmpty(),
                    OSVersion.NoneIfNullOrEmpty());
        }
    }

    /// <summary>
    /// Query request. A JSON representation of this struct is POSTed
    /// to the pod.
    /// </summary>
    public class RedRockQueryRequest : IRestJsonRequest
    {
        /// <summary>
        /// An parameter that specifies the query arguments
        /// </summary>
        [JsonProperty("Args", NullValueHandling = NullValueHandling.Ignore)]
        public Argument Arguments;

        /// <summary>
        /// Script
        /// </summary>
        public string Script;

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            return SafeFormat.Format(
                "(Arguments={0}, Script='{1}')",
                Arguments == null ? "<none>" : Arguments.ToString(),
                Script.NoneIfNullOrEmpty());
        }

        /// <summary>
        /// Arguments for RedRockQueryRequest 
        /// </summary>
        public class Argument
        {
            /// <summary>
            /// Caching of result
            /// </summary>
            public int Caching { get; set; }

            /// <summary>
            /// Page Number
            /// </summary>
            public int PageNumber { get; set; }

            /// <summary>
            /// Page Size (maximum number allowed to return)
            /// </summary>
            public int PageSize { get; set; }

            /// <summary>
            /// Page limit to return
            /// </summary>
            public int Limit { get; set; }

            /// <summary>
            /// Return default arguments value
            /// </summary>
            /// <returns>The default value</returns>
            public static Argument DefaultValue()
            {
                // PageNumber is left at its default of 0.
                Argument defaultValue = new Argument();
                // Caching is set to -1 while paging size and limit stay 0; their meaning depends
                // on the service.
                defaultValue.Caching = -1;
                defaultValue.PageSize = 0;
                defaultValue.Limit = 0;

                return defaultValue;
            }

            /// <summary>
            /// Returns a string that represents the current object.
            /// </summary>
            /// <returns>A string that represents the current object.</returns>
            public override string ToString()
            {
                return SafeFormat.Format(
                    "(Caching={0}, PageNumber={1}, PageSize={2}, Limit={3})",
                    Caching,
                    PageNumber,
                    PageSize,
                    Limit);
            }
        }
    }

    /// <summary>
    /// JSON struct for JSON serialization
    /// </summary>
    public class ZsoUserCertRequest : IRestJsonRequest
    {
        /// <summary>
        /// Certificate file name
        /// </summary>
        [JsonProperty("certFileName", NullValueHandling = NullValueHandling.Ignore)]
        public string FileName { get; set; }

        /// <summary>
        /// Certificate password
        /// </summary>
        [JsonProperty("certPass", NullValueHandling = NullValueHandling.Ignore)]
        public string Passcode { get; set; }

        /// <summary>
        /// The device ID
        /// </summary>
        [JsonProperty("DeviceID", NullValueHandling = NullValueHandling.Ignore)]
        public string DeviceId { get; set; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // The passcode is never printed, only a fixed placeholder.
            return SafeFormat.Format(
                "(FileName='{0}', Passcode='<hidden>', DeviceId='{1}')",
                FileName.NoneIfNullOrEmpty(),
                DeviceId.NoneIfNullOrEmpty());
        }
    }

    /// <summary>
    /// Checkin Privileged Accounts Request
    /// </summary>
    public class CheckinPasswordRequest
    {
        /// <summary>
        /// Request ID
        /// </summary>
        [JsonProperty("ID")]
        public string ID { get; set; }
    };

    /// <summary>
    /// Checkout Privileged Accounts Request
    /// </summary>
    public class CheckoutPasswordRequest
    {
        /// <summary>
        /// Request ID
        /// </summary>
        [JsonProperty("ID")]
        public string ID { get; set; }
    };

    /// <summary>
    /// Get MyDashA Accounts With Checkout Request
    /// </summary>
    public class GetMyDashAAccountsWithCheckoutRequest
    {
        /// <summary>
        /// Account Filter
        /// </summary>
        [JsonProperty("AccountFilter")]
        public string AccountFilter { get; set; }
    };
}
