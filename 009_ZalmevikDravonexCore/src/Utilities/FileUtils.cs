using System;
using System.Text;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public static class FileUtils
    {
        /// <summary>
        /// Sanitize a file path to be in the form /dir1/dir2/../dirN/
        /// - ensuring forward slashes used
        /// - no double slashes
        /// - leading and trailing slash are used
        /// </summary>
        /// <param name="path">Path to a tabular directory that may contain segments separated with forward or 
        /// double back slashes</param>
        /// <param name="trailing">The trailing slash is optional, indicate with this param whether it's wanted</param>
        /// <returns>The sanitized path</returns>
        public static string NormalizeDirPath(string path, bool trailing) => InternalNormalizePath(path, trailing);

        /// <summary>
        /// Internals: Sanitize path with specific forced trailing slashes.
        /// - ensuring forward slashes used
        /// - no double slashes
        /// - leading slash +/- trailing slash forced.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="forceTrailingSlash"></param>
        /// <returns></returns>
        static string InternalNormalizePath(string path, bool forceTrailingSlash)
        {
            // A null path is treated as the root "/".
            path = path ?? @"/";

            var sb = new StringBuilder();

            bool slashed = false;
            for (int i = 0; i < path.Length; i++)
            {
                var c = path[i];

                // Backslashes become forward slashes before collapsing, so "\\a\\\\b" becomes
                // "/a/b".
                if (c == '\\')
                    c = '/';
                if (c == '/')
                {
                    // A run of slashes of any mix collapses to one.
                    if (!slashed)
                        sb.Append(c);
                    slashed = true;
                }
                else
                {
                    sb.Append(c);
                    slashed = false;
                }
            }

            // Make sure it starts with a slash
            if (sb[0] != '/')
                throw new ArgumentException("path must start /");

            // Make sure it ends with a slash if required
            if (sb[sb.Length - 1] != '/' && forceTrailingSlash)
                sb.Append('/');

            return sb.ToString();
        }

        public static string NormalizeFilePath(string path) => InternalNormalizePath(path, false);
    }
}
