/*
 * Inserts one WashSession row holding a session id, a pixel format and an optional color map.
 * CreateCommand is called without a connection, and the command runs through
 * SqlContext.Pipe.ExecuteAndSend. There is no try/catch, so SQL errors reach the caller directly,
 * unlike in the WashEvent procedures.
 */
using Zalmevik.DirectAudit.AuditDatabase.StoredProcedures;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security.Principal;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsSessionAddWashSession : AuditDatabaseStoredProcedure<WindowsSessionAddWashSession, WindowsSessionAddWashSession.Input, WindowsSessionAddWashSession.Output, WindowsSessionAddWashSession.Variables>
    {
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "collector")]
        public static void StoredProcedure(
            string clientVersion,
            Guid sessionId,
            byte pixelFormat,
            [SqlFacet(IsNullable = true)]
            SqlBinary colorMap)
        {
            CheckVersion(clientVersion);
            // The three columns and three @-names are paired by position and must change together.
            var query = " INSERT INTO  [WashSession]  (   [WashSession].[SessionId] " +
                ",  [WashSession].[PixelFormat] " +
                ",  [WashSession].[ColorMap]" +
                "   ) VALUES (" +
                "   @SessionId " +
                ",  @PixelFormat " +
                ",  @ColorMap" +
                "   ); ";
            using (var command = CreateCommand(query))
            {
                // A SqlBinary that is null throws if Value is read, so IsNull is checked first and
                // a null colorMap becomes a null parameter.
                command.Parameters.AddRange(
                    new SqlParameter[]
                    {
                        InputParameter("@SessionId", typeof(Guid), sessionId),
                        InputParameter("@PixelFormat", typeof(byte), pixelFormat),
                        InputParameter("@ColorMap", typeof(byte[]), colorMap.IsNull ? null : colorMap.Value)
                    }
                );
                // ExecuteAndSend runs the insert and forwards its results and messages to the
                // client.
                SqlContext.Pipe.ExecuteAndSend(command);
            }
        }

        /// <summary>
        /// The mappings follow the procedure's parameters after clientVersion; StoredProcedure
        /// builds its parameters without this struct.
        /// </summary>
        public struct Input
        {
            [InputMapping(0)]
            public Guid SessionId;
            [InputMapping(1)]
            public Byte PixelFormat;
            [InputMapping(2)]
            public Byte[] ColorMap;
            public Input(Guid sessionId, byte pixelFormat, byte[] colorMap)
            {
                SessionId = sessionId;
                PixelFormat = pixelFormat;
                ColorMap = colorMap;
            }
        }

        public enum Variables
        {
            [Variable(Direction.Input)]
            SessionId,
            [Variable(Direction.Input)]
            PixelFormat,
            [Variable(Direction.Input)]
            ColorMap,
        }
    }
}
