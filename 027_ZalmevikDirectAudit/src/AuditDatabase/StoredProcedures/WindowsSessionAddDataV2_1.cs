/*
 * Inserts one chunk of Windows session data into the WashData table, tagged with its session id
 * and sequence number. After the client version check, the optional desktop GUID text is parsed
 * for hashing and a thumbprint is computed over all the values. A Size figure is then derived from
 * the data length and from whether a thumbprint exists, and the row is written over a context
 * connection. SQL errors from the insert go to HandleSessionOperationException with the session id
 * and the Windows session type.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Zalmevik.DirectAudit.Common.SqlClr;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures 
{
    /// <summary>
    /// Add session wash data.
    /// </summary>
    public class WindowsSessionAddDataV2_1 : AuditDatabaseStoredProcedure<WindowsSessionAddDataV2_1, WindowsSessionAddDataV2_1.Input, WindowsSessionAddDataV2_1.Output, WindowsSessionAddDataV2_1.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId, 
            int sequenceNumber, 
            Int64 systemTime, 
            Int64 timeStamp, 
            byte[] data,
            string desktopGuid)
        {
            CheckVersion(clientVersion);

            // This starts as the raw string, so a null or empty value reaches the hash unchanged.
            // A non-empty value that is not a valid GUID makes the Guid constructor throw
            // FormatException before any insert.
            object newDesktopGuid = desktopGuid;
            if (!String.IsNullOrEmpty(desktopGuid))
            {
                newDesktopGuid = new Guid(desktopGuid);
            }

            // The hash takes the parsed Guid, while the insert further down sends the original
            // string, or null when it is empty.
            string thumbprint = SqlInstance.Current.ComputeHash(
                sessionId,
                sequenceNumber,
                systemTime,
                timeStamp,
                data,
                newDesktopGuid);

            const int thumbprintLength = 40;
            // Worked numbers: 34 * 2 + 40 * 2 = 148. With a thumbprint and 1,000 data bytes,
            // totalLength is 148 + 1000 = 1148. With no thumbprint the 80 is dropped, giving 68 +
            // 1000 = 1068, and null data adds nothing.
            const int predefinedSize = 34 * 2 + thumbprintLength * 2;

            int totalLength = ((thumbprint == null) ? (predefinedSize - (thumbprintLength * 2)) : predefinedSize) + ((data != null) ? data.Length : 0);

            // totalLength is formatted into the text as the Size literal, so it is computed here
            // in C# rather than by the database.
            string query =
            String.Format(
@"INSERT INTO
 {0} 
 (
   {0}.[SessionId]
,  {0}.[SequenceNumber]
,  {0}.[SystemTime]
,  {0}.[TimeStamp]
,  {0}.[Data]
,  {0}.[DesktopGuid]
,  {0}.[Size]
,  {0}.[Thumbprint]   
) VALUES (
   @SessionId
,  @SequenceNumber
,  @SystemTime
,  @TimeStamp
,  @Data
,  @DesktopGuid
,  {1}
, @Thumbprint   
); ",

            "[WashData]",
            totalLength);


            // Only SqlException is caught and handed to HandleSessionOperationException. Errors
            // thrown earlier, such as a version or GUID format failure, are outside this try and
            // propagate unchanged.
            try
            {
                using (SqlConnection connection = new SqlConnection("context connection=true"))
                {
                    connection.Open();

                    using (SqlCommand command = CreateCommand(connection, query))
                    {
                        command.Parameters.AddRange(new SqlParameter[]{
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@SequenceNumber", typeof(int), sequenceNumber),
                            InputParameter("@SystemTime", typeof(Int64), systemTime),
                            InputParameter("@TimeStamp", typeof(Int64), timeStamp),
                            InputParameter("@Data", typeof(byte[]), data),
                            InputParameter("@DesktopGuid", typeof(string), String.IsNullOrEmpty(desktopGuid) ? null : desktopGuid),
                            InputParameter("@Thumbprint", typeof(string), thumbprint)
                        });

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (SqlException ex)
            {
                HandleSessionOperationException(ex, sessionId, SessionType.Windows);
            }
        }

        /// <summary>
        /// Typed mirror of the parameters after clientVersion, numbered N00 to N05 in the same
        /// order; DesktopGuid stays a string here, as it does in the procedure.
        /// </summary>
        public struct Input
        {
            [InputMapping(InputNumber.N00)]
            public Guid SessionId;
            [InputMapping(InputNumber.N01)]
            public int SequenceNumber;
            [InputMapping(InputNumber.N02)]
            public Int64 SystemTime;
            [InputMapping(InputNumber.N03)]
            public Int64 TimeStamp;
            [InputMapping(InputNumber.N04)]
            public byte[] Data;
            [InputMapping(InputNumber.N05)]
            public string DesktopGuid;

            public Input(Guid sessionId, int sequenceNumber, Int64 systemTime, Int64 timeStamp, byte[] data, string desktopGuid)
            {
                SessionId = sessionId;
                SequenceNumber = sequenceNumber;
                SystemTime = systemTime;
                TimeStamp = timeStamp;
                Data = data;
                DesktopGuid = desktopGuid;
            }
        }

        public enum Variables
        {
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            SessionId,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            SequenceNumber,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            SystemTime,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            TimeStamp,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            Data,
            [Variable(Zalmevik.DirectAudit.Common.SqlClr.Direction.Input)]
            DesktopGuid
        }
    }
}
