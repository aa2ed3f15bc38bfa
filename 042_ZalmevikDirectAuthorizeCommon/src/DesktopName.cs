using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalmevik.DirectAuthorize.Common
{
    public static partial class Desktop
    {
        /// <summary>
        /// Longest desktop name offered
        /// </summary>
        public const int MaxDesktopNameLength = 64;

        /// <summary>
        /// A desktop name made from the role name that Windows accepts (no backslash, at most
        /// MaxDesktopNameLength characters) and that none of the existing desktops has (case
        /// ignored): "Role", then "Role (2)", "Role (3)" ...
        /// </summary>
        public static string GenerateValidDesktopName(List<string> existingNames, string roleName)
        {
            string name = (roleName ?? string.Empty).Replace('\\', '_').Trim();
            if (name.Length > MaxDesktopNameLength)
                name = name.Substring(0, MaxDesktopNameLength);
            var existing = new HashSet<string>(existingNames ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            string candidate = name;
            for (int i = 2; existing.Contains(candidate); i++)
            {
                string suffix = string.Format(" ({0})", i);
                candidate = (name.Length + suffix.Length > MaxDesktopNameLength ? name.Substring(0, MaxDesktopNameLength - suffix.Length) : name) + suffix;
            }
            return candidate;
        }
    }
}
