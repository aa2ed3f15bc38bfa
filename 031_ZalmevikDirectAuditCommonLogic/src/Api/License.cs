using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

using Zalmevik.Garratia;
using Zalmevik.Garratia.DirectoryServices;
using Microsoft.SqlServer.Server;


namespace Zalmevik.DirectAudit.Common.Logic.Api {

    /// <summary>
    /// Represents a license marker object
    /// </summary>
    public class LicenseMarker {

        /// <summary>
        /// CN prefix for license marker object for Zalmevik licensing service
        /// </summary>
        public const string LICENSE_SERVICE_LICENSE_MARKER_OBJECT_CN_PREFIX = "Zalmevik-Licenses-";

        /// <summary>
        /// CN prefix for global license marker object for Zalmevik licensing service
        /// </summary>
        public const string LICENSE_SERVICE_GLOBAL_LICENSE_MARKER_OBJECT_CN_PREFIX = "Zalmevik-DAGlobalLicenses-";

        /// <summary>
        /// Key for the last updated time stamp
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_LASTUPDATED_TIMESTAMP = "LastUpdateTimestamp";

        /// <summary>
        /// Key for the expire time stamp
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_EXPIRE_TIMESTAMP = "ExpireTimestamp";

        /// <summary>
        /// Key for the signature values
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_SIGNATURE = "Signature";

        /// <summary>
        /// Key for the fips enabled flag
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_FIPS_ENABLED = "FipsEnabled";

        /// <summary>
        /// Salt value for computing the signature of license marker object
        /// </summary>
        private const string SALT_VALUE = "SIGNATURE_SALT_PLACEHOLDER";

        /// <summary>
        /// License Marker Expires on
        /// </summary>
        private DateTime m_expiresOn;

        /// <summary>
        /// License Marker Updated on
        /// </summary>
        private DateTime m_lastUpdatedOn;

        /// <summary>
        /// License marker signature
        /// </summary>
        private string m_signature;

        /// <summary>
        /// Flag whether FIPS is enabled or not
        /// </summary>
        private bool m_fipsEnabled;

        /// <summary>
        /// Name of the license marker object
        /// </summary>
        private string m_name;

        /// <summary>
        /// attribute entries of the license object
        /// </summary>
        protected IEnumerable<CrammedAttribute> m_attributes;
        

        /// <summary>
        /// Salt separator
        /// </summary>
        private const string SALT_SEPARATOR = "$";

        /// <summary>
        /// Value separator
        /// </summary>
        private const string VALUE_SEPARATOR = ";";

        /// <summary>
        /// Last updated on
        /// </summary>
        public DateTime LastUpdatedOn
        {
            get
            {
                return m_lastUpdatedOn;
            }
        }

        /// <summary>
        /// Expire on
        /// </summary>
        protected DateTime ExpiresOn
        {
            get
            {
                return m_expiresOn;
            }
        }

        /// <summary>
        /// Signature value
        /// </summary>
        protected string Signature
        {
            get
            {
                return m_signature;
            }
        }

        /// <summary>
        /// FIPS enabled flag
        /// </summary>
        public bool FIPSEnabled
        {
            get
            {
                return m_fipsEnabled;
            }
        }

        /// <summary>
        /// Name of the license marker object
        /// </summary>
        public string Name
        {
            get
            {
                return m_name;
            }
        }

        /// <summary>
        /// Only subclasses construct a marker, and construction is the validation step. A missing
        /// or malformed field, an expired timestamp or a signature mismatch ends in
        /// InvalidLicenseMarkerObjectException, so an instance exists only if every check passed.
        /// </summary>
        protected LicenseMarker(DirectoryObject licenseMarkerADObject)
        {
            // Set before the null check and the try, so a failure that happens before the common
            // name is read is reported with "N/A" as the name.
            m_name = "N/A";
            if (licenseMarkerADObject == null)
            {
                // Thrown outside the try, so a null argument reaches the caller as
                // ArgumentNullException rather than being wrapped.
                throw new ArgumentNullException("LicenseMarker.licenseMarkerADObject");
            }

            try
            {
                m_name = (string)licenseMarkerADObject.Properties[Zalmevik.Garratia.DirectoryServices.AttributeType.CommonName];
                Log.Verbose("Validating license marker object {0}", m_name);

                // The description values are cast to string[]. If the attribute is null, the List
                // constructor throws, and the catch below turns that into an invalid-marker error.
                List<string> cram = new List<string>((string[])licenseMarkerADObject.Properties[Zalmevik.Garratia.DirectoryServices.AttributeType.Description]);
                m_attributes = CrammedAttribute.DecodeAttributes(cram);

                // Timestamps are Windows file times (100 ns ticks since 1601 UTC), matching
                // ToFileTimeUtc and FromFileTimeUtc. A missing entry yields null, and long.Parse
                // then throws, which is wrapped below.
                long expiresOn = long.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_EXPIRE_TIMESTAMP));
                long current = DateTime.Now.ToFileTimeUtc();

                // Only a strictly earlier expiry fails, so a marker whose expiry equals the
                // current file time still passes. Expiry is checked before the signature.
                if (expiresOn < current)
                {
                    string message = string.Format("License marker has expired. Current time stamp: {0} License marker time stamp: {1}", current, expiresOn);
                    Log.Verbose(message);
                    throw new DirectAuditException(message);
                }
                m_expiresOn = DateTime.FromFileTimeUtc(expiresOn);

                long lastUpdatedTimeStamp = long.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_LASTUPDATED_TIMESTAMP));
                m_lastUpdatedOn = DateTime.FromFileTimeUtc(lastUpdatedTimeStamp);

                m_signature = GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_SIGNATURE);

                // Runs after the timestamps are parsed but before FipsEnabled is read. The hash
                // covers every entry except Signature, so the counts that subclasses parse after
                // this constructor returns are covered as well.
                VerifySignature();

                // bool.Parse accepts only "True" or "False" (case-insensitive, surrounding
                // whitespace allowed). Any other text or a missing entry throws and is wrapped.
                m_fipsEnabled = bool.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_FIPS_ENABLED));

            }
            catch (Exception ex)
            {
                // Every failure, including the expiry and signature DirectAuditExceptions, gets
                // the same message. The specific cause is kept only as the inner exception.
                throw new InvalidLicenseMarkerObjectException(string.Format("License marker object {0} is not valid.", m_name), ex);
            }
        }

        /// <summary>
        /// Computes the signature value
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private string ComputeSignature(List<string> values)
        {
            // The list is sorted in place, so the caller's list is reordered by this call.
            if (values == null)
            {
                throw new ArgumentNullException("ComputeSignature.values");
            }

            // Sorting makes the hash independent of the order in which entries are stored. The
            // default string comparer is culture-sensitive, so whatever produced the stored
            // signature must order entries the same way for the hashes to match.
            values.Sort();

            StringBuilder sb = new StringBuilder();
            // Layout is salt, "$", then the entries joined by ";" with no trailing separator. For
            // example, entries "b" and "a" give "<salt>$a;b", and an empty list gives the salt
            // followed by "$" only.
            sb.Append(SALT_VALUE);
            sb.Append(SALT_SEPARATOR);

            for (int i= 0; i < values.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(VALUE_SEPARATOR);
                }
                sb.Append(values[i]);
            }

            // The hash is SHA-256 over the UTF-8 bytes. The 32-byte digest becomes a 44-character
            // Base64 string ending in one "=".
            using (SHA256CryptoServiceProvider sha= new SHA256CryptoServiceProvider())
            {
                byte[] data = Encoding.UTF8.GetBytes(sb.ToString());
                string hash = Convert.ToBase64String(sha.ComputeHash(data));
                Log.Verbose("Computed signature: {0}", hash);
                return hash;
            }
        }

        /// <summary>
        /// Verifies the signature value
        /// </summary>
        private void VerifySignature()
        {
            // Collects every entry except the Signature entry itself, since a signature cannot
            // cover its own value. The name test here is an exact, case-sensitive match.
            List<string> values = new List<string>();
            foreach (CrammedAttribute attr in m_attributes)
            {
                if (!string.Equals(attr.Name, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_SIGNATURE))
                {
                    // Each entry is rebuilt from its name and value, so the hashed text is
                    // CrammedAttribute's string form of that pair rather than the raw stored text.
                    CrammedAttribute entry = new CrammedAttribute(attr.Name, attr.Value);
                    values.Add(entry.ToString());
                }
            }
            
            // An exact comparison of Base64 strings. When no Signature entry exists, the stored
            // value is null and never equals a computed hash, so a missing signature always fails.
            if (!string.Equals(this.Signature, ComputeSignature(values)))
            {
                Log.Verbose("Computed signature does not match the actual signature {0}", this.Signature);
                throw new DirectAuditException("License marker's signature could not be verified.");
            }
        }

        /// <summary>
        /// Returns the value of the first entry whose name matches ignoring case, or null when
        /// nothing matches or attributes is null. Callers hand the result straight to a Parse
        /// method, so a missing key fails there with ArgumentNullException.
        /// </summary>
        protected string GetAttributeValue(IEnumerable<CrammedAttribute> attributes, string entryName)
        {
            // A null or empty name is rejected outright rather than returning null. This exception
            // is not caught inside this method.
            if (string.IsNullOrEmpty(entryName))
            {
                throw new ArgumentException("GetAttributeValue.entryName");
            }

            if (attributes != null)
            {
                foreach (CrammedAttribute attribute in attributes)
                {
                    if (string.Equals(attribute.Name, entryName, StringComparison.OrdinalIgnoreCase))
                    {
                        return attribute.Value;
                    }
                }
            }
            return null;
        }

    };

    /// <summary>
    /// Adds capacity and usage totals to the common marker fields. If the base constructor throws
    /// for expiry or signature, that exception propagates before these fields are read.
    /// </summary>
    public class GlobalLicenseMarker : LicenseMarker
    {
        public const string LICENSE_MARKER_DISPLAY_NAME = "$CimsDAGlobalLicenseMarkerVersion1";

        /// <summary>
        /// Key for the total real capacity
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_TOTAL_REAL_CAPACITY = "TotalRealCapacity";

        /// <summary>
        /// Key for the total usage
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_TOTAL_USAGE = "TotalUsage";

        /// <summary>
        /// Total real capacity
        /// </summary>
        private int m_totalRealCapacity;

        /// <summary>
        /// Total usage
        /// </summary>
        private int m_totalUsage;

        /// <summary>
        /// Total real capacity
        /// </summary>
        public int TotalRealCapacity
        {
            get
            {
                return m_totalRealCapacity;
            }
        }

        /// <summary>
        /// Total usage
        /// </summary>
        public int TotalUsage
        {
            get
            {
                return m_totalUsage;
            }
        }


        /// <summary>
        /// Both totals are required, and a missing or non-integer value makes the whole marker
        /// invalid. Name is already set by the base constructor, so the error message names the
        /// object.
        /// </summary>
        public GlobalLicenseMarker(DirectoryObject globalLicenseMarkerADObject) : base(globalLicenseMarkerADObject)
        {
            try
            {
                m_totalRealCapacity = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_TOTAL_REAL_CAPACITY));
                m_totalUsage = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_TOTAL_USAGE));
            }
            catch (Exception ex)
            {
                throw new InvalidLicenseMarkerObjectException(string.Format("License marker object {0} is not valid.", this.Name), ex);
            }

        }

    };

    /// <summary>
    /// This class contains information retrieved from the license marker object
    /// stored in the licensing store in AD
    /// </summary>
    public class InstallationLicenseMarker : LicenseMarker
    {
        public const string LICENSE_MARKER_DISPLAY_NAME = "$CimsDALicenseMarkerVersion1";

        /// <summary>
        /// Key for the limited evaluation licensed item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_LIMITED_EVAL_LICENSED = "LimitedEvalLicensed";

        /// <summary>
        /// Key for the Unix server licensed item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_UNIX_SERVER_LICENSED = "UnixServerLicensed";

        /// <summary>
        /// Key for the Unix server used item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_UNIX_SERVER_USED = "UnixServerUsed";

        /// <summary>
        /// Key for the Unix used item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_UNIX_USED = "UnixUsed";

        /// <summary>
        /// Key for the Unix workstation licensed item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_UNIX_WORKSTATION_LICENSED = "UnixWorkstationLicensed";

        /// <summary>
        /// Key for the Unix workstation used item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_UNIX_WORKSTATION_USED = "UnixWorkstationUsed";

        /// <summary>
        /// Key for the Windows server licensed item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_WINDOWS_SERVER_LICENSED = "WindowsServerLicensed";

        /// <summary>
        /// Key for the Windows server used item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_WINDOWS_SERVER_USED = "WindowsServerUsed";

        /// <summary>
        /// Key for the Windows workstation licensed item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_WINDOWS_WORKSTATION_LICENSED = "WindowsWorkstationLicensed";

        /// <summary>
        /// Key for the Windows workstation used item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_WINDOWS_WORKSTATION_USED = "WindowsWorkstationUsed";

        /// <summary>
        /// Key for the zLinux used item
        /// </summary>
        public const string CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_ZLINUX_USED = "ZLinuxUsed";

        /// <summary>
        /// Limited evaluation licensed
        /// </summary>
        private int m_limitedEvalLicensed;

        /// <summary>
        /// Unix workstation licensed
        /// </summary>
        private int m_unixWorkstationLicensed;

        /// <summary>
        /// Unix workstation used
        /// </summary>
        private int m_unixWorkstationUsed;

        /// <summary>
        /// Unix server licensed
        /// </summary>
        private int m_unixServerLicensed;

        /// <summary>
        /// Unix server used
        /// </summary>
        private int m_unixServerUsed;

        /// <summary>
        /// Unix used
        /// </summary>
        private int m_unixUsed;

        /// <summary>
        /// Windows workstation licensed
        /// </summary>
        private int m_windowsWorkstationLicensed;

        /// <summary>
        /// Windows workstation used
        /// </summary>
        private int m_windowsWorkstationUsed;

        /// <summary>
        /// Windows server licensed
        /// </summary>
        private int m_windowsServerLicensed;

        /// <summary>
        /// Windows server used
        /// </summary>
        private int m_windowsServerUsed;

        /// <summary>
        /// z/Linux used
        /// </summary>
        private int m_zLinuxUsed;

        /// <summary>
        /// Limited evaluation licensed
        /// </summary>
        public int LimitedEvalLicensed
        {
            get
            {
                return m_limitedEvalLicensed;
            }
        }

        /// <summary>
        /// Unix workstation licensed
        /// </summary>
        public int UnixWorkstationLicensed
        {
            get
            {
                return m_unixWorkstationLicensed;
            }
        }

        /// <summary>
        /// Unix workstation used
        /// </summary>
        public int UnixWorkstationUsed
        {
            get
            {
                return m_unixWorkstationUsed;
            }
        }

        /// <summary>
        /// Unix server licensed
        /// </summary>
        public int UnixServerLicensed
        {
            get
            {
                return m_unixServerLicensed;
            }
        }

        /// <summary>
        /// Unix server used
        /// </summary>
        public int UnixServerUsed
        {
            get
            {
                return m_unixServerUsed;
            }
        }

        /// <summary>
        /// Unix used
        /// </summary>
        public int UnixUsed
        {
            get
            {
                return m_unixUsed;
            }
        }

        /// <summary>
        /// Windows workstation licensed
        /// </summary>
        public int WindowsWorkstationLicensed
        {
            get
            {
                return m_windowsWorkstationLicensed;
            }
        }

        /// <summary>
        /// Windows workstation used
        /// </summary>
        public int WindowsWorkstationUsed
        {
            get
            {
                return m_windowsWorkstationUsed;
            }
        }

        /// <summary>
        /// Windows server licensed
        /// </summary>
        public int WindowsServerLicensed
        {
            get
            {
                return m_windowsServerLicensed;
            }
        }

        /// <summary>
        /// Windows server used
        /// </summary>
        public int WindowsServerUsed
        {
            get
            {
                return m_windowsServerUsed;
            }
        }

        /// <summary>
        /// z/Linux used
        /// </summary>
        public int ZLinuxUsed
        {
            get
            {
                return m_zLinuxUsed;
            }
        }

        /// <summary>
        /// Total seats licensed
        /// </summary>
        public int TotalSeatsLicensed
        {
            get
            {
                // Limited evaluation seats count toward the total alongside the four platform
                // counts. For example, 10 + 20 + 5 + 3 + 2 gives 40. The addition is unchecked by
                // default, so sums beyond int.MaxValue wrap to negative.
                return m_unixWorkstationLicensed + m_unixServerLicensed + m_windowsWorkstationLicensed + m_windowsServerLicensed + m_limitedEvalLicensed;
            }
        }

        /// <summary>
        /// Total Windows seats used
        /// </summary>
        public int TotalWindowsSeatsUsed
        {
            get
            {
                return m_windowsWorkstationUsed + m_windowsServerUsed;
            }
        }

        /// <summary>
        /// Total Unix seats used
        /// </summary>
        public int TotalUnixSeatsUsed
        {
            get
            {
                // Includes the general Unix count in addition to the workstation and server
                // counts. For example, 4 + 6 + 1 gives 11.
                return m_unixWorkstationUsed + m_unixServerUsed + m_unixUsed;
            }
        }

        /// <summary>
        /// Total seats used
        /// </summary>
        public int TotalSeatsUsed
        {
            get
            {
                // Sums only the Windows and Unix totals. The z/Linux count is kept in its own
                // property and is not part of this figure.
                return TotalWindowsSeatsUsed + TotalUnixSeatsUsed;
            }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="installationLicenseMarkerADObject"></param>
        public InstallationLicenseMarker(DirectoryObject installationLicenseMarkerADObject) : base(installationLicenseMarkerADObject)
        {
            // All eleven counts are required. Any one missing or non-integer value rejects the
            // whole marker, even if the other ten parse.
            try
            {
                m_limitedEvalLicensed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_LIMITED_EVAL_LICENSED));
                m_unixWorkstationLicensed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_UNIX_WORKSTATION_LICENSED));
                m_unixWorkstationUsed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_UNIX_WORKSTATION_USED));
                m_unixServerLicensed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_UNIX_SERVER_LICENSED));
                m_unixServerUsed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_UNIX_SERVER_USED));
                m_unixUsed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_UNIX_USED));
                m_windowsWorkstationLicensed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_WINDOWS_WORKSTATION_LICENSED));
                m_windowsWorkstationUsed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_WINDOWS_WORKSTATION_USED));
                m_windowsServerLicensed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_WINDOWS_SERVER_LICENSED));
                m_windowsServerUsed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_WINDOWS_SERVER_USED));
                m_zLinuxUsed = int.Parse(GetAttributeValue(m_attributes, CRAM_KEY_LICENSE_SERVICE_LICENSE_MARKER_OBJECT_ZLINUX_USED));
            }// try
            catch (Exception ex)
            {
                throw new InvalidLicenseMarkerObjectException(string.Format("License marker object {0} is not valid.", this.Name), ex);
            }
        }

    };

    /// <summary>
    /// Groups the marker objects found for one licensing server. Either marker may be null, and the
    /// Has properties report which ones are present.
    /// </summary>
    public class LicenseUsageSummary
    {
        private GlobalLicenseMarker m_globalLicenseMarker = null;
        public bool HasValidGlobalLicenseMarkerObject
        { 
            get
            {
                return (m_globalLicenseMarker != null);
            }
        }

        private InstallationLicenseMarker m_installationLicenseMarker = null;
        public bool HasValidInstallationLicenseMarkerObject
        {
            get
            {
                return (m_installationLicenseMarker != null);
            }
        }

        public GlobalLicenseMarker GlobalSummary
        {
            get
            {
                return m_globalLicenseMarker;
            }
        }

        public InstallationLicenseMarker InstallationSummary
        {
            get
            {
                return m_installationLicenseMarker;
            }
        }

        private string m_licensingServer = null;
        public string LicensingServer
        {
            get
            {
                return m_licensingServer;
            }
        }

        /// <summary>
        /// Arguments are stored as given without checks. A null marker is allowed and shows up as
        /// false in the matching Has property.
        /// </summary>
        public LicenseUsageSummary(string licensingServer, GlobalLicenseMarker globalLicenseMarker, InstallationLicenseMarker installationLicenseMarker)
        {
            this.m_licensingServer = licensingServer;
            this.m_globalLicenseMarker = globalLicenseMarker;
            this.m_installationLicenseMarker = installationLicenseMarker;
        }
    };
    
}
