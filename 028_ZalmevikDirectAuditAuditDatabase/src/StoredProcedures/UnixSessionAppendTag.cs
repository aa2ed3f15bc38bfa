/*
 * Appends text to the Tag column of a Unix session's RawData row that has sequence 0, and stores a
 * new thumbprint in the same UPDATE. The thumbprint is computed by SessionDataIntegrityHelpers
 * from the session id and the new tag before the statement runs. The tag and its thumbprint
 * therefore change together in one statement.
 */
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public partial class UnixSessionAppendTag
        : AuditDatabaseStoredProcedure<UnixSessionAppendTag, UnixSessionAppendTag.Input, UnixSessionAppendTag.Output, UnixSessionAppendTag.Variables>
    {
        public struct Output { }
        #region Stored Procedure

        [Common.SqlClr.StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, string tag)
        {
            CheckVersion(clientVersion);

            string originalValue = SessionDataIntegrityHelpers.RecomputeRawDataThumbprint(sessionId, tag);

            // The sequence is formatted into the text as the literal 0, so only that row is
            // changed. Tag.WRITE with a NULL offset appends @Tag to the end of the existing value
            // and ignores the length argument. It cannot be applied to a row whose Tag is NULL.
            string sqlRawData = string.Format(
                " UPDATE " +
                " [RawData] " +
                " WITH (ROWLOCK) SET " +
                "[RawData].[Thumbprint] = @Thumbprint,  Tag.WRITE(  @Tag  , NULL, 0) " +
                " WHERE " +
                " [RawData].[SessionId]  =  @SessionId " +
                " AND  [RawData].[Sequence]  =  {0} ",
                0);

            using (SqlCommand command = CreateCommand(sqlRawData))
            {
                command.Parameters.AddRange(
                    SqlHelper.DefineReferenceTableColumn(
                        new SqlParameter[]
                            {
                                InputParameter("@SessionId", typeof(Guid), sessionId),
                                InputParameter("@Thumbprint", typeof(string), originalValue),
                                InputParameter("@Tag", typeof(string), tag)
                            }, Variables.Tag, -1));

                // ExecuteAndSend runs the update on the context connection and passes its messages
                // back to the caller. A session id that matches no row raises no error here.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        #endregion

        #region Arguments

        public struct Input
        {
            [Common.SqlClr.InputMapping(0)]
            public Guid SessionId;
            [Common.SqlClr.InputMapping(1)]
            public string Tag;

            public Input(Guid sessionId, string tag)
            {
                SessionId = sessionId;
                Tag = tag;
            }
        }

        #endregion

        #region Variables

        public enum Variables
        {
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            SessionId,
            [Common.SqlClr.Variable(Common.SqlClr.Direction.Input)]
            Tag
        }

        #endregion
    }
}
