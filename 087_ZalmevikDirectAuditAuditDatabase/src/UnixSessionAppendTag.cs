/*
 * Writes a tag string into the Tag column of the session's RawData row whose Sequence is 0. After
 * the version check, a single UPDATE using the column's .WRITE method runs through the SQL context
 * pipe, with the session id and the tag passed as parameters.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class UnixSessionAppendTag :
        AuditDatabaseStoredProcedure<UnixSessionAppendTag, UnixSessionAppendTag.Input, UnixSessionAppendTag.Output, UnixSessionAppendTag.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        [SuppressMessage("Microsoft.Security.Database", "CA2116:AptcaMethodsShouldOnlyCallAptcaMethods", Justification = "Suppress due to CA302 failure. No fix is needed.")]
        public static void StoredProcedure(
            String clientVersion,
            Guid sessionId,
            String tag)
        {
            CheckVersion(clientVersion);

            // String.Format puts the literal 0 in place of {0}, so only the row with Sequence 0 is
            // targeted. With a NULL offset, .WRITE appends @Tag to the end of the existing value
            // and ignores the length argument. If no row matches the session id, nothing changes
            // and no error is raised here.
            String sql = String.Format(
                    " UPDATE " +
                        " [RawData] " +
                        " WITH (ROWLOCK) " +
                        "SET " +
                        " Tag.WRITE( " +
                        " @Tag " +
                        " , NULL, 0) " +
                        " WHERE " +
                        " [RawData].[SessionId] " +
                        " = " +
                        " @SessionId " +
                        " AND " +
                        " [RawData].[Sequence] " +
                        " = " +
                        " {0} ",
                    0
                );

            using (SqlCommand command = CreateCommand(sql))
            {
                // Parameter names are "@" plus the enum member name, giving "@SessionId" and
                // "@Tag", which must match the placeholders in the SQL text. Renaming a Variables
                // member therefore breaks the statement.
                command.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(
                    new SqlParameter[]{
                        InputParameter("@" + Variables.SessionId, typeof(Guid), sessionId),
                        InputParameter("@" + Variables.Tag, typeof(String), tag)
                    },
                    Variables.Tag
                    )
                );

                // ExecuteAndSend runs the UPDATE and passes its output, here only the
                // rows-affected message, straight to the calling client.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary></summary>
        public struct Input
        {
            /// <summary></summary>
            [InputMapping((Int32)Variables.SessionId)]
            public Guid SessionId;

            /// <summary></summary>
            [InputMapping((Int32)Variables.Tag)]
            public String Tag;

            /// <summary></summary>
            public Input(Guid sessionId, string tag)
            {
                SessionId = sessionId;
                Tag = tag;
            }
        }

        /// <summary></summary>
        public enum Variables
        {
            /// <summary></summary>
            [Variable(Direction.Input)]
            SessionId,

            /// <summary></summary>
            [Variable(Direction.Input)]
            Tag
        }
    }
}
