using System;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Part of LongRunningUnixSessionsGet partial class.
    /// 
    /// Define input parameters to simplify stored procedure invoking.
    /// Define output parameters to simplify mapping of reader objects.
    /// 
    /// </summary>
    public partial class LongRunningUnixSessionsGet
    {
        /// <summary>
        /// Input properties are annotated with InputMappingAttribute.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Ordinal 0 lines up with Variables.Days.
            /// </summary>
            [InputMapping(0)]
            public int Days;

            /// <summary>
            /// The constructor for input column values.
            /// </summary>
            public Input(int days)
            {
                Days = days;
            }
        }

        /// <summary>
        /// Output properties are annotated with ColumnMappingAttribute.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Maps to column index 5 of the Session table type. It is read from the single
            /// SessionId column the procedure returns.
            /// </summary>
            [ColumnMapping(typeof(Zalmevik.DirectAudit.AuditDatabase.Tables.Session), 5)]
            public Guid SessionId;
        }

        /// <summary>
        /// Parameters for T-SQL Statements associated with LongRunningUnixSessionsGet.
        /// Each parameter is annotated with VariableAttribute to represent the direction info.
        /// </summary>
        public enum Variables : int
        {
            [Variable(Direction.Input)]
            Days = 0,
        }
    }
}
