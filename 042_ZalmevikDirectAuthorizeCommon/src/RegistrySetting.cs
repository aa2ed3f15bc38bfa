using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Zalmevik.Garratia;
using Microsoft.Win32;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// This class contains static methods that does registry dump operations.
    /// This class will walk all the constant strings defined in the schema class. Name for constant field is in format ValueName[_RoleName]
    /// </summary>
    public class RegistrySetting
    {
        /// <summary>
        /// Format is {0}, the RegistryKey, {1}, the value name, {2}, the value.
        /// </summary>
        private const string EXPORT_FORMAT = "{0}:{1}:{2}";
        /// <summary>
        /// Appended to a value name so a policy value is listed as "Name(GP)" beside the plain
        /// "Name", keeping both on separate lines of the dump.
        /// </summary>
        private const string GP_INDICATOR = "(GP)";

        /// <summary>
        /// Export registry, The schemaClass should be a class defining key name and value names. This method will walk the constant strings field in that schema class and use the field value as value name.
        /// </summary>
        /// <param name="sb">A StringBuilder to store dumped values.</param>
        /// <param name="keyName">The registry key name, usually it's defined in the schma class</param>
        /// <param name="schemaClass">A schema class that contains information about fields that will be dumped.</param>
        /// <param name="master">The reference master hive used to read values. For JAMF, it's HKCU. For desktop, it's HKLM.</param>
        public static void Export(StringBuilder sb, string keyName, Type schemaClass, RegistryKey master)
        {
            // Takes public and non-public static fields, so private constants in the schema class
            // count as well. Each string field is a value name, and the companion fields "_GP",
            // "_EXPORT" and "_SEPARATOR" are found by name in this same array.
            var class2Export = schemaClass.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            foreach (var value2Export in class2Export)
            {
                // Only use the string constant fields in the class, and skip the fields that contains indicator field information.
                if (value2Export.FieldType == typeof(string))
                {
                    // 1. Find the GP enabled flag. If there is no such flag, skip this field. We don't care GP or non-GP.
                    var flagName = value2Export.Name + "_GP";
                    // A string field with no bool "<Name>_GP" companion is never exported, so
                    // every exported value must declare its GP flag, even when that flag is false.
                    var flagField = class2Export.FirstOrDefault(fieldInfo => flagName == fieldInfo.Name && fieldInfo.FieldType == typeof(bool));
                    if (flagField == null)
                    {
                        continue;
                    }
                    
                    // 2. Otherwise read the export property. If false, no need to export.
                    var exportIndicate = value2Export.Name + "_EXPORT";
                    // A missing "<Name>_EXPORT" field means the value is exported. Only a field
                    // that is present and false suppresses it.
                    var exportField = class2Export.FirstOrDefault(fieldInfo => exportIndicate == fieldInfo.Name && fieldInfo.FieldType == typeof(bool));
                    if (exportField != null)
                    {
                        if (!(bool)exportField.GetValue(null))
                        { 
                            continue; 
                        }
                    }
                    
                    // Use the separator value to see whether this is a multi-value options.
                    string separatorValue = null;
                    var separatorName = value2Export.Name + "_SEPARATOR";
                    // A non-empty "<Name>_SEPARATOR" marks the value as multi-string. An empty or
                    // null separator falls back to the single-value path.
                    FieldInfo separatorField = class2Export.FirstOrDefault(fieldInfo => separatorName == fieldInfo.Name && fieldInfo.FieldType == typeof(string));
                    if (separatorField != null)
                    {
                        separatorValue = (string)separatorField.GetValue(null);
                    }
                    // Dump values.        
                    if (string.IsNullOrEmpty(separatorValue))
                    {
                        // The field's value, not its name, is the registry value name. The GP flag
                        // decides whether a second "(GP)" line is written.
                        Export(sb, master, keyName, (string)value2Export.GetValue(null), (bool)flagField.GetValue(null));
                    }
                    else
                    { 
                        ExportMultiValue(sb, master, keyName, (string)value2Export.GetValue(null), (bool)flagField.GetValue(null), separatorValue);
                    }
                }
            }
        }

        /// <summary>
        /// Dump a single value (and the associated _GP value)
        /// </summary>
        /// <param name="sb">A StringBuilder to store dumped values.</param>
        /// <param name="master">The reference master hive used to read values. For JAMF, it's HKCU. For desktop, it's HKLM.</param>
        /// <param name="keyName">The registry key name, usually it's defined in the schma class</param>
        /// <param name="valueName">The registry value name.</param>
        /// <param name="policy">Whether the GP value is dumped as well.</param>
        public static void Export(StringBuilder sb, RegistryKey master, string keyName, string valueName, bool policy)
        {
            sb.AppendLine(ExportValues(master, keyName, valueName, policy));
        }

        /// <summary>
        /// Dump a single multi-value registry value (and the associated _GP value)
        /// </summary>
        /// <param name="sb">A StringBuilder to store dumped values.</param>
        /// <param name="master">The reference master hive used to read values. For JAMF, it's HKCU. For desktop, it's HKLM.</param>
        /// <param name="keyName">The registry key name, usually it's defined in the schma class</param>
        /// <param name="valueName">The registry value name.</param>
        /// <param name="policy">Whether the GP value is dumped as well.</param>
        /// <param name="separator">separator used to concatenate multi-value items.</param>
        public static void ExportMultiValue(StringBuilder sb, RegistryKey master, string keyName, string valueName, bool policy, string separator)
        {
            sb.AppendLine(ExportMultiValues(master, keyName, valueName, policy, separator));
        }

        private static string ExportValues(RegistryKey master, string keyName, string valueName, bool policy)
        {
            // 1. Export normal value.
            var sb = new StringBuilder();
            // The plain value always comes first and the policy value, when there is one, comes
            // second. Both lines end with a newline, and the caller's AppendLine adds one more, so
            // each setting block ends in a blank line.
            sb.AppendLine(ExportValue(master, keyName, valueName, false));

            // 2. If have GP setting, then do it a 2nd time
            if (policy)
            {
                sb.AppendLine(ExportValue(master, keyName, valueName, true));                
            }

            return sb.ToString();
        }

        private static string ExportMultiValues(RegistryKey master, string keyName, string valueName, bool policy, string separator)
        {
            // 1. Export normal value.
            var sb = new StringBuilder();
            // Same ordering as the single-value path: the plain line first, then the "(GP)" line.
            sb.AppendLine(ExportMultiValue(master, keyName, valueName, false, separator));

            // 2. If have GP setting, then do it a 2nd time
            if (policy)
            {
                sb.AppendLine(ExportMultiValue(master, keyName, valueName, true, separator));
            }

            return sb.ToString();
        }

        private static string ExportValue(RegistryKey master, string keyName, string valueName, bool policy)
        {
            string value = string.Empty;

            try
            {
                // A value that is absent or null exports as an empty value text, giving
                // "Key:Name:" rather than leaving the line out.
                var resultValue = RegistryReader.GetPolicyObject(master, keyName, valueName, policy);
                if (resultValue != null)
                { 
                    value = resultValue.ToString();
                }
            }
            catch (UnauthorizedAccessException e)
            {
                // Only access denial is caught. Its message takes the place of the value so the
                // dump still shows the line, and any other exception reaches the caller.
                value = e.Message;
            }

            return SafeFormat.Format(EXPORT_FORMAT, keyName, policy ? GetGPValueName(valueName) : valueName, value);
        }

        private static string ExportMultiValue(RegistryKey master, string keyName, string valueName, bool policy, string separator)
        {
            string value = string.Empty;


            try
            {
                // A value that is not a string array, such as a single string, yields an empty
                // value here instead of an error.
                var resultValue = RegistryReader.GetPolicyObject(master, keyName, valueName, policy) as string[];
                if (resultValue != null)
                {
                    // Example: the items {"a","b"} with separator ";" export as "Key:Name:a;b".
                    value = string.Join(separator, resultValue);
                }
            }
            catch (UnauthorizedAccessException e)
            {
                value = e.Message;
            }


            return SafeFormat.Format(EXPORT_FORMAT, keyName, policy ? GetGPValueName(valueName) : valueName, value);
        }

        private static string GetGPValueName(string valueName)
        {
            return SafeFormat.Format("{0}{1}", valueName, GP_INDICATOR);
        }

        public RegistrySetting () { }
    }
}
