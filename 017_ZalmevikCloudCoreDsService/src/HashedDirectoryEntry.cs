using Zalmevik.Dravonex.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Zalmevik.Cloud.Core.Interfaces;
using Zalmevik.Cloud.Core.ProxyLib;
using Newtonsoft.Json.Linq;
using log4net;

namespace Zalmevik.Cloud.Core.DsService
{
    /// <summary>
    /// Little helper class that rehydrates Serialized Directory entry objects
    /// and hashes the values for a given set of attributes - to save memory
    /// by only keeping the hash(es) of the values.
    /// </summary>
    /// <see cref="Zalmevik.Cloud.Core.Interfaces.SerializedDirectoryEntry"/>
    public class HashedDirectoryEntry
    {
        #region Declarations
        private static readonly ILog s_logger = LogManager.GetLogger("HashedDirectoryEntry");

        /// <summary>
        /// The default set uses property names whose values can be large, so only a hash is kept in
        /// memory. The lookup ignores case.
        /// </summary>
        private static readonly HashSet<string> DEFAULT_PROPERTY_VALUES_TO_HASH = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { 
              "description",
              "thumbnailPhoto",
              "userCertificate",
              "userSMIMECertificate",
            };

        private static HashSet<string> s_propertiesToSave = null;
        private static object s_propertiesToSaveLock = new object();

        /// <summary>
        /// Lazy builds the set once, on first use. An empty or missing setting, or one that throws,
        /// falls back to the defaults for the life of the process.
        /// </summary>
        private static Lazy<HashSet<string>> s_propertyValuesToHash = new Lazy<HashSet<string>>(() =>
            {
                try
                {
                    string[] valuesToHash = Settings.GetStrings("ADUserMonitor.PropertyValuesToHash", null);
                    if (valuesToHash != null && valuesToHash.Length > 0)
                    {
                        return new HashSet<string>(valuesToHash, StringComparer.OrdinalIgnoreCase);
                    }
                }
                catch (Exception e)
                {
                    s_logger.WarnFormat("Exception caught and swallowed when initializing s_propertyValuesToHash, will use the default: {0}", e);
                }

                return DEFAULT_PROPERTY_VALUES_TO_HASH;
            });
        #endregion

        #region Properties

        /// <summary>
        /// LDAP path from the directory entry.
        /// </summary>
        /// <see cref="Zalmevik.Cloud.Core.Interfaces.SerializedDirectoryEntry.Path"/>
        public string Path { get; set; }

        /// <summary>
        /// List of schema class (lower cased).
        /// </summary>
        public HashSet<string> SchemaClasses { get; private set; }

        /// <summary>
        /// Dictionary of properties and values on the directory object.
        /// </summary>
        /// <see cref="Zalmevik.Cloud.Core.Interfaces.SerializedDirectoryEntry.Properties"/>
        public Dictionary<string, List<string>> Properties { get; private set; }

        /// <summary>
        /// List of properties to save and hash.
        /// </summary>
        public static HashSet<string> PropertiesToSave
        {
            get
            {
                lock (s_propertiesToSaveLock)
                {
                    return s_propertiesToSave;
                }
            }

            set
            {
                lock (s_propertiesToSaveLock)
                {
                    s_propertiesToSave = value;
                }
            }
        }

        /// <summary>
        /// The page version of the directory entry for incremental cache updates.
        /// </summary>
        public DateTime __HashedDirectoryEntry_LastModified { get; set; }
        #endregion

        #region Constructors

        /// <summary>
        /// Global class constructor.
        /// </summary>
        public HashedDirectoryEntry()
        {
            SchemaClasses = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Properties = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Hashes the necessary key properties.
        /// </summary>
        public HashedDirectoryEntry(SerializedDirectoryEntry sde) : this()
        {
            Path = sde.Path;

            foreach (string schemaClass in sde.SchemaClasses)
            {
                SchemaClasses.Add(schemaClass);
            }

            // PropertiesToSave must be set before this constructor runs; while it is null the
            // foreach throws.
            foreach (string key in PropertiesToSave)
            {
                if (sde.Properties.ContainsKey(key))
                {
                    List<string> propertyValues = null;
                    if (sde.Properties[key] != null)
                    {
                        // Multi-valued properties are sorted first so the same values in any order
                        // give the same stored list and the same hash. Single values are kept as
                        // the same list instance, not copied.
                        if (sde.Properties[key].Count > 1)
                        {
                            propertyValues = sde.Properties[key].OrderBy(v => v).ToList();
                        }
                        else
                        {
                            propertyValues = sde.Properties[key];
                        }
                    }

                    if (ShouldHashPropertyValues(key))
                    {
                        // The "_hash_" prefix marks a value as a digest rather than raw data. A
                        // null list stays null, so "present but null" can still be told apart.
                        Properties[key] = (propertyValues == null) ? null : new List<string> { "_hash_" + ComputeHash(propertyValues) };
                    }
                    else
                    {
                        Properties[key] = propertyValues;
                    }
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the object name property if available, or null if not set.
        /// (The object name is also embedded in the path)
        /// </summary>
        public string GetName()
        {
            if (!Properties.ContainsKey("name"))
                return null;

            // A name key whose value is null or empty throws here; only a missing key returns
            // null.
            return Properties["name"][0];
        }

        /// <summary>
        /// Gets the objectGUID property (or a blank guid if not set).
        /// </summary>
        public string GetGuidString()
        {
            if (!Properties.ContainsKey("objectGUID"))
                return new Guid().ToString();

            return Properties["objectGUID"][0];
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Takes a list of any value forms, convert, and hash into a base 64 encoded string
        /// </summary>
        /// <param name="propertyValues"></param>
        /// <returns></returns>
        private static string ComputeHash(List<string> propertyValues)
        {
            if (propertyValues == null)
            {
                return null;
            }
            // Values are joined with "|" before hashing, so ["a|b"] and ["a","b"] give the same
            // hash.
            return Convert.ToBase64String(string.Join("|", propertyValues).GetMurmur3Hash()); // Use Murmur3 instead of Md5 or any other hash methods for performance.
        }

        private static bool ShouldHashPropertyValues(string propertyName)
        {
            // Ranged member attributes (member;range=...) are always stored unhashed, even if
            // listed in the settings.
            if (propertyName.StartsWith("member;"))
            {
                return false;
            }
            return s_propertyValuesToHash.Value.Contains(propertyName);
        }
        #endregion
    }
}
