/*
 * Counts collectors as connected or disconnected based on how long ago each last updated, and
 * returns both numbers as out parameters. One batch runs two SELECTs over the Collector table,
 * each assigning an output parameter. Both values are read back through the Variables members
 * after ExecuteAndSend.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class CollectorCountGetV2 : AuditDatabaseStoredProcedure<CollectorCountGetV2, CollectorCountGetV2.Input, CollectorCountGetV2.Output,
                                              CollectorCountGetV2.Variables>
    {
        public struct Input { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb")]
        public static void StoredProcedure(string clientVersion, out int connectedCount, out int disconnectedCount)
        {
            CheckVersion(clientVersion);

            // A collector counts as connected when the seconds since LastUpdateTime are at most
            // twice its UpdateInterval. With UpdateInterval 60, an update 100 s ago is connected
            // (100 <= 120) and one 130 s ago is disconnected. Rows where either column is NULL
            // match neither comparison and appear in neither count.
            var commandString = @" SELECT  @ConnectedCount  =  COUNT(
  [Collector].[CollectorName]
)
  FROM
  [Collector]
  WHERE
  DATEDIFF(second,
  [Collector].[LastUpdateTime]

  , GETUTCDATE())
  <=  [Collector].[UpdateInterval]
   * 2
   SELECT
  @DisconnectedCount  =  COUNT(
  [Collector].[CollectorName]
)
  FROM
  [Collector]
  WHERE
  DATEDIFF(second,
  [Collector].[LastUpdateTime]

  , GETUTCDATE())
  >  [Collector].[UpdateInterval]
   * 2
 ";
            using (var command = CreateCommand(commandString))
            {
                command.Parameters.AddRange(new[] { OutputParameter("@ConnectedCount", SqlDbType.Int, 0),
                                                    OutputParameter("@DisconnectedCount", SqlDbType.Int, 0) });

                SqlContext.Pipe.ExecuteAndSend(command);

                // Both out parameters need definite assignment before they can be passed by ref to
                // GetValue.
                connectedCount = 0;
                disconnectedCount = 0;
                SqlHelper.GetValue(command, Variables.ConnectedCount, ref connectedCount);
                SqlHelper.GetValue(command, Variables.DisconnectedCount, ref disconnectedCount);
            }
        }

        public struct Output
        {
            [OutputMapping(0, SqlDbType.Int)]
            public int ConnectedCount;
            [OutputMapping(1, SqlDbType.Int)]
            public int DisconnectedCount;
        }

        public enum Variables
        {
            /// <summary>
            /// The explicit values 0 and 1 line up with the OutputMapping indexes in Output.
            /// </summary>
            [Variable(Direction = Direction.Output)]
            ConnectedCount = 0,
            [Variable(Direction = Direction.Output)]
            DisconnectedCount = 1,
        }
    }
}
