using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Common;

namespace Zalmevik.DirectAuthorize.Common
{
	/// <summary>
	/// Client setting describes all the configurable or status data which are only related to the local DZC, other DZCs will not know anything about this.
	/// </summary>
	public class ClientSettings
	{
        /// <summary>
        /// Per-user string value. The reader is given a group-policy value name and a default as
        /// well as the user value name, and how it chooses among them is up to RegistryReader.
        /// Reading never returns null, because a missing value becomes an empty string, and writing
        /// null stores an empty string.
        /// </summary>
        public static string SimpleAppTimestamp
        {
            get
            {
                string value = RegistryReader.GetUserString(RegistrySchema.Client.CLIENT_KEY, RegistrySchema.Client.SIMPLE_APP_TIMESTAMP, RegistrySchema.Client.SIMPLE_APP_TIMESTAMP_GP, RegistrySchema.Client.SIMPLE_APP_TIMESTAMP_DEFAULT);
                Log.Verbose("Get Simple App timestamp: {0}", value ?? "<none>");
                return value ?? string.Empty;
            }
            set
            {
                Log.Verbose("Set Simple App timestamp: {0}", value ?? "<none>");
                RegistryWriter.WriteUserString(RegistrySchema.Client.CLIENT_KEY, RegistrySchema.Client.SIMPLE_APP_TIMESTAMP, value ?? string.Empty);
            }
        }
    }
}
