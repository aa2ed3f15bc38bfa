using Zalmevik.Garratia;
using Zalmevik.Garratia.Core;
using Zalmevik.DirectAuthorize.Agent.Common;
using Zalmevik.DirectAuthorize.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Zalmevik.DirectAuthorize.Agent.Service
{
    /// <summary>
    /// The helper class for APPLICATION right type.
    /// </summary>
    internal static class ApplicationHelper
    {
        #region Nested Types

        private class WellKnownSid
        {
            /// <summary>
            /// Pairs an account name with its SID. This lets an owner SID be shown without an
            /// account lookup.
            /// </summary>
            public string Name { get; private set; }

            public SecurityIdentifier Sid { get; private set; }

            public static WellKnownSid TrustedInstaller
            {
                get
                {
                    return new WellKnownSid()
                    {
                        Name = Service.Properties.Resources.TrustedInstaller,
                        Sid = new SecurityIdentifier("S-1-5-80-956008885-3418522649-1831038044-1853292631-2271478464")
                    };
                }
            }
        }

        /// <summary>
        /// The definition of an application which can be used to get properties of the target files.
        /// </summary>
        private class ApplicationInfo
        {
            public string FileName { get; private set; }

            public string FilePath { get; private set; }

            public Func<string, string, string> GetArgumentsFunc { get; private set; }

            public PropertiesFunc GetPropertiesFunc { get; private set; }

            public Func<FileType, string, string, string> TranslateArgumentsFunc { get; private set; }

            public delegate void PropertiesFunc(FileType type, string application, string arguments, IEnumerable<string> requestedCriterion, ref Dictionary<string, object> properites, out string path);

            /// <summary>
            /// Get available pathes of the application.
            /// </summary>
            /// <returns>The available pathes of the application.</returns>
            public List<string> GetExePaths()
            {
                // One configured path string can expand to several directories. Each gives one
                // candidate exe path.
                List<string> ret = new List<string>();
                List<string> expandPathes = PathUtilities.ExpandPath(FilePath);
                foreach (string expandPath in expandPathes)
                {
                    ret.Add(Path.Combine(expandPath, FileName));
                }

                return ret;
            }

            /// <summary>
            /// The application info of cmd.exe
            /// </summary>
            public static ApplicationInfo CmdExe
            {
                get
                {
                    ApplicationInfo ai = new ApplicationInfo();
                    ai.FileName = "cmd.exe";
                    ai.FilePath = SYSTEMPATH;
                    ai.GetArgumentsFunc = GetArgumentsForCmdExe;
                    ai.GetPropertiesFunc = GetPropertiesForCmdExe;
                    ai.TranslateArgumentsFunc = TranslateCmdExeArgument;
                    return ai;
                }
            }

            /// <summary>
            /// The application info of control.exe
            /// </summary>
            public static ApplicationInfo ControlExe
            {
                get
                {
                    ApplicationInfo ai = new ApplicationInfo();
                    ai.FileName = "control.exe";
                    ai.FilePath = SYSTEMPATH;
                    ai.GetArgumentsFunc = GetArgumentsForControlExe;
                    ai.GetPropertiesFunc = GetPropertiesForControlExe;
                    ai.TranslateArgumentsFunc = TranslateControlExeArgument;
                    return ai;
                }
            }

            /// <summary>
            /// The application info of cscript.exe
            /// </summary>
            public static ApplicationInfo CscriptExe
            {
                get
                {
                    ApplicationInfo ai = new ApplicationInfo();
                    ai.FileName = "cscript.exe";
                    ai.FilePath = SYSTEMPATH;
                    ai.GetArgumentsFunc = GetArgumentsForScriptExe;
                    ai.GetPropertiesFunc = GetPropertiesForScriptExe;
                    ai.TranslateArgumentsFunc = TranslateScriptExeArgument;
                    return ai;
                }
            }

            /// <summary>
            /// The application info of mmc.exe
            /// </summary>
            public static ApplicationInfo MmcExe
            {
                get
                {
                    ApplicationInfo ai = new ApplicationInfo();
                    ai.FileName = "mmc.exe";
                    ai.FilePath = SYSTEMPATH;
                    ai.GetArgumentsFunc = GetArgumentsForMmcExe;
                    ai.GetPropertiesFunc = GetPropertiesForMmcExe;
                    ai.TranslateArgumentsFunc = TranslateMmcExeArgument;
                    return ai;
                }
            }

            /// <summary>
            /// The application info of msiexec.exe (package file).
            /// </summary>
            public static ApplicationInfo MsiexecPackage
            {
                get
                {
                    ApplicationInfo ai = new ApplicationInfo();
                    ai.FileName = "msiexec.exe";
                    ai.FilePath = SYSTEMPATH;
                    ai.GetArgumentsFunc = GetArgumentsForMsiexecPackage;
                    ai.GetPropertiesFunc = GetPropertiesForMsiexecPackage;
                    ai.TranslateArgumentsFunc = TranslateMsiexecPackageArgument;
                    return ai;
                }
            }

            /// <summary>
            /// The application info of msiexec.exe (patch file).
            /// </summary>
            public static ApplicationInfo MsiexecPatch
            {
                get
                {
                    ApplicationInfo ai = new ApplicationInfo();
                    ai.FileName = "msiexec.exe";
                    ai.FilePath = SYSTEMPATH;
                    ai.GetArgumentsFunc = GetArgumentsForMsiexecPatch;
                    ai.GetPropertiesFunc = GetPropertiesForMsiexecPatch;
                    ai.TranslateArgumentsFunc = TranslateMsiexecPatchArgument;
                    return ai;
                }
            }

            /// <summary>
            /// The application info of powershell.exe
            /// </summary>
            public static ApplicationInfo PowershellExe
            {
                get
                {
                    ApplicationInfo ai = new ApplicationInfo();
                    ai.FileName = "powershell.exe";
                    // Both the 64-bit and 32-bit PowerShell folders are listed, separated by `;`.
                    ai.FilePath = "%systemroot%\\system32\\WindowsPowerShell\\v1.0;%systemroot%\\syswow64\\WindowsPowerShell\\v1.0";
                    ai.GetArgumentsFunc = GetArgumentsForPowershellExe;
                    ai.GetPropertiesFunc = GetPropertiesForPowershellExe;
                    ai.TranslateArgumentsFunc = TranslatePowershellExeArgument;
                    return ai;
                }
            }

            /// <summary>
            /// The application info of shell32.dll
            /// </summary>
            public static ApplicationInfo RunShell32Dll
            {
                get
                {
                    ApplicationInfo ai = new ApplicationInfo();
                    ai.FileName = "rundll32.exe";
                    ai.FilePath = SYSTEMPATH;
                    ai.GetArgumentsFunc = GetArgumentsForRunShell32Dll;
                    ai.GetPropertiesFunc = GetPropertiesForRunShell32Dll;
                    ai.TranslateArgumentsFunc = TranslateRunShell32DllArgument;
                    return ai;
                }
            }

            /// <summary>
            /// The application info of wscript.exe
            /// </summary>
            public static ApplicationInfo WscriptExe
            {
                get
                {
                    ApplicationInfo ai = new ApplicationInfo();
                    ai.FileName = "wscript.exe";
                    ai.FilePath = SYSTEMPATH;
                    ai.GetArgumentsFunc = GetArgumentsForScriptExe;
                    ai.GetPropertiesFunc = GetPropertiesForScriptExe;
                    ai.TranslateArgumentsFunc = TranslateScriptExeArgument;
                    return ai;
                }
            }

            /// <summary>
            /// Get the properites of "cmd.exe /c" format arguments. If the function is called to get properites by file path, then the properites is NULL.
            /// If the function is called to update properites, then the properites is not NULL.
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <param name="requestedCriterion">The requested criterion.</param>
            /// <param name="path">The file path parsed from arguments.</param>
            /// <param name="properites">The properties infomration of the file.</param>
            private static void GetPropertiesForCmdExe(FileType fileType, string application, string arguments, IEnumerable<string> requestedCriterion, ref Dictionary<string, object> properites, out string path)
            {
                // Set default values
                string fileTypeStr = ApplicationHelper.GetFileTypeString(fileType);
                path = null;
                // This method works in two modes. With properites null, it creates properties for
                // the script named after `/c`. With properites already set, it refreshes that set.
                // path is only set when a set exists.
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (string.Equals(firstArg, "/c", StringComparison.OrdinalIgnoreCase))
                    {
                        // One pair of quotes is removed from the whole remainder before splitting
                        // at a space. A quoted path that contains spaces is therefore split inside
                        // the path.
                        string source2nd = otherArgs.TrimOne(CHARACTER_DOUBLE_QUOTE);
                        ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, source2nd, out firstArg, out otherArgs);
                        firstArg = PathUtilities.Expand(firstArg);
                        // The script's extension must match the file type being resolved. This
                        // stops `/c x.cmd` from being accepted under the Bat entry.
                        if (!string.IsNullOrEmpty(firstArg) && ApplicationHelper.GetFileTypeFromFilePath(firstArg) == fileType)
                        {
                            if (properites == null)
                            {
                                if (ApplicationHelper.TryGetFilePathProperties(firstArg, out properites))
                                {
                                    properites[MACRO_FILE_TYPE] = fileTypeStr;
                                    properites[MACRO_ARGUMENT] = otherArgs ?? string.Empty;
                                }
                            }

                            if (properites != null)
                            {
                                path = firstArg;
                                ApplicationHelper.UpdateFileInfoProperties(firstArg, requestedCriterion, properites);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Get the properites of "control.exe hidcpl.cpl" format arguments. If the function is called to get properites by file path, then the properites is NULL.
            /// If the function is called to update properites, then the properites is not NULL.
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <param name="requestedCriterion">The requested criterion.</param>
            /// <param name="path">The file path parsed from arguments.</param>
            /// <param name="properites">The properties infomration of the file.</param>
            private static void GetPropertiesForControlExe(FileType fileType, string application, string arguments, IEnumerable<string> requestedCriterion, ref Dictionary<string, object> properites, out string path)
            {
                // Set default values
                string fileTypeStr = ApplicationHelper.GetFileTypeString(fileType);
                path = null;
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    // The first comma-separated part is the .cpl path. Anything after the comma
                    // becomes the Argument.
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_COMMA, arguments, out firstArg, out otherArgs);
                    if (!string.IsNullOrEmpty(firstArg))
                    {
                        string tempPath = firstArg.Trim();
                        tempPath = tempPath.TrimOne(CHARACTER_DOUBLE_QUOTE);
                        tempPath = PathUtilities.Expand(tempPath);
                        if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                        {
                            if (properites == null)
                            {
                                if (ApplicationHelper.TryGetFilePathProperties(tempPath, out properites))
                                {
                                    properites[MACRO_FILE_TYPE] = fileTypeStr;
                                    properites[MACRO_ARGUMENT] = otherArgs ?? string.Empty;
                                }
                            }

                            if (properites != null)
                            {
                                path = tempPath;
                                ApplicationHelper.UpdateFileInfoProperties(tempPath, requestedCriterion, properites);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Get the properites of "mmc.exe [/new][/s][/4][/64][/author] compmgmt.msc" format arguments. If the function is called to get properites by file path, then the properites is NULL.
            /// If the function is called to update properites, then the properites is not NULL.
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <param name="requestedCriterion">The requested criterion.</param>
            /// <param name="path">The file path parsed from arguments.</param>
            /// <param name="properites">The properties infomration of the file.</param>
            private static void GetPropertiesForMmcExe(FileType fileType, string application, string arguments, IEnumerable<string> requestedCriterion, ref Dictionary<string, object> properites, out string path)
            {
                // Set default values
                string fileTypeStr = ApplicationHelper.GetFileTypeString(fileType);
                path = null;
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    // mmc.exe arguments are parsed with quote and escape rules, and otherArgs
                    // keeps its leading space. Leading switches such as `/s` are not skipped, so
                    // the .msc must come first.
                    ApplicationHelper.ExtractMmcFirstArgument(arguments, out firstArg, out otherArgs);
                    if (!string.IsNullOrEmpty(firstArg))
                    {
                        string tempPath = PathUtilities.Expand(firstArg);
                        if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                        {
                            if (properites == null)
                            {
                                if (ApplicationHelper.TryGetFilePathProperties(tempPath, out properites))
                                {
                                    properites[MACRO_FILE_TYPE] = fileTypeStr;
                                    properites[MACRO_ARGUMENT] = otherArgs ?? string.Empty;
                                }
                            }

                            if (properites != null)
                            {
                                path = tempPath;
                                ApplicationHelper.UpdateFileInfoProperties(tempPath, requestedCriterion, properites);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Get the properites of "msiexec.exe /i XXXX.msi" format arguments. If the function is called to get properites by file path, then the properites is NULL.
            /// If the function is called to update properites, then the properites is not NULL.
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <param name="requestedCriterion">The requested criterion.</param>
            /// <param name="path">The file path parsed from arguments.</param>
            /// <param name="properites">The properties infomration of the file.</param>
            private static void GetPropertiesForMsiexecPackage(FileType fileType, string application, string arguments, IEnumerable<string> requestedCriterion, ref Dictionary<string, object> properites, out string path)
            {
                // Set default values
                string fileTypeStr = ApplicationHelper.GetFileTypeString(fileType);
                path = null;
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    // Only the `/i` form is recognised. Other msiexec switches leave path null.
                    if (string.Equals(firstArg, "/i", StringComparison.OrdinalIgnoreCase))
                    {
                        string source2nd = otherArgs;
                        ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, source2nd, out firstArg, out otherArgs);
                        if (!string.IsNullOrEmpty(firstArg))
                        {
                            string tempPath = firstArg.TrimOne(CHARACTER_DOUBLE_QUOTE);
                            tempPath = PathUtilities.Expand(tempPath);
                            if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                            {
                                if (properites == null)
                                {
                                    if (ApplicationHelper.TryGetFilePathProperties(tempPath, out properites))
                                    {
                                        properites[MACRO_FILE_TYPE] = fileTypeStr;
                                        properites[MACRO_ARGUMENT] = otherArgs ?? string.Empty;
                                    }
                                }

                                if (properites != null)
                                {
                                    path = tempPath;
                                    ApplicationHelper.UpdateFileInfoProperties(tempPath, requestedCriterion, properites);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Get the properites of "msiexec.exe /p KB999999.msp" format arguments. If the function is called to get properites by file path, then the properites is NULL.
            /// If the function is called to update properites, then the properites is not NULL.
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <param name="requestedCriterion">The requested criterion.</param>
            /// <param name="path">The file path parsed from arguments.</param>
            /// <param name="properites">The properties infomration of the file.</param>
            private static void GetPropertiesForMsiexecPatch(FileType fileType, string application, string arguments, IEnumerable<string> requestedCriterion, ref Dictionary<string, object> properites, out string path)
            {
                // Set default values
                string fileTypeStr = ApplicationHelper.GetFileTypeString(fileType);
                path = null;
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (string.Equals(firstArg, "/p", StringComparison.OrdinalIgnoreCase))
                    {
                        string source2nd = otherArgs;
                        ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, source2nd, out firstArg, out otherArgs);
                        if (!string.IsNullOrEmpty(firstArg))
                        {
                            string tempPath = firstArg.TrimOne(CHARACTER_DOUBLE_QUOTE);
                            tempPath = PathUtilities.Expand(tempPath);
                            if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                            {
                                if (properites == null)
                                {
                                    if (ApplicationHelper.TryGetFilePathProperties(tempPath, out properites))
                                    {
                                        properites[MACRO_FILE_TYPE] = fileTypeStr;
                                        properites[MACRO_ARGUMENT] = otherArgs ?? string.Empty;
                                    }
                                }

                                if (properites != null)
                                {
                                    path = tempPath;
                                    ApplicationHelper.UpdateFileInfoProperties(tempPath, requestedCriterion, properites);
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Get the properites of "powershell.exe -file test.ps1" format arguments. If the function is called to get properites by file path, then the properites is NULL.
            /// If the function is called to update properites, then the properites is not NULL.
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <param name="requestedCriterion">The requested criterion.</param>
            /// <param name="path">The file path parsed from arguments.</param>
            /// <param name="properites">The properties infomration of the file.</param>
            private static void GetPropertiesForPowershellExe(FileType fileType, string application, string arguments, IEnumerable<string> requestedCriterion, ref Dictionary<string, object> properites, out string path)
            {
                // Set default values
                string fileTypeStr = ApplicationHelper.GetFileTypeString(fileType);
                path = null;
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (!string.IsNullOrEmpty(firstArg))
                    {
                        string tempArg = firstArg.TrimOne(CHARACTER_DOUBLE_QUOTE);
                        // Only `-file` as the first argument is recognised; other forms leave path
                        // null.
                        if (string.Equals(tempArg, "-file", StringComparison.OrdinalIgnoreCase))
                        {
                            string source2nd = otherArgs;
                            ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, source2nd, out firstArg, out otherArgs);
                            if (!string.IsNullOrEmpty(firstArg))
                            {
                                string tempPath = firstArg.TrimOne(CHARACTER_DOUBLE_QUOTE);
                                tempPath = PathUtilities.Expand(tempPath);
                                if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                                {
                                    if (properites == null)
                                    {
                                        if (ApplicationHelper.TryGetFilePathProperties(tempPath, out properites))
                                        {
                                            properites[MACRO_FILE_TYPE] = fileTypeStr;
                                            properites[MACRO_ARGUMENT] = otherArgs ?? string.Empty;
                                        }
                                    }

                                    if (properites != null)
                                    {
                                        path = tempPath;
                                        ApplicationHelper.UpdateFileInfoProperties(tempPath, requestedCriterion, properites);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Get the properites of "rundll32.exe shell32.dll,Control_RunDLL hidcpl.cpl" format arguments. If the function is called to get properites by file path, then the properites is NULL.
            /// If the function is called to update properites, then the properites is not NULL.
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <param name="requestedCriterion">The requested criterion.</param>
            /// <param name="path">The file path parsed from arguments.</param>
            /// <param name="properites">The properties infomration of the file.</param>
            private static void GetPropertiesForRunShell32Dll(FileType fileType, string application, string arguments, IEnumerable<string> requestedCriterion, ref Dictionary<string, object> properites, out string path)
            {
                // Set default values
                string fileTypeStr = ApplicationHelper.GetFileTypeString(fileType);
                path = null;
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (!string.IsNullOrEmpty(firstArg))
                    {
                        // The first space-separated token must be exactly
                        // `shell32.dll,Control_RunDLL`, ignoring case. The .cpl path is then read
                        // up to the next comma.
                        if (string.Equals(firstArg, "shell32.dll,Control_RunDLL", StringComparison.OrdinalIgnoreCase))
                        {
                            string source2nd = otherArgs;
                            ApplicationHelper.ExtractFirstArgument(CHARACTER_COMMA, source2nd, out firstArg, out otherArgs);
                            if (!string.IsNullOrEmpty(firstArg))
                            {
                                string tempPath = firstArg.Trim();
                                tempPath = tempPath.TrimOne(CHARACTER_DOUBLE_QUOTE);
                                tempPath = PathUtilities.Expand(tempPath);
                                if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                                {
                                    if (properites == null)
                                    {
                                        if (ApplicationHelper.TryGetFilePathProperties(tempPath, out properites))
                                        {
                                            properites[MACRO_FILE_TYPE] = fileTypeStr;
                                            properites[MACRO_ARGUMENT] = otherArgs ?? string.Empty;
                                        }
                                    }

                                    if (properites != null)
                                    {
                                        path = tempPath;
                                        ApplicationHelper.UpdateFileInfoProperties(tempPath, requestedCriterion, properites);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Get the properites of "cscript.exe test.vbs" or "wscript.exe test.wsf" format arguments. If the function is called to get properites by file path, then the properites is NULL.
            /// If the function is called to update properites, then the properites is not NULL.
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <param name="requestedCriterion">The requested criterion.</param>
            /// <param name="path">The file path parsed from arguments.</param>
            /// <param name="properites">The properties infomration of the file.</param>
            private static void GetPropertiesForScriptExe(FileType fileType, string application, string arguments, IEnumerable<string> requestedCriterion, ref Dictionary<string, object> properites, out string path)
            {
                // Set default values
                string fileTypeStr = ApplicationHelper.GetFileTypeString(fileType);
                path = null;
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (!string.IsNullOrEmpty(firstArg))
                    {
                        // The first space-separated token is the script. Host switches placed
                        // before it make the extension check fail.
                        string tempPath = firstArg.TrimOne(CHARACTER_DOUBLE_QUOTE);
                        tempPath = PathUtilities.Expand(tempPath);
                        if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                        {
                            if (properites == null)
                            {
                                if (ApplicationHelper.TryGetFilePathProperties(tempPath, out properites))
                                {
                                    properites[MACRO_FILE_TYPE] = fileTypeStr;
                                    properites[MACRO_ARGUMENT] = otherArgs ?? string.Empty;
                                }
                            }

                            if (properites != null)
                            {
                                path = tempPath;
                                ApplicationHelper.UpdateFileInfoProperties(tempPath, requestedCriterion, properites);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Get arguments for cmd.exe.
            /// </summary>
            /// <param name="target">The target file.</param>
            /// <param name="arguments">The arguments of the target file.</param>
            /// <returns>The arguments.</returns>
            private static string GetArgumentsForCmdExe(string target, string arguments)
            {
                // For example, target `C:\t.bat` with arguments `x` gives `/c "C:\t.bat" x`. With
                // no arguments the trailing part is left off.
                return string.IsNullOrEmpty(arguments) ? string.Format("/c \"{0}\"", target) : string.Format("/c \"{0}\" {1}", target, arguments);
            }

            /// <summary>
            /// Get the arguments for control.exe
            /// </summary>
            /// <param name="target">The target file.</param>
            /// <param name="arguments">The arguments of the target file.</param>
            /// <returns>The arguments.</returns>
            private static string GetArgumentsForControlExe(string target, string arguments)
            {
                // control.exe separates the target from its arguments with a comma, not a space.
                // For example: `"C:\a.cpl",1`.
                return string.IsNullOrEmpty(arguments) ? string.Format("\"{0}\"", target) : string.Format("\"{0}\",{1}", target, arguments);
            }

            /// <summary>
            /// Get the arguments for mmc.exe.
            /// </summary>
            /// <param name="target">The target file.</param>
            /// <param name="arguments">The arguments of the target file.</param>
            /// <returns>The arguments.</returns>
            private static string GetArgumentsForMmcExe(string target, string arguments)
            {
                return string.IsNullOrEmpty(arguments) ? string.Format("\"{0}\"", target) : string.Format("\"{0}\" {1}", target, arguments);
            }

            /// <summary>
            /// Get the arguments for msiexec.exe (package file).
            /// </summary>
            /// <param name="target">The target file.</param>
            /// <param name="arguments">The arguments of the target file.</param>
            /// <returns>The arguments.</returns>
            private static string GetArgumentsForMsiexecPackage(string target, string arguments)
            {
                return string.IsNullOrEmpty(arguments) ? string.Format("/i \"{0}\"", target) : string.Format("/i \"{0}\" {1}", target, arguments);
            }

            /// <summary>
            /// Get the arguments for msiexec.exe (patch file).
            /// </summary>
            /// <param name="target">The target file.</param>
            /// <param name="arguments">The arguments of the target file.</param>
            /// <returns>The arguments.</returns>
            private static string GetArgumentsForMsiexecPatch(string target, string arguments)
            {
                return string.IsNullOrEmpty(arguments) ? string.Format("/p \"{0}\"", target) : string.Format("/p \"{0}\" {1}", target, arguments);
            }

            /// <summary>
            /// Get the arguments for powershell.exe
            /// </summary>
            /// <param name="target">The target file.</param>
            /// <param name="arguments">The arguments of the target file.</param>
            /// <returns>The arguments.</returns>
            private static string GetArgumentsForPowershellExe(string target, string arguments)
            {
                // `-file` is written quoted. The parsers remove one pair of quotes before
                // comparing, so both forms match.
                return string.IsNullOrEmpty(arguments) ? string.Format("\"-file\" \"{0}\"", target) : string.Format("\"-file\" \"{0}\" {1}", target, arguments);
            }

            /// <summary>
            /// Get the arguments for rundll32.exe with shell32.dll.
            /// </summary>
            /// <param name="target">The target file.</param>
            /// <param name="arguments">The arguments of the target file.</param>
            /// <returns>The arguments.</returns>
            private static string GetArgumentsForRunShell32Dll(string target, string arguments)
            {
                // This gives, for example, `shell32.dll,Control_RunDLL "C:\a.cpl",1`. That is the
                // shape GetPropertiesForRunShell32Dll parses.
                return string.IsNullOrEmpty(arguments) ? string.Format("shell32.dll,Control_RunDLL \"{0}\"", target) : string.Format("shell32.dll,Control_RunDLL \"{0}\",{1}", target, arguments);
            }

            /// <summary>
            /// Get the arguments for cscript.exe and wscript.exe.
            /// </summary>
            /// <param name="target">The target file.</param>
            /// <param name="arguments">The arguments of the target file.</param>
            /// <returns>The arguments.</returns>
            private static string GetArgumentsForScriptExe(string target, string arguments)
            {
                return string.IsNullOrEmpty(arguments) ? string.Format("\"{0}\"", target) : string.Format("\"{0}\" {1}", target, arguments);
            }

            /// <summary>
            /// Translate arguments for cmd.exe
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <returns>The arguments.</returns>
            private static string TranslateCmdExeArgument(FileType fileType, string application, string arguments) 
            {
                // Rebuilds the arguments through GetArgumentsForCmdExe so the script path is
                // expanded and quoted the same way each time. Input that does not fit the `/c
                // <script>` form is returned unchanged.
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (string.Equals(firstArg, "/c", StringComparison.OrdinalIgnoreCase))
                    {
                        string source2nd = otherArgs.TrimOne(CHARACTER_DOUBLE_QUOTE);
                        ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, source2nd, out firstArg, out otherArgs);
                        firstArg = PathUtilities.Expand(firstArg);
                        if (!string.IsNullOrEmpty(firstArg) && ApplicationHelper.GetFileTypeFromFilePath(firstArg) == fileType)
                        {
                            return GetArgumentsForCmdExe(firstArg, otherArgs);
                        }
                    }
                }

                return arguments;
            }

            /// <summary>
            /// Translate arguments for control.exe
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <returns>The arguments.</returns>
            private static string TranslateControlExeArgument(FileType fileType, string application, string arguments)
            {
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_COMMA, arguments, out firstArg, out otherArgs);
                    if (!string.IsNullOrEmpty(firstArg))
                    {
                        string tempPath = firstArg.Trim();
                        tempPath = tempPath.TrimOne(CHARACTER_DOUBLE_QUOTE);
                        tempPath = PathUtilities.Expand(tempPath);
                        if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                        {
                            return GetArgumentsForControlExe(tempPath, otherArgs);
                        }
                    }
                }

                return arguments;
            }

            /// <summary>
            /// Translate arguments for mmc.exe
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <returns>The arguments.</returns>
            private static string TranslateMmcExeArgument(FileType fileType, string application, string arguments)
            {
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractMmcFirstArgument(arguments, out firstArg, out otherArgs);
                    if (!string.IsNullOrEmpty(firstArg))
                    {
                        string tempPath = PathUtilities.Expand(firstArg);
                        if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                        {
                            return GetArgumentsForMmcExe(tempPath, otherArgs);
                        }
                    }
                }

                return arguments;
            }

            /// <summary>
            /// Translate arguments for msiexec.exe (package file)
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <returns>The arguments.</returns>
            private static string TranslateMsiexecPackageArgument(FileType fileType, string application, string arguments)
            {
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (string.Equals(firstArg, "/i", StringComparison.OrdinalIgnoreCase))
                    {
                        string source2nd = otherArgs;
                        ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, source2nd, out firstArg, out otherArgs);
                        if (!string.IsNullOrEmpty(firstArg))
                        {
                            string tempPath = firstArg.TrimOne(CHARACTER_DOUBLE_QUOTE);
                            tempPath = PathUtilities.Expand(tempPath);
                            if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                            {
                                return GetArgumentsForMsiexecPackage(tempPath, otherArgs);
                            }
                        }
                    }
                }

                return arguments;
            }

            /// <summary>
            /// Translate arguments for msiexec.exe (patch file)
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <returns>The arguments.</returns>
            private static string TranslateMsiexecPatchArgument(FileType fileType, string application, string arguments)
            {
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (string.Equals(firstArg, "/p", StringComparison.OrdinalIgnoreCase))
                    {
                        string source2nd = otherArgs;
                        ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, source2nd, out firstArg, out otherArgs);
                        if (!string.IsNullOrEmpty(firstArg))
                        {
                            string tempPath = firstArg.TrimOne(CHARACTER_DOUBLE_QUOTE);
                            tempPath = PathUtilities.Expand(tempPath);
                            if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                            {
                                return GetArgumentsForMsiexecPatch(tempPath, otherArgs);
                            }
                        }
                    }
                }

                return arguments;
            }

            /// <summary>
            /// Translate arguments for powershell.exe
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <returns>The arguments.</returns>
            private static string TranslatePowershellExeArgument(FileType fileType, string application, string arguments)
            {
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (!string.IsNullOrEmpty(firstArg))
                    {
                        string tempArg = firstArg.TrimOne(CHARACTER_DOUBLE_QUOTE);
                        if (string.Equals(tempArg, "-file", StringComparison.OrdinalIgnoreCase))
                        {
                            string source2nd = otherArgs;
                            ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, source2nd, out firstArg, out otherArgs);
                            if (!string.IsNullOrEmpty(firstArg))
                            {
                                string tempPath = firstArg.TrimOne(CHARACTER_DOUBLE_QUOTE);
                                tempPath = PathUtilities.Expand(tempPath);
                                if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                                {
                                    return GetArgumentsForPowershellExe(tempPath, otherArgs);
                                }
                            }
                        }
                    }
                }

                return arguments;
            }

            /// <summary>
            /// Translate arguments for rundll32.exe with shell32.dll
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <returns>The arguments.</returns>
            private static string TranslateRunShell32DllArgument(FileType fileType, string application, string arguments)
            {
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (!string.IsNullOrEmpty(firstArg))
                    {
                        if (string.Equals(firstArg, "shell32.dll,Control_RunDLL", StringComparison.OrdinalIgnoreCase))
                        {
                            string source2nd = otherArgs;
                            ApplicationHelper.ExtractFirstArgument(CHARACTER_COMMA, source2nd, out firstArg, out otherArgs);
                            if (!string.IsNullOrEmpty(firstArg))
                            {
                                string tempPath = firstArg.Trim();
                                tempPath = tempPath.TrimOne(CHARACTER_DOUBLE_QUOTE);
                                tempPath = PathUtilities.Expand(tempPath);
                                if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                                {
                                    return GetArgumentsForRunShell32Dll(tempPath, otherArgs);
                                }
                            }
                        }
                    }
                }

                return arguments;
            }

            /// <summary>
            /// Translate arguments for cscript.exe and wscript.exe
            /// </summary>
            /// <param name="fileType">The file type.</param>
            /// <param name="application">The application path.</param>
            /// <param name="arguments">The argumenets of the application.</param>
            /// <returns>The arguments.</returns>
            private static string TranslateScriptExeArgument(FileType fileType, string application, string arguments)
            {
                if (g_whiteListApplications.ContainsKey(application) && g_whiteListApplications[application].ContainsKey(fileType))
                {
                    string firstArg, otherArgs;
                    ApplicationHelper.ExtractFirstArgument(CHARACTER_SPACE, arguments, out firstArg, out otherArgs);
                    if (!string.IsNullOrEmpty(firstArg))
                    {
                        string tempPath = firstArg.TrimOne(CHARACTER_DOUBLE_QUOTE);
                        tempPath = PathUtilities.Expand(tempPath);
                        if (ApplicationHelper.GetFileTypeFromFilePath(tempPath) == fileType)
                        {
                            return GetArgumentsForScriptExe(tempPath, otherArgs);
                        }
                    }
                }

                return arguments;
            }
        }

        /// <summary>
        /// Passes ExpressionParser log output to Log. The exception details go on a second line.
        /// </summary>
        private class Logger : ILogger
        {
            public void Verbose(string message, params object[] args)
            {
                Log.Verbose(message, args);
            }

            public void Verbose(string message, Exception ex)
            {
                Log.Verbose(message);
                Log.Verbose("Details: {0}", ex);
            }
        }

        /// <summary>
        /// Create a thread, run an action in the STA and then wait for the STA thread to finish.
        /// STA thead could not been aborted, so here we always wait for the task to complete.
        /// <para>Don't use Abort or Interrupt to stop STA thread, the STA thread is in a Single Thread Apartment private pump, so Thread.Interrupt doesn't work.</para>
        /// <para>See following link for detail info:</para>
        /// <para>http://msdn.microsoft.com/en-us/library/ms973894.aspx Message Pumping (last section)</para>
        /// <para>http://www.dotnet247.com/247reference/msgs/41/206101.aspx</para>
        /// </summary>
        /// <typeparam name="T">The data transmit between thread setup and STA theread.</typeparam>
        private class STATaskThread<T> : IDisposable
        {
            private readonly Action<T> m_taskThreadStart;
            private EventWaitHandle m_waitHandle;
            bool m_disposed = false;

            // don't as a static member.  EventWaitHandle is specific to the thread it was constructed in.  Even if the EventWaitHandle instance is static
            // this class can be used to start 2 different STA threads (that basically takes the thread that originally created the instance hostage).  so 
            // if we put m_waitHandle in a static member, you cannot use this class to create 2 different STA threads with an EventWaitHandle instance...for more info
            // you can check EvenHandle.Set( ) documented remarks

            public STATaskThread (Action<T> start)
            {
                // The handle is AutoReset: the single Set from the worker releases exactly one
                // WaitOne.
                m_taskThreadStart = start;
                m_waitHandle = new EventWaitHandle(false, EventResetMode.AutoReset);
            }

            public void StartAndWait(T data)
            {
                ThrowIfDisposed();
                
                // use MTA here will cause deadlocking in Powershell Runspace.BeginInvoke.
                Thread thread = new Thread(InternalThreadStart);
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start(data);

                // wait unitl the task completes
                // here we can't call thread.Abort because Cross-thread Abort IS NOT SUPPORTED
                if (!m_waitHandle.WaitOne(WAIT_TIMEOUT))
                {
                    Log.Verbose("STA task wait timeout, continue calling thread.");
                }
            }

            private void InternalThreadStart(object data)
            {
                // The worker only runs the action, and signals, when data is a T. Otherwise the
                // caller waits out the full timeout.
                if (data is T)
                {
                    T tdata = (T)data;
                    if (m_taskThreadStart != null)
                    {
                        m_taskThreadStart(tdata);
                    }

                    // Set is reached only if the action returns normally. The action used in
                    // GetPublisher catches its own exceptions.
                    try
                    {
                        m_waitHandle.Set();
                    }
                    catch (ObjectDisposedException)
                    {
                        // The caller stopped waiting and already closed the handle.
                    }
                }
            }

            private static readonly TimeSpan WAIT_TIMEOUT = TimeSpan.FromMinutes(2);

            #region IDisposable Support
            ~STATaskThread()
            {
                // Do not re-create Dispose clean-up code here.
                Dispose(false);
            }

            // This code added to correctly implement the disposable pattern.
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only the managed wait handle is closed, and only on an explicit Dispose. A second
            /// call does nothing.
            /// </summary>
            void Dispose(bool disposing)
            {
                if (!m_disposed)
                {
                    if (disposing)
                    {
                        if (m_waitHandle != null)
                        {
                            m_waitHandle.Close();
                        }
                    }

                    m_disposed = true;
                }
            }

            private void ThrowIfDisposed()
            {
                if (m_disposed)
                    throw new ObjectDisposedException("STATaskThread");
            }

            #endregion

        }

        /// <summary>
        /// The structure to hold certificate's path and subject.
        /// </summary>
        private class CertificateData
        {
            private string m_subject;
            private readonly object m_subjectLock = new object();

            public CertificateData(string filePath)
            {
                this.FilePath = filePath;
            }

            /// <summary>
            /// The file path of the target file.
            /// </summary>
            public string FilePath { get; private set; }

            /// <summary>
            /// The subject of the certificate.
            /// </summary>
            public string Subject
            {
                get
                {
                    // The lock guards against reading while the STA worker writes after a timeout.
                    lock (m_subjectLock)
                    {
                        return m_subject;
                    }
                }

                set
                {
                    lock (m_subjectLock)
                    {
                        m_subject = value;
                    }
                }
            }
        }

        /// <summary>
        /// The class to get file information for different filter attribute.
        /// </summary>
        private class ApplicationFileInfo
        {
            /// <summary>
            /// 500 * 1024 * 1024 = 524,288,000 bytes. Larger files get no hash, so a FileHash rule
            /// cannot match them.
            /// </summary>
            private const int MAX_FILE_HASH_LENGTH = 500 * 1024 * 1024; // 500 MB

            public ApplicationFileInfo(string path)
            {
                this.Path = path;
            }

            /// <summary>
            /// The path of the file.
            /// </summary>
            public string Path { get; private set; }

            /// <summary>
            /// Get the hash information of the file.
            /// </summary>
            public string GetHash()
            {
                // Returns null when the file is missing, over the limit, or cannot be read. A read
                // failure is logged as a warning and not thrown.
                FileInfo fi = new FileInfo(Path);
                if (fi.Exists)
                {
                    if (fi.Length <= MAX_FILE_HASH_LENGTH)
                    {
                        Log.Verbose("Get file hash: {0}", Path);
                        try
                        {
                            // http://msdn.microsoft.com/en-us/library/system.security.cryptography.sha256.aspx
                            using (FileStream fs = new FileStream(Path, FileMode.Open, FileAccess.Read))
                            {
                                return ExtendedFileInfo.GetHash(ExtendedFileInfo.HashAlgorithmType.SHA256, fs);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("Failed to get hash from file '{0}': {1}", Path, ex.Message);
                        }
                    }
                    else
                    {
                        Log.Verbose("File has size exceeds 500MB, not reading hash from file '{0}'", Path);
                    }
                }

                return null;
            }

            /// <summary>
            /// Get the company name of the file.
            /// </summary>
            public string GetCompanyName()
            {
                FileInfo fi = new FileInfo(Path);
                if (fi.Exists)
                {
                    Log.Verbose("Get company name: {0}", Path);
                    ExtendedFileInfo versionInfo = ExtendedFileInfo.GetVersionInfo(Path);
                    if (versionInfo != null)
                    {
                        return versionInfo.CompanyName;
                    }
                    else
                    {
                        Log.Verbose("No company name found in file '{0}'.", Path);
                    }
                }
                
                return null;
            }

            /// <summary>
            /// Get the file description of the file.
            /// </summary>
            public string GetFileDescription()
            {
                FileInfo fi = new FileInfo(Path);
                if (fi.Exists)
                {
                    Log.Verbose("Get file description: {0}", Path);
                    ExtendedFileInfo versionInfo = ExtendedFileInfo.GetVersionInfo(Path);
                    if (versionInfo != null)
                    {
                        return versionInfo.FileDescription;
                    }
                    else
                    {
                        Log.Verbose("No file description found in file '{0}'.", Path);
                    }
                }
                
                return null;
            }

            /// <summary>
            /// Get the file version of the file.
            /// </summary>
            public string GetFileVersion()
            {
                FileInfo fi = new FileInfo(Path);
                if (fi.Exists)
                {
                    Log.Verbose("Get file version: {0}", Path);
                    string versionStr = GetFileVersionPart(ExtendedFileInfo.GetVersionInfo(Path));
                    if (versionStr != null)
                    {
                        return versionStr;
                    }
                    else
                    {
                        Log.Verbose("No file version found in file '{0}'.", Path);
                    }
                }

                return null;
            }

            /// <summary>
            /// Get the product name of the file.
            /// </summary>
            public string GetProductName()
            {
                FileInfo fi = new FileInfo(Path);
                if (fi.Exists)
                {
                    Log.Verbose("Get product name: {0}", Path);
                    ExtendedFileInfo versionInfo = ExtendedFileInfo.GetVersionInfo(Path);
                    if (versionInfo != null)
                    {
                        return versionInfo.ProductName;
                    }
                    else
                    {
                        Log.Verbose("No product name found in file '{0}'.", Path);
                    }
                }

                return null;
            }

            /// <summary>
            /// Get the product version of the file.
            /// </summary>
            public string GetProductVersion()
            {
                FileInfo fi = new FileInfo(Path);
                if (fi.Exists)
                {
                    Log.Verbose("Get product version: {0}", Path);
                    string versionStr = GetProductVersionPart(ExtendedFileInfo.GetVersionInfo(Path));
                    if (versionStr != null)
                    {
                        return versionStr;
                    }
                    else
                    {
                        Log.Verbose("No product version found in file '{0}'.", Path);
                    }
                }

                return null;
            }

            /// <summary>
            /// Get the file owner of the file.
            /// </summary>
            public string GetFileOwner()
            {
                // Local owners are returned as prefix plus bare name. For example, owner
                // `PC\alice` gives `u:alice`, and a local group gives `g:` plus its name. Other
                // owners are returned as a SID string. GetFileOwner(string, ...) reads these same
                // prefixes back when rules are parsed.
                FileInfo fi = new FileInfo(Path);
                if (fi.Exists)
                {
                    Log.Verbose("Get file owner: {0}", Path);
                    try
                    {
                        IdentityReference ir = ExtendedFileInfo.GetFileOwner(Path);
                        if (ir != null)
                        {
                            SecurityIdentifier sid = ir.Translate(typeof(SecurityIdentifier)) as SecurityIdentifier;
                            if (sid != null)
                            {
                                if (Zalmevik.Garratia.Account.IsSidLocalAccount(sid))
                                {
                                    NTAccount ntAccount = ir.Translate(typeof(NTAccount)) as NTAccount;
                                    if (ntAccount != null && !string.IsNullOrEmpty(ntAccount.Value))
                                    {
                                        int nIndex = ntAccount.Value.IndexOf('\\');
                                        // Only the part after the first backslash is kept. A name
                                        // without a backslash is used whole.
                                        string name = ((nIndex >= 0) && (nIndex < ntAccount.Value.Length)) ? ntAccount.Value.Substring(nIndex + 1) : ntAccount.Value;
                                        string prefix = Zalmevik.Garratia.Account.IsLocalGroup(name) ? PREFIX_LOCAL_GROUP : PREFIX_LOCAL_USER;
                                        return Zalmevik.Garratia.SafeFormat.Format(LOCAL_OWNER_FORMAT, prefix, name);
                                    }
                                }
                                else
                                {
                                    return sid.ToString();
                                }
                            }
                        }
                        else
                        {
                            Log.Verbose("No file owner found in file '{0}'.", Path);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure, including a failed translation, gives null instead of an
                        // exception.
                        Log.Warning("Failed to get owner from file '{0}': {1}", Path, ex.Message);
                    }
                }

                return null;
            }

            /// <summary>
            /// Get the publisher of the file.
            /// </summary>
            public string GetPublisher()
            {
                FileInfo fi = new FileInfo(Path);
                if (fi.Exists)
                {
                    Log.Verbose("Get publisher: {0}", Path);
                    CertificateData certificateData = new CertificateData(Path);
                    // The signature is read on an STA thread. The worker writes the result into
                    // certificateData, and the caller reads it after the wait.
                    using (STATaskThread<CertificateData> task = new STATaskThread<CertificateData>(
                        (data) =>
                        {
                            try
                            {
                                X509Certificate2 cert = ExtendedFileInfo.GetFileSignature(data.FilePath);
                                if (cert != null && cert.Subject != null)
                                {
                                    data.Subject = cert.Subject;
                                }
                                else
                                {
                                    data.Subject = null;
                                }
                            }
                            catch (System.Security.Cryptography.CryptographicException ex)
                            {
                                Log.Verbose("Failed to get signature from file '{0}': {1}", data.FilePath, ex.Message);
                                data.Subject = null;
                            }
                            catch (Exception ex)
                            {
                                Log.Warning("Failed to get signature from file '{0}': {1}", data.FilePath, ex.Message);
                                data.Subject = null;
                            }
                        }))
                    {
                        task.StartAndWait(certificateData);
                    }
                    // After a two-minute timeout, this reads whatever the worker has set so far,
                    // which is normally still null. The lock in CertificateData exists because the
                    // worker may still write later.
                    return certificateData.Subject;
                }

                return null;
            }

            /// <summary>
            /// Get the requested execution level of the file.
            /// </summary>
            public string GetRequestedExecutionLevel()
            {
                FileInfo fi = new FileInfo(Path);
                if (fi.Exists)
                {
                    FileType fileType = ApplicationHelper.GetFileTypeFromFilePath(Path);
                    // Only .exe files are asked for a manifest execution level. Every other type
                    // gets null.
                    if (fileType == FileType.Exe)
                    {
                        Log.Verbose("Get requested execution level: {0}", Path);
                        try
                        {
                            return ExtendedFileInfo.GetExecutionLevelFromApplicationManifest(Path);
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("Failed to get requested execution level from file '{0}': {1}", Path, ex.Message);
                        }
                    }
                }

                return null;
            }

            /// <summary>
            /// Get the serial number of the file.
            /// </summary>
            public string GetSerialNumber()
            {
                FileInfo fi = new FileInfo(Path);
                if (fi.Exists)
                {
                    System.IO.DriveType driveType = ExtendedFileInfo.GetDriveType(Path);
                    // A serial number is only read for files on CD-ROM drives. Others get null.
                    if (driveType == System.IO.DriveType.CDRom)
                    {
                        Log.Verbose("Get serial number: {0}", Path);
                        try
                        {
                            uint volumeSerial = ExtendedFileInfo.GetDriveVolumeSerial(Path);
                            // Formatted as 8 upper-case hex digits with leading zeros. For
                            // example, 0x1A2B gives `00001A2B`.
                            return volumeSerial.ToString("X8");
                        }
                        catch (Exception ex)
                        {
                            Log.Warning("Failed to get volume serial number from '{0}': {1}", Path, ex.Message);
                        }
                    }
                }

                return null;
            }
        }

        #endregion

        #region Data Structures


        /// <summary>
        /// Predefined file type.
        /// </summary>
        private enum FileType
        {
            /// <summary>
            /// The file type is unknown.
            /// </summary>
            Unknown,

            /// <summary>
            /// An executable file (.exe file)
            /// </summary>
            Exe,

            /// <summary>
            /// A batch-process file (.bat file)
            /// </summary>
            Bat,

            /// <summary>
            /// A command file (.cmd file)
            /// </summary>
            Cmd,

            /// <summary>
            /// An original MS-DOS executable file (.com file)
            /// </summary>
            Com,

            /// <summary>
            /// A Control Panel program file (.cpl file)
            /// </summary>
            Cpl,

            /// <summary>
            /// A Microsoft Common Console document file (.msc file)
            /// </summary>
            Msc,

            /// <summary>
            /// A Windows Installer package file (.msi file)
            /// </summary>
            Msi,

            /// <summary>
            /// A Windows Installer patch or update file (.msp file)
            /// </summary>
            Msp,

            /// <summary>
            /// A Microsoft PowerShell script file (.ps1 file)
            /// </summary>
            Ps1,

            /// <summary>
            /// A Visual Basic Scripting Edition file (.vbs file)
            /// </summary>
            Vbs,

            /// <summary>
            /// A Windows Script file (.wsf file)
            /// </summary>
            Wsf
        }

        #endregion

        #region Constants

        private const string MACRO_FILE_TYPE = "FileType";

        private const string MACRO_FILE_NAME = "FileName";

        private const string MACRO_PATH = "Path";

        private const string MACRO_ARGUMENT = "Argument";

        private const string MACRO_COMPANY_NAME = "CompanyName";

        private const string MACRO_FILE_DESCRIPTION = "FileDescription";

        private const string MACRO_FILE_HASH = "FileHash";

        private const string MACRO_FILE_OWNER = "FileOwner";

        private const string MACRO_FILE_VERSION = "FileVersion";

        private const string MACRO_PRODUCT_NAME = "ProductName";

        private const string MACRO_PRODUCT_VERSION = "ProductVersion";

        private const string MACRO_PUBLISHER = "Publisher";

        private const string MACRO_SERIAL_NUMBER = "SerialNumber";

        private const string MACRO_REQUEST_EXECUTION_LEVEL = "RequestExecutionLevel";

        private const string MACRO_DESCRIPTION = "Description";

        private const string FILE_TYPE_UNKNOWN = "Unknown";

        private const string FILE_TYPE_BAT = "BAT";

        private const string FILE_TYPE_CMD = "CMD";

        private const string FILE_TYPE_COM = "COM";

        private const string FILE_TYPE_CPL = "CPL";

        private const string FILE_TYPE_EXE = "EXE";

        private const string FILE_TYPE_MSC = "MSC";

        private const string FILE_TYPE_MSI = "MSI";
        
        private const string FILE_TYPE_MSP = "MSP";
        
        private const string FILE_TYPE_PS1 = "PS1";
        
        private const string FILE_TYPE_VBS = "VBS";

        private const string FILE_TYPE_WSF = "WSF";

        private const string EXECUTION_LEVEL_REQUIRE_ADMINISTATOR = "requireAdministrator";

        private const string LOCAL_OWNER_FORMAT = "{0}{1}";

        private const string PREFIX_LOCAL_USER = "u:";

        private const string PREFIX_LOCAL_GROUP = "g:";

        private const char CHARACTER_SPACE = ' ';

        private const char CHARACTER_COMMA = ',';

        private const char CHARACTER_DOUBLE_QUOTE = '"';

        private const char CHARACTER_DOT = '.';

        private const char CHARACTER_BACKSLASH = '\\';

        private const string SYSTEMPATH = "SYSTEMPATH";

        private const string FILTER_FORMAT = "#{0}#{1}";

        private const string COMBINE_CRITERION_FORMAT_FIRST = "({0})||({1})";

        private const string COMBINE_CRITERION_FORMAT_GENERAL = "{0}||({1})";

        private const string COMBINE_PROPERIES_FORMAT = "{0}&&{1}";

        /// <summary>
        /// Each property becomes, for example, `($(FileName)=="cmd.exe")`. The value is escaped
        /// first by GetEscapedString so that a quote or backslash in it cannot end the literal
        /// early.
        /// </summary>
        private const string PROPERTY_FORMAT = "($({0}){1}\"{2}\")";

        /// <summary>
        /// Lists which host programs may launch each script type. A file type missing here, such as
        /// Exe, has no host and is matched directly.
        /// </summary>
        private static readonly Dictionary<FileType, ApplicationInfo[]> g_whiteListInfos = new Dictionary<FileType, ApplicationInfo[]>()
        {
            {FileType.Bat, new [] {ApplicationInfo.CmdExe}},
            {FileType.Cmd, new [] {ApplicationInfo.CmdExe}},
            {FileType.Com, new [] {ApplicationInfo.CmdExe}},
            {FileType.Cpl, new [] {ApplicationInfo.ControlExe, ApplicationInfo.RunShell32Dll}},
            {FileType.Msc, new [] {ApplicationInfo.MmcExe}},
            {FileType.Msi, new [] {ApplicationInfo.MsiexecPackage}},
            {FileType.Msp, new [] {ApplicationInfo.MsiexecPatch}},
            {FileType.Ps1, new [] {ApplicationInfo.PowershellExe}},
            {FileType.Vbs, new [] {ApplicationInfo.CscriptExe, ApplicationInfo.WscriptExe}},
            {FileType.Wsf, new [] {ApplicationInfo.CscriptExe, ApplicationInfo.WscriptExe}}
        };

        /// <summary>
        /// Keys are full executable paths, compared ignoring case. Lookups only succeed when the
        /// caller passes a path in the same form as the expanded paths.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<FileType, ApplicationInfo>> g_whiteListApplications = new Dictionary<string, Dictionary<FileType, ApplicationInfo>>(StringComparer.OrdinalIgnoreCase);

        #endregion

        #region Constructors

        /// <summary>
        /// Builds g_whiteListApplications: each expanded host executable path maps to the file
        /// types it may launch, and to the ApplicationInfo that parses its arguments. For example,
        /// the cmd.exe path maps Bat, Cmd and Com to CmdExe.
        /// </summary>
        static ApplicationHelper()
        {
            // Logging for ExpressionParser is routed through the local Log before any filter is
            // evaluated.
            ExpressionParser.Logger = new Logger();

            foreach (KeyValuePair<FileType, ApplicationInfo[]> pair in g_whiteListInfos)
            {
                FileType fileType = pair.Key;
                foreach (ApplicationInfo app in pair.Value)
                {
                    List<string> exePath = app.GetExePaths();
                    foreach (string path in exePath)
                    {
                        // Several file types share one host path, so the per-path map is created
                        // once and then added to.
                        if (!g_whiteListApplications.ContainsKey(path))
                        {
                            g_whiteListApplications.Add(path, new Dictionary<FileType, ApplicationInfo>());
                        }

                        // When one path is listed twice for the same file type, the first
                        // ApplicationInfo in g_whiteListInfos is kept.
                        if (!g_whiteListApplications[path].ContainsKey(fileType))
                        {
                            g_whiteListApplications[path].Add(fileType, app); // Add the app file path with the file type.
                        }
                    }
                }
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Create FilterDefinition.
        /// </summary>
        /// <param name="properties">The properties provided to define the FilterDefinition.</param>
        /// <returns>The created FilterDefinition.</returns>
        public static FilterDefinition CreateFilterDefinition(Dictionary<string, KeyValuePair<string, string>> properties)
        {
            // Checks each operator against what the property allows, and throws
            // NotSupportedException at the first property or operator that is not allowed.
            FilterDefinition filter = new FilterDefinition();
            foreach (KeyValuePair<string, KeyValuePair<string, string>> kv in properties)
            {
                string property = kv.Key;
                KeyValuePair<string, string> comparison = kv.Value;

                if (string.Equals(property, MACRO_FILE_TYPE, StringComparison.OrdinalIgnoreCase))
                {
                    // FileType only allows `==`, and the value must be one of the known type
                    // names.
                    if (comparison.Key != "==")
                    {
                        throw new NotSupportedException("Invalid file type operator.");
                    }

                    if (!ValidateFileType(comparison.Value))
                    {
                        throw new NotSupportedException("Invalid file type.");
                    }

                    filter.FileType = comparison.Value;
                }
                else if (string.Equals(property, MACRO_FILE_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    if (comparison.Key != "==")
                    {
                        throw new NotSupportedException("Invalid file name operator.");
                    }

                    filter.FileName = comparison.Value;
                    filter.FileNameOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_PATH, StringComparison.OrdinalIgnoreCase))
                {
                    if (comparison.Key != "==")
                    {
                        throw new NotSupportedException("Invalid path operator.");
                    }

                    filter.Path = comparison.Value;
                    filter.PathOperator = comparison.Key;
                } 
                else if (string.Equals(property, MACRO_ARGUMENT, StringComparison.OrdinalIgnoreCase))
                {
                    // Argument allows exact (`==`) and partial (`~~`) matching, with `:` making
                    // either case-sensitive.
                    if (comparison.Key != "==" &&
                        comparison.Key != ":==" &&
                        comparison.Key != "~~" &&
                        comparison.Key != ":~~")
                    {
                        throw new NotSupportedException("Invalid argument operator.");
                    }

                    filter.Argument = comparison.Value;
                    filter.ArgumentOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_COMPANY_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    if (!ValidateStringOperator(comparison.Key))
                    {
                        throw new NotSupportedException("Invalid company name operator.");
                    }

                    filter.CompanyName = comparison.Value;
                    filter.CompanyNameOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_FILE_DESCRIPTION, StringComparison.OrdinalIgnoreCase))
                {
                    if (!ValidateStringOperator(comparison.Key))
                    {
                        throw new NotSupportedException("Invalid file description operator.");
                    }

                    filter.FileDescription = comparison.Value;
                    filter.FileDescriptionOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_PRODUCT_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    if (!ValidateStringOperator(comparison.Key))
                    {
                        throw new NotSupportedException("Invalid product name operator.");
                    }

                    filter.ProductName = comparison.Value;
                    filter.ProductNameOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_PRODUCT_VERSION, StringComparison.OrdinalIgnoreCase))
                {
                    if (!ValidateVersionOperator(comparison.Key))
                    {
                        throw new NotSupportedException("Invalid product version operator.");
                    }

                    filter.ProductVersion = comparison.Value;
                    filter.ProductVersionOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_FILE_VERSION, StringComparison.OrdinalIgnoreCase))
                {
                    if (!ValidateVersionOperator(comparison.Key))
                    {
                        throw new NotSupportedException("Invalid file version operator.");
                    }

                    filter.FileVersion = comparison.Value;
                    filter.FileVersionOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_FILE_HASH, StringComparison.OrdinalIgnoreCase))
                {
                    if (comparison.Key != "==")
                    {
                        throw new NotSupportedException("Invalid file hash operator.");
                    }

                    filter.FileHash = comparison.Value;
                    filter.FileHashOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_FILE_OWNER, StringComparison.OrdinalIgnoreCase))
                {
                    if (comparison.Key != "==")
                    {
                        throw new NotSupportedException("Invalid owner operator.");
                    }

                    filter.Owner = comparison.Value;
                    filter.OwnerOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_PUBLISHER, StringComparison.OrdinalIgnoreCase))
                {
                    // Publisher and SerialNumber also allow `@=` and `%=`.
                    if (!ValidateExtendedStringOperator(comparison.Key))
                    {
                        throw new NotSupportedException("Invalid publisher operator.");
                    }

                    filter.Publisher = comparison.Value;
                    filter.PublisherOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_SERIAL_NUMBER, StringComparison.OrdinalIgnoreCase))
                {
                    if (!ValidateExtendedStringOperator(comparison.Key))
                    {
                        throw new NotSupportedException("Invalid serial number operator.");
                    }

                    filter.SerialNumber = comparison.Value;
                    filter.SerialNumberOperator = comparison.Key;
                }
                else if (string.Equals(property, MACRO_REQUEST_EXECUTION_LEVEL, StringComparison.OrdinalIgnoreCase))
                {
                    if (comparison.Key != "==")
                    {
                        throw new NotSupportedException("Invalid execution level operator.");
                    }

                    filter.ExecutionLevel = comparison.Value;
                    filter.ExecutionLevelOperator = comparison.Key;
                }
                else
                {
                    throw new NotSupportedException(string.Format("The macro is not supported: {0}", property));
                }
            }

            // Resolve white list application arguments in filter definition.
            // Windows supported associate definition
            if (ApplicationHelper.GetFileType(filter.FileType) == FileType.Exe)
            {
                string arguments = filter.Argument;
                ApplicationHelper.ResolveWhiteListArguments(filter.FileName, filter.Path, ref arguments);
                filter.Argument = arguments;
            }

            return filter;
        }

        /// <summary>
        /// Create AuthorizationCriteria.
        /// </summary>
        /// <param name="rightReference">The right reference.</param>
        /// <param name="criteriaProperties">The properties in the criteria.</param>
        /// <param name="sourceProperties">The properties in the source.</param>
        /// <returns>The created AuthorizationCriteria.</returns>
        public static AuthorizationCriteria CreateAuthorizationCriteria(RightReference rightReference, Dictionary<string, KeyValuePair<string, string>> criteriaProperties, Dictionary<string, KeyValuePair<string, string>> sourceProperties)
        {
            AuthorizationCriteria criteria = new AuthorizationCriteria();
            criteria.RightReference = rightReference;

            if (criteriaProperties != null)
            {
                foreach (KeyValuePair<string, KeyValuePair<string, string>> kv in criteriaProperties)
                {
                    string property = kv.Key;
                    KeyValuePair<string, string> comparison = kv.Value;

                    if (string.Equals(property, MACRO_FILE_TYPE, StringComparison.OrdinalIgnoreCase))
                    {
                        // Names that are not recognised become Unknown here instead of throwing.
                        // CreateFilterDefinition is the one that rejects them.
                        if (string.Equals(comparison.Value, FILE_TYPE_BAT, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Bat;
                        }
                        else if (string.Equals(comparison.Value, FILE_TYPE_CMD, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Cmd;
                        }
                        else if (string.Equals(comparison.Value, FILE_TYPE_COM, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Com;
                        }
                        else if (string.Equals(comparison.Value, FILE_TYPE_CPL, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Cpl;
                        }
                        else if (string.Equals(comparison.Value, FILE_TYPE_EXE, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Exe;
                        }
                        else if (string.Equals(comparison.Value, FILE_TYPE_MSC, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Msc;
                        }
                        else if (string.Equals(comparison.Value, FILE_TYPE_MSI, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Msi;
                        }
                        else if (string.Equals(comparison.Value, FILE_TYPE_MSP, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Msp;
                        }
                        else if (string.Equals(comparison.Value, FILE_TYPE_PS1, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Ps1;
                        }
                        else if (string.Equals(comparison.Value, FILE_TYPE_VBS, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Vbs;
                        }
                        else if (string.Equals(comparison.Value, FILE_TYPE_WSF, StringComparison.OrdinalIgnoreCase))
                        {
                            criteria.FileType = Common.FileType.Wsf;
                        }
                        else
                        {
                            criteria.FileType = Common.FileType.Unknown;
                        }
                    }
                    else if (string.Equals(property, MACRO_FILE_NAME, StringComparison.OrdinalIgnoreCase))
                    {
                        criteria.FileName = comparison.Value;
                    }
                    else if (string.Equals(property, MACRO_PATH, StringComparison.OrdinalIgnoreCase))
                    {
                        // One configured path can expand to several paths, and a match on any of
                        // them counts.
                        criteria.Paths = PathUtilities.ExpandPath(comparison.Value);
                    }
                    else if (string.Equals(property, MACRO_ARGUMENT, StringComparison.OrdinalIgnoreCase))
                    {
                        criteria.Arguments = comparison.Value;
                        // The four argument operators map onto two flags: `:` means
                        // case-sensitive, and `==` means the whole string must match. An unknown
                        // operator leaves both flags at their defaults.
                        if (string.Equals(comparison.Key, ":==", StringComparison.Ordinal))
                        {
                            criteria.MatchCase = true;
                            criteria.MatchWholeString = true;
                        }
                        else if (string.Equals(comparison.Key, "==", StringComparison.Ordinal))
                        {
                            criteria.MatchCase = false;
                            criteria.MatchWholeString = true;
                        }
                        else if (string.Equals(comparison.Key, ":~~", StringComparison.Ordinal))
                        {
                            criteria.MatchCase = true;
                            criteria.MatchWholeString = false;
                        }
                        else if (string.Equals(comparison.Key, "~~", StringComparison.Ordinal))
                        {
                            criteria.MatchCase = false;
                            criteria.MatchWholeString = false;
                        }
                    }
                    else if (string.Equals(property, MACRO_COMPANY_NAME, StringComparison.OrdinalIgnoreCase))
                    {
                        criteria.CompanyName = comparison.Value;
                        criteria.CompanyNameMatchType = GetMatchType(comparison.Key);
                    }
                    else if (string.Equals(property, MACRO_FILE_DESCRIPTION, StringComparison.OrdinalIgnoreCase))
                    {
                        criteria.FileDescription = comparison.Value;
                        criteria.FileDescriptionMatchType = GetMatchType(comparison.Key);
                    }
                    else if (string.Equals(property, MACRO_PRODUCT_NAME, StringComparison.OrdinalIgnoreCase))
                    {
                        criteria.ProductName = comparison.Value;
                        criteria.ProductNameMatchType = GetMatchType(comparison.Key);
                    }
                    else if (string.Equals(property, MACRO_PRODUCT_VERSION, StringComparison.OrdinalIgnoreCase))
                    {
                        criteria.ProductVersion = comparison.Value;
                        criteria.ProductVersionMatchType = GetMatchType(comparison.Key);
                    }
                    else if (string.Equals(property, MACRO_FILE_VERSION, StringComparison.OrdinalIgnoreCase))
                    {
                        criteria.FileVersion = comparison.Value;
                        criteria.FileVersionMatchType = GetMatchType(comparison.Key);
                    }
                    else if (string.Equals(property, MACRO_FILE_HASH, StringComparison.OrdinalIgnoreCase))
                    {
                        criteria.FileHash = comparison.Value;
                    }
                    else if (string.Equals(property, MACRO_FILE_OWNER, StringComparison.OrdinalIgnoreCase))
                    {
                        FileOwnerType fileOwnerType;
                        string ownerString;
                        // The `g:` and `u:` prefixes give the owner type. Any other value is read
                        // as a SID and translated to an account name.
                        GetFileOwner(comparison.Value, out fileOwnerType, out ownerString);

                        criteria.FileOwnerType = fileOwnerType;
                        criteria.FileOwner = ownerString;
                    }
                    else if (string.Equals(property, MACRO_PUBLISHER, StringComparison.OrdinalIgnoreCase))
                    {
                        criteria.Publisher = comparison.Value;
                        criteria.PublisherMatchType = GetMatchType(comparison.Key);
                    }
                    else if (string.Equals(property, MACRO_SERIAL_NUMBER, StringComparison.OrdinalIgnoreCase))
                    {
                        criteria.SerialNumber = comparison.Value;
                        criteria.SerialNumberMatchType = GetMatchType(comparison.Key);
                    }
                    else if (string.Equals(property, MACRO_REQUEST_EXECUTION_LEVEL, StringComparison.OrdinalIgnoreCase))
                    {
                        // Only `==` is accepted here. Any value other than requireAdministrator,
                        // ignoring case, gives false.
                        if (comparison.Key != "==")
                        {
                            throw new NotSupportedException("Invalid execution level operator.");
                        }

                        criteria.RequireAdministrator = IsRequireAdministrator(comparison.Value);
                    }
                    else
                    {
                        throw new NotSupportedException(string.Format("The macro is not supported: {0}", property));
                    }
                }
            }

            // Only Description is read from sourceProperties. Other keys there are ignored.
            if (sourceProperties != null && sourceProperties.ContainsKey(MACRO_DESCRIPTION))
            {
                KeyValuePair<string, string> comparison = sourceProperties[MACRO_DESCRIPTION];
                criteria.Description = comparison.Value;
            }

            return criteria;
        }

        /// <summary>
        /// Get filter properties dictionary of a FilterDefinition.
        /// </summary>
        /// <param name="filter">The FilterDefinition.</param>
        /// <returns>The filter properties.</returns>
        public static Dictionary<string, KeyValuePair<string, string>> GetFilterProperties(FilterDefinition filter)
        {
            Dictionary<string, KeyValuePair<string, string>> values = new Dictionary<string, KeyValuePair<string, string>>();
            // FileType is always included, even when it is null. The other properties are only
            // included when set, so an unset property is never tested.
            values.Add(MACRO_FILE_TYPE, new KeyValuePair<string, string>("==", filter.FileType));

            if (filter.FileName != null)
            {
                values.Add(MACRO_FILE_NAME, new KeyValuePair<string, string>(filter.FileNameOperator, filter.FileName));
            }

            if (filter.Path != null)
            {
                values.Add(MACRO_PATH, new KeyValuePair<string, string>(filter.PathOperator, filter.Path));
            }

            if (filter.Argument != null)
            {
                values.Add(MACRO_ARGUMENT, new KeyValuePair<string, string>(filter.ArgumentOperator, filter.Argument));
            }

            if (filter.ExecutionLevel != null)
            {
                values.Add(MACRO_REQUEST_EXECUTION_LEVEL, new KeyValuePair<string, string>(filter.ExecutionLevelOperator, filter.ExecutionLevel));
            }

            if (filter.ProductName != null)
            {
                values.Add(MACRO_PRODUCT_NAME, new KeyValuePair<string, string>(filter.ProductNameOperator, filter.ProductName));
            }

            if (filter.CompanyName != null)
            {
                values.Add(MACRO_COMPANY_NAME, new KeyValuePair<string, string>(filter.CompanyNameOperator, filter.CompanyName));
            }

            if (filter.FileDescription != null)
            {
                values.Add(MACRO_FILE_DESCRIPTION, new KeyValuePair<string, string>(filter.FileDescriptionOperator, filter.FileDescription));
            }

            if (filter.Owner != null)
            {
                values.Add(MACRO_FILE_OWNER, new KeyValuePair<string, string>(filter.OwnerOperator, filter.Owner));
            }

            if (filter.ProductVersion != null)
            {
                values.Add(MACRO_PRODUCT_VERSION, new KeyValuePair<string, string>(filter.ProductVersionOperator, filter.ProductVersion));
            }

            if (filter.FileVersion != null)
            {
                values.Add(MACRO_FILE_VERSION, new KeyValuePair<string, string>(filter.FileVersionOperator, filter.FileVersion));
            }

            if (filter.FileHash != null)
            {
                values.Add(MACRO_FILE_HASH, new KeyValuePair<string, string>(filter.FileHashOperator, filter.FileHash));
            }

            if (filter.Publisher != null)
            {
                values.Add(MACRO_PUBLISHER, new KeyValuePair<string, string>(filter.PublisherOperator, filter.Publisher));
            }

            if (filter.SerialNumber != null)
            {
                values.Add(MACRO_SERIAL_NUMBER, new KeyValuePair<string, string>(filter.SerialNumberOperator, filter.SerialNumber));
            }

            return values;
        }

        /// <summary>
        /// Evaluate the filters against a property dictionary.
        /// </summary>
        /// <param name="filters">The FilterDefinitions list.</param>
        /// <param name="variables">The properites dictionary.</param>
        /// <returns>True of the properites match any rules in the filters; otherwise, false.</returns>
        public static bool Evaluate(IList<FilterDefinition> filters, Dictionary<string, object> variables)
        {
            // traverse the filters to form an valid filter expression
            string filter = string.Empty;
            // Builds one expression from all filters, combined with OR. Inside a filter, each
            // property test is joined with AND. With filters A, B and C the result is
            // `(A)||(B)||(C)`. For a single filter it is just `A`, without parentheses.
            int i = 0;
            foreach (FilterDefinition f in filters)
            {
                // one filter isComplete the properties and filter information for a filter row
                var form = GetFilterProperties(f).Aggregate(
                    string.Empty, (a, b) => string.IsNullOrEmpty(a) ? string.Format(PROPERTY_FORMAT, b.Key, b.Value.Key, GetEscapedString(b.Value.Value)) : string.Format(COMBINE_PROPERIES_FORMAT, a, string.Format(PROPERTY_FORMAT, b.Key, b.Value.Key, GetEscapedString(b.Value.Value))));
                // i selects the joining format. The first filter is used as is. The second wraps
                // both sides in parentheses. Later ones are appended as `||(X)`, because the left
                // side is already in parentheses.
                filter = i == 0 ? form : (i == 1 ? string.Format(COMBINE_CRITERION_FORMAT_FIRST, filter, form) : string.Format(COMBINE_CRITERION_FORMAT_GENERAL, filter, form));
                i++;
            }

            // The expression is wrapped as `#1#<expr>` for ExpressionParser. An empty filter list
            // gives `#1#` with nothing after it.
            filter = string.Format(FILTER_FORMAT, 1, filter);
            bool retVal = ExpressionParser.Evaluate(filter, variables);

            return retVal;
        }

        /// <summary>
        /// Get application properties.
        /// </summary>
        /// <param name="application">The application path.</param>
        /// <param name="arguments">The argumenets of the application.</param>
        /// <param name="associateApplication">The associate application.</param>
        /// <param name="associateArguments">The arguments of the associate application.</param>
        /// <param name="requestedCriterion">The requestd criterion.</param>
        /// <returns>The properties of the application.</returns>
        public static Dictionary<string, Dictionary<string, object>> GetApplicationProperties(string application, string arguments, string associateApplication, string associateArguments, IEnumerable<string> requestedCriterion)
        {
            Dictionary<string, Dictionary<string, object>> possibleProperties = new Dictionary<string, Dictionary<string, object>>();
            UpdateApplicationProperties(application, arguments, associateApplication, associateArguments, requestedCriterion, possibleProperties);

            return possibleProperties;
        }

        /// <summary>
        /// Update the properties of application based on possible properties.
        /// This function will change the "possibleProperties" paramter.
        /// </summary>
        /// <param name="application">The application path.</param>
        /// <param name="arguments">The argumenets of the application.</param>
        /// <param name="associateApplication">The associate application.</param>
        /// <param name="associateArguments">The arguments of the associate application.</param>
        /// <param name="possibleProperties">Possible properties list new properties will be returned through this parameter.</param>
        /// <param name="requestedCriterion">The requestd criterion.</param>
        public static void UpdateApplicationProperties(string application, string arguments, string associateApplication, string associateArguments, IEnumerable<string> requestedCriterion, Dictionary<string, Dictionary<string, object>> possibleProperties)
        {
            // Fills possibleProperties with one property set per file that may be checked against
            // the rules. It is keyed by the application path, and also by the raw argument string
            // when a script path is found inside the arguments.
            Log.Verbose("Get application properties, application: {0}, arguments: {1}, associateApplication: {2}, associateArguments: {3}", application, arguments, associateApplication, associateArguments);
            FileType fileType = GetFileTypeFromFilePath(application);
            if (fileType != FileType.Unknown)
            {
                // if the file type is EXE, don't need to check the peInfo, because even the application is not the same as the associateApplication. 
                if (fileType == FileType.Exe ||
                    g_whiteListApplications.ContainsKey(associateApplication) &&
                    g_whiteListApplications[associateApplication].ContainsKey(fileType))
                {
                    // If the application path or exe path is not contained in the possible properties dictionary, extract the file path from an argument.
                    Dictionary<string, object> tmpProps;
                    // An existing entry is reused, so calling this again on the same dictionary
                    // only refreshes the requested criteria.
                    if (!possibleProperties.TryGetValue(application, out tmpProps))
                    {
                        // The application path is plain path.
                        if (TryGetFilePathProperties(application, out tmpProps))
                        {
                            tmpProps[MACRO_FILE_TYPE] = GetFileTypeString(fileType);
                            tmpProps[MACRO_ARGUMENT] = arguments ?? string.Empty;
                        }
                    }

                    if (tmpProps != null)
                    {
                        // If properties get, update the target file's properties.
                        Log.Verbose("Get properties of application {0} (supported file type: {1})", application, fileType);
                        // The properties are only updated when the file exists. Otherwise every
                        // file-detail criterion is set to null.
                        ApplicationHelper.UpdateFileInfoProperties(application, requestedCriterion, tmpProps);
                        possibleProperties[application] = tmpProps;
                    }
                }
            }

            // The file type may support "cmd.exe /c" or "control.exe hidcpl.cpl" or "rundll32.exe shell32.dll,Control_RunDLL hidcpl.cpl" format arguments.
            if (fileType == FileType.Exe)
            {
                if (g_whiteListApplications.ContainsKey(application))
                {
                    Dictionary<FileType, ApplicationInfo> fileTypeAppInfo = g_whiteListApplications[application];
                    foreach (KeyValuePair<FileType, ApplicationInfo> pair in fileTypeAppInfo)
                    {
                        FileType fileTypeResolved = pair.Key;
                        ApplicationInfo ai = pair.Value;
                        if (ai.GetPropertiesFunc != null)
                        {
                            string filepath;
                            Dictionary<string, object> tmpProps = null;
                            // The raw argument string is the key for the script's properties. An
                            // earlier entry is passed in to be refreshed; a null one asks the
                            // parser to create it.
                            if (arguments != null)
                            {
                                possibleProperties.TryGetValue(arguments, out tmpProps);
                            }
                            ai.GetPropertiesFunc(fileTypeResolved, application, arguments, requestedCriterion, ref tmpProps, out filepath);

                            // If translated, update the argument for the application.
                            possibleProperties[application][MACRO_ARGUMENT] = ai.TranslateArgumentsFunc(fileTypeResolved, application, arguments);

                            // If properties get, update the target file's properties.
                            if (tmpProps != null)
                            {
                                // tmpProps here always holds Path and FileName, because only
                                // TryGetFilePathProperties creates it.
                                Log.Verbose("Get properties of file {0}{1} in arguments {2} (supported file type: {3})", tmpProps[MACRO_PATH], tmpProps[MACRO_FILE_NAME], arguments, fileType);
                                possibleProperties[arguments] = tmpProps;
                            }
                        }
                    }
                }
            }
            else
            {
                // For a script, the host program is checked as its own EXE, with the host's
                // arguments.
                List<string> associateAppList = new List<string>();
                associateAppList.Add(associateApplication);
                
                // MMC will Ignore extension or unrecognized format.
                if (fileType == FileType.Msc && g_whiteListApplications.ContainsKey(associateApplication) && g_whiteListApplications[associateApplication].ContainsKey(fileType))
                {
                    ApplicationInfo appInfo = g_whiteListApplications[associateApplication][fileType];
                    foreach (var exePath in appInfo.GetExePaths().Where(p => !associateAppList.Contains(p)))
                    {
                        associateAppList.Add(exePath);
                    }
                }

                foreach (var associateApp in associateAppList)
                {
                    // Only associated programs with an .exe extension get properties.
                    if (GetFileTypeFromFilePath(associateApp) == FileType.Exe)
                    {
                        Dictionary<string, object> tmpProps = null;
                        // If the application path or exe path is not contained in the possible properties dictionary, extract the file path from an argument.
                        if (!possibleProperties.TryGetValue(associateApp, out tmpProps))
                        {
                            // The application path is plain path.
                            if (TryGetFilePathProperties(associateApp, out tmpProps))
                            {
                                tmpProps[MACRO_FILE_TYPE] = FILE_TYPE_EXE;
                                tmpProps[MACRO_ARGUMENT] = associateArguments ?? string.Empty;
                            }
                        }

                        if (tmpProps != null)
                        {
                            // If properties get, update the target file's properties.
                            Log.Verbose("Get properties of assoicated application {0}", associateApp);
                            ApplicationHelper.UpdateFileInfoProperties(associateApp, requestedCriterion, tmpProps);
                            possibleProperties[associateApp] = tmpProps;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the association command and arguments for the application.
        /// </summary>
        /// <param name="application">The application path.</param>
        /// <param name="arguments">The arguments of the application.</param>
        /// <param name="association">The association of the application.</param>
        /// <param name="associationArgument">The association argument of the application.</param>
        public static void GetAssociateCommand(string application, string arguments, out string association, out string associationArgument)
        {
            // For an EXE, both outputs stay equal to the inputs. Otherwise they are replaced by
            // the associated host and its command line. Any failure is logged and thrown again to
            // the caller.
            association = application;
            associationArgument = arguments;

            FileType fileType = GetFileTypeFromFilePath(application);
            if (fileType != FileType.Exe)
            {
                try
                {
                    bool found = false;
                    string extension = (Path.GetExtension(application) ?? string.Empty).ToLower();
                    // For .ps1, the verbs "0" and then "Run with PowerShell" are tried before the
                    // default verb. Each verb that is not found is skipped silently.
                    if (fileType == FileType.Ps1)
                    {
                        // firstly, for powershell file, find the exact verb "0" to get association
                        try
                        {
                            association = ProcessCreator2.GetAssociationFromVerb(extension, "0");
                            found = true;
                        }
                        catch (NotFoundException)
                        {
                            // ignore
                        }

                        // # register "Run with Powershell" only when powershell isn't installed, so an .ps1 default with powershell.
                        // https://stackoverflow.com/questions/9701840/powershell-script-doesnt-run-by-double-click
                        if (!found)
                        {
                            try
                            {
                                association = ProcessCreator2.GetAssociationFromVerb(extension, "Run with PowerShell");
                                found = true;
                            }
                            catch (NotFoundException)
                            {
                                // ignore
                            }
                        }
                    }

                    // The default-verb lookup has no catch of its own. A missing association
                    // reaches the outer catch and is thrown again.
                    if (!found)
                    {
                        association = ProcessCreator2.GetAssociationFromVerb(extension, null);
                    }
                    Log.Verbose("Get assoication for application {0}: {1}", application, association);

                    // If the association points at RunAsRoleDialog.exe in the current directory,
                    // it is treated as not found. Because of the throw, the caller gets
                    // NotFoundException.
                    string runasroledialogExe = Path.Combine(Environment.CurrentDirectory, "RunAsRoleDialog.exe");
                    if (String.Equals(association, runasroledialogExe, StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Information("The assoication for '{0}' is runasroledialog.exe, treat it as no assoication found", application);
                        throw new NotFoundException(SafeFormat.Format(Service.Properties.Resources.ErrorAssoicationNotFound, extension));
                    }

                    // A shell32.dll association is run through rundll32.exe from the system
                    // folder. This lets it match the RunShell32Dll whitelist entry.
                    if (Path.HasExtension(association))
                    {
                        string extensionName = Path.GetFileName(association);
                        if (string.Equals(extensionName, "shell32.dll", StringComparison.OrdinalIgnoreCase))
                        {
                            string system32Folder = Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                            association = Path.Combine(system32Folder, "rundll32.exe");
                        }
                    }
                    // The default command line quotes the target and appends its arguments. A
                    // whitelisted host then replaces this with its own format, for example `/c
                    // "x.bat"` for cmd.exe.
                    associationArgument = string.IsNullOrEmpty(arguments) ? SafeFormat.Format("\"{0}\"", application) : SafeFormat.Format("\"{0}\" {1}", application, arguments);
                    if (g_whiteListApplications.ContainsKey(association) && g_whiteListApplications[association].ContainsKey(fileType))
                    {
                        ApplicationInfo appInfo = g_whiteListApplications[association][fileType];
                        if (appInfo.GetArgumentsFunc != null)
                        {
                            associationArgument = appInfo.GetArgumentsFunc(application, arguments);
                            Log.Verbose("Generate apprioprate arguments for supported file type '{0}': {1}", fileType, associationArgument);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Information("Failed to get associate command for application '{0}': {1}", application, ex.Message);
                    throw;
                }
            }

            Log.Verbose("Get associate command for application: {0}, arguments: {1}, result is association: {2}, associationArgument: {3}", application, arguments, association, associationArgument);
        }

        /// <summary>
        /// Test if it's a default start in. If that the case, 
        /// directive says to use %SystemRoot%\system32\cmd.exe
        /// as default start-in command.
        /// </summary>
        /// <param name="application">The application path.</param>
        /// <param name="applicationArguments">The application arguments.</param>
        /// <returns>True if it is a default start in; otherwise, false.</returns>
        public static bool IsDefaultStartIn(string application, string applicationArguments)
        {
            // True only for exactly the COMSPEC path with no arguments. The comparison ignores
            // case.
            return string.Equals(application, Environment.GetEnvironmentVariable("COMSPEC"), StringComparison.OrdinalIgnoreCase) &&
                   string.IsNullOrEmpty(applicationArguments);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Get the path properties of a file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="properties">The computed properties.</param>
        /// <returns>True if the properties get; otherwise, false.</returns>
        private static bool TryGetFilePathProperties(string filePath, out Dictionary<string, object> properties)
        {
            // Returns false, with properties set to null, for a null or empty path, a missing
            // file, or a path the Path methods reject.
            properties = null;
            if (!string.IsNullOrEmpty(filePath))
            {
                if (File.Exists(filePath))
                {
                    try
                    {
                        properties = new Dictionary<string, object>();
                        properties[MACRO_FILE_NAME] = Path.GetFileName(filePath);
                        // The trailing backslash is removed so that Path matches rule paths
                        // written without it. For example, `C:\Windows\System32\cmd.exe` gives
                        // Path `C:\Windows\System32` and FileName `cmd.exe`, and a file at the
                        // root gives `C:`.
                        properties[MACRO_PATH] = Path.GetDirectoryName(filePath).TrimEnd(CHARACTER_BACKSLASH);
                        return true;
                    }
                    catch (ArgumentException ex)
                    {
                        Log.Verbose("Invalid file path '{0}': {1}", filePath, ex);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Update the properties of a file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="requestedCriterion">The requested criterion.</param>
        /// <param name="properties">The properties to be updated.</param>
        private static void UpdateFileInfoProperties(string filePath, IEnumerable<string> requestedCriterion, Dictionary<string, object> properties)
        {
            if (!string.IsNullOrEmpty(filePath)
                && File.Exists(filePath))
            {
                ApplicationHelper.ApplicationFileInfo file = new ApplicationHelper.ApplicationFileInfo(filePath);

                // Only the criteria named in requestedCriterion are read. Names that are not
                // recognised are ignored, as are FileType, FileName, Path and Argument, which are
                // set elsewhere.
                foreach (string criterion in requestedCriterion)
                {
                    if (string.Equals(criterion, MACRO_COMPANY_NAME, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[MACRO_COMPANY_NAME] = file.GetCompanyName();
                    }
                    else if (string.Equals(criterion, MACRO_FILE_DESCRIPTION, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[MACRO_FILE_DESCRIPTION] = file.GetFileDescription();
                    }
                    else if (string.Equals(criterion, MACRO_FILE_VERSION, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[MACRO_FILE_VERSION] = file.GetFileVersion();
                    }
                    else if (string.Equals(criterion, MACRO_PRODUCT_NAME, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[MACRO_PRODUCT_NAME] = file.GetProductName();
                    }
                    else if (string.Equals(criterion, MACRO_PRODUCT_VERSION, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[MACRO_PRODUCT_VERSION] = file.GetProductVersion();
                    }
                    else if (string.Equals(criterion, MACRO_FILE_HASH, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[MACRO_FILE_HASH] = file.GetHash();
                    }
                    else if (string.Equals(criterion, MACRO_FILE_OWNER, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[MACRO_FILE_OWNER] = file.GetFileOwner();
                    }
                    else if (string.Equals(criterion, MACRO_PUBLISHER, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[MACRO_PUBLISHER] = file.GetPublisher();
                    }
                    else if (string.Equals(criterion, MACRO_REQUEST_EXECUTION_LEVEL, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[MACRO_REQUEST_EXECUTION_LEVEL] = file.GetRequestedExecutionLevel();
                    }
                    else if (string.Equals(criterion, MACRO_SERIAL_NUMBER, StringComparison.OrdinalIgnoreCase))
                    {
                        properties[MACRO_SERIAL_NUMBER] = file.GetSerialNumber();
                    }
                }
            }
            else
            {
                // When the file is missing, every file-detail value is set to null. Values left in
                // a reused dictionary from an earlier call can then never match a rule.
                properties[MACRO_FILE_HASH] = null;
                properties[MACRO_PUBLISHER] = null;
                properties[MACRO_SERIAL_NUMBER] = null;
                properties[MACRO_FILE_OWNER] = null;
                properties[MACRO_COMPANY_NAME] = null;
                properties[MACRO_FILE_DESCRIPTION] = null;
                properties[MACRO_FILE_VERSION] = null;
                properties[MACRO_PRODUCT_NAME] = null;
                properties[MACRO_PRODUCT_VERSION] = null;
                properties[MACRO_REQUEST_EXECUTION_LEVEL] = null;
            }
        }

        /// <summary>
        /// Resolve white list applications's arguments in the filter definition.
        /// </summary>
        /// <param name="fileName">The file name defined in FilterDefinition.</param>
        /// <param name="path">The path defined in FilterDefinition.</param>
        /// <param name="arguments">The arguments defined in FilterDefinition, replaced by the resolved arguments.</param>
        private static void ResolveWhiteListArguments(string fileName, string path, ref string arguments)
        {
            // Rewrites a rule's Argument into the form its host produces at run time. This only
            // happens when FileName and Path name a whitelisted host.
            List<string> expandPathes = PathUtilities.ExpandPath(path);
            foreach (string expandPath in expandPathes)
            {
                string targetFile = Path.Combine(expandPath, fileName);
                if (!g_whiteListApplications.ContainsKey(targetFile))
                {
                    continue;
                }

                Dictionary<FileType, ApplicationInfo> fileTypeAppInfo = g_whiteListApplications[targetFile];
                foreach (KeyValuePair<FileType, ApplicationInfo> pair in fileTypeAppInfo)
                {
                    FileType fileType = pair.Key;
                    ApplicationInfo ai = pair.Value;
                    // The first file type of the first matching path decides the rewrite. For
                    // cmd.exe the same translator serves all its types, although the type still
                    // affects the extension check.
                    if (ai.TranslateArgumentsFunc != null)
                    {
                        // Only one fileType can be supported.
                        arguments = ai.TranslateArgumentsFunc(fileType, targetFile, arguments);
                        // Returns after the first translation. When no path matches, arguments is
                        // left unchanged.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Extract the first argument from an mmc.exe's argument string.
        /// </summary>
        /// <param name="arguments">The arguments string.</param>
        /// <param name="firstArg">The first argument.</param>
        /// <param name="otherArgs">The other arguments.</param>
        private static void ExtractMmcFirstArgument(string arguments, out string firstArg, out string otherArgs)
        {
            // Splits an mmc.exe command line at the first space outside double quotes. The quotes
            // are removed and backslash escapes are resolved. Unlike ExtractFirstArgument,
            // otherArgs keeps the separating space. For example, `"C:\a b.msc" /s` gives `C:\a
            // b.msc` and ` /s`.
            firstArg = null;
            otherArgs = null;

            // A null input leaves both outputs null. An empty or blank input gives an empty
            // firstArg and a null otherArgs.
            if (arguments == null)
                return;

            string trimmedArgs = arguments.Trim();
            StringBuilder sb = new StringBuilder();
            int index = 0;
            bool quoted = false;

            while (index < trimmedArgs.Length)
            {
                // Backslashes go through ParseBackSlashing, so an escaped quote becomes part of
                // the path instead of toggling the quoted state.
                if (trimmedArgs[index] == CHARACTER_BACKSLASH)
                {
                    sb.Append(ApplicationHelper.ParseBackSlashing(index, trimmedArgs, ref index));
                    continue;
                }

                if (trimmedArgs[index] == CHARACTER_DOUBLE_QUOTE)
                {
                    // Each unescaped quote flips the quoted state and is not copied.
                    quoted = !quoted;
                    if (++index < trimmedArgs.Length)
                    {
                        // After a closing quote, a second quote straight after is copied as a
                        // literal quote. For example, `"a""b"` gives `a"b`.
                        if (quoted || trimmedArgs[index] != CHARACTER_DOUBLE_QUOTE)
                        {
                           continue;
                        }
                    }
                    else
                    {
                        // A quote at the very end finishes parsing. Whatever was collected becomes
                        // firstArg and otherArgs stays null.
                        break;
                    }
                }

                // Only a space outside quotes ends the argument. index stays on that space, so
                // otherArgs begins with it.
                if (!quoted && trimmedArgs[index] == CHARACTER_SPACE)
                {
                    break;
                }

                sb.Append(trimmedArgs[index++]);
            }

            firstArg = sb.ToString();
            // When the whole string was used, otherArgs stays null, not empty. The callers turn
            // null into an empty Argument through `?? string.Empty`.
            if (index < trimmedArgs.Length)
            {
                otherArgs = trimmedArgs.Substring(index);
            }
        }

        /// <summary>
        /// Parse the arguments with backslash, which is copy from dzdo.cpp.
        /// <code>
        /// "A \\"B B\\" C " argument list is ["A"] and ["\\"B"] and ["B\\""] and ["C"]
        /// "A \\\"B B\\\" C" argument list is ["A"] and ["\\\"B"] and ["B\\\""] and ["C"]
        ///
        /// This all seems rather obscure, but there is logic to it which can be described by the algorithm:
        ///     1. Scan all characters containning the beginning of escape sequence - backslash "\"
        ///     2. Count the number of backslashes
        ///     3. If the current character is a double quote:
        ///     * Treat all consecutive pairs of backslashes as a single literal backslash.
        ///     * If backslashes count is odd, then treat the last one as the first backslash in an escape sequence of \". The double quote after will also be taken as a literal "
        ///     * If there are an even number of backslashes, the double quote will also be taken as a "start of string" or "end of string" marker.
        ///     4. If the current character is not a double quote:
        ///     * backslashes are taken as literals
        /// </code>
        /// </summary>
        /// <param name="start">The start index for the backslash.</param>
        /// <param name="str">The source string</param>
        /// <param name="end">The number of characters which have been parsed.</param>
        /// <returns>The converted character for found backslashed arguments.</returns>
        private static char[] ParseBackSlashing(int start, string str, ref int end)
        {
            // Turns a run of backslashes starting at start into the characters the Windows
            // command-line rules give, and moves end past what was used. Three cases: `\\a` gives
            // two literal backslashes and end stops at 'a'. `\\"` gives one backslash and end
            // stops on the quote, so the caller still sees that quote as a delimiter. `\\\"` gives
            // one backslash plus a literal '"', and end moves past the quote.
            const char charBackSlach = '\\';
            const char charDoubleQuote = '"';

            // An empty result is returned when start is out of range or not on a backslash; end is
            // then left unchanged.
            char[] result = {};

            if (start >= str.Length || str[start] != charBackSlach)
            {
                return result;
            }
            
            int backslashesCount = 0;
            int index = start;

            // count the consecutive backslash to calculate the number of literal backslahes.
            while (index < str.Length && str[index] == charBackSlach)
            {
                ++backslashesCount;
                ++index;
            }

            // For the no-quote case, every counted backslash is literal and end already points at
            // the following character.
            end = index; // index ends at the first character which is not '\'

            // calculate the number of final literal backslashes
            int backslashesRealCount = backslashesCount;
            if (index < str.Length && str[index] == charDoubleQuote)
            {
                /*
                 To parse a command line into argv, UCRT will treat the double quotation mark (") as
                 special cahracter. A double quotation mark following an even number of backslashes
                 is scanned as a string delimiter. And a double quotation mark following an odd
                 number of backslashes is scanned as a literal doubule quotation mark. 

                 The number of final literal backslashes is integer part of number of back slash characters divides 2.
                 If backslashes count is odd, an additional double quotation character should be appened to the number
                 of final literal backslahes.
                */

                // calculate the actual number of backslashes
                backslashesRealCount = backslashesCount / 2;
                if (backslashesCount % 2 != 0)
                {
                    // if the the number of backslaches is odd, 
                    // it means the next double quotation mark will be scanned as a literal double quatation mark.
                    // so add an additional '"'(double quatation mark) to the number of final backslashes.
                    ++backslashesRealCount;
                    // The escaped quote has been used here, so the caller must not treat it as a
                    // delimiter.
                    end = index + 1;
                }

                // From here on backslashesCount is the number of literal backslashes only.
                // backslashesRealCount is that number plus one when an escaped quote follows.
                backslashesCount = backslashesCount / 2;
            }
            
            result = new char[backslashesRealCount];
            for (int i = 0; i < backslashesCount; ++i)
            {                
                result[i] = charBackSlach;
            }

            // The extra slot exists only in the odd case. It is always the last element, after the
            // literal backslashes.
            if (backslashesRealCount > backslashesCount)
            {
                result[backslashesRealCount - 1] = charDoubleQuote;
            }

            return result;
        }

        /// <summary>
        /// Extrace the first argument from othe string.
        /// </summary>
        /// <param name="expectedCharacter">The expected charactor to parse arguments.</param>
        /// <param name="arguments">The arguments string.</param>
        /// <param name="firstArg">The first argument.</param>
        /// <param name="otherArgs">The other arguments.</param>
        private static void ExtractFirstArgument(char expectedCharacter, string arguments, out string firstArg, out string otherArgs)
        {
            // Splits at the first occurrence of expectedCharacter, with no quote or escape
            // handling. The delimiter is dropped and the text after it is kept as it is. For
            // example, with a space, `/c foo bar` gives `/c` and `foo bar`. With a comma,
            // `a.cpl,1` gives `a.cpl` and `1`.
            firstArg = null;
            otherArgs = null;

            // A null input leaves both outputs null. Leading and trailing white space is trimmed
            // first, so `"x "` gives `x` and a null otherArgs.
            if (arguments == null)
                return;

            string trimmedArgs = arguments.Trim();
            StringBuilder sb = new StringBuilder();
            int index = 0;
            while (index < trimmedArgs.Length)
            {
                char c = trimmedArgs[index++];
                if (c == expectedCharacter)
                {
                    break;
                }

                sb.Append(c);
            }

            firstArg = sb.ToString();
            // When the delimiter is the last character, or is absent, otherArgs stays null.
            if (index < trimmedArgs.Length)
            {
                otherArgs = trimmedArgs.Substring(index);
            }
        }

        /// <summary>
        /// Get the FileType from a string value.
        /// </summary>
        /// <param name="val">The string value.</param>
        /// <returns>The FileType.</returns>
        private static FileType GetFileType(string val)
        {
            // The input is upper-cased before matching, and any other value gives Unknown. A null
            // value throws.
            switch (val.ToUpperInvariant())
            {
                case FILE_TYPE_BAT:
                    return FileType.Bat;
                
                case FILE_TYPE_CMD:
                    return FileType.Cmd;
                    
                case FILE_TYPE_COM:
                    return FileType.Com;
                    
                case FILE_TYPE_CPL:
                    return FileType.Cpl;
                    
                case FILE_TYPE_EXE:
                    return FileType.Exe;
                    
                case FILE_TYPE_MSC:
                    return FileType.Msc;
                    
                case FILE_TYPE_MSI:
                    return FileType.Msi;
                    
                case FILE_TYPE_MSP:
                    return FileType.Msp;
                    
                case FILE_TYPE_PS1:
                    return FileType.Ps1;
                    
                case FILE_TYPE_VBS:
                    return FileType.Vbs;

                case FILE_TYPE_WSF:
                    return FileType.Wsf;

                default:
                    return FileType.Unknown;
            }
        }

        /// <summary>
        /// Get the FileType from a file path.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns>The FileType.</returns>
        private static FileType GetFileTypeFromFilePath(string filePath)
        {
            var fileType = FileType.Unknown;
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    // The type comes only from the extension, without looking at the file itself.
                    // A path the Path methods reject gives Unknown.
                    string extension = Path.GetExtension(filePath);
                    if (!string.IsNullOrEmpty(extension))
                    {
                        fileType = GetFileType(extension.TrimStart(CHARACTER_DOT));
                    }
                }
                catch (ArgumentException ex)
                {
                    Log.Verbose("Invalid file path '{0}': {1}", filePath, ex);
                }
            }

            return fileType;
        }

        /// <summary>
        /// Get the string from a FileType.
        /// </summary>
        /// <param name="fileType">The FileType.</param>
        /// <returns>The string which represents the FileType.</returns>
        private static string GetFileTypeString(FileType fileType)
        {
            // Every enum value has a string; Unknown falls through to `Unknown`.
            string result = FILE_TYPE_UNKNOWN;

            switch (fileType)
            {
                case FileType.Bat:
                    result = FILE_TYPE_BAT;
                    break;

                case FileType.Cmd:
                    result = FILE_TYPE_CMD;
                    break;

                case FileType.Com:
                    result = FILE_TYPE_COM;
                    break;

                case FileType.Cpl:
                    result = FILE_TYPE_CPL;
                    break;

                case FileType.Exe:
                    result = FILE_TYPE_EXE;
                    break;

                case FileType.Msc:
                    result = FILE_TYPE_MSC;
                    break;

                case FileType.Msi:
                    result = FILE_TYPE_MSI;
                    break;

                case FileType.Msp:
                    result = FILE_TYPE_MSP;
                    break;

                case FileType.Ps1:
                    result = FILE_TYPE_PS1;
                    break;

                case FileType.Vbs:
                    result = FILE_TYPE_VBS;
                    break;

                case FileType.Wsf:
                    result = FILE_TYPE_WSF;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Get file version part from Version info.
        /// </summary>
        /// <param name="versionInfo">The version info.</param>
        /// <returns>The normalized file version; otherwise, null.</returns>
        private static string GetFileVersionPart(ExtendedFileInfo versionInfo)
        {
            // The whole FileVersion must parse as a Version; unlike the product version, a suffix
            // is not cut off. Text such as `1.0 beta` gives null. `01.2` becomes `1.2`.
            string val = versionInfo?.FileVersion?.Trim();
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    Version version = new Version(val);
                    return version.ToString();
                }
                catch (ArgumentException ex)
                {
                    Log.Verbose("Failed to get the file version: {0}", ex);
                    Log.Verbose("File version - '{0}'", val);
                }
                catch (FormatException ex)
                {
                    Log.Verbose("Failed to get the file version: {0}", ex);
                    Log.Verbose("File version - '{0}'", val);
                }
            }

            return null;
        }

        /// <summary>
        /// Get product version part from Version info.
        /// </summary>
        /// <param name="versionInfo">The version info.</param>
        /// <returns>The normalized product version; otherwise, null.</returns>
        private static string GetProductVersionPart(ExtendedFileInfo versionInfo)
        {
            string val = versionInfo?.ProductVersion?.Trim();
            if (!string.IsNullOrEmpty(val))
            {
                try
                {
                    // ParseVersionString first keeps only the leading numeric part, so `10.0.1
                    // beta` becomes `10.0.1`.
                    Version version = new Version(ParseVersionString(val));
                    return version.ToString();
                }
                catch (ArgumentException ex)
                {
                    Log.Verbose("Failed to get the product version: {0}", ex);
                    Log.Verbose("Product version - '{0}'", val);
                }
                catch (FormatException ex)
                {
                    Log.Verbose("Failed to get the product version: {0}", ex);
                    Log.Verbose("Product version - '{0}'", val);
                }
            }

            return null;
        }

        private const string VERSION_REGEX = @"^\d+\.\d+(\.\d+){0,2}";

        /// <summary>
        /// Parse product version string with prefix or suffix.
        /// </summary>
        /// <param name="version">Version string to be parsed.</param>
        /// <returns>Parsed version string or the original input argument.</returns>
        private static string ParseVersionString(string version)
        {
            Match m = Regex.Match(version, VERSION_REGEX);
            if (m.Success)
            {
                return m.Value;
            }

            // With no match, the input is returned unchanged. A single number such as `7` then
            // makes the Version constructor fail, and GetProductVersionPart returns null.
            return version;
        }

        /// <summary>
        /// Get an escaped string value in filter.
        /// </summary>
        /// <param name="value">The original string value.</param>
        /// <returns>The escaped string value.</returns>
        private static string GetEscapedString(string value)
        {
            // Doubles backslashes and escapes quotes. For example, `C:\a"b` becomes `C:\\a\"b`. A
            // null value stays null.
            if (value == null)
                return null;
            
            StringBuilder builder = new StringBuilder();
            foreach (char item in value)
            {
                switch (item)
                {
                    case CHARACTER_DOUBLE_QUOTE:
                        builder.Append(CHARACTER_BACKSLASH).Append(CHARACTER_DOUBLE_QUOTE);
                        break;
                    case CHARACTER_BACKSLASH:
                        builder.Append(CHARACTER_BACKSLASH).Append(CHARACTER_BACKSLASH);
                        break;
                    default:
                        builder.Append(item);
                        break;
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Get the MatchType from an operator string.
        /// </summary>
        /// <param name="op">The operator string.</param>
        /// <returns>The MatchType.</returns>
        private static MatchType GetMatchType(string op)
        {
            // Operators are compared case-sensitively. Anything not listed gives MatchNone.
            if (string.Equals(op, "==", StringComparison.Ordinal))
            {
                return MatchType.MatchExact;
            }
            else if (string.Equals(op, ":==", StringComparison.Ordinal))
            {
                return MatchType.MatchWholeCaseSensitive;
            }
            else if (string.Equals(op, "~~", StringComparison.Ordinal))
            {
                return MatchType.MatchPartial;
            }
            else if (string.Equals(op, ":~~", StringComparison.Ordinal))
            {
                return MatchType.MatchPartialCaseSensitive;
            }
            else if (string.Equals(op, ">=", StringComparison.Ordinal))
            {
                return MatchType.MatchStartWith;
            }
            else if (string.Equals(op, "<=", StringComparison.Ordinal))
            {
                return MatchType.MatchEndWith;
            }
            else if (string.Equals(op, "@=", StringComparison.Ordinal))
            {
                return MatchType.MatchWholeCaseInsensitive;
            }
            else if (string.Equals(op, "%=", StringComparison.Ordinal))
            {
                return MatchType.MatchPartiaCaseInsensitive;
            }
            else
            {
                return MatchType.MatchNone;
            }
        }

        /// <summary>
        /// Test if it's requireAdministator.
        /// </summary>
        /// <param name="value">The comparison value.</param>
        /// <returns>True if it's requireAdministator; otherwise, false.</returns>
        private static bool IsRequireAdministrator(string value)
        {
            return string.Equals(value, EXECUTION_LEVEL_REQUIRE_ADMINISTATOR, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Get the file owner type and file owner name from the comparison value.
        /// </summary>
        /// <param name="value">The comparison value.</param>
        /// <param name="fileOwnerType">The file owner type.</param>
        /// <param name="ownerString">The file owner depends on the file owner type.</param>
        private static void GetFileOwner(string value, out FileOwnerType fileOwnerType, out string ownerString)
        {
            fileOwnerType = FileOwnerType.None;
            ownerString = null;

            // A null value gives None with a null owner.
            if (value == null)
                return;

            if (value.StartsWith(PREFIX_LOCAL_GROUP, StringComparison.OrdinalIgnoreCase))
            {
                fileOwnerType = FileOwnerType.LocalGroup;
                ownerString = value.Substring(PREFIX_LOCAL_GROUP.Length);
            }
            else if (value.StartsWith(PREFIX_LOCAL_USER, StringComparison.OrdinalIgnoreCase))
            {
                fileOwnerType = FileOwnerType.LocalAccount;
                ownerString = value.Substring(PREFIX_LOCAL_USER.Length);
            }
            else
            {
                fileOwnerType = FileOwnerType.LookupSid;

                try
                {
                    SecurityIdentifier sid = new SecurityIdentifier(value);
                    // The TrustedInstaller SID is matched directly and given its resource name,
                    // without an account lookup.
                    if (sid.Equals(WellKnownSid.TrustedInstaller.Sid))
                    {
                        ownerString = WellKnownSid.TrustedInstaller.Name;
                    }
                    else
                    {
                        NTAccount ntAccount = sid.Translate(typeof(NTAccount)) as NTAccount;
                        if (ntAccount != null && !string.IsNullOrEmpty(ntAccount.Value))
                        {
                            ownerString = ntAccount.Value;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // When the SID cannot be parsed or translated, the raw value is kept as the
                    // owner string.
                    Log.Verbose("Failed to get the file owner: {0}", ex);
                    ownerString = value;
                }
            }
        }

        /// <summary>
        /// Validate a string value if it's a file type.
        /// </summary>
        /// <param name="val">The value to be validated.</param>
        /// <returns>True if it is valid; otherwise, false.</returns>
        private static bool ValidateFileType(string val)
        {
            // The names are compared after upper-casing, so `bat` and `BAT` are both valid.
            switch (val.ToUpperInvariant())
            {
                case FILE_TYPE_BAT:
                case FILE_TYPE_CMD:
                case FILE_TYPE_COM:
                case FILE_TYPE_CPL:
                case FILE_TYPE_EXE:
                case FILE_TYPE_MSC:
                case FILE_TYPE_MSI:
                case FILE_TYPE_MSP:
                case FILE_TYPE_PS1:
                case FILE_TYPE_VBS:
                case FILE_TYPE_WSF:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Validate if a string value if it's a string operator.
        /// </summary>
        /// <param name="val">The value to be validated.</param>
        /// <returns>True if it is valid; otherwise, false.</returns>
        private static bool ValidateStringOperator(string val)
        {
            switch (val)
            {
                case "==":
                case "~~":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Validate if a string value if it's an extended string operator.
        /// </summary>
        /// <param name="val">The value to be validated.</param>
        /// <returns>True if it is valid; otherwise, false.</returns>
        private static bool ValidateExtendedStringOperator(string val)
        {
            switch (val)
            {
                case "==":
                case "~~":
                case "@=":
                case "%=":
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Validate a string value if it's a version operator.
        /// </summary>
        /// <param name="val">The value to be validated.</param>
        /// <returns>True if it is valid; otherwise, false.</returns>
        private static bool ValidateVersionOperator(string val)
        {
            switch (val)
            {
                case "==":
                case ">=":
                case "<=":
                    return true;

                default:
                    return false;
            }
        }

        #endregion
    }
}
