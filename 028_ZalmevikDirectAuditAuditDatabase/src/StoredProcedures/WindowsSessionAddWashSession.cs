/*
 * Stores one WashSession row holding a session's pixel format and optional color map. The
 * procedure checks the client version, binds the three values as parameters to a fixed INSERT and
 * runs it through SqlContext.Pipe.ExecuteAndSend, which passes results and messages back to the
 * caller. The Input struct and Variables enum list the same three values in the same order,
 * mapping 0 to 2.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using System.Data.SqlTypes;
using Zalmevik.DirectAudit.AuditDatabase.Tables;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsSessionAddWashSession : AuditDatabaseStoredProcedure<WindowsSessionAddWashSession, WindowsSessionAddWashSession.Input, WindowsSessionAddWashSession.Output, WindowsSessionAddWashSession.Variables>
    {
        public struct Output { }
        /// <summary>
        /// There is no try/catch, so insert errors are not passed to
        /// HandleSessionOperationException as in the event procedures.
        /// </summary>
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, byte pixelFormat, [SqlFacet(IsNullable = true)]SqlBinary colorMap)
        {
            CheckVersion(clientVersion);
            string StoreWashSession =
                @" INSERT INTO  [WashSession]  (   [WashSession].[SessionId] ,  [WashSession].[PixelFormat] ,  [WashSession].[ColorMap]   ) VALUES (   @SessionId ,  @PixelFormat ,  @ColorMap   ); ";

            using (SqlCommand command = CreateCommand(StoreWashSession))
            {
                // A null SqlBinary becomes a null byte array. Reading Value on a null SqlBinary
                // throws SqlNullValueException, so the IsNull check must come first.
                command.Parameters.AddRange(
                    new SqlParameter[]
                    {
                        InputParameter("@SessionId", typeof(Guid), sessionId),
                        InputParameter("@PixelFormat", typeof(byte), pixelFormat),
                        InputParameter("@ColorMap", typeof(byte[]), (colorMap.IsNull ? null : colorMap.Value))
                    });

                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public byte PixelFormat;

            [InputMapping(2)]
            public byte[] ColorMap;

            public Input(Guid sessionId, byte pixelFormat, byte[] colorMap)
            {
                this.SessionId = sessionId;
                this.PixelFormat = pixelFormat;
                this.ColorMap = colorMap;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]SessionId = 0,
            [Variable(Direction.Input)]PixelFormat,
            [Variable(Direction.Input)]ColorMap
        }
    }
}
