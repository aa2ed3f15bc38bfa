using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;

namespace Zalmevik.Saas.Common
{
    /// <summary>
    /// Reads values out of an HTML page (title, page id, forms and their input fields). A value
    /// that is not on the page reads as an empty string.
    /// </summary>
    public static class BasicClientUtilities
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private static string Attribute(string tag, string name)
        {
            var m = Regex.Match(tag, @"\b" + Regex.Escape(name) + @"\s*=\s*(?:""(?<v>[^""]*)""|'(?<v>[^']*)'|(?<v>[^\s>]+))", Options);
            return m.Success ? HttpUtility.HtmlDecode(m.Groups["v"].Value) : null;
        }

        private static string FormTag(string formName, string html, out string content)
        {
            content = string.Empty;
            if (string.IsNullOrEmpty(html))
                return null;
            foreach (Match m in Regex.Matches(html, @"(?<tag><form\b[^>]*>)(?<content>.*?)</form\s*>", Options))
            {
                var tag = m.Groups["tag"].Value;
                if (string.IsNullOrEmpty(formName) || Attribute(tag, "name") == formName || Attribute(tag, "id") == formName)
                {
                    content = m.Groups["content"].Value;
                    return tag;
                }
            }
            return null;
        }

        public static string GetHtmlPageTitleValue(string html)
        {
            var m = Regex.Match(html ?? string.Empty, @"<title[^>]*>(?<v>.*?)</title\s*>", Options);
            return m.Success ? HttpUtility.HtmlDecode(m.Groups["v"].Value.Trim()) : string.Empty;
        }

        public static string GetHtmlPageId(string html)
        {
            var m = Regex.Match(html ?? string.Empty, @"<body\b[^>]*>", Options);
            return (m.Success ? Attribute(m.Value, "id") : null) ?? string.Empty;
        }

        public static string GetHtmlInputFieldValue(string fieldName, string html)
        {
            foreach (Match m in Regex.Matches(html ?? string.Empty, @"<input\b[^>]*>", Options))
            {
                if (Attribute(m.Value, "name") == fieldName || Attribute(m.Value, "id") == fieldName)
                    return Attribute(m.Value, "value") ?? string.Empty;
            }
            return string.Empty;
        }

        public static string GetHtmlFormActionValue(string formName, string html)
        {
            string content;
            var tag = FormTag(formName, html, out content);
            return (tag == null ? null : Attribute(tag, "action")) ?? string.Empty;
        }

        public static string GetHtmlFormMethodValue(string formName, string html)
        {
            string content;
            var tag = FormTag(formName, html, out content);
            return (tag == null ? null : Attribute(tag, "method")) ?? string.Empty;
        }

        public static Dictionary<string, string> GetHtmlFormInputValues(string formName, string html)
        {
            var values = new Dictionary<string, string>();
            string content;
            if (FormTag(formName, html, out content) == null)
                return values;
            foreach (Match m in Regex.Matches(content, @"<input\b[^>]*>", Options))
            {
                var name = Attribute(m.Value, "name");
                if (!string.IsNullOrEmpty(name))
                    values[name] = Attribute(m.Value, "value") ?? string.Empty;
            }
            return values;
        }
    }
}
