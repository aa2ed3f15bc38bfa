/*
 * Looks up localized text from the resources tied to the Strings type. The constants are resource
 * names to pass to Get. The ResourceManager is created on the first lookup.
 */
namespace Zalmevik.DirectControl.GroupPolicy.API
{
	using System;
	using System.Globalization;
	using System.Resources;
	using System.Threading;

	public class Strings
	{
		public const string ERROR_ACCESS_DENIED = "ErrorAccessDenied";
        public const string ERROR_POLICY_FILE_USED_BY_OTHER = "ErrorPolicyFileUsedByOther";
        public const string ERROR_POLICY_ALREADY_MIGRATED = "ErrorPolicyAlreadyMigrated";
        public const string INVALID_POLICY_FILE_VERSION = "InvalidPolicyFileVersion";
        public const string INVALID_POLICY_FILE_FORMAT = "InvalidPolicyFileFormat";
        public const string CATEGORY_CERTIFICATES = "CategoryCertificates";
        public const string CATEGORY_GROUP_POLICY = "CategoryGroupPolicy";
        public const string CATEGORY_INTERACTIVE_LOGONG = "CategoryInteractiveLogon";
        public const string CATEGORY_NETWORK_AND_CACHE = "CategoryNetworkAndCache";
        public const string CATEGORY_PASSWORD = "CategoryPassword";
        public const string CATEGORY_IPSEC = "CategoryIpsec";

        static private System.Resources.ResourceManager m_gResourceManager = null;
        /// <summary>
        /// Captured once, when the type initializes, from the thread active at that moment. Later
        /// culture changes are not seen by lookups.
        /// </summary>
        static private CultureInfo m_gCultureInfo = Thread.CurrentThread.CurrentCulture;

		public static string Get(string name)
		{
			if (m_gResourceManager == null)
			{
				m_gResourceManager = new ResourceManager(typeof(Strings));
			}

			return m_gResourceManager.GetString(name,m_gCultureInfo);
		}

		/// <summary>
		/// Returns null when the name is missing. If args do not fit the resource's placeholders,
		/// the unformatted resource text is returned instead of throwing.
		/// </summary>
		public static string Get(string name, params object[] args)
		{
			string resource;

			if (m_gResourceManager == null)
			{
				m_gResourceManager = new ResourceManager(typeof(Strings));
			}

			resource = m_gResourceManager.GetString(name,m_gCultureInfo);

			if (resource != null)
			{
				try
				{
					resource = string.Format(resource, args);
				}
				catch (FormatException)
				{
				}
			}

			return resource;
		}
	} // public class Strings
}
