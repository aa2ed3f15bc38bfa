using System;
using System.Text;
using Zalmevik.DirectAudit.Common.Logic.Api.AD;

namespace Zalmevik.DirectAudit.Common.Logic
{
	/// <summary>
	/// The expected database version.
	/// </summary>
	public class AvailableDatabaseVersion
	{
		/// <summary>
		/// The expected version.
		/// </summary>
		public static Version Value { get; set; }

        /// <summary>
        /// Initialize static members.
        /// </summary>
        static AvailableDatabaseVersion()
		{
			// Read once per process when the type is first used; the public setter can replace it,
			// and only DatabaseVersion objects built afterwards see the new value.
			Value = Zalmevik.DirectAudit.Common.SqlClr.DatabaseVersion.GetCurrentVersion();
		}
	}

	/// <summary>
	/// Database version in console.
	/// </summary>
	public class DatabaseVersion
	{
		/// <summary>
		/// Installation.
		/// </summary>
		public Installation Installation { get; protected set; }

		/// <summary>
		/// Server name.
		/// </summary>
		public string ServerName { get; protected set; }

		/// <summary>
		/// Database name.
		/// </summary>
		public string DatabaseName { get; protected set; }

		/// <summary>
		/// Database type.
		/// </summary>
		public VersionDatabaseType DatabaseType { get; protected set; }

		/// <summary>
		/// Version
		/// </summary>
		public Version Version { get; protected set; }

		/// <summary>
		/// Version difference.
		/// </summary>
		public DatabaseVersionDifferenceType DifferenceType { get; protected set; }

		/// <summary>
		/// Load succeeded
		/// </summary>
		public bool LoadSucceeded { get; protected set; }

		/// <summary>
		/// Error exception.
		/// </summary>
		public Exception ErrorException { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="installation">Installation</param>
		/// <param name="serverName">Server name</param>
		/// <param name="databaseName">Database name</param>
		/// <param name="databaseType">Database type</param>
		/// <param name="version">Version</param>
		/// <param name="loadSucceeded">Load succeeded</param>
		/// <param name="errorException">Error exception</param>
		public DatabaseVersion(
			Installation installation,
			string serverName,
			string databaseName,
			VersionDatabaseType databaseType,
			Version version,
			bool loadSucceeded,
			Exception errorException)
		{
			Installation = installation;
			ServerName = serverName;
			DatabaseName = databaseName;
			DatabaseType = databaseType;
			Version = version;
			LoadSucceeded = loadSucceeded;
			ErrorException = errorException;
			// The difference is computed once at construction against the expected version at that
			// moment, so it does not follow later changes to AvailableDatabaseVersion.Value.
			DifferenceType = GetDifferenceType(version, AvailableDatabaseVersion.Value);
		}

		/// <summary>
		/// Check whether there is any difference by type.
		/// </summary>
		/// <param name="differenceType">Difference type</param>
		/// <returns>True when there is difference</returns>
		public bool HasDifference(DatabaseVersionDifferenceType differenceType)
		{
			// True only when every flag in the argument is set; passing Empty always returns true.
			return (DifferenceType & differenceType) == differenceType;
		}

		/// <summary>
		/// Get display string for database type.
		/// </summary>
		/// <returns>Database type for displaying</returns>
		public string GetDatabaseTypeDisplayString()
		{
			return DisplayString.Get(DatabaseType);
		}

		//
		// Compare database version
		//
		private static DatabaseVersionDifferenceType GetDifferenceType(
			Version databaseVersion1,
			Version databaseVersion2)
		{
			DatabaseVersionDifferenceType versionDifference = DatabaseVersionDifferenceType.Empty;

			// A null version throws here; either side being the unknown version gives Unknown with
			// no direction or breaking flag.
			if (databaseVersion1.CompareTo(DatabaseVersionControl.UnknownVersion) == 0
				|| databaseVersion2.CompareTo(DatabaseVersionControl.UnknownVersion) == 0)
			{
				versionDifference = DatabaseVersionDifferenceType.Unknown;
			}
			else
			{
				int result = databaseVersion1.CompareTo(databaseVersion2);
				if (result == 0)
				{
					versionDifference = DatabaseVersionDifferenceType.None;
				}
				else if (result < 0)
				{
					versionDifference = DatabaseVersionDifferenceType.Older;
				}
				else if (result > 0)
				{
					versionDifference = DatabaseVersionDifferenceType.Newer;
				}
				// Direction and size are combined. Example: database 3.2 against expected 4.0
				// gives Older | Breaking; 4.1 against 4.0 gives Newer | NonBreaking; 4.0.5 against
				// 4.0.2 gives Newer only, since build and revision changes set neither size flag.
				if (databaseVersion1.Major != databaseVersion2.Major)
				{
					versionDifference |= DatabaseVersionDifferenceType.Breaking;
				}
				else if (databaseVersion1.Minor != databaseVersion2.Minor)
				{
					versionDifference |= DatabaseVersionDifferenceType.NonBreaking;
				}
			}

			return versionDifference;
		}

		/// <summary>
		/// Convert to string.
		/// </summary>
		/// <returns>Converted string</returns>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append(GetType().Name);
			sb.AppendFormat(
				"[Installation={0}, ServerName={1}, DatabaseName={2}, DatabaseType={3}, Version={4}, DifferenceType={5}, LoadSucceeded={6}, ErrorException={7}]",
				Installation,
				ServerName,
				DatabaseName,
				DatabaseType,
				Version,
				DifferenceType,
				LoadSucceeded,
				((ErrorException != null) ? ErrorException.Message : "<none>"));
			return sb.ToString();
		}
	}

	/// <summary>
	/// List of  object.
	/// <para>Remarks:</para>
	/// <para>The class SHOULD be thread safe.</para>
	/// </summary>
	public class DatabaseVersionCollection : System.Collections.Generic.List<DatabaseVersion>
	{
		private object m_syncRoot;

		/// <summary>
		/// Object to lock the type.
		/// </summary>
		public object SyncRoot
		{
			get
			{
				if (m_syncRoot == null)
				{
					// CompareExchange ensures racing threads all end up with the same lock object;
					// the object built by a losing thread is simply discarded.
					System.Threading.Interlocked.CompareExchange(ref m_syncRoot, new object(), null);
				}
				return m_syncRoot;
			}
		}

		/// <summary>
		/// Check whether any object has the difference.
		/// </summary>
		/// <param name="differenceType">Difference type</param>
		/// <returns>True when any object has the difference</returns>
		public bool AnyDifference(DatabaseVersionDifferenceType differenceType)
		{
			// Returns false on an empty list. The list is not locked here, so callers sharing it
			// must hold SyncRoot themselves.
			return Exists(v => v.HasDifference(differenceType));
		}
	}

	/// <summary>
	/// The repository for . Key is installation where found the database.
	/// <para>Remarks:</para>
	/// <para>The class MUST be thread safe.</para>
	/// </summary>
	public class DatabaseVersionRepository : System.Collections.Generic.Dictionary<Installation, DatabaseVersionCollection>
	{
		/// <summary>
		/// Comparer.
		/// </summary>
		private class InstallationComparer : System.Collections.Generic.IEqualityComparer<Installation>
		{
			/// <summary>
			/// Whether equal.
			/// </summary>
			/// <param name="x">x</param>
			/// <param name="y">y</param>
			/// <returns>True when two objects are equal</returns>
			public bool Equals(Installation x, Installation y)
			{
				// Installations match by Id alone, so two different instances with the same Id
				// share one key; a null argument throws.
				return x.Id == y.Id;
			}

			/// <summary>
			/// Get hash code.
			/// </summary>
			/// <param name="obj">Object</param>
			/// <returns>Hash code.</returns>
			public int GetHashCode(Installation obj)
			{
				// Must hash the same field Equals compares, so that keys which are equal land in
				// the same bucket.
				return obj.Id.GetHashCode();
			}
		}

		// Installation comparer
		private static readonly InstallationComparer m_installationComparer = new InstallationComparer();

		/// <summary>
		/// Constructor.
		/// </summary>
		public DatabaseVersionRepository()
			: base(m_installationComparer)
		{
		}
	}

	/// <summary>
	/// Database version upgrading result.
	/// </summary>
	public class DatabaseVersionUpgradeResult
	{
		/// <summary>
		/// Server name.
		/// </summary>
		public string ServerName { get; protected set; }

		/// <summary>
		/// Database name.
		/// </summary>
		public string DatabaseName { get; protected set; }

		/// <summary>
		/// Database type.
		/// </summary>
		public VersionDatabaseType DatabaseType { get; protected set; }

		/// <summary>
		/// Whether succeeded.
		/// </summary>
		public bool Succeeded { get; set; }

		/// <summary>
		/// Error exception.
		/// </summary>
		public Exception ErrorException { get; set; }

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="serverName">Server name</param>
		/// <param name="databaseName">Database name</param>
		/// <param name="databaseType">Database type</param>
		public DatabaseVersionUpgradeResult(string serverName, string databaseName, VersionDatabaseType databaseType)
		{
			ServerName = serverName;
			DatabaseName = databaseName;
			DatabaseType = databaseType;
		}
	}
}
