// Zalmevik.Garratia (070) helper that 031 and 003 call and 070 does not hold yet.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// The registry values that the applied group policy objects set under one key, read from
    /// each GPO's Machine\Registry.pol file. The GPOs come in the order they are applied, so a
    /// later GPO's value wins.
    /// </summary>
    public class PolicyList
    {
        private const uint REG_SZ = 1;
        private const uint REG_EXPAND_SZ = 2;
        private const uint REG_DWORD = 4;
        private const uint REG_MULTI_SZ = 7;

        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public PolicyList(List<GroupPolicy.PolicyObject> policies, string keyName)
        {
            foreach (GroupPolicy.PolicyObject policy in policies)
            {
                string file = Path.Combine(Path.Combine(policy.FileSysPath ?? string.Empty, "Machine"), "Registry.pol");
                if (!File.Exists(file))
                {
                    file = Path.Combine(policy.FileSysPath ?? string.Empty, "Registry.pol");
                }
                if (File.Exists(file))
                {
                    Read(File.ReadAllBytes(file), keyName);
                }
            }
        }

        public string GetString(string valueName, string defaultValue)
        {
            object value;
            if (!m_values.TryGetValue(valueName, out value) || value == null)
            {
                return defaultValue;
            }
            string[] multi = value as string[];
            return multi != null ? string.Join(";", multi) : Convert.ToString(value);
        }

        /// <summary>
        /// Registry.pol: "PReg", version 1, then entries [key;value;type;size;data] in UTF-16.
        /// A "**del.Name" entry removes the value set by an earlier GPO.
        /// </summary>
        private void Read(byte[] data, string keyName)
        {
            if (data.Length < 8 || Encoding.ASCII.GetString(data, 0, 4) != "PReg")
            {
                return;
            }
            int pos = 8;
            while (pos + 2 <= data.Length)
            {
                if (BitConverter.ToChar(data, pos) != '[')
                {
                    pos += 2;
                    continue;
                }
                pos += 2;
                string key = ReadString(data, ref pos);
                string name = ReadString(data, ref pos);
                uint type = BitConverter.ToUInt32(data, pos); pos += 4 + 2;
                int size = (int)BitConverter.ToUInt32(data, pos); pos += 4 + 2;
                if (pos + size > data.Length)
                {
                    return;
                }
                if (string.Equals(key, keyName, StringComparison.OrdinalIgnoreCase))
                {
                    if (name.StartsWith("**del.", StringComparison.OrdinalIgnoreCase))
                    {
                        m_values.Remove(name.Substring(6));
                    }
                    else if (!name.StartsWith("**", StringComparison.Ordinal))
                    {
                        m_values[name] = Value(type, data, pos, size);
                    }
                }
                pos += size + 2; // data and ']'
            }
        }

        private static string ReadString(byte[] data, ref int pos)
        {
            int start = pos;
            while (pos + 1 < data.Length && BitConverter.ToChar(data, pos) != '\0')
            {
                pos += 2;
            }
            string text = Encoding.Unicode.GetString(data, start, pos - start);
            pos += 2 + 2; // terminator and ';'
            return text;
        }

        private static object Value(uint type, byte[] data, int pos, int size)
        {
            switch (type)
            {
                case REG_DWORD:
                    return size >= 4 ? BitConverter.ToInt32(data, pos) : null;
                case REG_SZ:
                case REG_EXPAND_SZ:
                    return Encoding.Unicode.GetString(data, pos, size).TrimEnd('\0');
                case REG_MULTI_SZ:
                    return Encoding.Unicode.GetString(data, pos, size).TrimEnd('\0').Split('\0');
                default:
                    return null;
            }
        }
    }
}
