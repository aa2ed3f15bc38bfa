/*
 * Exposes shared settings as static properties that read and write values under one common
 * registry key, with no caching, so each get goes to the registry. Strings and the integer timeout
 * use the machine-level reader and writer, while the three warning flags use the user-level ones.
 * Each getter passes the reader a value name, a second name ending in _GP and a default, and each
 * setter writes only under the first value name.
 */
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// This has the common settings across the multiple projects.
    /// </summary>
    public static class CommonSettings
    {
        #region static properties

        /// <summary>
        /// This is SCP stored script location.
        /// </summary>
        public static string ScpLocation
        {
            get
            {
                // The reader is given the value name, its _GP counterpart and a default, so the
                // caller gets a string without checking whether the value is present.
                return RegistryReader.GetMachineString(RegistrySchema.Common.COMMON_KEY,
                        RegistrySchema.Common.SCP_LOCATION,
                        RegistrySchema.Common.SCP_LOCATION_GP,
                        RegistrySchema.Common.SCP_LOCATION_DEFAULT);
            }
            set
            {
                // Writes only the SCP_LOCATION value at machine scope. The SCP_LOCATION_GP value
                // is left as it is, so a later read need not return what was written here.
                RegistryWriter.WriteMachineString(RegistrySchema.Common.COMMON_KEY, RegistrySchema.Common.SCP_LOCATION, value);
            }
        }

        /// <summary>
        /// This is the Database name.
        /// </summary>
        public static string DatabaseName
        {
            get
            {
                // Read again on every access, so a change written elsewhere is seen on the next
                // get without restarting.
                return RegistryReader.GetMachineString(RegistrySchema.Common.COMMON_KEY,
                        RegistrySchema.Common.DATABASE_NAME,
                        RegistrySchema.Common.DATABASE_NAME_GP,
                        RegistrySchema.Common.DATABASE_NAME_DEFAULT);
            }
            set
            {
                // Writes only the DATABASE_NAME value at machine scope and leaves the _GP
                // counterpart unchanged.
                RegistryWriter.WriteMachineString(RegistrySchema.Common.COMMON_KEY, RegistrySchema.Common.DATABASE_NAME, value);
            }
        }

        /// <summary>
        /// This is the SQL server name.
        /// </summary>
        public static string ServerName
        {
            get
            {
                // The server name comes from the same common key as the database name, and the two
                // are read independently.
                return RegistryReader.GetMachineString(RegistrySchema.Common.COMMON_KEY,
                        RegistrySchema.Common.SERVER_NAME,
                        RegistrySchema.Common.SERVER_NAME_GP,
                        RegistrySchema.Common.SERVER_NAME_DEFAULT);
            }
            set
            {
                // Writes only the SERVER_NAME value and leaves the SERVER_NAME_GP value untouched.
                RegistryWriter.WriteMachineString(RegistrySchema.Common.COMMON_KEY, RegistrySchema.Common.SERVER_NAME, value);
            }
        }

        /// <summary>
        /// This is the Database Command Execution Timeout.
        /// </summary>
        public static int CommandTimeout
        {
            // This property has no setter, so the timeout can only be changed outside this class.
            get
            {
                // Read through the integer machine reader and falls back to
                // COMMAND_TIMEOUT_DEFAULT via the same value name, _GP name and default pattern as
                // the string settings.
                return RegistryReader.GetMachineInt(RegistrySchema.Common.COMMON_KEY, RegistrySchema.Common.COMMAND_TIMEOUT,
                    RegistrySchema.Common.COMMAND_TIMEOUT_GP, 
                    RegistrySchema.Common.COMMAND_TIMEOUT_DEFAULT);
            }
        }

        /// <summary>
        /// This indicate whether show licence warning each time.
        /// </summary>
        public static bool ShowLicenseUsageWarning
        {
            get
            {
                // Read per user rather than per machine, so each user can keep their own choice
                // for this warning.
                return RegistryReader.GetUserBool(RegistrySchema.Common.COMMON_KEY,
                        RegistrySchema.Common.SHOW_LICENSE_USAGE_WARNING,
                        RegistrySchema.Common.SHOW_LICENSE_USAGE_WARNING_GP,
                        RegistrySchema.Common.SHOW_LICENSE_USAGE_WARNING_DEFAULT);
            }
            set
            {
                // Saves the flag in the current user's scope, so it does not change the value
                // other users see.
                RegistryWriter.WriteUserBool(RegistrySchema.Common.COMMON_KEY, RegistrySchema.Common.SHOW_LICENSE_USAGE_WARNING, value);
            }
        }

        /// <summary>
        /// This indicate whether show Non FIPS licence warning each time.
        /// </summary>
        public static bool ShowNonFipsLicenseWarning
        {
            get
            {
                // Uses the same per-user pattern as the license usage flag, but with its own value
                // names and default.
                return RegistryReader.GetUserBool(RegistrySchema.Common.COMMON_KEY,
                        RegistrySchema.Common.SHOW_NON_FIPS_LICENSE_WARNING,
                        RegistrySchema.Common.SHOW_NON_FIPS_LICENSE_WARNING_GP,
                        RegistrySchema.Common.SHOW_NON_FIPS_LICENSE_WARNING_DEFAULT);
            }
            set
            {
                // Writes only the per-user value and leaves the SHOW_NON_FIPS_LICENSE_WARNING_GP
                // value unchanged.
                RegistryWriter.WriteUserBool(RegistrySchema.Common.COMMON_KEY, RegistrySchema.Common.SHOW_NON_FIPS_LICENSE_WARNING, value);
            }
        }

        /// <summary>
        /// This is the install dir. And all related components or service are located beneath this directory. 
        /// </summary>
        public static string InstallDir
        {
            get
            {
                // Read from machine scope like the other path and connection settings.
                return RegistryReader.GetMachineString(RegistrySchema.Common.COMMON_KEY,
                        RegistrySchema.Common.INSTALL_DIR,
                        RegistrySchema.Common.INSTALL_DIR_GP,
                        RegistrySchema.Common.INSTALL_DIR_DEFAULT);
            }
            set
            {
                // Only the INSTALL_DIR value is written, and the INSTALL_DIR_GP counterpart is not
                // touched.
                RegistryWriter.WriteMachineString(RegistrySchema.Common.COMMON_KEY, RegistrySchema.Common.INSTALL_DIR, value);
            }
        }

        /// <summary>
        /// This indicate whether show warning new database/Control station installed but database no compatible.
        /// </summary>
        public static bool ShowDatabaseVersionNewWarning
        {
            get
            {
                // Per-user flag that is read with the same value name, _GP name and default
                // fallback as the other warning flags.
                return RegistryReader.GetUserBool(RegistrySchema.Common.COMMON_KEY,
                        RegistrySchema.Common.SHOW_DATABASE_VERSION_NEW_WARNING,
                        RegistrySchema.Common.SHOW_DATABASE_VERSION_NEW_WARNING_GP,
                        RegistrySchema.Common.SHOW_DATABASE_VERSION_NEW_WARNING_DEFAULT);
            }
            set
            {
                // Writes only the per-user SHOW_DATABASE_VERSION_NEW_WARNING value.
                RegistryWriter.WriteUserBool(RegistrySchema.Common.COMMON_KEY, RegistrySchema.Common.SHOW_DATABASE_VERSION_NEW_WARNING, value);
            }
        }

        #endregion

    }
}
