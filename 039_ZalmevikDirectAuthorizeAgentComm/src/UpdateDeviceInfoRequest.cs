/*
 * Holds a device's identity, hardware, locale and OS details as a request object that
 * Newtonsoft.Json serializes, and gives a readable one-line text form of the same values.
 * JsonProperty attributes rename some keys and leave out a few when they are null, so the JSON
 * keys differ from the property names.
 */
using Zalmevik.Garratia;
using Newtonsoft.Json;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
	public class UpdateDeviceInfoRequest : IRestJsonRequest
	{
		/// <summary>
		/// Change from DeviceSerial to Serial so that we could unify it with the device information collected by linux/Mac,
		/// which use "Serial"
		/// </summary>
		public string Serial { get; set; }

		/// <summary>
		/// Serialized under the key "Name", so renaming this property leaves the JSON key
		/// unchanged.
		/// </summary>
		[JsonProperty("Name")]
		public string DeviceName { get; set; }

		public string Model { get; set; }

		public string ModelName { get; set; }

		public string DeviceLocale { get; set; }

		public string TimeZone { get; set; }

		/// <summary>
		/// A null value drops this key from the JSON instead of writing null; DeviceMemory and
		/// DeviceId behave the same way.
		/// </summary>
		[JsonProperty("DeviceCapacity", NullValueHandling = NullValueHandling.Ignore)]
		public string DeviceCapacity { get; set; }

		/// <summary>
		/// Total physical memory area(include installed hardware and reserved by OS), calculated by Windows API
		/// GetPhysicallyInstalledSystemMemory
		/// </summary>
		[JsonProperty("DeviceMemory", NullValueHandling = NullValueHandling.Ignore)]
		public string DeviceMemory { get; set; }

		public string Manufacturer { get; set; }

		public string OSPlatform { get; set; }

		public string OSVersion { get; set; }

		public string OSBuild { get; set; }

		public string MobileManagerVersion { get; set; }

		/// <summary>
		/// The BIOS version is written under the JSON key "ModemFirmwareVersion", not
		/// "BiosVersion".
		/// </summary>
		[JsonProperty("ModemFirmwareVersion")]
		public string BiosVersion { get; set; }

		[JsonProperty("DeviceID", NullValueHandling = NullValueHandling.Ignore)]
		public string DeviceId { get; set; }

		#region Object overrides

		/// <summary>
		/// Get the string representation
		/// </summary>
		/// <returns>string object</returns>
		public override string ToString()
		{
			// Labels use property names, not JSON keys, and each value first passes through
			// Utilities.NoneIfNullOrEmpty. Indexes {0} to {14} follow argument order, so a new
			// property needs both a placeholder and a matching argument.
			return SafeFormat.Format(
				"(Serial='{0}', DeviceName='{1}', Model='{2}', ModelName='{3}', DeviceLocale='{4}', "
				+ "TimeZone='{5}', DeviceCapacity='{6}', DeviceMemory='{7}', Manufacturer='{8}', OSPlatform='{9}', "
				+ "OSVersion='{10}', OSBuild='{11}', MobileManagerVersion='{12}', BiosVersion='{13}', DeviceId='{14}')",
				Utilities.NoneIfNullOrEmpty(Serial),
				Utilities.NoneIfNullOrEmpty(DeviceName),
				Utilities.NoneIfNullOrEmpty(Model),
				Utilities.NoneIfNullOrEmpty(ModelName),
				Utilities.NoneIfNullOrEmpty(DeviceLocale),
				Utilities.NoneIfNullOrEmpty(TimeZone),
				Utilities.NoneIfNullOrEmpty(DeviceCapacity),
				Utilities.NoneIfNullOrEmpty(DeviceMemory),
				Utilities.NoneIfNullOrEmpty(Manufacturer),
				Utilities.NoneIfNullOrEmpty(OSPlatform),
				Utilities.NoneIfNullOrEmpty(OSVersion),
				Utilities.NoneIfNullOrEmpty(OSBuild),
				Utilities.NoneIfNullOrEmpty(MobileManagerVersion),
				Utilities.NoneIfNullOrEmpty(BiosVersion),
				Utilities.NoneIfNullOrEmpty(DeviceId)
				);
		}

		#endregion
	}
}
