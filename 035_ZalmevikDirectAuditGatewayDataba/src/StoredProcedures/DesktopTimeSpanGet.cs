/*
 * Queries one audit store database for a single session's desktop wash events, returning each
 * event's timestamp and audit flag together with the desktop's GUID and name. The SQL text is
 * built with string.Format, the connection string is looked up from the audit database id, and the
 * rows go out through the inherited Execute, with the Output struct's ColumnMapping fields
 * describing the returned columns in SELECT order. A SqlException is passed to RaiseError rather
 * than leaving the procedure.
 */
using System;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
  public class DesktopTimeSpanGet:
    GatewayStoredProcedure<DesktopTimeSpanGet, DesktopTimeSpanGet.Input,
    DesktopTimeSpanGet.Output, DesktopTimeSpanGet.Variables>
  {
    public enum Variables
    {
      /// <summary>
      /// The (int) casts in Input tie each field to a variable by enum position, SessionId 0 and
      /// AuditDatabaseId 1, so reordering these members changes that mapping.
      /// </summary>
      [Variable(Direction.Input)]
      SessionId,
      [Variable(Direction.Input)]
      AuditDatabaseId
    }

    public struct Input
    {
      public Input(Guid sessionId, int auditDatabaseId)
      {
        AuditDatabaseId = auditDatabaseId;
        SessionId = sessionId;
      }
      [InputMapping((int)Variables.SessionId)]
      public Guid SessionId;
      [InputMapping((int)Variables.AuditDatabaseId)]
      public int AuditDatabaseId;
    }

    public struct Output
    {
      [ColumnMapping(typeof(WashEvent), (int)WashEvent.TimeStamp)]
      public long TimeStamp;
      [ColumnMapping(typeof(WashEvent), (int)WashEvent.IsAudit)]
      public bool Audited;
      [ColumnMapping(typeof(DesktopInfo), (int)DesktopInfo.DesktopGuid)]
      public Guid DesktopGuid;
      [ColumnMapping(typeof(DesktopInfo), (int)DesktopInfo.DesktopName)]
      public string DesktopName;
    }

    [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
    public static void StoredProcedure(string clientVersion, Guid sessionId, int auditDatabaseId)
    {
      // The cast to int makes the format place the number 13 in the WHERE clause; without it
      // string.Format would write the member name Desktop, which SQL would read as an identifier.
      // The LEFT JOIN keeps a wash event that has no DesktopInfo row, and then DesktopGuid and
      // DesktopName come back NULL.
      string commandText = string.Format(
          @" SELECT  " +
          @" [WashEvent].[TimeStamp] , " +
          @" [WashEvent].[IsAudit] , " +
          @" [DesktopInfo].[DesktopGuid] , " +
          @" [DesktopInfo].[DesktopName]  " +
          @" FROM " +
          @" [WashEvent] " +
          @" LEFT JOIN " +
          @" [DesktopInfo] " +
          @" on " +
          @" [WashEvent].[DesktopGuid] " +
          @" = " +
          @" [DesktopInfo].[DesktopGuid] " +
          @" WHERE " +
          @" [WashEvent].[SessionId] " +
          @" = " +
          @" @SessionId " +
          @" AND " +
          @" [WashEvent].[Event]  = {0}",
          (int)WashEventType.Desktop
          );

      try
      {
        string auditConnectionString = GetAuditStoreDatabaseConnectionString(auditDatabaseId);
        // The using blocks dispose the command and then the connection even if Execute throws; the
        // connection is opened before the command is created and run.
        using (SqlConnection connection = new SqlConnection(auditConnectionString))
        {
          connection.Open();
          using (SqlCommand command = CreateCommand(connection, commandText))
          {
            command.Parameters.AddRange(new[]
            {
              InputParameter("@SessionId", typeof(Guid), sessionId),
              InputParameter("@AuditDatabaseId", typeof(int), auditDatabaseId)
            });

            Execute(command);
          }
        }
      }
      catch (SqlException e)
      {
        // Only SqlException is caught; any other exception type propagates to the caller.
        RaiseError(e);
      }
    }
  }
}
