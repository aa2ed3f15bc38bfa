/*
 * Reads and writes the collector's configuration as named values under machine registry keys, with
 * one static property per setting and no state of its own beyond the registry. Registry-backed
 * getters call RegistryReader with a key, a value name, the matching _GP value name and a
 * RegistrySchema default. They usually log the result with Log.Verbose, and some convert it to a
 * Guid, TimeSpan or enum or replace an out-of-range number with the default. Most setters go
 * through the internal Write* wrappers, which turn UnauthorizedAccessException into
 * DirectAuditException. The SQL login and password are stored encrypted under a separate key that
 * IsUseSqlAuthentication creates or deletes, and they read back only while that flag is true.
 */
extern alias audit;
using System;
using System.DirectoryServices;
using System.Security.Principal;
using System.Text;
using Zalmevik.Garratia;
using Zalmevik.DirectAudit.AuditTrail;
using Zalmevik.Garratia.DirectoryServices;
using audit::Zalmevik.DirectAudit.AuditDatabase;
using Zalmevik.DirectAudit.Common.Logic.Properties;
using Microsoft.Win32;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Provides functionality for accessing and configuring collector settings
    /// </summary>
    public static class CollectorSettings
    {
        /// <summary>
        /// Marker that appears in log messages in place of a null value, so an absent setting shows
        /// as this text rather than as an empty field; no code here stores it in the registry.
        /// </summary>
        const string None = "<none>";

        /// <summary>
        /// Gets collector service name
        /// </summary>
        public static string ServiceName
        {
            get
            {
                // A fixed name returned without any registry lookup.
                return "DirectAudit Collector";
            }
        }

        /// <summary>
        /// Gets collector service name
        /// </summary>
        public static string CollectorServiceName
        {
            get
            {
                // Delegates to ServiceName, so the two properties always return the same string.
                return CollectorSettings.ServiceName;
            }
        }

        /// <summary>
        /// Gets secured installation guid
        /// </summary>
        public static AdGuid InstallationGuid
        {
            get
            {
                // Gets the raw string through SecuredInstallation, so each access of this property
                // also performs that registry read and its verbose log entry.
                string guidString = CollectorSettings.SecuredInstallation;
                // A null string yields null instead of an AdGuid, so callers must check the result
                // for null before using it.
                if (guidString == null)
                {
                    return null;
                }

                // Unlike InstallationId, there is no empty-string check here: any non-null string
                // goes straight to the AdGuid constructor.
                return new AdGuid(guidString);
            }
        }

        /// <summary>
        /// Gets secured installation guid string
        /// </summary>
        public static string SecuredInstallation
        {
            get
            {
                // Reads from COMMON_KEY rather than COLLECTOR_KEY, the key most other settings in
                // this class use. Nothing is cached in this class, so every property access
                // repeats the read.
                string strInstallationGuid = RegistryReader.GetMachineString(
                    RegistrySchema.Common.COMMON_KEY,
                    RegistrySchema.Common.INSTALLATION_GUID,
                    RegistrySchema.Common.INSTALLATION_GUID_GP,
                    RegistrySchema.Common.INSTALLATION_GUID_DEFAULT);

                // The fallback to None affects only the log text; the caller still receives null
                // when the reader returns null.
                Log.Verbose("Get installation guid string: {0}", strInstallationGuid ?? None);
                return strInstallationGuid;
            }
        }

        /// <summary>
        /// Gets whether or not to skip using the prompt for command line recognition
        /// </summary>
        public static bool SkipRecognizeCommandByPrompt
        {
            get
            {
                // The four arguments follow the pattern used throughout this class: key, value
                // name, the matching _GP value name, and a default taken from RegistrySchema.
                bool skip = RegistryReader.GetMachineBool(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.SKIP_RECOGNIZE_COMMAND_BY_PROMPT,
                    RegistrySchema.Collector.SKIP_RECOGNIZE_COMMAND_BY_PROMPT_GP,
                    RegistrySchema.Collector.SKIP_RECOGNIZE_COMMAND_BY_PROMPT_DEFAULT);

                Log.Verbose("Skip using prompt for command line recognition: {0}", skip);
                return skip;
            }
        }

        /// <summary>
        /// Gets whether or not to strip command prompt
        /// </summary>
        public static bool StripCommandPrompt
        {
            get
            {
                bool strip = RegistryReader.GetMachineBool(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.STRIP_COMMAND_PROMPT,
                    RegistrySchema.Collector.STRIP_COMMAND_PROMPT_GP,
                    RegistrySchema.Collector.STRIP_COMMAND_PROMPT_DEFAULT);

                Log.Verbose("Strip command prompt: {0}", strip);
                return strip;
            }
        }

        /// <summary>
        /// Gets or sets installation identifier
        /// </summary>
        public static Guid InstallationId
        {
            get
            {
                // The identifier is stored as text and converted to a Guid on each read.
                string installationId = RegistryReader.GetMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.INSTALLATION_ID,
                    RegistrySchema.Collector.INSTALLATION_ID_GP,
                    RegistrySchema.Collector.INSTALLATION_ID_DEFAULT);

                Log.Verbose("Get installation id: {0}", installationId ?? None);

                // Guid.Empty stands for no identifier in both directions: the getter returns it
                // when the stored string is null or empty, and the setter turns it back into a
                // null write.
                Guid id = Guid.Empty;

                if (!string.IsNullOrEmpty(installationId))
                {
                    // new Guid throws FormatException for a non-empty string that is not a valid
                    // GUID, and nothing here catches it, so a malformed registry value makes the
                    // getter throw.
                    id = new Guid(installationId);
                }

                return id;
            }

            set
            {
                // Guid.Empty maps to null, keeping the round trip with the getter. Any other value
                // is written in the default ToString format, 32 hex digits in five
                // hyphen-separated groups (8-4-4-4-12), which the Guid constructor in the getter
                // accepts.
                string installationId = value == Guid.Empty ? null : value.ToString();
                Log.Verbose("Set installation id: {0}", installationId ?? None);
                // Goes through the wrapper, so a lack of registry permission surfaces as
                // DirectAuditException; how a null value is stored is left to RegistryWriter.
                WriteMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.INSTALLATION_ID,
                    installationId);
            }
        }

        /// <summary>
        /// Gets or sets port number for collector service
        /// </summary>
        public static int PortNumber
        {
            get
            {
                // PORT_NUMBER is a separate value from CURRENT_PORT_NUMBER, which
                // CurrentPortNumber reads; this property reads and writes only PORT_NUMBER.
                int port = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.PORT_NUMBER,
                    RegistrySchema.Collector.PORT_NUMBER_GP,
                    RegistrySchema.Collector.PORT_NUMBER_DEFAULT);

                Log.Verbose("Get collector port number: {0}", port);
                return port;
            }

            set
            {
                Log.Verbose("Set collector port number: {0}", value);

                // There is no range check: any int, including 0, a negative or a value above
                // 65535, is written unchanged.
                WriteMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.PORT_NUMBER,
                    value);
            }
        }

        /// <summary>
        /// Gets or sets collector service logging level
        /// </summary>
        public static LoggingLevel LoggingLevel
        {
            get
            {
                // The level is stored as a string and parsed on each read.
                string level = RegistryReader.GetMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.LOG_LEVEL,
                    RegistrySchema.Collector.LOG_LEVEL_GP,
                    RegistrySchema.Collector.LOG_LEVEL_DEFAULT);

                Log.Verbose("Get collector service log level: {0}", level);

                // Log.StringToLoggingLevel alone decides the result for an unrecognized or null
                // string; this getter adds no handling of its own.
                return Log.StringToLoggingLevel(level);
            }

            set
            {
                Log.Verbose("Set collector service log level: {0}", value.ToString());

                // Stores the enum's ToString() name, the same string form that the getter later
                // hands to Log.StringToLoggingLevel.
                WriteMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.LOG_LEVEL,
                    value.ToString());
            }
        }

        /// <summary>
        /// Gets collector service status update interval
        /// </summary>
        public static TimeSpan StatusUpdateInterval
        {
            get
            {
                // Stored as a whole number of seconds.
                int interval = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.STATUS_UPDATE_INTERVAL,
                    RegistrySchema.Collector.STATUS_UPDATE_INTERVAL_GP,
                    RegistrySchema.Collector.STATUS_UPDATE_INTERVAL_DEFAULT);

                Log.Verbose("Status update interval: {0}", interval);
                // Converted with FromSeconds, so a stored 30 becomes a 30-second TimeSpan; a
                // negative stored value yields a negative TimeSpan, since nothing here checks the
                // range.
                return TimeSpan.FromSeconds(interval);
            }
        }

        /// <summary>
        /// Gets collector service start timeout
        /// </summary>
        public static TimeSpan StartTimeout
        {
            get
            {
                int interval = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.START_TIMEOUT,
                    RegistrySchema.Collector.START_TIMEOUT_GP,
                    RegistrySchema.Collector.START_TIMEOUT_DEFAULT);

                Log.Verbose("Start timeout: {0} seconds", interval);
                // Seconds again: a stored 120 gives a two-minute timeout.
                return TimeSpan.FromSeconds(interval);
            }
        }

        /// <summary>
        /// Gets collector service stop timeout
        /// </summary>
        public static TimeSpan StopTimeout
        {
            get
            {
                int interval = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.STOP_TIMEOUT,
                    RegistrySchema.Collector.STOP_TIMEOUT_GP,
                    RegistrySchema.Collector.STOP_TIMEOUT_DEFAULT);

                Log.Verbose("Stop timeout: {0} seconds", interval);
                // Same seconds-based conversion as StartTimeout, applied to its own STOP_TIMEOUT
                // value.
                return TimeSpan.FromSeconds(interval);
            }
        }

        /// <summary>
        /// Gets low threshold of AuditStore disk space in MByte
        /// </summary>
        public static int AuditStoreDiskLowThreshold
        {
            get
            {
                // Returned as a plain int; the summary gives the unit as megabytes, and no
                // conversion or range check is applied.
                int value = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.AUDITSTORE_DISK_LOW_THRESHOLD,
                    RegistrySchema.Collector.AUDITSTORE_DISK_LOW_THRESHOLD_GP,
                    RegistrySchema.Collector.AUDITSTORE_DISK_LOW_THRESHOLD_DEFAULT);

                Log.Verbose("AuditStore disk space low threshold: {0}", value);
                return value;
            }
        }

        /// <summary>
        /// Gets full threshold of AuditStore database in 8KB pages
        /// </summary>
        public static int AuditStoreFullThreshold
        {
            get
            {
                int value = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.AUDITSTORE_FULL_THRESHOLD,
                    RegistrySchema.Collector.AUDITSTORE_FULL_THRESHOLD_GP,
                    RegistrySchema.Collector.AUDITSTORE_FULL_THRESHOLD_DEFAULT);

                Log.Verbose("AuditStore database full threshold: {0} 8KB pages", value);
                // The unit is 8 KB pages, so a stored 1000 means 8000 KB; a caller comparing with
                // byte or megabyte sizes must convert.
                return value;
            }
        }

        /// <summary>
        /// Gets or sets whether the collector should use SQL Server authentication
        /// rather than Integrated Windows Authentication.
        /// </summary>
        public static bool IsUseSqlAuthentication
        {
            get
            {
                // This flag decides whether SqlLoginName and SqlPassword return their stored
                // values or empty strings.
                bool useSqlAuthentication = RegistryReader.GetMachineBool(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.USE_SQL_AUTHEN,
                    RegistrySchema.Collector.USE_SQL_AUTHEN_GP,
                    RegistrySchema.Collector.USE_SQL_AUTHEN_DEFAULT);

                Log.Verbose("Get use sql server authentication: {0}", useSqlAuthentication);
                return useSqlAuthentication;
            }

            set
            {
                Log.Verbose("Set use sql server authentication: {0}", value);

                // The flag is written first. If that write fails with a permission error, the
                // exception ends the setter before the credential key is created or deleted.
                WriteMachineBool(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.USE_SQL_AUTHEN,
                    value);

                if (value == true)
                {
                    // Creates SQL_AUTHEN_KEY, the key under which SqlLoginName and SqlPassword
                    // keep their encrypted values. This is a direct RegistryWriter call, so a
                    // permission error here is not wrapped in DirectAuditException.
                    RegistryWriter.CreateSecureKey(RegistrySchema.Collector.SQL_AUTHEN_KEY);
                }
                else
                {
                    // Turning the flag off calls DeleteMachineKey on SQL_AUTHEN_KEY, the same key
                    // that the login and password values are written under.
                    RegistryWriter.DeleteMachineKey(RegistrySchema.Collector.SQL_AUTHEN_KEY);
                }
            }
        }

        /// <summary>
        /// Gets or sets SQL login name for SQL Server Authentication
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(
            "Microsoft.Naming",
            "CA1726:UsePreferredTerms")]
        public static string SqlLoginName
        {
            get
            {
                // An empty string is what callers get when SQL authentication is off or no login
                // bytes were read.
                string sqlLogin = string.Empty;

                // Checked first, so with SQL authentication off the stored credentials are neither
                // read nor decrypted; the login therefore reads back only while
                // IsUseSqlAuthentication is true. This check also triggers that property's own
                // registry read and log entry.
                if (IsUseSqlAuthentication)
                {
                    // Reads raw bytes under SQL_AUTHEN_KEY with null passed as the default, so
                    // decryption is skipped below when the reader returns null.
                    byte[] buffer = RegistryReader.GetMachineBinary(
                        RegistrySchema.Collector.SQL_AUTHEN_KEY,
                        RegistrySchema.Collector.SQL_USERNAME,
                        RegistrySchema.Collector.SQL_USERNAME_GP,
                        null);

                    if (buffer != null)
                    {
                        // DataProtector.MachineDecrypt turns the stored bytes back into text; it
                        // has to match the MachineEncrypt call in the setter.
                        sqlLogin = DataProtector.MachineDecrypt(buffer);
                    }
                }

                Log.Verbose("Get sql login: {0}", sqlLogin);

                return sqlLogin;
            }

            set
            {
                Log.Verbose("Set sql login name: {0}", value ?? None);

                // A null value writes a null buffer instead of encrypting; any other string is
                // encrypted with DataProtector.MachineEncrypt before it is stored.
                byte[] buffer = value == null ? null : DataProtector.MachineEncrypt(value);

                // Writes under SQL_AUTHEN_KEY rather than COLLECTOR_KEY, through the wrapper that
                // turns a permission error into DirectAuditException.
                WriteMachineBinary(
                    RegistrySchema.Collector.SQL_AUTHEN_KEY,
                    RegistrySchema.Collector.SQL_USERNAME,
                    buffer);
            }
        }

        /// <summary>
        /// Gets or sets SQL login password for SQL Server Authentication
        /// </summary>
        public static string SqlPassword
        {
            get
            {
                string password = string.Empty;

                // Same gate as SqlLoginName: with IsUseSqlAuthentication false, the password comes
                // back as an empty string without SQL_AUTHEN_KEY being read.
                if (IsUseSqlAuthentication)
                {
                    byte[] buffer = RegistryReader.GetMachineBinary(
                       RegistrySchema.Collector.SQL_AUTHEN_KEY,
                       RegistrySchema.Collector.SQL_PASSWORD,
                       RegistrySchema.Collector.SQL_PASSWORD_GP,
                       null);

                    if (buffer != null)
                    {
                        // The bytes are decrypted with DataProtector.MachineDecrypt, as for the
                        // login; unlike the login getter, this getter writes no log entry.
                        password = DataProtector.MachineDecrypt(buffer);
                    }
                }

                return password;
            }

            set
            {
                // Same null handling and encryption as the SqlLoginName setter, stored in the
                // SQL_PASSWORD value under SQL_AUTHEN_KEY.
                byte[] buffer = value == null ? null : DataProtector.MachineEncrypt(value);

                WriteMachineBinary(
                    RegistrySchema.Collector.SQL_AUTHEN_KEY,
                    RegistrySchema.Collector.SQL_PASSWORD,
                    buffer);
            }
        }

        /// <summary>
        /// Gets the number of minutes of inactivity should the collector use to determine if a session is "stale" (not closed in the database).
        /// </summary>
        public static int SessionStaleMinutes
        {
            get
            {
                // Returned straight from the reader with no logging and no range check; the
                // summary describes the unit as minutes.
                return RegistryReader.GetMachineInt(
                        RegistrySchema.Collector.COLLECTOR_KEY,
                        RegistrySchema.Collector.SESSION_STALE_MINUTES,
                        RegistrySchema.Collector.SESSION_STALE_MINUTES_GP,
                        RegistrySchema.Collector.SESSION_STALE_MINUTES_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the pace that AdClient should play session frame
        /// </summary>
        public static int UnixFrameRate
        {
            get
            {
                // Passed through unchanged with no logging or range check, like
                // SessionStaleMinutes.
                return RegistryReader.GetMachineInt(
                        RegistrySchema.Collector.COLLECTOR_KEY,
                        RegistrySchema.Collector.UNIX_FRAME_RATE,
                        RegistrySchema.Collector.UNIX_FRAME_RATE_GP,
                        RegistrySchema.Collector.UNIX_FRAME_RATE_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the maximum shot size of Unix session, unit is KB.
        /// </summary>
        public static int SnapshotMaxSize
        {
            get
            {
                // The summary gives the unit as KB, and the value is returned unconverted, so a
                // stored 512 means 512 KB, not bytes.
                return RegistryReader.GetMachineInt(
                        RegistrySchema.Collector.COLLECTOR_KEY,
                        RegistrySchema.Collector.SNAPSHOT_MAX_SIZE,
                        RegistrySchema.Collector.SNAPSHOT_MAX_SIZE_GP,
                        RegistrySchema.Collector.SNAPSHOT_MAX_SIZE_DEFAULT);
            }
        }

        /// <summary>
        /// Gets the pad length of Unix user or group name (also called resolved name in database).
        /// We introduced a registry value to support longer user name, or else it could be cut off and confuse auditors.
        /// </summary>
        public static int ResolvedNamePadLength
        {
            get
            {
                // Returned as is; no minimum or maximum is enforced on the pad length.
                return RegistryReader.GetMachineInt(
                        RegistrySchema.Collector.COLLECTOR_KEY,
                        RegistrySchema.Collector.RESOLVED_NAME_PAD_LENGTH,
                        RegistrySchema.Collector.RESOLVED_NAME_PAD_LENGTH_GP,
                        RegistrySchema.Collector.RESOLVED_NAME_PAD_LENGTH_DEFAULT);
            }
        }

        /// <summary>
        /// Gets or sets the state of collector this time
        /// </summary>
        public static CollectorState CurrentState
        {
            get
            {
                // The stored int is narrowed to byte before the enum cast. In the default
                // unchecked context only the low 8 bits survive, so a stored 257 reads as state 1,
                // and a byte with no matching CollectorState member comes back as an unnamed enum
                // value.
                CollectorState state = (CollectorState)(byte)RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_STATE,
                    RegistrySchema.Collector.CURRENT_STATE_GP,
                    RegistrySchema.Collector.CURRENT_STATE_DEFAULT);

                Log.Verbose("Get current collector state: {0}", state);
                return state;
            }

            set
            {
                // Written as the enum's int value, with no log entry, through the wrapper, so a
                // permission error becomes DirectAuditException.
                WriteMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_STATE,
                    (int)value);
            }
        }

        /// <summary>
        /// Gets or sets the state description of collector this time
        /// </summary>
        public static string CurrentStateDescription
        {
            get
            {
                string description = RegistryReader.GetMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_STATE_DESCRIPTION,
                    RegistrySchema.Collector.CURRENT_STATE_DESCRIPTION_GP,
                    RegistrySchema.Collector.CURRENT_STATE_DESCRIPTION_DEFAULT);

                Log.Verbose("Get current state description: {0}", description);
                return description;
            }

            set
            {
                // Calls RegistryWriter directly instead of this class's WriteMachineString
                // wrapper, so an UnauthorizedAccessException reaches the caller as is rather than
                // as DirectAuditException. The setters of CurrentInstallationSecured,
                // CurrentInstallation, CurrentAuditStore and CurrentDatabase behave the same way.
                RegistryWriter.WriteMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_STATE_DESCRIPTION,
                    value);
            }
        }

        /// <summary>
        /// Gets or sets whether current installation has been secured or not.
        /// </summary>
        public static bool CurrentInstallationSecured
        {
            get
            {
                // Read as a bool under COLLECTOR_KEY; this flag is separate from the GUID string
                // that SecuredInstallation reads from COMMON_KEY.
                bool isSecured = RegistryReader.GetMachineBool(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_INSTALLATION_SECURED,
                    RegistrySchema.Collector.CURRENT_INSTALLATION_SECURED_GP,
                    RegistrySchema.Collector.CURRENT_INSTALLATION_SECURED_DEFAULT);

                Log.Verbose("Get current installation secured: {0}", isSecured);
                return isSecured;
            }

            set
            {
                RegistryWriter.WriteMachineBool(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_INSTALLATION_SECURED,
                    value);
            }
        }

        /// <summary>
        /// Gets or sets the installation this time
        /// </summary>
        public static string CurrentInstallation
        {
            get
            {
                // Returned as the raw string; unlike InstallationId, it is not parsed into a Guid.
                string installId = RegistryReader.GetMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_INSTALLATION,
                    RegistrySchema.Collector.CURRENT_INSTALLATION_GP,
                    RegistrySchema.Collector.CURRENT_INSTALLATION_DEFAULT);

                Log.Verbose("Get current installation: {0}", installId);
                return installId;
            }

            set
            {
                RegistryWriter.WriteMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_INSTALLATION,
                    value);
            }
        }

        /// <summary>
        /// Gets or sets the sql instance of Audit Store database
        /// </summary>
        public static string CurrentAuditStore
        {
            get
            {
                // The Audit Store instance name is returned as stored, with no validation.
                string auditStore = RegistryReader.GetMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_AUDITSTORE,
                    RegistrySchema.Collector.CURRENT_AUDITSTORE_GP,
                    RegistrySchema.Collector.CURRENT_AUDITSTORE_DEFAULT);

                Log.Verbose("Get current Audit Store: {0}", auditStore);
                return auditStore;
            }

            set
            {
                RegistryWriter.WriteMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_AUDITSTORE,
                    value);
            }
        }

        /// <summary>
        /// Gets or sets the current database
        /// </summary>
        public static string CurrentDatabase
        {
            get
            {
                // The database name is returned as stored, with no validation.
                string database = RegistryReader.GetMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_DATABASE,
                    RegistrySchema.Collector.CURRENT_DATABASE_GP,
                    RegistrySchema.Collector.CURRENT_DATABASE_DEFAULT);

                Log.Verbose("Get current database: {0}", database);
                return database;
            }

            set
            {
                RegistryWriter.WriteMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_DATABASE,
                    value);
            }
        }

        /// <summary>
        /// Gets or sets the port number for collector service
        /// </summary>
        public static int CurrentPortNumber
        {
            get
            {
                // Reads CURRENT_PORT_NUMBER, which is distinct from PORT_NUMBER; this class reads
                // and writes the two independently.
                int portNumber = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_PORT_NUMBER,
                    RegistrySchema.Collector.CURRENT_PORT_NUMBER_GP,
                    RegistrySchema.Collector.CURRENT_PORT_NUMBER_DEFAULT);

                Log.Verbose("Get collector current port number: {0}", portNumber);
                return portNumber;
            }

            set
            {
                Log.Verbose("Set collector current port: {0}", value);

                // Goes through the wrapper, like PortNumber, and also applies no range check.
                WriteMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_PORT_NUMBER,
                    value);
            }
        }

        /// <summary>
        /// Gets or sets the SSL port number for collector service (0: no SSL port)
        /// </summary>
        public static int SSLPortNumber
        {
            get
            {
                // A literal 0 is given as the default instead of a RegistrySchema constant; the
                // summary defines 0 as no SSL port.
                int port = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.SSL_PORT_NUMBER,
                    RegistrySchema.Collector.SSL_PORT_NUMBER_GP,
                    0);

                Log.Verbose("Get collector SSL port number: {0}", port);
                return port;
            }

            set
            {
                Log.Verbose("Set collector SSL port number: {0}", value);
                // Nothing checks that this port differs from PortNumber or lies within 0 to 65535.
                WriteMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.SSL_PORT_NUMBER,
                    value);
            }
        }

        /// <summary>
        /// Gets the SSL port the running collector service listens on (0: none)
        /// </summary>
        public static int CurrentSSLPortNumber
        {
            get
            {
                // This class offers only a getter for CURRENT_SSL_PORT_NUMBER.
                int portNumber = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.CURRENT_SSL_PORT_NUMBER,
                    RegistrySchema.Collector.CURRENT_SSL_PORT_NUMBER_GP,
                    RegistrySchema.Collector.CURRENT_SSL_PORT_NUMBER_DEFAULT);

                Log.Verbose("Get collector current SSL port number: {0}", portNumber);
                return portNumber;
            }
        }

        /// <summary>
        /// Gets whether the collector may take SSL traffic (a second, SSL port)
        /// </summary>
        public static bool AllowSSLTraffic
        {
            get
            {
                // Only reports the flag; nothing in this class ties it to SSLPortNumber or
                // CurrentSSLPortNumber.
                bool allow = RegistryReader.GetMachineBool(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.ALLOW_SSL_TRAFFIC,
                    RegistrySchema.Collector.ALLOW_SSL_TRAFFIC_GP,
                    RegistrySchema.Collector.ALLOW_SSL_TRAFFIC_DEFAULT);

                Log.Verbose("Allow SSL traffic: {0}", allow);
                return allow;
            }
        }

        #region Advanced settings
        /// <summary>
        /// Gets collector compression level
        /// </summary>
        public static int CompressionLevel
        {
            get
            {
                // Every property in this region returns a RegistrySchema constant or a literal
                // without reading the registry, so changing a registry value cannot alter these
                // settings.
                return RegistrySchema.Collector.COMPRESSION_LEVEL_DEFAULT;
            }
        }

        /// <summary>
        /// Gets queue capacity for session message
        /// </summary>
        public static int QueueCapacity
        {
            get
            {
                return RegistrySchema.Collector.QUEUE_CAPACITY_DEFAULT;
            }
        }

        /// <summary>
        /// Gets whether Data Access Sensor (used in Windows systems) should compress session log or not.
        /// </summary>
        public static bool WdadCompression
        {
            get
            {
                return RegistrySchema.Collector.WDAD_COMPRESSION_DEFAULT;
            }
        }

        /// <summary>
        /// Gets collector service initialization interval
        /// </summary>
        public static TimeSpan InitializationInterval
        {
            get
            {
                // The constant is treated as a number of seconds.
                return TimeSpan.FromSeconds(
                    RegistrySchema.Collector.INITIALIZATION_INTERVAL_DEFAULT);
            }
        }

        /// <summary>
        /// Gets collector service update configuration interval
        /// </summary>
        public static TimeSpan UpdateConfigurationInterval
        {
            get
            {
                // Also a constant interpreted as seconds.
                return TimeSpan.FromSeconds(
                    RegistrySchema.Collector.UPDATE_CONFIGURATION_INTERVAL_DEFAULT);
            }
        }

        /// <summary>
        /// Gets collector service short retry interval
        /// </summary>
        public static TimeSpan ShortRetryInterval
        {
            get
            {
                // Also a constant interpreted as seconds.
                return TimeSpan.FromSeconds(
                    RegistrySchema.Collector.SHORT_RETRY_INTERVAL_DEFAULT);
            }
        }

        /// <summary>
        /// Gets flag indicating if Unix session data should be transferred
        /// or discarded
        /// </summary>
        public static bool DiscardUnixSessionData
        {
            get
            {
                // Fixed at false; neither the registry nor any caller can change it.
                return false;
            }
        }

        /// <summary>
        /// Gets flag indicating if session transfer should skip database
        /// updates -- for SCaLE tests
        /// </summary>
        public static bool SkipDatabaseUpdates
        {
            get
            {
                // Fixed at false.
                return false;
            }
        }

        /// <summary>
        /// Gets artificial error string indicating throwing exception
        /// at corresponding place
        /// </summary>
        public static string ArtificialError
        {
            get
            {
                // Fixed at null, so any code that reads it sees no artificial error set.
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Gets the pattern string of role and ticket
        /// </summary>
        public static string RoleTicketPattern
        {
            get
            {
                // Returned as a raw string that may be null; this getter neither compiles nor
                // checks the pattern.
                string pattern = RegistryReader.GetMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.ROLE_TICKET_PATTERN,
                    RegistrySchema.Collector.ROLE_TICKET_PATTERN_GP,
                    RegistrySchema.Collector.ROLE_TICKET_PATTERN_DEFAULT);

                Log.Verbose("Get role and ticket search pattern: {0}", pattern ?? None);
                return pattern;
            }
        }

        /// <summary>
        /// Gets the max number of detection of role and ticket in one process
        /// </summary>
        public static int MaxNumRoleTicketDetection
        {
            get
            {
                // No lower or upper bound is enforced, unlike MaxPoolSize.
                int number = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.MAX_NUM_ROLE_TICKET_DETECTION,
                    RegistrySchema.Collector.MAX_NUM_ROLE_TICKET_DETECTION_GP,
                    RegistrySchema.Collector.MAX_NUM_ROLE_TICKET_DETECTION_DEFAULT);

                Log.Verbose("Get max numbers of detection of role and ticket: {0}", number);
                return number;
            }
        }

        /// <summary>
        /// Gets command line prompt on this collector
        /// </summary>
        public static string CommandPrompt
        {
            get
            {
                string cmdPrompt = RegistryReader.GetMachineString(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.COMMAND_PROMPT,
                    RegistrySchema.Collector.COMMAND_PROMPT_GP,
                    RegistrySchema.Collector.COMMAND_PROMPT_DEFAULT);

                // Null is logged as an empty string here, not as the None marker that other
                // getters use, so in the log an absent prompt and an empty prompt look the same.
                Log.Verbose("Get command prompt: {0}", cmdPrompt ?? string.Empty);
                return cmdPrompt;
            }
        }

        /// <summary>
        /// Gets AllowModify value for setting keys
        /// </summary>
        public static bool AllowModify
        {
            get
            {
                // The answer comes from RegistryWriter.AllowModify for COLLECTOR_KEY; reading this
                // property also writes a log entry.
                bool allowModify = RegistryWriter.AllowModify(RegistrySchema.Collector.COLLECTOR_KEY);

                if (allowModify)
                {
                    Log.Verbose("Current user has permission to modify local registry");
                }
                else
                {
                    // A false result is logged at error level on every read, so checking this
                    // property repeatedly adds an error entry each time.
                    Log.Error("Current user does not have permission to modify local registry");
                }

                return allowModify;
            }
        }

        /// <summary>
        /// Gets and sets max numbers of SQL connections in a pool
        /// </summary>
        public static int MaxPoolSize
        {
            get
            {
                int maxPoolSize = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.MAX_POOL_SIZE,
                    RegistrySchema.Collector.MAX_POOL_SIZE_GP,
                    RegistrySchema.Collector.MAX_POOL_SIZE_DEFAULT);
                Log.Verbose("Get max numbers of SQL connections in a pool: {0}", maxPoolSize);
                // The valid range is 1 through Int16.MaxValue (32767). A stored 100 is returned as
                // is, while 0, -5 or 40000 are each replaced by MAX_POOL_SIZE_DEFAULT.
                if (maxPoolSize <= 0 || maxPoolSize > Int16.MaxValue)
                {
                    // in case user set an invalid value to registry, we should still work
                    maxPoolSize = RegistrySchema.Collector.MAX_POOL_SIZE_DEFAULT;
                    Log.Verbose("MaxPoolSize Registry value is out of range, normalized to default value: {0}", maxPoolSize);
                }
                return maxPoolSize;
            }

            set
            {
                Log.Verbose("Set collector max SQL connection pool size: {0}", value);
                // The setter skips the range check, so an out-of-range value is written as given
                // and corrected only when read back through the getter.
                WriteMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.MAX_POOL_SIZE,
                    value);
            }
        }

        /// <summary>
        /// Gets black list command cache update interval
        /// </summary>
        public static TimeSpan BlackListCommandCacheUpdateInterval
        {
            get
            {
                int interval = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.BLACKLIST_COMMAND_CACHE_UPDATE_INTERVAL,
                    RegistrySchema.Collector.BLACKLIST_COMMAND_CACHE_UPDATE_INTERVAL_GP,
                    RegistrySchema.Collector.BLACKLIST_COMMAND_CACHE_UPDATE_INTERVAL_DEFAULT);

                Log.Verbose("Black list command cache update interval: {0}", interval);
                // Unlike the other interval getters, which use seconds, this one uses minutes: a
                // stored 5 gives a five-minute TimeSpan.
                return TimeSpan.FromMinutes(interval);
            }
        }

        /// <summary>
        /// Gets minimum agent update interval
        /// </summary>
        public static TimeSpan MinimumAgentUpdateInterval
        {
            get
            {
                int interval = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.MIN_AGENT_UPDATE_INTERVAL,
                    RegistrySchema.Collector.MIN_AGENT_UPDATE_INTERVAL_GP,
                    RegistrySchema.Collector.MIN_AGENT_UPDATE_INTERVAL_DEFAULT);

                Log.Verbose("Get minimum agent update interval: {0}", interval);
                // Only zero and negatives are rejected; there is no upper bound. A stored 0 or -10
                // becomes MIN_AGENT_UPDATE_INTERVAL_DEFAULT, while 600 passes through and becomes
                // ten minutes via FromSeconds below.
                if (interval <= 0)
                {
                    // in case user set an invalid value to registry, we should still work
                    interval = RegistrySchema.Collector.MIN_AGENT_UPDATE_INTERVAL_DEFAULT;
                    Log.Verbose("MinimumAgentUpdateInterval Registry value is out of range, normalized to default value: {0}", interval);
                }
                return TimeSpan.FromSeconds(interval);
            }
        }

        /// <summary>
        /// Get SQL connection timeout 
        /// </summary>
        public static int SQLConnectionTimeout
        {
            get
            {
                int interval = RegistryReader.GetMachineInt(
                    RegistrySchema.Collector.COLLECTOR_KEY,
                    RegistrySchema.Collector.SQL_CONNECTION_TIMEOUT,
                    RegistrySchema.Collector.SQL_CONNECTION_TIMEOUT_GP,
                    RegistrySchema.Collector.SQL_CONNECTION_TIMEOUT_DEFAULT);

                Log.Verbose("Get SQL connection timeout: {0}", interval);
                // Same lower-bound normalization as MinimumAgentUpdateInterval, but the result
                // stays a plain int rather than a TimeSpan, and the caller decides its unit.
                if (interval <= 0)
                {
                    // in case user set an invalid value to registry, we should still work
                    interval = RegistrySchema.Collector.SQL_CONNECTION_TIMEOUT_DEFAULT;
                    Log.Verbose("SQLConnectionTimeout Registry value is out of range, normalized to default value: {0}", interval);
                }
                return interval;
            }
        }

        /// <summary>
        /// Delete all collector settings from local registry
        /// </summary>
        public static void Delete()
        {
            // Only UnauthorizedAccessException is caught; any other exception from
            // DeleteMachineKey reaches the caller unchanged.
            try
            {
                Log.Verbose("Delete all collector settings");
                // Only COLLECTOR_KEY is named here; COMMON_KEY, which SecuredInstallation reads,
                // is not passed to this call.
                RegistryWriter.DeleteMachineKey(RegistrySchema.Collector.COLLECTOR_KEY);
            }
            catch (UnauthorizedAccessException ex)
            {
                // An unauthorized exception is thrown when the user doesn't have permission to delete registry
                // The localized message below is used as the unauthorized message while throwing
#pragma warning disable 0618
                Log.Error("Error occurs when deleting the collector settings from registry, error={0}", ex);
                throw new UnauthorizedAccessException(Resources.ERROR_REMOVE_COLLECTOR_SETTINGS);
#pragma warning restore 0618
            }
        }

        /// <summary>
        /// Exports the current registry values for collector settings to a string.
        /// </summary>
        /// <returns>A string containing the exported settings.</returns>
        public static string Export()
        {
            // Builds a single string in a fixed order: the installation GUID from COMMON_KEY
            // first, then the collector values in the order written below.
            StringBuilder exportFileBuilder = new StringBuilder();

            // The GUID is the only entry produced through ExportValue; its returned string is
            // appended with its own line break, and the true argument is passed as is.
            exportFileBuilder.AppendLine(RegistrySetting.ExportValue(
                RegistrySchema.Common.COMMON_KEY,
                RegistrySchema.Common.INSTALLATION_GUID,
                true));

            // The remaining entries use RegistrySetting.Export, which receives the builder by ref
            // along with the key, value name and _GP value name; this method relies on that call
            // to add each entry.
            RegistrySetting.Export(
                ref exportFileBuilder,
                RegistrySchema.Collector.COLLECTOR_KEY,
                RegistrySchema.Collector.INSTALLATION_ID,
                RegistrySchema.Collector.INSTALLATION_ID_GP);

            RegistrySetting.Export(
                ref exportFileBuilder,
                RegistrySchema.Collector.COLLECTOR_KEY,
                RegistrySchema.Collector.PORT_NUMBER,
                RegistrySchema.Collector.PORT_NUMBER_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.LOG_LEVEL,
               RegistrySchema.Collector.LOG_LEVEL_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.STATUS_UPDATE_INTERVAL,
               RegistrySchema.Collector.STATUS_UPDATE_INTERVAL_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.START_TIMEOUT,
               RegistrySchema.Collector.START_TIMEOUT_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.STOP_TIMEOUT,
               RegistrySchema.Collector.STOP_TIMEOUT_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.USE_SQL_AUTHEN,
               RegistrySchema.Collector.USE_SQL_AUTHEN_GP);

            // These two entries come from SQL_AUTHEN_KEY rather than COLLECTOR_KEY. This method
            // calls no DataProtector, so how the encrypted bytes appear in the output is up to
            // RegistrySetting.Export.
            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.SQL_AUTHEN_KEY,
               RegistrySchema.Collector.SQL_USERNAME,
               RegistrySchema.Collector.SQL_USERNAME_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.SQL_AUTHEN_KEY,
               RegistrySchema.Collector.SQL_PASSWORD,
               RegistrySchema.Collector.SQL_PASSWORD_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.SESSION_STALE_MINUTES,
               RegistrySchema.Collector.SESSION_STALE_MINUTES_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.UNIX_FRAME_RATE,
               RegistrySchema.Collector.UNIX_FRAME_RATE_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.SNAPSHOT_MAX_SIZE,
               RegistrySchema.Collector.SNAPSHOT_MAX_SIZE_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.RESOLVED_NAME_PAD_LENGTH,
               RegistrySchema.Collector.RESOLVED_NAME_PAD_LENGTH_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.CURRENT_INSTALLATION,
               RegistrySchema.Collector.CURRENT_INSTALLATION_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.CURRENT_AUDITSTORE,
               RegistrySchema.Collector.CURRENT_AUDITSTORE_GP);

            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.CURRENT_DATABASE,
               RegistrySchema.Collector.CURRENT_DATABASE_GP);

            // Settings such as CURRENT_STATE, the SSL port values, MAX_POOL_SIZE and the prompt
            // settings are not among the exported entries.
            RegistrySetting.Export(
               ref exportFileBuilder,
               RegistrySchema.Collector.COLLECTOR_KEY,
               RegistrySchema.Collector.CURRENT_INSTALLATION_SECURED,
               RegistrySchema.Collector.CURRENT_INSTALLATION_SECURED_GP);

            // The caller receives the whole export as one string; this method writes nothing to
            // disk.
            return exportFileBuilder.ToString();
        }

        #region Internal utility functions
        /// <summary>
        /// Write String value to registry, using Direct Audit exception type
        /// </summary>
        /// <param name="keyName">Registry key where the value is located</param>
        /// <param name="valueName">Value to write</param>
        /// <param name="value">String value</param>
        internal static void WriteMachineString(
            string keyName,
            string valueName,
            string value)
        {
            // Only UnauthorizedAccessException is translated: it is rethrown as
            // DirectAuditException with the localized permission message and the caught exception
            // as its inner exception, while any other exception passes through untouched.
            try
            {
                RegistryWriter.WriteMachineString(keyName, valueName, value);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                throw new DirectAuditException(Resources.ERROR_INSUFFICIENT_PERMISSION_CONFIG_COLLECTOR, exception);
            }
        }

        /// <summary>
        /// Write Int value to registry, using Direct Audit exception type
        /// </summary>
        /// <param name="keyName">Registry key where the value is located</param>
        /// <param name="valueName">Value to write</param>
        /// <param name="value">Int value</param>
        internal static void WriteMachineInt(string keyName, string valueName, int value)
        {
            // Same permission translation as WriteMachineString, for an int value.
            try
            {
                RegistryWriter.WriteMachineInt(keyName, valueName, value);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                throw new DirectAuditException(Resources.ERROR_INSUFFICIENT_PERMISSION_CONFIG_COLLECTOR, exception);
            }
        }

        /// <summary>
        /// Write bool value to registry, using Direct Audit exception type
        /// </summary>
        /// <param name="keyName">Registry key where the value is located</param>
        /// <param name="valueName">Value to write</param>
        /// <param name="value">Bool value</param>
        internal static void WriteMachineBool(string keyName, string valueName, bool value)
        {
            try
            {
                // Same permission translation, for a bool value.
                RegistryWriter.WriteMachineBool(keyName, valueName, value);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                throw new DirectAuditException(Resources.ERROR_INSUFFICIENT_PERMISSION_CONFIG_COLLECTOR, exception);
            }
        }

        /// <summary>
        /// Write byte[] value to registry, using Direct Audit exception type
        /// </summary>
        /// <param name="keyName">Registry key where the value is located</param>
        /// <param name="valueName">Value to write</param>
        /// <param name="value">Byte[] value</param>
        internal static void WriteMachineBinary(string keyName, string valueName, byte[] value)
        {
            try
            {
                // Same permission translation, for a byte array; a null array is passed to
                // RegistryWriter as is.
                RegistryWriter.WriteMachineBinary(keyName, valueName, value);
            }
            catch (System.UnauthorizedAccessException exception)
            {
                throw new DirectAuditException(Resources.ERROR_INSUFFICIENT_PERMISSION_CONFIG_COLLECTOR, exception);
            }
        }
        #endregion Internal utility functions

        /// <summary>
        /// The public part of the machine certificate installed for this component (null: none).
        /// </summary>
        public static byte[] Certificate
        {
            // Uses a GetMachineBinary overload that takes false where other calls pass a _GP value
            // name, with null as the default; the bytes are returned without decryption or
            // logging, unlike the SQL credentials.
            get { return RegistryReader.GetMachineBinary(RegistrySchema.Collector.COLLECTOR_KEY, RegistrySchema.Collector.CERTIFICATE, false, null); }
            // Goes through WriteMachineBinary, so a permission failure surfaces as
            // DirectAuditException, and a null value is handed to the writer unchanged.
            set { CollectorSettings.WriteMachineBinary(RegistrySchema.Collector.COLLECTOR_KEY, RegistrySchema.Collector.CERTIFICATE, value); }
        }
    }
}
