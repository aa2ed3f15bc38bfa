/*
 * Queries one audit store database for a session's desktop wash events, returning each event's
 * system time, desktop name and audit flag in sequence order. The SQL is composed by
 * SqlHelper.Build from table types, column members and variable members, the parameters come from
 * an Input built from the procedure's own arguments, and a SqlException is handed to RaiseError.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class DirectAuthorizeDesktopsGet : GatewayStoredProcedure<DirectAuthorizeDesktopsGet, DirectAuthorizeDesktopsGet.Input,
    DirectAuthorizeDesktopsGet.Output, DirectAuthorizeDesktopsGet.Variables>
  {

    public enum Variables
    {
      [Variable(Direction.Input)]
      SessionId,
      [Variable(Direction.Input)]
      AuditDatabaseId
    }

    public struct Input
    {
      public Input(Guid sessionId, int auditDatabaseId)
      {
        this.AuditDatabaseId = auditDatabaseId;
        this.SessionId = sessionId;
      }

      [InputMapping((int)Variables.SessionId)]
      public Guid SessionId;
      [InputMapping((int)Variables.AuditDatabaseId)]
      public int AuditDatabaseId;
    }

    /// <summary>
    /// Fields follow the SELECT order, SystemTime, DesktopName, then IsAudit, each tied to its
    /// source column by ColumnMapping.
    /// </summary>
    public struct Output
    {
      [ColumnMapping(typeof(WashEvent), (int)WashEvent.SystemTime)]
      public long SystemTime;
      [ColumnMapping(typeof(DesktopInfo), (int)DesktopInfo.DesktopName)]
      public string DesktopName;
      [ColumnMapping(typeof(WashEvent), (int)WashEvent.IsAudit)]
      public bool Audited;
    }

    [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
    {
      // The INNER JOIN drops any desktop wash event whose DesktopGuid has no DesktopInfo row, the
      // Event test keeps only type 13 (WashEventType.Desktop), and ORDER BY SequenceNumber returns
      // the events in sequence order.
      string commandText = SqlHelper.Build
      (
        "SELECT", WashEvent.SystemTime, ",", DesktopInfo.DesktopName, ",", WashEvent.IsAudit,
        "FROM", typeof(WashEvent),
        "INNER JOIN", typeof(DesktopInfo),
          "ON", WashEvent.DesktopGuid, "=", DesktopInfo.DesktopGuid,
        "WHERE", WashEvent.SessionId, "=", Variables.SessionId,
          "AND", WashEvent.Event, "=", WashEventType.Desktop,
        "ORDER BY", WashEvent.SequenceNumber
      );

      try
      {
        string auditConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
        using (SqlConnection connection = new SqlConnection(auditConnectionString))
        {
          connection.Open();
          using (SqlCommand command = CreateCommand(connection, commandText))
          {
            // The Input holds the same session id and database id the procedure received, so the
            // SessionId variable in the WHERE clause is given the caller's value.
            command.Parameters.AddRange(Parameters(new Input(sessionId, auditDatabaseId)));
            Execute(command);
          }
        }
      }
      catch (SqlException e)
      {
        // Only SqlException is routed here; other exception types propagate.
        RaiseError(e);
      }
    }
  }
}
