/*
 * Wraps an IGPEInformation and, when GpIsolation.Enabled is set, sends reads and saves through a
 * ZalmevikPolicy for each section instead of through the wrapped interface. The constructor
 * decides once, from the isolation switch and the write flag, whether to load or migrate a machine
 * policy and a user policy. Later calls check whether the policy for a section is null to choose
 * their path. GetRegistryKey returns the policy's key or wraps the raw handle from the interface,
 * and PolicyChanged either saves the policy or forwards the change notice. The switch is read only
 * at construction, so changing it later does not affect instances that already exist.
 */
using System;
using System.Text;
using Zalmevik.DirectControl.Interface;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// Store the IGPEInformation instance and the ZalmevikPolicy.
    /// </summary>
    public class GpeInformation
    {
        /// <summary>
        /// Flag 1 skips loading the Zalmevik policies, so all work goes through the interface. Flag
        /// 2 saves the policy without passing it the interface. Flag 0 passes the interface to the
        /// policy's save.
        /// </summary>
        public const int GP_WRITE_DEFAULT = 0;
        private const int GP_WRITE_REGISTRY_POL_ONLY = 1;
        private const int GP_WRITE_ZALMEVIK_GP_ONLY = 2;

        private readonly IGPEInformation m_gpeInformation;
        private readonly ZalmevikPolicy m_userPolicy;
        private readonly ZalmevikPolicy m_machinePolicy;
        private readonly int m_writeFlag;

        /// <summary>
        /// Constructor.
        /// </summary>
        public GpeInformation(IGPEInformation gpeInformation, int writeFlag)
        {
            Util.Trace.Information("GP isolation: {0}", GpIsolation.Enabled);
            if (GpIsolation.Enabled)
            {
                // With isolation on, an unknown flag is reset to the default, so 5 becomes 0. With
                // isolation off, the flag is stored unchanged.
                if (writeFlag != GP_WRITE_REGISTRY_POL_ONLY &&
                    writeFlag != GP_WRITE_ZALMEVIK_GP_ONLY &&
                    writeFlag != GP_WRITE_DEFAULT)
                {
                    writeFlag = GP_WRITE_DEFAULT;
                }

                Util.Trace.Information("GP write flag: {0}", writeFlag);
            }

            m_gpeInformation = gpeInformation;
            m_writeFlag = writeFlag;

            // Both policies stay null when isolation is off or the flag is 1, and the getters and
            // PolicyChanged then fall back to the wrapped interface.
            if (GpIsolation.Enabled && m_writeFlag != GP_WRITE_REGISTRY_POL_ONLY)
            {
                m_machinePolicy = LoadZalmevikPolicy(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE);
                m_userPolicy = LoadZalmevikPolicy(GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_USER);
            }
        }

        /// <summary>
        /// Get the internal IGPEInformation.
        /// </summary>
        public IGPEInformation InternalGpeInformation
        {
            get { return m_gpeInformation; }
        }

        /// <summary>
        /// Load Zalmevik policy information of the group policy.
        /// If it's a first time, migrate the settings from AD or local.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        private ZalmevikPolicy LoadZalmevikPolicy(GROUP_POLICY_OBJECT_SECTION_FLAGS section)
        {
            // The buffer capacity and the size passed to the interface must match, and 2048
            // characters bounds the returned path.
            StringBuilder fileSysPath = new StringBuilder(2048);
            m_gpeInformation.GetFileSysPath((int)section, fileSysPath, 2048);
            ZalmevikPolicy policy = new ZalmevikPolicy(fileSysPath.ToString(), section);

            // An existing policy file is loaded as it is. Otherwise the policy is seeded by
            // migration from the section's directory path, file-system path and registry key
            // handle.
            if (policy.Exists)
            {
                policy.Load();
            }
            else
            {
                StringBuilder dsPath = new StringBuilder(2048);
                m_gpeInformation.GetDSPath(section, dsPath, 2048);

                uint registryKey;
                m_gpeInformation.GetRegistryKey(section, out registryKey);

                policy.Migrate(dsPath.ToString(), fileSysPath.ToString(), registryKey, true);
            }
            return policy;
        }

        /// <summary>
        /// Get the Zalmevik policy.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public ZalmevikPolicy GetZalmevikPolicy(GROUP_POLICY_OBJECT_SECTION_FLAGS section)
        {
            // Any section other than machine returns the user policy, which is null unless the
            // policies were loaded.
            return section == GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE ? m_machinePolicy : m_userPolicy;
        }

        /// <summary>
        /// Get registry key for reading.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public RegistryKey GetRegistryKey(GROUP_POLICY_OBJECT_SECTION_FLAGS section)
        {
            RegistryKey registryKey;

            ZalmevikPolicy policy = GetZalmevikPolicy(section);
            if (policy != null)
            {
                registryKey = policy.RegistryKey;
            }
            else
            {
                // Without a policy, the handle from the interface is wrapped as an MsRegistryKey,
                // tagged HKLM for the machine section and HKCU for any other section.
                uint key;
                m_gpeInformation.GetRegistryKey(section, out key);

                registryKey = new MsRegistryKey(new IntPtr(key),
                    section == GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE ? RegistryType.HKLM : RegistryType.HKCU);
            }

            return registryKey;
        }

        /// <summary>
        /// Get the AD path.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public string GetDSPath(GROUP_POLICY_OBJECT_SECTION_FLAGS section)
        {
            StringBuilder dsPath = new StringBuilder(2048);
            m_gpeInformation.GetDSPath(section, dsPath, 2048);
            return dsPath.ToString();
        }

        /// <summary>
        /// Get the file path.
        /// </summary>
        /// <param name="section"></param>
        /// <returns></returns>
        public string GetFileSysPath(GROUP_POLICY_OBJECT_SECTION_FLAGS section)
        {
            StringBuilder fileSysPath = new StringBuilder(2048);
            m_gpeInformation.GetFileSysPath((int)section, fileSysPath, 2048);
            return fileSysPath.ToString();
        }

        /// <summary>
        /// Notify the GP subsystem some policy changed.
        /// </summary>
        /// <param name="isMachine"></param>
        /// <param name="extensionGuid"></param>
        /// <param name="snapinGuid"></param>
        public void PolicyChanged(bool isMachine, Guid extensionGuid, Guid snapinGuid)
        {
            ZalmevikPolicy policy = GetZalmevikPolicy(isMachine ? GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE : GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_USER);

            if (policy != null)
            {
                // Only flag 2 saves without the interface. Flag 1 never reaches this point,
                // because its policies are null.
                if (m_writeFlag != GP_WRITE_ZALMEVIK_GP_ONLY)
                {
                    policy.Save(m_gpeInformation, extensionGuid, snapinGuid);
                }
                else
                {
                    policy.Save();
                }
            }
            else
            {
                // With no policy, the change is reported straight to the interface, and the second
                // argument is always true here.
                m_gpeInformation.PolicyChanged(isMachine, true, extensionGuid, snapinGuid);
            }
        }
    }
}
