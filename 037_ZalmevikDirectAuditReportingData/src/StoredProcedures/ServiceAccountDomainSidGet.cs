/*
 * Returns the service account's domain SID as a byte array, taken from SqlInstance.Current. No SQL
 * runs here; the client version check is the only step before it.
 */
using Microsoft.SqlServer.Server;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Tables=Zalmevik.DirectAudit.ReportingDatabase.Tables;

namespace Zalmevik.DirectAudit.ReportingDatabase.StoredProcedures
{
    public class ServiceAccountDomainSidGet : ReportingStoredProcedure<ServiceAccountDomainSidGet, ServiceAccountDomainSidGet.Input, ServiceAccountDomainSidGet.Output, ServiceAccountDomainSidGet.Variables>
    {
        public struct Input { }
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "reportingengine")]
        public static void StoredProcedure(string clientVersion, out Byte[] sid)
        {
            CheckVersion(clientVersion);
            sid = SqlInstance.Current.ServiceAccountDomainSid;
        }

        public struct Output
        {
            /// <summary>
            /// Maps the sid out parameter, which is the first one after clientVersion, as
            /// VarBinary. Index 0 follows the same numbering as the Add procedures, where Id, Name
            /// and Count are 0, 1 and 2.
            /// </summary>
            [OutputMapping(0, SqlDbType.VarBinary, 85)]
            public byte[] Sid;
        }

        public enum Variables
        {
            [Variable(Direction.Output)]
            Sid,
        }
    }
}
