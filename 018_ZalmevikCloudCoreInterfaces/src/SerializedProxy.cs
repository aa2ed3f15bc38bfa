using System;

namespace Zalmevik.Cloud.Core.Interfaces
{
    /// <summary>
    /// DTO for sending serialized proxy information from the agent to the cloud.
    /// </summary>
    [Serializable]
    public class SerializedProxy
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SerializedProxy()
        {
        }

        /// <summary>
        /// Machine name and SID text of the agent host, as sent to the cloud.
        /// </summary>
        public SerializedProxy(string machineName, string machineSid)
        {
            this.MachineName = machineName;
            this.MachineSid = machineSid;
        }

        public string MachineName { get; set; }
        public string MachineSid { get; set; }
    }
}
