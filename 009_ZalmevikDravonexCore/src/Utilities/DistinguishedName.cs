/*
 * Parses an LDAP distinguished name into an ordered list of name/value pairs and rebuilds domain
 * and canonical names from it. The constructor walks the string once as a small state machine:
 * text is collected until '=' ends a key or ',' ends a value, and backslash escapes are decoded
 * into the stored values. ToCanonicalName and GetCanonicalDomainName both read the DC components
 * in list order and throw when there are none.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public class DistinguishedName
    {
        /// <summary>
        /// Components are kept in the order they appear in the string, so the leaf comes first and
        /// the DC components usually come last.
        /// </summary>
        public readonly List<Rdn> RdnList = new List<Rdn>();
        const string hexChars = "0123456789abcdefABCDEF";

        public DistinguishedName(string dn)
        {
            if (string.IsNullOrEmpty(dn))
                throw new System.ArgumentException("Distinguished name may not be null or empty", "dn");

            // Parse DN into RDNs
            var inQuote = false;
            // True while reading a key. It turns false at '=' and true again after each ',', so
            // each component must have exactly one '='.
            var inKey = true;
            var first = true;
            string parsingKey = null;

            // Builds a two-digit hex escape: the first digit is stored times 16 in val, then the
            // second is added and the result is appended as one character.
            var val = 0;
            var valPart = true;

            var current = new StringBuilder();

            // Runs one step past the end and feeds '\0', which takes the ',' branch and flushes
            // the last component.
            for (int i = 0; i < dn.Length + 1; i++)
            {
                var c = (i < dn.Length) ? dn[i] : '\0';
                if (inQuote)
                {
                    // After a backslash, a hex digit starts a two-digit escape: "\2C" gives
                    // 2*16+12 = 44, a comma. Any other character, such as in '\,' or '\\', is
                    // taken as it is.
                    if (hexChars.Contains(c))
                    {
                        var digit = int.Parse(c.ToString(), System.Globalization.NumberStyles.HexNumber);
                        if (valPart)
                        {
                            val = 16 * digit;
                            valPart = false;
                        }
                        else
                        {
                            val += digit;
                            current.Append((char)val);
                            valPart = true;
                            inQuote = false;
                        }
                    }
                    else
                    {
                        current.Append(c);
                        inQuote = false;
                    }
                }
                else
                    switch (c)
                    {
                        case '\\':
                            inQuote = true;
                            break;
                        case '=':
                            {
                                // A second '=' before the next ',' means the value holds an
                                // unescaped '=', and it is rejected.
                                if (!inKey)
                                    throw new System.Exception("Unexpected '=' in RDN value");

                                parsingKey = current.ToString();
                                current.Clear();
                                inKey = false;
                                break;
                            }
                        case ',':
                        case '\0':
                            {
                                // Reaching ',' or the end while still in a key, as in "DC=a,b",
                                // means the last component had no '='.
                                if (inKey)
                                    throw new System.Exception("RDN missing value");

                                // Spaces are not trimmed, so "CN=a, DC=b" yields the key " DC".
                                // Rdn also throws for an empty name or value, as in "CN=,DC=x".
                                RdnList.Add(new Rdn(parsingKey, current.ToString()));
                                current.Clear();
                                inKey = true;

                                break;
                            }
                        default:
                            current.Append(c);
                            break;
                    }
            }
        }

        /// <summary>
        /// Generate a canonical name from the distinguished name. The canonical name
        /// is the "normal" representation of the object name/paths such as DNS names.
        /// eg "ad.local/myparent/myobject". The domain part separated by dots is followed
        /// by a '/', followed by object components (parents/TOPs) also separated by forward
        /// slashes. General form is [domain]/[parent/]name
        /// </summary>
        /// <returns>Canonical name string</returns>
        public string ToCanonicalName()
        {
            var comps = new StringBuilder();
            var domain = new StringBuilder();

            foreach (var rdn in RdnList)
            {
                if (rdn.Name.Equals("DC", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (domain.Length > 0)
                        domain.Append('.');
                    domain.Append(rdn.Value);
                }
                else
                {
                    // Non-DC values are inserted at the front so the path reads from root to leaf:
                    // "CN=obj,OU=parent,DC=ad,DC=local" gives "ad.local/parent/obj".
                    if (comps.Length > 0)
                        comps.Insert(0, '/');
                    comps.Insert(0, rdn.Value);
                }
            }

            if (domain.Length == 0)
                throw new System.ArgumentException(
                    $"Missing domain in distinguished name '{this}'");

            if (comps.Length == 0)
                return domain.ToString();

            return $"{domain}/{comps}";
        }

        /// <summary>
        /// Return the dot-separated domain name portion in the DN, e.g.
        /// radiuslocal.example.com
        /// </summary>
        /// <returns>String containing domain name</returns>
        public string GetCanonicalDomainName()
        {
            var domain = new StringBuilder();

            foreach (var rdn in RdnList)
            {
                if (rdn.Name.Equals("DC", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (domain.Length > 0)
                        domain.Append('.');
                    domain.Append(rdn.Value);
                }
            }

            if (domain.Length == 0)
                throw new System.ArgumentException(
                    $"Missing domain in distinguished name '{this}'");

            return domain.ToString();
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            foreach (var rdn in RdnList)
            {
                if (sb.Length > 0)
                    sb.Append(',');
                // Values are written as stored after decoding, without escaping them again.
                sb.Append(rdn);
            }
            return sb.ToString();
        }
    }

    public class Rdn
    {
        public string Name { get; private set; }
        public string Value { get; private set; }

        public Rdn(string name, string value)
        {
            if (string.IsNullOrEmpty(name))
                throw new System.ArgumentException("RDN name may not be null or empty", "name");
            if (string.IsNullOrEmpty(value))
                throw new System.ArgumentException("RDN value may not be null or empty", "value");

            Name = name;
            Value = value;
        }

        public override string ToString()
        {
            return $"{Name ?? "<none>"}={Value ?? "<none>"}";
        }
    }
}
