using System;
using System.Collections.Generic;
using Zalmevik.DirectControl.Interface;
using Zalmevik.DirectControl.Util;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// Policy migration class. 
    /// It helps to migrate policy setting from Microsoft service registry keys to Zalmevik specified registry keys.
    /// </summary>
    public class PolicyMigration
    {
        private readonly string m_fileSysPath;
        private readonly uint m_registryKey;
        /// <summary>
        /// directory service path
        /// </summary>
        private readonly string m_adsPath;
        private readonly GROUP_POLICY_OBJECT_SECTION_FLAGS m_section;
        private MsRegistryKey m_msRegistryKey;
        private GptTmplInf m_gptTmplInf;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="adsPath">Full path of an Active Directory object (ADsPath, also known as Lightweight Directory Access Protocol (LDAP) path) describing the Group Policy container object that was linked to the Group Policy object.</param>
        /// <param name="fileSysPath">File system path for the group policy object folder on the SYSVOL subdirectory</param>
        /// <param name="registryKey">Windows registry key handle of the group policy object</param>
        /// <param name="section">Computer section or user section</param>
        public PolicyMigration(string adsPath, string fileSysPath, uint registryKey, GROUP_POLICY_OBJECT_SECTION_FLAGS section)
        {
            Trace.Verbose("PolicyMigration adsPath: {0}, fileSysPath: {1}, registryKey: {2}, section: {3}", adsPath, fileSysPath, registryKey, section);
            m_fileSysPath = fileSysPath;
            m_registryKey = registryKey;
            m_adsPath = adsPath;
            m_section = section;
        }

        private MsRegistryKey MsRegistryKey
        {
            get
            {
                if (m_msRegistryKey == null)
                {
                    // Created on first use, so a section whose mappers never read the registry
                    // never wraps the handle; the handle value comes from the caller as a uint.
                    m_msRegistryKey = new MsRegistryKey(new IntPtr(m_registryKey), m_section == GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE ? RegistryType.HKLM : RegistryType.HKCU);
                }
                return m_msRegistryKey;
            }
        }

        private GptTmplInf GptTmplInf
        {
            get
            {
                if (m_gptTmplInf == null)
                {
                    // The template is loaded once, on first use, and only when a template mapper
                    // runs.
                    m_gptTmplInf = GptTmplInf.Load(m_fileSysPath);
                }

                return m_gptTmplInf;
            }
        }

        /// <summary>
        /// Migrate setting
        /// </summary>
        /// <param name="registryKey">Zalmevik registry key</param>
        internal void MigrateSettings(ref ZalmevikRegistryKey registryKey)
        {
            Mappers mappers = new Mappers();
            IEnumerable<Mapper> allMappers = mappers.GetMappers(m_section);
            MigrateSettings(allMappers, ref registryKey);
        }

        /// <summary>
        /// Migrate setting
        /// </summary>
        /// <param name="categoryType">Category type</param>
        /// <param name="registryKey">Zalmevik registry key</param>
        internal void MigrateSettings(CategoryType categoryType, ref ZalmevikRegistryKey registryKey)
        {
            Mappers mappers = new Mappers();
            IEnumerable<Mapper> categoryMappers = mappers.GetMappers(m_section, categoryType);
            MigrateSettings(categoryMappers, ref registryKey);
        }

        /// <summary>
        /// Migrate setting
        /// </summary>
        /// <param name="mappers">Mappers</param>
        /// <param name="registryKey">Zalmevik registry key</param>
        internal void MigrateSettings(IEnumerable<Mapper> mappers, ref ZalmevikRegistryKey registryKey)
        {
            // Mappers run in list order and later ones may overwrite earlier values; a mapper of
            // any other type is silently skipped.
            foreach (Mapper mapper in mappers)
            {
                if (mapper is GptTmplMapper)
                {
                    ((GptTmplMapper)mapper).Migrate(GptTmplInf, ref registryKey);
                }
                else if (mapper is MsRegistryMapper)
                {
                    ((MsRegistryMapper)mapper).Migrate(MsRegistryKey, ref registryKey);
                }
                else if (mapper is IpsecMapper)
                {
                    ((IpsecMapper)mapper).Migrate(m_adsPath, ref registryKey);
                }
            }
        }
    }
}
