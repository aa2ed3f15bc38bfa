/*
 * Copies settings from the Group Policy registry view, exposed as an MsRegistryKey, into a
 * ZalmevikRegistryKey. The key mapper copies a whole subtree and can delete the target subtree
 * first. The value mapper copies one value together with its '**del.' marker, and the certificate
 * mapper copies one integer value and normalises it. Each value mapper clears its target before
 * copying, so a source without the value leaves the target empty.
 */
using System;
using Zalmevik.DirectControl.Util;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    internal abstract class MsRegistryMapper : Mapper
    {
        public abstract void Migrate(MsRegistryKey msRegistryKey, ref ZalmevikRegistryKey registryKey);

        protected MsRegistryMapper(CategoryType category)
            : base(category)
        {
        }
    }

    internal class MsRegistryKeyMapper : MsRegistryMapper
    {
        private readonly string m_keyName;
        private readonly string m_newKeyName;
        /// <summary>
        /// When false, the target subtree is deleted before copying, so target keys that are absent
        /// from the source are dropped. When true, the copy merges into whatever is already there.
        /// </summary>
        private readonly bool m_skipClear;

        public MsRegistryKeyMapper(CategoryType category, string keyName, bool skipClear)
            : this(category, keyName, keyName, skipClear)
        {

        }

        public MsRegistryKeyMapper(CategoryType category, string keyName, string newKeyName, bool skipClear)
            : base(category)
        {
            m_keyName = keyName;
            m_newKeyName = newKeyName;
            m_skipClear = skipClear;
        }

        public override void Migrate(MsRegistryKey msRegistryKey, ref ZalmevikRegistryKey registryKey)
        {
            Trace.Verbose("Migrate keyname: {0} from registry.pol, skipClear: {1}", m_keyName, m_skipClear);

            // Clear up participating subkey
            if (!m_skipClear)
            {
                // The target path is split at its last backslash, so 'A\\B\\C' deletes the subtree
                // 'C' under 'A\\B'. A name without a backslash is not cleared.
                int pos = m_newKeyName.LastIndexOf("\\");
                if (pos != -1)
                {
                    string parentKeyName = m_newKeyName.Substring(0, pos);
                    string subKeyName = m_newKeyName.Substring(pos + 1);

                    registryKey.CreateSubKey(parentKeyName).DeleteSubKeyTree(subKeyName);
                }
            }
            Migrate(msRegistryKey, m_keyName, ref registryKey, m_newKeyName);
        }

        /// <summary>
        /// Recursively copies every value with its kind, then every subkey under the same name. It
        /// returns without copying when the source subkey is missing or the created target is not a
        /// ZalmevikRegistryKey.
        /// </summary>
        private static void Migrate(RegistryKey msRegistryKey, string keyName, ref ZalmevikRegistryKey registryKey, string newKeyName)
        {
            RegistryKey subkey = msRegistryKey.OpenSubKey(keyName);
            if (subkey == null)
            {
                return;
            }

            Trace.Verbose("Migrate keyname: {0}", subkey.Name);

            // Stops if the created key is not a ZalmevikRegistryKey.
            ZalmevikRegistryKey newSubKey = registryKey.CreateSubKey(newKeyName) as ZalmevikRegistryKey;
            if (newSubKey == null)
            {
                return;
            }

            // Migrate values.
            foreach (string valueName in subkey.GetValueNames())
            {
                // Source values overwrite target values of the same name. Target values absent
                // from the source remain unless the tree was cleared first.
                newSubKey.SetValue(valueName, subkey.GetValue(valueName), subkey.GetValueKind(valueName));
            }

            // Migrate subkeys.
            foreach (string subKeyName in subkey.GetSubKeyNames())
            {
                // Each call passes the child source and the new target key, so below the renamed
                // top key the target path mirrors the source.
                Migrate(subkey, subKeyName, ref newSubKey, subKeyName);
            }
        }
    }

    internal class MsRegistryValueMapper : MsRegistryMapper
    {
        protected readonly string m_keyName;
        protected readonly string m_valueName;

        protected readonly string m_newKeyName;
        protected readonly string m_newValueName;

        /// <summary>
        /// The target value keeps the source value name; only the key is renamed.
        /// </summary>
        public MsRegistryValueMapper(CategoryType category, string keyName, string valueName, string newKeyName)
            : this(category, keyName, valueName, newKeyName, valueName)
        {

        }

        private MsRegistryValueMapper(CategoryType category, string keyName, string valueName, string newKeyName, string newValueName)
            : base(category)
        {
            m_keyName = keyName;
            m_valueName = valueName;
            m_newKeyName = newKeyName;
            m_newValueName = newValueName;
        }

        public override void Migrate(MsRegistryKey msRegistryKey, ref ZalmevikRegistryKey registryKey)
        {
            // Delete the existing setting if there's any.
            RegistryKey itemKey = registryKey.CreateSubKey(m_newKeyName);
            // Both the value and its deletion marker are removed before copying, so the target
            // reflects only what the source holds now.
            itemKey.DeleteValue(m_newValueName);
            itemKey.DeleteValue(GetDelValName(m_newValueName));

            RegistryKey subkey = msRegistryKey.OpenSubKey(m_keyName);
            if (subkey != null)
            {
                foreach (string valueName in subkey.GetValueNames())
                {
                    // Names are compared ignoring case. The value and its '**del.' marker are each
                    // copied under the new value name and its matching marker.
                    if (valueName.Equals(m_valueName, StringComparison.OrdinalIgnoreCase))
                    {
                        Trace.Verbose("Migrate keyname: {0}, valuename: {1}", m_keyName, valueName);
                        itemKey.SetValue(m_newValueName, subkey.GetValue(valueName), subkey.GetValueKind(valueName));
                    }
                    else if (valueName.Equals(GetDelValName(m_valueName), StringComparison.OrdinalIgnoreCase))
                    {
                        Trace.Verbose("Migrate keyname: {0}, valuename: {1}", m_keyName, valueName);
                        itemKey.SetValue(GetDelValName(m_newValueName), subkey.GetValue(valueName), subkey.GetValueKind(valueName));
                    }
                }
            }
        }
    }

    internal class CertAutoEnrollMapper : MsRegistryValueMapper
    {
        public CertAutoEnrollMapper(CategoryType category, string keyName, string valueName, string newKeyName)
            : base(category, keyName, valueName, newKeyName)
        {

        }

        public override void Migrate(MsRegistryKey msRegistryKey, ref ZalmevikRegistryKey registryKey)
        {
            RegistryKey itemKey = registryKey.CreateSubKey(m_newKeyName);
            // Only the value is cleared; this mapper neither removes nor copies a deletion marker.
            itemKey.DeleteValue(m_newValueName);

            RegistryKey subkey = msRegistryKey.OpenSubKey(m_keyName);
            if (subkey != null)
            {
                foreach (string valueName in subkey.GetValueNames())
                {
                    // For certificate auto enrollment.
                    if (valueName.Equals(m_valueName, StringComparison.OrdinalIgnoreCase))
                    {
                        Trace.Verbose("Migrate keyname: {0}, valuename: {1}", m_keyName, valueName);
                        object value = subkey.GetValue(valueName);
                        // Data that is not an integer is skipped, which leaves the value cleared.
                        if (value is int)
                        {
                            int intValue = (int)value;
                            // Any integer other than 32768 is stored as 0, so 32768 stays 32768
                            // while 5 becomes 0.
                            if (intValue != 32768)
                            {
                                intValue = 0;
                            }
                            itemKey.SetValue(m_newValueName, intValue, subkey.GetValueKind(valueName));
                        }
                    }
                }
            }
        }
    }
}
