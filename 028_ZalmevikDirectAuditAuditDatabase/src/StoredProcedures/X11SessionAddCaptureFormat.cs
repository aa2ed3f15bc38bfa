/*
 * Stores the pixel format and optional color map for one X11 session as a single row in the
 * X11CaptureFormat table. The entry point checks the client version, builds a fixed parameterized
 * INSERT, attaches the three values through the shared InputParameter helper and runs the command
 * through SqlContext.Pipe, so any result or message goes back to the calling client. Input and
 * Variables describe the same three values in the same order for the generic base class.
 */
namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Data.SqlTypes;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using Zalmevik.DirectAudit.Common.SqlClr;
    using Microsoft.SqlServer.Server;

    public partial class X11SessionAddCaptureFormat : AuditDatabaseStoredProcedure<X11SessionAddCaptureFormat, X11SessionAddCaptureFormat.Input, X11SessionAddCaptureFormat.Output, X11SessionAddCaptureFormat.Variables>
    {
        /// <summary>
        /// Empty because the INSERT has no output parameters; it only fills the Output slot of the
        /// generic base class.
        /// </summary>
        public struct Output { }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, byte pixelFormat, [SqlFacet(IsNullable=true)] SqlBinary colorMap)
        {
            // Runs first, so if it throws, no command is built and no row is written.
            X11SessionAddCaptureFormat.CheckVersion(clientVersion);
            // The statement is a constant that uses only named parameters, so no caller value is
            // spliced into the SQL text.
            const string query = " INSERT INTO  [X11CaptureFormat]  (   [X11CaptureFormat].[SessionId] ,  [X11CaptureFormat].[PixelFormat] ,  [X11CaptureFormat].[ColorMap]   ) VALUES (   @SessionId ,  @PixelFormat ,  @ColorMap   ); ";
            using (SqlCommand c = StoredProcedure<X11SessionAddCaptureFormat, Input, Output, Variables>.CreateCommand(query))
            {
                #region Initialize Input Parameters
                // A SQL NULL colorMap becomes a null byte array and a non-null one passes its
                // bytes; sessionId and pixelFormat are value types and cannot be null.
                c.Parameters.AddRange(
                    new SqlParameter[]
                        {
                            InputParameter("@SessionId", typeof(Guid), sessionId),
                            InputParameter("@PixelFormat", typeof(byte), pixelFormat),
                            InputParameter("@ColorMap", typeof(byte[]), colorMap.IsNull ? null : colorMap.Value)
                        });
                #endregion
                SqlContext.Pipe.ExecuteAndSend(c);
            }
        }

        /// <summary>
        /// Field indices 0 to 2 follow the order of StoredProcedure's parameters after
        /// clientVersion, which Input leaves out.
        /// </summary>
        public struct Input
        {   
            /// <summary>
            /// Parameter SessionId for Stored Procedure [X11SessionAddCaptureFormat]
            /// </summary>
            [InputMapping(0)] public global::System.Guid SessionId;

            /// <summary>
            /// Parameter PixelFormat for Stored Procedure [X11SessionAddCaptureFormat]
            /// </summary>
            [InputMapping(1)] public byte PixelFormat;

            /// <summary>
            /// Parameter ColorMap for Stored Procedure [X11SessionAddCaptureFormat]
            /// </summary>
            [InputMapping(2)] public byte[] ColorMap;

            public Input(Guid sessionId, byte pixelFormat, byte[] colorMap)
            {
                this.SessionId = sessionId;
                this.PixelFormat = pixelFormat;
                this.ColorMap = colorMap;
            }
        }

        /// <summary>
        /// Column definition for Stored Procedure [X11SessionAddCaptureFormat]
        /// </summary>
        public enum Variables
        {
            /// <summary>
            /// Parameter/column SessionId for Stored Procedure [X11SessionAddCaptureFormat]
            /// </summary>
            [Variable(Direction.Input)] SessionId,

            /// <summary>
            /// Parameter/column PixelFormat for Stored Procedure [X11SessionAddCaptureFormat]
            /// </summary>
            [Variable(Direction.Input)] PixelFormat,

            /// <summary>
            /// Parameter/column ColorMap for Stored Procedure [X11SessionAddCaptureFormat]
            /// </summary>
            [Variable(Direction.Input)] ColorMap,
        }
    }
}
