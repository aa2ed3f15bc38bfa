/*
 * Records the capture pixel format and optional color map for an X11 session in one audit store
 * database, as a SQL CLR stored procedure. It checks the client version, then the caller's manage
 * rights on both the audit store and the audit store database. Next it opens a connection to that
 * database and runs a procedure of the same name with the session id, pixel format and color map.
 * SQL errors are passed to RaiseError. The nested Variables, Input and Output types describe the
 * procedure's parameters for the shared stored procedure base.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Query;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public partial class X11SessionAddCaptureFormat : GatewayStoredProcedure<
    X11SessionAddCaptureFormat, X11SessionAddCaptureFormat.Input, X11SessionAddCaptureFormat.Output, X11SessionAddCaptureFormat.Variables>
  {
    [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(
      string clientVersion,
      int auditStoreId,
      int auditStoreDatabaseId,
      Guid sessionId,
      byte pixelFormat,
      [SqlFacet(IsNullable = true)] SqlBinary colorMap
      )
    {
      CheckVersion(clientVersion);

      // Rights are needed on both the store and the database, so lacking either one reaches the
      // unauthorized error.
      if (!CanManageAuditStore(auditStoreId) || !CanManageAuditStoreDatabase(auditStoreDatabaseId))
      {
        RaiseUnauthorizedException("You do not have permission to execute X11SessionAddCaptureFormat stored procedure.");
      }

      try
      {
        // The connection string is looked up from auditStoreDatabaseId, so the insert targets that
        // audit store database.
        using (SqlConnection connection =
          new SqlConnection(GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId)))
        {
          connection.Open();
          using (SqlCommand command = Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
            X11SessionAddCaptureFormat, Input, Output, Variables>
            .CreateCommand(connection, "X11SessionAddCaptureFormat", true))
          {
            // A SQL NULL color map is sent as null, because reading Value on a null SqlBinary
            // would throw SqlNullValueException.
            command.Parameters.AddRange(new SqlParameter[]
            {
              Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
              X11SessionAddCaptureFormat, Input, Output, Variables>
              .InputParameter("@SessionId", typeof(Guid), sessionId),
                Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
              X11SessionAddCaptureFormat, Input, Output, Variables>
              .InputParameter("@PixelFormat", typeof(byte), pixelFormat),
                Zalmevik.DirectAudit.Common.SqlClr.StoredProcedure<
              X11SessionAddCaptureFormat, Input, Output, Variables>
              .InputParameter("@ColorMap", typeof(byte[]), colorMap.IsNull ? null : colorMap.Value),
            });
            command.ExecuteNonQuery();
          }
        }
      }
      catch (SqlException ex)
      {
        // Only SqlException is caught here, so any other exception propagates unchanged.
        RaiseError(ex);
      }
    }

    /// <summary>
    /// Every variable is input-only, and each one matches an Input field by name.
    /// </summary>
    public enum Variables
    {
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      AuditStoreId,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      AuditStoreDatabaseId,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      SessionId,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      PixelFormat,
      [Zalmevik.DirectAudit.Common.SqlClr.Variable(Direction.Input)]
      ColorMap,
    }

    public struct Input
    {
      /// <summary>
      /// Indices 0 to 4 follow the StoredProcedure parameters after clientVersion.
      /// </summary>
      [InputMapping(0)]
      public int AuditStoreId;
      [InputMapping(1)]
      public int AuditStoreDatabaseId;
      [InputMapping(2)]
      public Guid SessionId;
      [InputMapping(3)]
      public byte PixelFormat;
      [InputMapping(4)]
      public byte[] ColorMap;

      public Input(
        int auditStoreId,
        int auditStoreDatabaseId,
        Guid sessionId,
        byte pixelFormat,
        byte[] colorMap)
      {
        AuditStoreId = auditStoreId;
        AuditStoreDatabaseId = auditStoreDatabaseId;
        SessionId = sessionId;
        PixelFormat = pixelFormat;
        ColorMap = colorMap;
      }
    }
      /// <summary>
      /// The procedure returns nothing, and ExecuteNonQuery's row count is ignored.
      /// </summary>
      public struct Output { }
  }
}
