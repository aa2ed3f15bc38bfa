namespace Zalmevik.DirectAudit.Common
{
	/// <summary>
	/// The normal audited device count.
	/// </summary>
	public enum LicenseUsageLevel
	{
		/// <summary>
		/// Levels run 1 to 6 with no zero member, so a default struct field holds an unnamed value.
		/// </summary>
		Level1 = 1,
		/// <summary>
		/// Each level is its enum integer; code comparing levels relies on the ascending order.
		/// </summary>
		Level2 = 2,
		/// <summary>
		/// Third level; values are explicit so renumbering or inserting one changes stored
		/// comparisons.
		/// </summary>
		Level3 = 3,
		/// <summary>
		/// Fourth level, numbered to match its name.
		/// </summary>
		Level4 = 4,
		/// <summary>
		/// Fifth level, numbered to match its name.
		/// </summary>
		Level5 = 5,
		/// <summary>
		/// Highest level; adding a level means appending after 6.
		/// </summary>
		Level6 = 6
	};
	
	/// <summary>
	/// This is a structure to save the checking result.
	/// </summary>
	public struct LicenseCheckResult
	{
		/// <summary>
		/// Save whether the post-checking action is needed(usually to report the error to Agent as event).
		/// </summary>
		public bool LicenseViolated;
		
		/// <summary>
		/// Save the usage level of the license installed in this machine.
		/// </summary>
		public LicenseUsageLevel UsageLevel;
		
		/// <summary>
		/// Save all the license keys which can't work under FIPS mode. 
		/// </summary>
		public string[] NonFipsLicenseKeys;
		
		/// <summary>
		/// Save whether there is only 1.X version key installed in this machine,
		/// or both 1.X version key and 2.0 version key are installed in this machine.
		/// </summary>
		public bool HasVersion1Key;

		/// <summary>
		/// Save the flag which means whether the total number of the registered 
		/// devices is under the limitation of the license under the "Limited evaluation" mode.
		/// </summary>
		public bool LimitedEvaluationOverDeployed;

		/// <summary>
		/// Save the license count of this deployment.
		/// </summary>
		public int LicenseCount;

		/// <summary>
		/// Save the total time elapsed since the installation setup for Audit Service.
		/// </summary>
		public long TimeElapsedSinceInstallationSetup;

		/// <summary>
		/// Indicates whether the license marker is valid
		/// </summary>
		public bool HasValidLicenseMarker;

		/// <summary>
		/// The FQDN of the licensing server.
		/// </summary>
		public string LicensingServerFQDN;
	}
}
