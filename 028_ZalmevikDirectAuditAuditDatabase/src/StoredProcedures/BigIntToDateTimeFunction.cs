using System;
using Microsoft.SqlServer.Server;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Convert a big int to a DateTime value.
    /// </summary>
    public partial class BigIntToDateTimeFunction : AuditDatabaseStoredProcedure<BigIntToDateTimeFunction, BigIntToDateTimeFunction.Input, BigIntToDateTimeFunction.Output, BigIntToDateTimeFunction.Variables>
    {
        public struct Output { }
        [SqlFunction(Name = "BigIntToDateTimeFunction")]
        [Common.SqlClr.StoredProcedureAttribute(ExecuteAs = System.Security.Principal.WellKnownSidType.LocalSystemSid, ExecuteBy="managementdb", AsFunction=true, ReturnType="DateTime")]
        public static DateTime StoredProcedure(long timeTicks)
        {
            // The value is read as .NET DateTime ticks of 100 ns from 0001-01-01, for example
            // 10,000,000 ticks is one second past that point. Values below zero or past
            // DateTime.MaxValue throw ArgumentOutOfRangeException.
            return new DateTime(timeTicks);
        }

        public struct Input
        {
            [InputMapping(0)]
            public long SystemTime; // This should be in "System Time" ticks - not Unix Epoch time!

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="systemTime"></param>
            public Input(long systemTime)
            {
                SystemTime = systemTime;
            }
        }

        /// <summary>
        /// Variables enum.
        /// </summary>
        public enum Variables
        {
            [Variable(Direction.Input)]
            SystemTime = 0
        }
    }
}
