using System.Collections.Generic;
using Zalmevik.DirectControl.Interface;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    /// <summary>
    /// Define all mappers 
    /// </summary>
    class Mappers
    {
        // Microsoft defined policy key name
        private const string MS_POLICY_KEY_NAME = @"Software\Policies\Microsoft";
        private const string MS_SYSTEM_KEY_NAME = @"Software\Policies\Microsoft\Windows\System";
        private const string MS_AUTO_ENROLLMENT_KEY_NAME = @"Software\Policies\Microsoft\Cryptography\AutoEnrollment";
        private const string MS_CERTIFICATES_KEY_NAME = @"Software\Policies\Microsoft\SystemCertificates\Root\Certificates";
        private const string MS_NTP_CLIENT_KEY_NAME = @"Software\Policies\Microsoft\W32Time\TimeProviders\NtpClient";
        private const string MS_TIME_CONFIG_KEY_NAME = @"Software\Policies\Microsoft\W32Time\Config";
        private const string MS_CURRENT_VERESION_SYSTEM_KEY_NAME = @"Software\Microsoft\Windows\CurrentVersion\Policies\System";
        
        // Zalmevik defined policy key name 
        internal const string ZALMEVIK_POLICY_KEY_NAME = @"SOFTWARE\Policies\Zalmevik";
        private const string ZALMEVIK_GROUP_POLICY_KEY_NAME = @"SOFTWARE\Policies\Zalmevik\GroupPolicy";
        private const string ZALMEVIK_AUTO_ENROLLMENT_KEY_NAME = @"SOFTWARE\Policies\Zalmevik\Cryptography\AutoEnrollment";
        private const string ZALMEVIK_CERTIFICATES_KEY_NAME = @"SOFTWARE\Policies\Zalmevik\SystemCertificates\Root\Certificates";
        private const string ZALMEVIK_NTP_CLIENT_KEY_NAME = @"SOFTWARE\Policies\Zalmevik\W32Time\TimeProviders\NtpClient";
        private const string ZALMEVIK_TIME_CONFIG_KEY_NAME = @"SOFTWARE\Policies\Zalmevik\W32Time\Config";
        private const string ZALMEVIK_SECURITY_KEY_NAME = @"SOFTWARE\Policies\Zalmevik\SecuritySettings";
        private const string ZALMEVIK_ACCOUNT_KEY_NAME = @"SOFTWARE\Policies\Zalmevik\SecuritySettings\Account";
        private const string ZALMEVIK_LOGON_KEY_NAME = @"SOFTWARE\Policies\Zalmevik\SecuritySettings\InteractiveLogon";
        private const string ZALMEVIK_LEGAL_NOTICE_KEY_NAME = @"SOFTWARE\Policies\Zalmevik\SecuritySettings\InteractiveLogon\LegalNoticeText";
        private const string ZALMEVIK_PRIVILEGE_RIGHTS_KEY_NAME = @"SOFTWARE\Policies\Zalmevik\SecuritySettings\PrivilegeRights";

        // Windows legal notice value name prefix, all the value name have the same prefix
        private const string LEGAL_NOTICE_VALUE_NAME_PREFIX = "line";

        // Windows group policy value names, not real name, 
        // Refer to the target value name in Source/GpApi/Src/Mapper/MsRegistryValueMapper.cs and GptTmplIntegerMapper.cs
        private const string PASSWORD_EXPIRY_WARNING_VALUE_NAME = @"PasswordExpiryWarning";
        private const string GROUP_POLICY_REFRESH_TIME_VALUE_NAME = @"GroupPolicyRefreshTime";
        private const string GROUP_POLICY_REFRESH_TIME_OFFSET_VALUE_NAME = @"GroupPolicyRefreshTimeOffset";
        private const string DISABLE_BK_GND_GROUP_POLICY_VALUE_NAME = @"DisableBkGndGroupPolicy";
        private const string USER_POLICY_MODE = @"UserPolicyMode";
        private const string NTP_MAX_POLL_INTERVAL_VALUE_NAME = @"MaxPollInterval";
        private const string NTP_CLIENT_ENABLED_VALUE_NAME = @"Enabled";
        private const string CERT_AUTO_ENROLL_VALUE_NAME = @"AEPolicy";

        /// <summary>
        /// Get all mappers
        /// </summary>
        private readonly Mapper[] m_machineMappers = new Mapper[]
        { 
            // Password
            // Refer to the target registry value in Source/GpApi/Src/Mapper/GptTmplIntegerMapper.cs            
            new GptTmplIntegerMapper(CategoryType.Password,
            @"System Access", @"MinimumPasswordAge", ZALMEVIK_ACCOUNT_KEY_NAME),
            new GptTmplIntegerMapper(CategoryType.Password, 
            @"System Access", @"MaximumPasswordAge", ZALMEVIK_ACCOUNT_KEY_NAME),
            new GptTmplIntegerMapper(CategoryType.Password,
            @"System Access", @"LockoutBadCount", ZALMEVIK_ACCOUNT_KEY_NAME),
            new GptTmplIntegerMapper(CategoryType.Password,
            @"System Access", @"LockoutDuration", ZALMEVIK_ACCOUNT_KEY_NAME),
            
            // Interactive logon
            // Refer to the target registry value in Source/GpApi/Src/Mapper/GptTmplIntegerMapper.cs or GptTmplRegistryValueMapper.cs
            new GptTmplRegistryValueMapper(CategoryType.InteractiveLogon, 
            @"Registry Values", @"MACHINE\Software\Microsoft\Windows NT\CurrentVersion\Winlogon\PasswordExpiryWarning", 
            ZALMEVIK_LOGON_KEY_NAME, PASSWORD_EXPIRY_WARNING_VALUE_NAME, false),
            new GptTmplRegistryValueMapper(CategoryType.InteractiveLogon, 
            @"Registry Values", @"MACHINE\Software\Microsoft\Windows\CurrentVersion\Policies\System\LegalNoticeText", 
            ZALMEVIK_LEGAL_NOTICE_KEY_NAME, LEGAL_NOTICE_VALUE_NAME_PREFIX, true),

            // Group policy
            // Refer to the target registry value in Source/GpApi/Src/Mapper/MsRegistryValueMapper.cs
            new MsRegistryValueMapper(CategoryType.GroupPolicy, 
            MS_SYSTEM_KEY_NAME, GROUP_POLICY_REFRESH_TIME_VALUE_NAME, ZALMEVIK_GROUP_POLICY_KEY_NAME),
            new MsRegistryValueMapper(CategoryType.GroupPolicy, 
            MS_SYSTEM_KEY_NAME, GROUP_POLICY_REFRESH_TIME_OFFSET_VALUE_NAME, ZALMEVIK_GROUP_POLICY_KEY_NAME),
            new MsRegistryValueMapper(CategoryType.GroupPolicy, 
            MS_CURRENT_VERESION_SYSTEM_KEY_NAME, DISABLE_BK_GND_GROUP_POLICY_VALUE_NAME, ZALMEVIK_GROUP_POLICY_KEY_NAME),
            new MsRegistryValueMapper(CategoryType.GroupPolicy, 
            MS_SYSTEM_KEY_NAME, USER_POLICY_MODE, ZALMEVIK_GROUP_POLICY_KEY_NAME),

            // Network cache
            // Refer to the target registry value in Source/GpApi/Src/Mapper/MsRegistryValueMapper.cs
            new MsRegistryValueMapper(CategoryType.NetworkAndCache, 
            MS_TIME_CONFIG_KEY_NAME, NTP_MAX_POLL_INTERVAL_VALUE_NAME, ZALMEVIK_TIME_CONFIG_KEY_NAME),
            new MsRegistryValueMapper(CategoryType.NetworkAndCache, 
            MS_NTP_CLIENT_KEY_NAME, NTP_CLIENT_ENABLED_VALUE_NAME, ZALMEVIK_NTP_CLIENT_KEY_NAME),
            
            // Certificates
            // Refer to the target registry value in Source/GpApi/Src/Mapper/CertAutoEnroll.cs and MsRegistryKeyMapper.cs
            new CertAutoEnrollMapper(CategoryType.Certificates, 
            MS_AUTO_ENROLLMENT_KEY_NAME, CERT_AUTO_ENROLL_VALUE_NAME, ZALMEVIK_AUTO_ENROLLMENT_KEY_NAME),
            new MsRegistryKeyMapper(CategoryType.Certificates,
            MS_CERTIFICATES_KEY_NAME, ZALMEVIK_CERTIFICATES_KEY_NAME, false),

            // Zalmevik
            // As all supported registry setting are designed as ZALMEVIK_POLICY_KEY_NAME\SubKey, 
            // so we just enumerate the policy key now and following similar approach for the same group settings in future. 
            // This is because the key structure of Zalmevik settings should not be same as the Microsoft policy key structure. 
            // That means we'd better to reorganize the key structure when add new group setting.
            // Refer to the target registry value in Source/GpApi/Src/Mapper/MsRegistryKeyMapper.cs
            new MsRegistryKeyMapper(CategoryType.None,
            ZALMEVIK_POLICY_KEY_NAME, true),

            // IPSEC
            new IpsecMapper(CategoryType.IpSec),

            // Privilege rights
            // Refer to the target registry value in Source/GpApi/Src/Mapper/GptTmplStringMapper.cs
            new GptTmplStringMapper(CategoryType.IpSec,
            @"Privilege Rights", @"SeNetworkLogonRight", ZALMEVIK_PRIVILEGE_RIGHTS_KEY_NAME),
            new GptTmplStringMapper(CategoryType.IpSec,
            @"Privilege Rights", @"SeDenyNetworkLogonRight", ZALMEVIK_PRIVILEGE_RIGHTS_KEY_NAME),
        };
        /// <summary>
        /// Get all mappers
        /// </summary>
        private readonly Mapper[] m_userMappers = new Mapper[]
        { 
            // Group policy
            // Refer to the target registry value in Source/GpApi/Src/Mapper/MsRegistryValueMapper.cs
            new MsRegistryValueMapper(CategoryType.GroupPolicy, 
            MS_SYSTEM_KEY_NAME, GROUP_POLICY_REFRESH_TIME_VALUE_NAME, ZALMEVIK_GROUP_POLICY_KEY_NAME),
            new MsRegistryValueMapper(CategoryType.GroupPolicy, 
            MS_SYSTEM_KEY_NAME, GROUP_POLICY_REFRESH_TIME_OFFSET_VALUE_NAME, ZALMEVIK_GROUP_POLICY_KEY_NAME),
            
            // Zalmevik
            // As all supported registry setting are designed as ZALMEVIK_POLICY_KEY_NAME\SubKey, 
            // so we just enumerate the policy key now and following similar approach for the same group settings in future. 
            // This is because the key structure of Zalmevik settings should not be same as the Microsoft policy key structure. 
            // That means we'd better to reorganize the key structure when add new group setting.
            // Refer to the target registry value in Source/GpApi/Src/Mapper/MsRegistryKeyMapper.cs
            new MsRegistryKeyMapper(CategoryType.None,
            ZALMEVIK_POLICY_KEY_NAME, true),
        };

        /// <summary>
        /// Get mappers filtered by section flags
        /// </summary>
        /// <param name="section">Section flags</param>
        /// <returns>List of mappers</returns>
        public IEnumerable<Mapper> GetMappers(GROUP_POLICY_OBJECT_SECTION_FLAGS section)
        {
            Trace.Verbose("Get mappers for section: {0}", section);

            // Any section other than machine, including combined flags, gets the user list.
            return section == GROUP_POLICY_OBJECT_SECTION_FLAGS.GPO_SECTION_MACHINE ? m_machineMappers : m_userMappers;
        }

        /// <summary>
        /// Get mappers filtered by section flags and category type
        /// </summary>
        /// <param name="section">Section flags</param>
        /// <param name="categoryType">Category type</param>
        /// <returns>List of mappers</returns>
        public IEnumerable<Mapper> GetMappers(GROUP_POLICY_OBJECT_SECTION_FLAGS section, CategoryType categoryType)
        {
            Trace.Verbose("Get mappers for section: {0}, category: {1}", section, categoryType);

            IEnumerable<Mapper> mappers = GetMappers(section);
            List<Mapper> filteredMappers = new List<Mapper>();
            foreach (Mapper mapper in mappers)
            {
                if (mapper.Category == categoryType)
                {
                    filteredMappers.Add(mapper);
                }
            }
            // The result can be empty; an unknown category simply migrates nothing.
            return filteredMappers.ToArray();
        }
    }
}
