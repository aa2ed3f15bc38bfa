// Stand-in for CPI.DirectoryServices (a distinguished-name parser library that no registry serves):
// DN, RDN and RDNComponent with the members the LDAP proxy reads, parsing RFC 4514 DN strings.
using System;
using System.Collections.Generic;
using System.Text;

namespace CPI.DirectoryServices
{
    /// <summary>
    /// One attribute=value pair of an RDN, with the value unescaped.
    /// </summary>
    public class RDNComponent
    {
        public RDNComponent(string componentType, string componentValue)
        {
            ComponentType = componentType;
            ComponentValue = componentValue;
        }

        public string ComponentType { get; private set; }

        public string ComponentValue { get; private set; }
    }

    /// <summary>
    /// A relative distinguished name: one or more components joined by '+'.
    /// </summary>
    public class RDN
    {
        private readonly List<RDNComponent> m_components = new List<RDNComponent>();

        public RDN(string rdn)
        {
            foreach (string part in DN.Split(rdn, '+'))
            {
                int eq = DN.IndexOfUnescaped(part, '=');
                if (eq <= 0)
                    throw new ArgumentException("Invalid RDN: " + rdn);
                m_components.Add(new RDNComponent(part.Substring(0, eq).Trim(), DN.Unescape(part.Substring(eq + 1).Trim())));
            }
        }

        public IList<RDNComponent> Components
        {
            get { return m_components; }
        }
    }

    /// <summary>
    /// A distinguished name: its RDNs from the leaf (first) to the root (last).
    /// </summary>
    public class DN
    {
        private readonly List<RDN> m_rdns = new List<RDN>();

        public DN(string dn)
        {
            if (dn == null)
                throw new ArgumentNullException("dn");
            foreach (string part in Split(dn, ','))
            {
                if (part.Trim().Length > 0)
                    m_rdns.Add(new RDN(part.Trim()));
            }
        }

        public IList<RDN> RDNs
        {
            get { return m_rdns; }
        }

        internal static int IndexOfUnescaped(string text, char separator)
        {
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\\') { i++; continue; }
                if (text[i] == '"') quoted = !quoted;
                else if (!quoted && text[i] == separator) return i;
            }
            return -1;
        }

        internal static IEnumerable<string> Split(string text, char separator)
        {
            int start = 0;
            while (true)
            {
                int index = IndexOfUnescaped(text.Substring(start), separator);
                if (index < 0)
                {
                    yield return text.Substring(start);
                    yield break;
                }
                yield return text.Substring(start, index);
                start += index + 1;
            }
        }

        internal static string Unescape(string value)
        {
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                value = value.Substring(1, value.Length - 2);
            var bytes = new List<byte>();
            var sb = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    int hex;
                    if (i + 2 < value.Length && int.TryParse(value.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out hex))
                    {
                        bytes.Add((byte)hex);
                        i += 2;
                        continue;
                    }
                    Flush(bytes, sb);
                    sb.Append(value[++i]);
                    continue;
                }
                Flush(bytes, sb);
                sb.Append(value[i]);
            }
            Flush(bytes, sb);
            return sb.ToString();
        }

        private static void Flush(List<byte> bytes, StringBuilder sb)
        {
            if (bytes.Count > 0)
            {
                sb.Append(Encoding.UTF8.GetString(bytes.ToArray()));
                bytes.Clear();
            }
        }
    }
}
