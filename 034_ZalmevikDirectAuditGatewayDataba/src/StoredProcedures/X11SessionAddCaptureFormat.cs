using System.Data.SqlClient;
using System.Data.SqlTypes;

using Microsoft.SqlServer.Server;

using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  /// <summary>
  /// Represents the X11SessionAddCaptureFormat stored procedure execution context object.
  /// </summary>
  public partial class X11SessionAddCaptureFormat : GatewayStoredProcedure<X11SessionAddCaptureFormat, X11SessionAddCaptureFormat.Input, X11SessionAddCaptureFormat.Output, X11SessionAddCaptureFormat.Variables>
  {
    /// <summary>
    /// Executes the actions defined by the GatewayDatabase.X11SessionAddCaptureFormat stored procedure.
    /// </summary>
    [StoredProcedure(
      ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid,
      ExecuteBy = "user"
    )]
    public static void StoredProcedure(
       string clientVersion
      ,int auditStoreId
      ,int auditStoreDatabaseId
      ,System.Guid sessionId
      ,byte pixelFormat
      ,[SqlFacet(IsNullable = true)] SqlBinary colorMap
      )
    {
      // The client version is checked before anything else, so a mismatched caller fails without
      // the permission lookup or any connection to the audit store database.
      CheckVersion(clientVersion);

      // Permission is judged on the audit store as a whole, not on the session, so any caller who
      // can manage the store may set the capture format of any session in it.
      if (!CanManageAuditStore(auditStoreId) || !CanManageAuditStoreDatabase(auditStoreDatabaseId))
      {
        RaiseUnauthorizedException("You do not have permission to execute X11SessionAddCaptureFormat stored procedure.");
      }

      // Only SqlException is caught and passed to RaiseError; any other exception, including one
      // thrown while resolving the connection string, leaves this method unchanged.
      try
      {
        string storedProcedureName = "X11SessionAddCaptureFormat";
        // The connection targets the audit store database resolved from auditStoreDatabaseId, not
        // the gateway database, and the using block closes it on every path.
        using (SqlConnection conn = new SqlConnection( GetAuditStoreDatabaseConnectionString(auditStoreDatabaseId) ) )
        {
        	conn.Open();
            using (SqlCommand cmd = CreateCommand(conn, storedProcedureName, true))
            {
              // Parameter names must match those of the target procedure exactly, because the
              // command is a stored procedure call and binds by name.
              cmd.Parameters.AddRange(new SqlParameter[]{
                 InputParameter("@SessionId", typeof(System.Guid), sessionId)
                ,InputParameter("@PixelFormat", typeof(byte), pixelFormat)
                ,InputParameter("@ColorMap", typeof(byte[]), colorMap.IsNull ? null : colorMap.Value)
              });
              cmd.ExecuteNonQuery();
            }
        }
      }
      catch (SqlException sql)
      {
        // RaiseError is the single path by which database failures reach the caller of this
        // procedure.
        RaiseError(sql);
      }
    }

    /// <summary>
    /// Represents the input parameter definition.
    /// </summary>
    public struct Input
    {
      /// <summary>
      /// Represents the input parameter 'AuditStoreId'.
      /// </summary>
      [InputMapping( 0 )]
      public int AuditStoreId;

      /// <summary>
      /// Represents the input parameter 'AuditStoreDatabaseId'.
      /// </summary>
      [InputMapping( 1 )]
      public int AuditStoreDatabaseId;

      /// <summary>
      /// Represents the input parameter 'SessionId'.
      /// </summary>
      [InputMapping( 2 )]
      public System.Guid SessionId;

      /// <summary>
      /// Represents the input parameter 'PixelFormat'.
      /// </summary>
      [InputMapping( 3 )]
      public byte PixelFormat;

      /// <summary>
      /// Represents the input parameter 'ColorMap'.
      /// </summary>
      [InputMapping( 4 )]
      public byte[] ColorMap;


      /// <summary>
      /// Initializes a new instance of the Input struct.
      /// </summary>
      /// <param name="auditStoreId">Initializer of the 'AuditStoreId' input parameter.</param>
      /// <param name="auditStoreDatabaseId">Initializer of the 'AuditStoreDatabaseId' input parameter.</param>
      /// <param name="sessionId">Initializer of the 'SessionId' input parameter.</param>
      /// <param name="pixelFormat">Initializer of the 'PixelFormat' input parameter.</param>
      /// <param name="colorMap">Initializer of the 'ColorMap' input parameter.</param>
      public Input( int auditStoreId, int auditStoreDatabaseId, System.Guid sessionId, byte pixelFormat, byte[] colorMap )
      {
        AuditStoreId = auditStoreId;
        AuditStoreDatabaseId = auditStoreDatabaseId;
        SessionId = sessionId;
        PixelFormat = pixelFormat;
        ColorMap = colorMap;
      }
    }

    /// <summary>
    /// Represents the execution variable definitions.
    /// </summary>
    public enum Variables
    {
      /// <summary>
      /// Represents the 'AuditStoreId' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      AuditStoreId,

      /// <summary>
      /// Represents the 'AuditStoreDatabaseId' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      AuditStoreDatabaseId,

      /// <summary>
      /// Represents the 'SessionId' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      SessionId,

      /// <summary>
      /// Represents the 'PixelFormat' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      PixelFormat,

      /// <summary>
      /// Represents the 'ColorMap' variable.
      /// </summary>
      [VariableAttribute(Direction.Input)]
      ColorMap
    }
  }
}
