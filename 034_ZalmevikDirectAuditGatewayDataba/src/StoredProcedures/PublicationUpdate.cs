/*
 * Records that the calling user published a location at a given time. It updates the matching
 * Publication row, or inserts one when none exists. After the version check and the
 * CanUpdatePublication check, one batch tests for the location, runs either the UPDATE or the
 * INSERT, and stores @@ROWCOUNT in Count. Both branches write UserSid as LastPublishedBy, and that
 * SID is returned to the caller only when Count is above zero.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Zalmevik.DirectAudit.GatewayDatabase.Tables;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.GatewayDatabase.StoredProcedures
{
    public class PublicationUpdate
        : GatewayStoredProcedure<PublicationUpdate, PublicationUpdate.Input, PublicationUpdate.Output,
            PublicationUpdate.Variables>
    {
        /// <summary>
        /// The ordinals match the mapping indexes: Location 0, LastPublishedTime 1, LastPublishedBy
        /// 2 and Count 3. The returned lastPublishedBy comes from UserSid in C# after the batch,
        /// not from this variable.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)] Location,
            [Variable(Direction.Input)] LastPublishedTime,
            [Variable(Direction.Output)] LastPublishedBy,
            [Variable(Direction.Output)] Count
        }

        public struct Input
        {
            [InputMapping(0)] public string Location;

            [InputMapping(1)] public DateTime LastPublishedTime;

            public Input(string location, DateTime lastPublishedTime)
            {
                Location = location;
                LastPublishedTime = lastPublishedTime;
            }
        }

        public struct Output
        {
            [OutputMapping(2, SqlDbType.VarBinary, 85)]
            public byte[] LastPublishedBy;

            [OutputMapping(3, SqlDbType.Int)] public int Count;
        }

        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "user")]
        public static void StoredProcedure(
            string clientVersion,
            string location,
            DateTime lastPublishedTime,
            out byte[] lastPublishedBy,
            out int count)
        {
            CheckVersion(clientVersion);
            if (!CanUpdatePublication)
            {
                RaiseUnauthorizedException("You have no permission to execute PublicationUpdate stored procedure.");
            }
            // It is set first because an out parameter must be assigned on every path. It stays
            // null when no row was touched.
            lastPublishedBy = null;
            // The UPDATE changes only the time and the publisher, with Location as the match key.
            // The INSERT branch supplies all three columns for a new location.
            string commandText = Build(
                "IF EXISTS (SELECT 1 FROM", typeof(Publication), WHERE,
                Publication.Location, EQUAL, Variables.Location, RPAR,
                BEGIN,
                UPDATE, typeof(Publication), SET,
                List(
                    ToSql(Publication.LastPublishedTime, EQUAL, Variables.LastPublishedTime),
                    ToSql(Publication.LastPublishedBy, EQUAL, UserSid)
                    ),
                WHERE, Publication.Location, EQUAL, Variables.Location,
                END,
                ELSE,
                BEGIN,
                INSERT_INTO, typeof(Publication),
                LPAR,
                List(Publication.Location, Publication.LastPublishedTime, Publication.LastPublishedBy),
                RPAR,
                VALUES,
                LPAR,
                List(Variables.Location, Variables.LastPublishedTime, UserSid),
                RPAR,
                END,
                SET, Variables.Count, "=@@ROWCOUNT");
            using (SqlCommand command = CreateCommand(commandText))
            {
                SqlParameter[] parameters = Parameters(new Input(location, lastPublishedTime));
                command.Parameters.AddRange(SqlHelper.DefineReferenceTableColumn(parameters, Variables.Location,
                    Publication.Location));
                SqlContext.Pipe.ExecuteAndSend(command);
                count = 0;
                SqlHelper.GetValue(command, Variables.Count, ref count);
            }
            // For example, a Count of 1 from either branch returns the caller's SID, while a Count
            // of 0 leaves lastPublishedBy null.
            if (count > 0)
            {
                lastPublishedBy = UserSid;
            }
        }
    }
}
