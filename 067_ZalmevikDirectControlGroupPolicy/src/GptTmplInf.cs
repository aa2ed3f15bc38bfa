/*
 * Reads the security-template INF file under a GPO file-system path into a two-level,
 * case-insensitive lookup of sections and their name/value settings. Load builds the path and
 * parses the file once, and GetSettingValue then answers lookups from memory. A missing file gives
 * an empty set of sections, so every lookup returns false instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalmevik.DirectControl.Util;

namespace Zalmevik.DirectControl.GroupPolicy.API
{
    internal class GptTmplInf
    {
        /// <summary>
        /// Names used in GetSettingValue lookups; matching ignores case.
        /// </summary>
        public const string SYSTEM_ACCESS_SECTION_NAME = "System Access";
        public const string REGISTRY_VALUES_SECTION_NAME = "Registry Values";
        public const string PRIVILEGE_RIGHTS_SECTION_NAME = "Privilege Rights";

        public const string MIN_PASSWORD_AGE = "MinimumPasswordAge";
        public const string MAX_PASSWORD_AGE = "MaximumPasswordAge";
        public const string LOCKOUT_BAD_COUNT = "LockoutBadCount";
        public const string LOCKOUT_DURATION = "LockoutDuration";

        /// <summary>
        /// Entries in the Registry Values section are keyed by a full registry path whose last
        /// segment is the value name.
        /// </summary>
        public const string PASSWORD_EXPIRY_WARNING =
            "MACHINE\\Software\\Microsoft\\Windows NT\\CurrentVersion\\Winlogon\\PasswordExpiryWarning";

        public const string LEGAL_NOTICE_TEXT =
            "MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\System\\LegalNoticeText";
        public const string NETWORK_LOGON = "SeNetworkLogonRight";
        public const string DENY_NETWORK_LOGON = "SeDenyNetworkLogonRight";

        /// <summary>
        /// Relative to the file-system path passed to Load.
        /// </summary>
        private const string GPT_TMPL_FILE = @"Microsoft\Windows NT\SecEdit\GptTmpl.inf";
        private Sections m_sections;

        /// <summary>
        /// Load the GptTmpl.inf file under the given file system path.
        /// </summary>
        /// <param name="fileSysPath"></param>
        /// <returns></returns>
        public static GptTmplInf Load(string fileSysPath)
        {
            string gptTmplFile = Path.Combine(fileSysPath, GPT_TMPL_FILE);
            GptTmplInf gptTmplInf = new GptTmplInf();
            gptTmplInf.ParseFile(gptTmplFile);
            return gptTmplInf;
        }

        private void ParseFile(String file)
        {
            // Reset before the existence check, so lookups still work when the file is absent.
            m_sections = new Sections();

            if (!File.Exists(file))
            {
                Trace.Information("File GptTmpl.inf does not exists.");
                return;
            }

            Trace.Information("Parse the GptTmpl.inf file: {0}", file);
            using (StreamReader streamReader = new StreamReader(file))
            {
                Settings settings = null;
                while (!streamReader.EndOfStream)
                {
                    string line = streamReader.ReadLine();
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    Trace.Verbose("{0}", line);

                    // A bracketed line starts a new section, and a repeated section name makes Add
                    // throw. Lines that come before the first section are ignored because settings
                    // is still null.
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        // Only the inside of the brackets is trimmed, so '[ System Access ]' maps
                        // to 'System Access'.
                        string sectionName = line.Substring(1, line.Length-2).Trim();
                        settings = new Settings();
                        m_sections.Add(sectionName, settings);
                        Trace.Verbose("Section: {0}", sectionName);
                    }
                    else if (settings != null)
                    {
                        // The line is split on the first '=' only, so values may contain '='. For
                        // example, 'MinimumPasswordAge = 1' gives the name 'MinimumPasswordAge'
                        // and the value ' 1', whose leading space the mappers trim. A line without
                        // '=' becomes a setting with an empty value, and a repeated name within
                        // one section makes Add throw.
                        string[] values = line.Split(new[] { '=' }, 2);
                        if (values.Length == 0)
                        {
                            continue;
                        }

                        string settingName = values[0].Trim();
                        string settingValue = values.Length > 1 ? values[1] : string.Empty;

                        settings.Add(settingName, settingValue);
                        Trace.Verbose("Setting name: {0}, value:{1}", settingName, settingValue);
                    }
                }
            }
        }

        /// <summary>
        /// Get setting value,
        /// </summary>
        /// <param name="sectionName"></param>
        /// <param name="settingName"></param>
        /// <param name="settingValue"></param>
        /// <returns></returns>
        public bool GetSettingValue(string sectionName, string settingName, out string settingValue)
        {
            bool result = false;
            settingValue = null;
            Settings settings;
            // Returns false with a null value when either the section or the setting is missing.
            if (m_sections.TryGetValue(sectionName, out settings) && settings.TryGetValue(settingName, out settingValue))
            {
                result = true;

                Trace.Verbose("Get section: {0} setting: {1} value: {2}", sectionName, settingName, settingValue);
            }

            return result;
        }

        #region definitions

        /// <summary>
        /// Case insensitive dictionary. Key:section name; value: Settings.
        /// </summary>
        private class Sections : Dictionary<string, Settings>
        {
            public Sections()
                : base(StringComparer.OrdinalIgnoreCase)
            {
            }
        }

        /// <summary>
        /// Case insensitive dictionary. Key:setting name; value: the setting value.
        /// </summary>
        private class Settings : Dictionary<string, string>
        {
            public Settings()
                : base(StringComparer.OrdinalIgnoreCase)
            {
            }
        }

        #endregion
    }
}
