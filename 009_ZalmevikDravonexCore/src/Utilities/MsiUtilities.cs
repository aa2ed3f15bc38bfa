/*
 * Uninstalls MSI products through msiexec and reads properties from an MSI package through the
 * Windows Installer API in msi.dll. GetProductProperty opens the package database and opens a
 * parameterized view on the Property table. It binds the property name into a one-field record,
 * executes the view, fetches the first row and reads its first column as a string. Each handle it
 * opens is closed in the finally block, whether the steps succeed or throw.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Zalmevik.Dravonex.Core.Utilities
{
    public static class MsiUtilities
    {
        /// <summary>
        /// Database openmode flags as defined in the Microsoft Windows Installer MSDN library.
        /// </summary>
        internal sealed class DatabaseOpenMode
        {
            /// <summary>
            /// Persist modes for MsiOpenDatabase. Only ReadOnly (0) is used, passed as a
            /// pointer-sized value.
            /// </summary>
            internal static readonly int ReadOnly = 0;
            internal static readonly int ReadWriteTransact = 1;
            internal static readonly int ReadWriteNoTransact = 2;
            internal static readonly int CreateTransact = 3;
            internal static readonly int CreateNoTransact = 4;
        }

        [DllImport("msi.dll", SetLastError = true)]
        private static extern int MsiOpenDatabase(string szDatabasePath, IntPtr phPersist, out IntPtr phDatabase);

        /// <summary>
        /// The query text is marshalled as a UTF-16 string, matching the CharSet of this entry
        /// point.
        /// </summary>
        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int MsiDatabaseOpenView(IntPtr hDatabase, [MarshalAs(UnmanagedType.LPWStr)] string szQuery, out IntPtr phView);

        [DllImport("msi.dll", SetLastError = true)]
        private static extern int MsiViewExecute(IntPtr hView, IntPtr hRecord);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int MsiRecordGetString(IntPtr hRecord, int iField, StringBuilder szValueBuf, ref int pcchValueBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int MsiViewFetch(IntPtr hView, out IntPtr hRecord);

        [DllImport("msi.dll", SetLastError = true)]
        private static extern int MsiCloseHandle(IntPtr hMsiHandle);

        [DllImport("msi.dll", SetLastError = true)]
        private static extern IntPtr MsiCreateRecord(uint cParams);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int MsiRecordSetString(IntPtr hRecord, int iField, string szValue);

        /// <summary>
        /// Uninstall an MSI in quiet mode
        /// </summary>
        /// <param name="productCode">GUID product code in curly braces</param>
        /// <param name="noRestart">Don't restart device after uninstall</param>
        /// <returns>Tuple with exit code returned by process, and process standard output</returns>
        public static Tuple<int, string> UninstallMsi(string productCode, bool noRestart)
        {
            // Quotes are removed so the code cannot end the quoted argument early and add extra
            // msiexec switches.
            var safeProductCode = (productCode ?? string.Empty).Replace("\"", string.Empty);
            using (var process = new Process())
            {
                // /x uninstalls and /quiet runs without UI. /norestart is added only when
                // noRestart is true.
                process.StartInfo = new ProcessStartInfo("msiexec")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    Arguments = noRestart ? $"/x \"{safeProductCode}\" /quiet /norestart" : $"/x \"{safeProductCode}\" /quiet"
                };
                process.Start();
                // Standard output is read to the end before waiting. This keeps the child from
                // blocking on a full output pipe while this thread waits for it to exit.
                var output = process.StandardOutput.ReadToEnd();
                // Waits at most 60 seconds (60 * 1000 ms) for the process to exit.
                process.WaitForExit(60 * 1000);

                return new Tuple<int, string>(process.ExitCode, output);
            }
        }

        public static string GetProductCode(string msiFilePath)
        {
            return GetProductProperty(msiFilePath, "ProductCode");
        }

        public static string GetProductProperty(string msiFilePath, string propertyName)
        {
            // Backticks quote the table and column names. The '?' is filled from field 1 of the
            // record passed to MsiViewExecute, so the property name is never spliced into the
            // query text.
            string query = "Select `Value` From `Property` Where `Property` = ?";

            IntPtr hDatabase = (IntPtr)DatabaseOpenMode.ReadOnly;
            IntPtr hMSIHandle = IntPtr.Zero;
            IntPtr hView = IntPtr.Zero;
            IntPtr hRecord = IntPtr.Zero;
            IntPtr hParams = IntPtr.Zero;

            try
            {
                // Open the Database
                int result = MsiOpenDatabase(msiFilePath, hDatabase, out hMSIHandle);
                // A nonzero result is a Windows error code, and it is wrapped in a Win32Exception.
                if (result != 0)
                    throw new Win32Exception(result, $"Opening database {msiFilePath} failed");

                // Open the View
                result = MsiDatabaseOpenView(hMSIHandle, query, out hView);
                if (result != 0)
                    throw new Win32Exception(result, $"Opening view {query} from MSI DB failed with error {result}");

                // Execute the View with the property name as parameter
                hParams = MsiCreateRecord(1);
                MsiRecordSetString(hParams, 1, propertyName);
                result = MsiViewExecute(hView, hParams);
                if (result != 0)
                    throw new Win32Exception(result, $"Executing view {query} on MSI DB failed");

                // Fetch the Data
                result = MsiViewFetch(hView, out hRecord);
                // The result is nonzero when no row matches, as when the package has no property
                // of that name. So a missing property throws instead of returning an empty string.
                if (result != 0)
                    throw new Win32Exception(result, $"Fetching data from view {query} failed with error {result}");

                // Get the String Data
                int bufferSize = 256;
                StringBuilder builder = new StringBuilder(bufferSize);
                // bufferSize is passed in as the capacity in characters, 256 here, and the builder
                // receives the value from column 1.
                MsiRecordGetString(hRecord, 1, builder, ref bufferSize);
                return builder.ToString();
            }
            finally
            {
                // Handles are checked against zero because any step may throw before the later
                // handles are opened.
                if (hParams != IntPtr.Zero)
                    MsiCloseHandle(hParams);

                if (hRecord != IntPtr.Zero)
                    MsiCloseHandle(hRecord);

                if (hView != IntPtr.Zero)
                    MsiCloseHandle(hView);

                if (hMSIHandle != IntPtr.Zero)
                    MsiCloseHandle(hMSIHandle);
            }
        }
    }
}
