/*
 * Copies single security-template settings from a parsed GptTmplInf into a ZalmevikRegistryKey,
 * one mapper per setting. Each Migrate first creates the target subkey and deletes the existing
 * value and its deletion marker. It then writes a new value only when the setting is present, so a
 * missing setting leaves the target cleared. The integer mapper writes a non-negative DWORD, the
 * string mapper writes a trimmed string, and the registry-value mapper decodes the 'type,data'
 * form into a DWORD or a numbered series of strings.
 */
using System.Collections.Generic;
using Zalmevik.DirectControl.Util;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    internal abstract class GptTmplMapper : Mapper
    {
        protected readonly string m_sectionName;
        protected readonly string m_settingName;

        protected readonly string m_keyName;
        protected readonly string m_valueName;

        public abstract void Migrate(GptTmplInf gptTmplInf, ref ZalmevikRegistryKey registryKey);

        protected GptTmplMapper(CategoryType category, string sectionName, string settingName, string keyName, string valueName)
            : base(category)
        {
            m_sectionName = sectionName;
            m_settingName = settingName;

            m_keyName = keyName;
            m_valueName = valueName;
        }
    }

    internal class GptTmplIntegerMapper : GptTmplMapper
    {
        /// <summary>
        /// The target value name is the same as the setting name.
        /// </summary>
        public GptTmplIntegerMapper(CategoryType category, string sectionName, string settingName, string keyName)
            : base(category, sectionName, settingName, keyName, settingName)
        {

        }

        public override void Migrate(GptTmplInf gptTmplInf, ref ZalmevikRegistryKey registryKey)
        {
            Trace.Verbose("Migrate {0},{1} from gptTmpl.inf", m_sectionName, m_settingName);

            RegistryKey itemKey = registryKey.CreateSubKey(m_keyName);
            itemKey.DeleteValue(m_valueName);
            itemKey.DeleteValue(GetDelValName(m_valueName));

            string value;
            if (gptTmplInf.GetSettingValue(m_sectionName, m_settingName, out value))
            {
                int intValue;
                // Unparsable text yields 0, because TryParse sets its output to 0 on failure.
                // Negative values are clamped, so '-1' is stored as 0.
                int.TryParse(value.Trim(), out intValue);
                if (intValue < 0)
                {
                    intValue = 0;
                }
                itemKey.SetValue(m_valueName, intValue, RegistryValueKind.DWord);
            }
        }
    }

    internal class GptTmplRegistryValueMapper : GptTmplMapper
    {
        private const int REG_DWORD = 4;
        private const int REG_MULTI_SZ = 7;

        /// <summary>
        /// When true, the setting is stored as numbered values under the value name, such as Name1
        /// and Name2, instead of as one value.
        /// </summary>
        private readonly bool m_isMultipleValues;

        public GptTmplRegistryValueMapper(CategoryType category, string sectionName, string settingName, string keyName, string valueName, bool isMultipleValues)
            : base(category, sectionName, settingName, keyName, valueName)
        {
            m_isMultipleValues = isMultipleValues;
        }

        public override void Migrate(GptTmplInf gptTmplInf, ref ZalmevikRegistryKey registryKey)
        {
            Trace.Verbose("Migrate {0},{1} from gptTmpl.inf", m_sectionName, m_settingName);

            RegistryKey itemKey = registryKey.CreateSubKey(m_keyName);

            // Clear all
            if (m_isMultipleValues)
            {
                // Removes the delvals marker and every value whose name starts with the value
                // name, ignoring case. This clears the earlier numbered entries along with any
                // other value that shares the prefix.
                itemKey.DeleteValue(DELVALS_VALUE_NAME);
                foreach (string name in itemKey.GetValueNames())
                {
                    if (name.StartsWith(m_valueName, System.StringComparison.OrdinalIgnoreCase))
                    {
                        itemKey.DeleteValue(name);
                    }
                }
            }
            else
            {
                itemKey.DeleteValue(m_valueName);
                itemKey.DeleteValue(GetDelValName(m_valueName));
            }

            string value;
            if (gptTmplInf.GetSettingValue(m_sectionName, m_settingName, out value))
            {
                // The data has the form 'type,payload' and is split at the first comma, so '4,15'
                // gives type 4 and payload '15'. An unparsable type becomes 0 and writes nothing.
                string[] values = value.Split(new[] { ',' }, 2);
                if (values.Length == 0)
                {
                    return;
                }

                int type;
                int.TryParse(values[0].Trim(), out type);
                string data = values.Length > 1 ? values[1] : string.Empty;

                if (type == REG_DWORD)
                {
                    int intvalue;
                    // An unparsable or negative payload stores 0.
                    int.TryParse(data, out intvalue);
                    if (intvalue < 0)
                    {
                        intvalue = 0;
                    }
                    itemKey.SetValue(m_valueName, intvalue, RegistryValueKind.DWord);
                }
                else if (type == REG_MULTI_SZ)
                {
                    // The delvals marker is written first, then the numbered strings starting at
                    // 1, so the payload 'a,b' becomes Name1='a' and Name2='b'.
                    itemKey.SetValue(DELVALS_VALUE_NAME, DELVALS_VALUE_DATA, RegistryValueKind.String);
                    int i = 1;
                    foreach (string valueData in GetLines(data))
                    {
                        itemKey.SetValue(m_valueName + i, valueData, RegistryValueKind.String);
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Splits the data on commas, except where a comma sits between two double quotes, and
        /// keeps the quotes. For example, 'a,b' gives 'a' and 'b', '"a","b"' stays as the single
        /// line '"a","b"', and empty data gives one empty line.
        /// </summary>
        private static IEnumerable<string> GetLines(string data)
        {
            List<string> lines = new List<string>();
            string content = data;
            int index = content.IndexOf(',');
            while (index != -1)
            {
                int preIndex = index - 1;
                int nextIndex = index + 1;

                if (preIndex >= 0 &&
                    content[preIndex] == '\"' &&
                    nextIndex < content.Length &&
                    content[nextIndex] == '\"')
                {
                    // The search resumes after this comma without cutting, so the current piece
                    // keeps growing.
                    index = content.IndexOf(',', index + 1);
                }
                else
                {
                    string line = content.Substring(0, index);
                    lines.Add(line);

                    // Searching continues in the remainder, so later indices are relative to it.
                    content = content.Substring(index + 1);
                    index = content.IndexOf(',');
                }
            }
            lines.Add(content);
            return lines;
        }
    }

    internal class GptTmplStringMapper : GptTmplMapper
    {
        public GptTmplStringMapper(CategoryType category, string sectionName, string settingName, string keyName)
            : base(category, sectionName, settingName, keyName, settingName)
        {

        }

        public override void Migrate(GptTmplInf gptTmplInf, ref ZalmevikRegistryKey registryKey)
        {
            Trace.Verbose("Migrate {0},{1} from gptTmpl.inf", m_sectionName, m_settingName);

            RegistryKey itemKey = registryKey.CreateSubKey(m_keyName);
            itemKey.DeleteValue(m_valueName);
            itemKey.DeleteValue(GetDelValName(m_valueName));

            string value;
            if (gptTmplInf.GetSettingValue(m_sectionName, m_settingName, out value))
            {
                itemKey.SetValue(m_valueName, value.Trim(), RegistryValueKind.String);
            }
        }
    }
}
