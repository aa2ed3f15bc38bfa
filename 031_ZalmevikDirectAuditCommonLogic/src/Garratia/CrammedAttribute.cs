// Zalmevik.Garratia (070) helper that 031 and 003 call and 070 does not hold yet. 022's
// CrammedAttributes reads the same "key:value" entries, as string lookups on its own
// directory entries (Cloud proxy), so the two stay apart.
using System;
using System.Collections.Generic;

namespace Zalmevik.Garratia.DirectoryServices
{
    /// <summary>
    /// One "name:value" entry of a multi-valued directory attribute (keywords, url, description)
    /// that holds several settings at once; the name is everything before the first colon.
    /// </summary>
    public class CrammedAttribute
    {
        private const char Separator = ':';

        public CrammedAttribute(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }

        /// <summary>
        /// The entries that have the "name:value" form; others are skipped.
        /// </summary>
        public static IEnumerable<CrammedAttribute> DecodeAttributes(IEnumerable<string> values)
        {
            List<CrammedAttribute> attributes = new List<CrammedAttribute>();
            foreach (string text in values)
            {
                int pos = text == null ? -1 : text.IndexOf(Separator);
                if (pos > 0)
                {
                    attributes.Add(new CrammedAttribute(text.Substring(0, pos), text.Substring(pos + 1)));
                }
            }
            return attributes;
        }

        /// <summary>
        /// A free text (such as an installation name) made safe to stand as an entry's value.
        /// </summary>
        public static string Encode(string text)
        {
            return Uri.EscapeDataString(text);
        }

        public static string Decode(string text)
        {
            return Uri.UnescapeDataString(text);
        }

        public override string ToString()
        {
            return Name + Separator + Value;
        }
    }
}
