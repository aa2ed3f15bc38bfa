using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    public static partial class AgentSettings
    {
        private const string ENDPOINT_ON_BEHALF_OF_SID = "EndpointOnBehalfOfSid";
        private const string ENDPOINT_PERSONAL_SID = "EndpointPersonalSid";
        private const string ENDPOINT_REGED_DEVICE_ID = "EndpointRegedDeviceId";

        /// <summary>
        /// SID of the user the device was enrolled on behalf of (empty when it was not).
        /// </summary>
        public static string EndpointOnBehalfOfSid
        {
            get { return GetEndpointValue(ENDPOINT_ON_BEHALF_OF_SID); }
        }

        /// <summary>
        /// SID of the user the device is personalized for (empty until it is).
        /// </summary>
        public static string EndpointPersonalSid
        {
            get { return GetEndpointValue(ENDPOINT_PERSONAL_SID); }
            set { SetEndpointValue(ENDPOINT_PERSONAL_SID, value); }
        }

        /// <summary>
        /// The device id the cloud gave this endpoint when it was enrolled.
        /// </summary>
        public static string EndpointRegedDeviceId
        {
            get { return GetEndpointValue(ENDPOINT_REGED_DEVICE_ID); }
        }

        private static string GetEndpointValue(string name)
        {
            string retVal = RegistryReader.GetMachineString(RegistrySchema.Agent.AGENT_KEY, name, false, string.Empty);
            Log.Verbose("Get {0}: {1}", name, string.IsNullOrEmpty(retVal) ? "<none>" : retVal);
            return retVal ?? string.Empty;
        }

        private static void SetEndpointValue(string name, string value)
        {
            Log.Verbose("Set {0}: {1}", name, value ?? "<none>");
            RegistryWriter.WriteMachineString(RegistrySchema.Agent.AGENT_KEY, name, value ?? string.Empty);
        }
    }
}
