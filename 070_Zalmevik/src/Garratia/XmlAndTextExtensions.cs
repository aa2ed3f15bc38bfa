using System;
using System.Collections.Generic;
using System.Xml;

namespace Zalmevik.Garratia
{
    /// <summary>
    /// Reading typed values out of XML nodes by XPath, and trimming one pair of enclosing
    /// characters
    /// </summary>
    public static class XmlAndTextExtensions
    {
        /// <summary>
        /// The text of the first node the XPath selects; the default when it selects none
        /// </summary>
        public static string SelectString(this XmlNode node, string xpath, string defaultValue = null)
        {
            XmlNode selected = node.SelectSingleNode(xpath);
            return selected == null ? defaultValue : selected.InnerText;
        }

        /// <summary>
        /// The texts of all nodes the XPath selects
        /// </summary>
        public static IEnumerable<string> SelectStrings(this XmlNode node, string xpath)
        {
            List<string> values = new List<string>();
            foreach (XmlNode selected in node.SelectNodes(xpath))
                values.Add(selected.InnerText);
            return values;
        }

        /// <summary>
        /// The xs:boolean value ("true"/"1") of the selected node; false when none is selected
        /// </summary>
        public static bool SelectBool(this XmlNode node, string xpath)
        {
            string value = node.SelectString(xpath);
            return !string.IsNullOrEmpty(value) && XmlConvert.ToBoolean(value.Trim().ToLowerInvariant());
        }

        /// <summary>
        /// The xs:dateTime value of the selected node (as UTC); null when none is selected
        /// </summary>
        public static DateTime? SelectDateTime(this XmlNode node, string xpath)
        {
            string value = node.SelectString(xpath);
            if (string.IsNullOrEmpty(value))
                return null;
            return XmlConvert.ToDateTime(value.Trim(), XmlDateTimeSerializationMode.Utc);
        }

        /// <summary>
        /// Replaces every occurrence of oldValue, found with the given comparison
        /// </summary>
        public static string Replace(this string value, string oldValue, string newValue, StringComparison comparison)
        {
            if (string.IsNullOrEmpty(value) || string.IsNullOrEmpty(oldValue))
                return value;
            var result = new System.Text.StringBuilder();
            int start = 0;
            int index;
            while ((index = value.IndexOf(oldValue, start, comparison)) >= 0)
            {
                result.Append(value, start, index - start).Append(newValue);
                start = index + oldValue.Length;
            }
            return result.Append(value, start, value.Length - start).ToString();
        }

        /// <summary>
        /// Removes the character once from each end when the text both starts and ends with it
        /// ("\"a b\"" gives "a b"); otherwise the text is returned as it is
        /// </summary>
        public static string TrimOne(this string value, char c)
        {
            if (value != null && value.Length >= 2 && value[0] == c && value[value.Length - 1] == c)
                return value.Substring(1, value.Length - 2);
            return value;
        }
    }
}
