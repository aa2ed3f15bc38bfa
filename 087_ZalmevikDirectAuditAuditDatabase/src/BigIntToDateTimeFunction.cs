/*
 * Exposes a SQL CLR scalar function that turns a bigint tick count into a DateTime. The Input
 * struct and Variables enum describe its single SystemTime parameter for the shared
 * stored-procedure base, but the function body uses only its argument.
 */
using System;
using System.Security.Principal;
using Zalmevik.DirectAudit.Common.SqlClr;
using Microsoft.SqlServer.Server;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures {
    public class BigIntToDateTimeFunction : AuditDatabaseStoredProcedure<BigIntToDateTimeFunction,
        BigIntToDateTimeFunction.Input, BigIntToDateTimeFunction.Output, BigIntToDateTimeFunction.Variables> {
        /// <summary>
        ///     StoredProcedure Input/Output
        /// </summary>
        public struct Input {
            /// <summary>
            /// The index comes from Variables.SystemTime, the enum's first member, so it is 0.
            /// </summary>
            [InputMapping((int)Variables.SystemTime)]
            public Int64 SystemTime;

            public Input(Int64 systemTime) {
                SystemTime = systemTime;
            }
        }

        public enum Variables {
            [Variable(Direction.Input)]
            SystemTime
        }

        /// <summary>
        ///     (UTC) ticks * DateTimeKind.Unspecified
        /// </summary>
        [SqlFunction(Name = nameof(BigIntToDateTimeFunction))]
        [StoredProcedure(ExecuteAs = WellKnownSidType.LocalSystemSid, ExecuteBy = "managementdb", AsFunction = true, ReturnType = "DateTime")]
        public static DateTime StoredProcedure(Int64 timeTicks) {
            // Ticks are 100-nanosecond units counted from DateTime.MinValue, and the result has
            // Kind Unspecified. For example, 864000000000 ticks gives midnight one day after
            // MinValue. A negative value or one above DateTime.MaxValue.Ticks makes the
            // constructor throw ArgumentOutOfRangeException.
            var timestamp = new DateTime(timeTicks);
            return timestamp;
        }
    }
}
