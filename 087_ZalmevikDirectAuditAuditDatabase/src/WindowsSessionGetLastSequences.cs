/*
 * Returns the highest sequence number stored so far for a session's data rows and for its event
 * rows, as a SQL CLR stored procedure with two integer outputs. One batch runs two independent
 * SELECTs, one per table, and both filter on the same @SessionId. After the batch runs through the
 * pipe, the procedure copies the outputs into the out arguments, which start at 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    public class WindowsSessionGetLastSequences : AuditDatabaseStoredProcedure<WindowsSessionGetLastSequences, WindowsSessionGetLastSequences.Input, WindowsSessionGetLastSequences.Output, WindowsSessionGetLastSequences.Variables>
    {
        public enum Variables
        {
            [Variable(Direction.Input)] SessionId,
            [Variable(Direction.Output)] DataLastSequence,
            [Variable(Direction.Output)] EventLastSequence
        }
        public struct Input
        {
            [InputMapping(0)] public Guid SessionId;
            public Input(Guid sessionId)
            {
                SessionId = sessionId;
            }
        }
        public struct Output
        {
            /// <summary>
            /// Positions 1 and 2 follow SessionId at 0, the same order as the Variables members.
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)] public int DataLastSequence;
            [OutputMapping(2, SqlDbType.Int)] public int EventLastSequence;
        }
        [Zalmevik.DirectAudit.Common.SqlClr.StoredProcedureAttribute(ExecuteAs=WellKnownSidType.LocalSystemSid, ExecuteBy="collector")]
        public static void StoredProcedure(string clientVersion, Guid sessionId, out int dataLastSequence, out int eventLastSequence)
        {
            CheckVersion(clientVersion);
            // MAX over no rows yields NULL, and ISNULL turns that into 0. For example, a session
            // with data sequences 1 to 5 and no events returns 5 and 0.
            string query = @" SELECT @DataLastSequence = ISNULL(MAX( " + F(WashData.SequenceNumber) + @"), 0) "
                + @" FROM " + T(WashData.Table) 
                + @" WHERE " + F(WashData.SessionId) + " = @SessionId "
                + @" SELECT @EventLastSequence = ISNULL(MAX( " + F(WashEvent.SequenceNumber) + @"), 0) "
                + @" FROM " + T(WashEvent.Table) + " WHERE " + F(WashEvent.SessionId) + " = @SessionId ";
            using(SqlCommand command = CreateCommand(query))
            {
                command.Parameters.AddRange(new SqlParameter [] { InputParameter("@SessionId", typeof(Guid), sessionId),
                    OutputParameter("@DataLastSequence", SqlDbType.Int, 0),
                    OutputParameter("@EventLastSequence", SqlDbType.Int, 0)});
                SqlContext.Pipe.ExecuteAndSend(command);
                // Zero matches what ISNULL returns for a session with no rows, so an unset out
                // argument and an empty session read the same.
                dataLastSequence = 0;
                eventLastSequence = 0;
                SqlHelper.GetValue(command, Variables.DataLastSequence, ref dataLastSequence);
                SqlHelper.GetValue(command, Variables.EventLastSequence, ref eventLastSequence);
            }
        }
    }

}
