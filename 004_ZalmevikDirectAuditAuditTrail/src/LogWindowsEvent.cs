using System;
using System.Runtime.InteropServices;

using Microsoft.Win32;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAudit.AuditTrail
{
    /// <summary>
    /// Writes event log entries through advapi32 directly so each entry can carry the user's SID,
    /// which System.Diagnostics.EventLog cannot set.
    /// </summary>
    public class LogWindowsEvent
    {
        #region EventLog API

        /// <summary>
        /// The function registers an event source with the specified source name
        /// </summary>
        /// <param name="machine">Name of the computer on which both the applications and the event source reside.
        /// If this parameter is NULL, the local computer is used.</param>
        /// <param name="source">Name of the source whose handle is to be returned.</param>
        /// <returns></returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern IntPtr RegisterEventSource(
            string machine,
            string source
        );

        /// <summary>
        /// The function closes the specified event log
        /// </summary>
        /// <param name="handle">Handle to the event log to close</param>
        /// <returns></returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool DeregisterEventSource(
            IntPtr handle
        );

        /// <summary>
        /// The function writes an entry at the end of the specified event log
        /// </summary>
        /// <param name="hHandle">Handle, returned by the RegisterEventSource function</param>
        /// <param name="wType">One of the event types (ex. EVENTLOG_AUDIT_SUCCESS, EVENTLOG_ERROR_TYPE) tagging this event</param>
        /// <param name="wCategory">The event category.</param>
        /// <param name="dwEventID">The event identifier.</param>
        /// <param name="uSid">Pointer to the current user's security identifier (SID).</param>
        /// <param name="wStrings">The number of strings contained in the buffer specified by the lpStrings parameter.</param>
        /// <param name="dwDataSize">The size of binary data in bytes.</param>
        /// <param name="lpStrings">Pointer to a buffer containing an array of null-terminated strings to merge into the message.</param>
        /// <param name="bData">Pointer to the binary data to log.</param>
        /// <returns></returns>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        static extern bool ReportEvent(
            IntPtr hHandle,
            UInt16 wType,
            UInt16 wCategory,
            UInt32 dwEventID,
            IntPtr uSid,
            UInt16 wStrings,
            UInt32 dwDataSize,
            string[] lpStrings,
            Byte bData
        );

        /// <summary>
        /// converts a string-format security identifier (SID) to a valid, functional security identifier.
        /// </summary>
        /// <param name="StringSid">string SID that is to be converted.</param>
        /// <param name="ptrSid">pointer to a variable that receives a pointer to the converted SID.</param>
        /// <returns></returns>
        [DllImport("advapi32.dll", SetLastError = true)]
        static extern bool ConvertStringSidToSid(string StringSid, out IntPtr ptrSid);

        #endregion

        #region Log Event

        /// <summary>
        /// Errors are logged, never thrown; the SID must be a string SID such as "S-1-5-18" or
        /// nothing is written.
        /// </summary>
        public static void LogEvent(string sourceName, string userSId, UInt16 type, uint eventID, string messageStr)
        {
            // Windows event log
            IntPtr sidHandle = new IntPtr(0);
            try
            {
                // get handle
                IntPtr sourceHandle = RegisterEventSource(null, sourceName);

                if (!ConvertStringSidToSid(userSId, out sidHandle))
                {
                    throw new Exception("Failed to get SId of the user ");
                }

                string[] s = { messageStr };

                // Write event
                if (!ReportEvent(sourceHandle, type, 0, eventID, sidHandle, 1, 0, s, 0))
                {
                    throw new Exception("ReportEvent Failed ");
                }

                // Close Handle
                DeregisterEventSource(sourceHandle);
            }
            catch (Exception e)
            {
                Log.Error("Error in logging windows event {0}", e.Message);
            }
            finally
            {
                // ConvertStringSidToSid allocates with LocalAlloc, which FreeHGlobal releases in
                // the same way on Windows; a zero pointer is ignored.
                Marshal.FreeHGlobal(sidHandle);
            }
        }
        #endregion
    }
}
