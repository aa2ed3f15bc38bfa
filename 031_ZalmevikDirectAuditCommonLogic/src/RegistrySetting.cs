using System;
using System.Text;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Text dump of machine registry settings (the Export of AgentSettings and CollectorSettings),
    /// one "Key:Name:Value" line per value, the group policy value marked "Name(GP)".
    /// </summary>
    public static class RegistrySetting
    {
        private const string EXPORT_FORMAT = "{0}:{1}:{2}";
        private const string GP_INDICATOR = "(GP)";

        /// <summary>
        /// One line for the value; from the policy key when policy is set.
        /// </summary>
        public static string ExportValue(string keyName, string valueName, bool policy)
        {
            object value = null;
            try
            {
                value = policy
                    ? RegistryReader.GetPolicyMachineObject(keyName, valueName, null)
                    : RegistryReader.GetMachineObject(keyName, valueName, false, null);
            }
            catch (Exception e)
            {
                Log.Verbose("Failed to read {0}\\{1}: {2}", keyName, valueName, e.Message);
            }
            string[] multi = value as string[];
            string text = multi != null ? string.Join(";", multi) : Convert.ToString(value);
            return string.Format(EXPORT_FORMAT, keyName, policy ? valueName + GP_INDICATOR : valueName, text);
        }

        /// <summary>
        /// Appends the value's line, and its policy line when it has one.
        /// </summary>
        public static void Export(ref StringBuilder output, string keyName, string valueName, bool policy)
        {
            output.AppendLine(ExportValue(keyName, valueName, false));
            if (policy)
            {
                output.AppendLine(ExportValue(keyName, valueName, true));
            }
        }
    }
}
