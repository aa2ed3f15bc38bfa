/*
 * Packs audit arguments into one comma-separated string, escaping values so they can be split
 * apart again. Strings and other values go through ProcessString, and DateTime values use the
 * fixed pattern "yyyy-MM-ddTHH:mm:ss". A string array becomes a single entry whose items are
 * joined with semicolons.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAudit.AuditTrail
{
    public static class AuditTrailUtil
    {
        public static string ConvertToString(params object[] args)
        {
            string param = string.Empty;
            if (args == null)
            {
                return param;
            }

            List<string> parameters = new List<string>();
            foreach (object obj in args)
            {
                object temp = obj;
                if (temp is DateTime)
                {
                    parameters.Add(((DateTime)temp).ToString("yyyy-MM-ddTHH:mm:ss"));
                }
                else if (temp is String)
                {
                    parameters.Add(ProcessString(temp as String));
                }
                else if (obj is string[])
                {
                    List<string> strings = new List<string>();
                    foreach (string str in obj as string[])
                    {
                        strings.Add(ProcessString(str));
                    }
                    parameters.Add(String.Join(";", strings.ToArray()));
                }
                else
                {
                    // A null argument joins as an empty entry.
                    parameters.Add(ProcessString(temp == null ? null : temp.ToString()));
                }
            }
            // For example, the arguments new[] {"a,b", "c"} and "x;y" give "a\,b;c,x\;y".
            param = parameters.Count > 0 ? String.Join(",", parameters.ToArray()) : "";

            return param;
        }

        /// <summary>
        /// Null and empty strings are returned unchanged. Backslashes are escaped before commas and
        /// semicolons so that the backslashes those later steps add are not doubled.
        /// </summary>
        private static String ProcessString(String str)
        {
            if (String.IsNullOrEmpty(str))
            {
                return str;
            }

            // Escape backslash
            str = str.Replace("\\", "\\\\");

            // Escape comma
            str = str.Replace(",", "\\,");

            // Escape semicolon
            return str.Replace(";", "\\;");
        }
    }
}
