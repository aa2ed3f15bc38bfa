using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Part of SetSessionsTerminated partial class.
    /// 
    /// Define input parameters to simplify stored procedure invoking.
    /// Define output parameters to simplify mapping of reader objects.
    /// 
    /// </summary>
    public partial class SetSessionsTerminated
    {
        /// <summary>
        /// Input properties are annotated with InputMappingAttribute.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Comma-separated Guid list. Empty entries are ignored by the procedure.
            /// </summary>
            [InputMapping(0)]
            public string SessionIds;

            /// <summary>
            /// The constructor for input column values.
            /// </summary>
            public Input(string sessionIds)
            {
                SessionIds = sessionIds;
            }
        }

        /// <summary>
        /// Output properties are annotated with OutputMappingAttribute.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Ordinal 1 lines up with Variables.Count. It holds the number of sessions actually
            /// updated.
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Parameters for T-SQL Statements associated with SetSessionsTerminated.
        /// Each parameter is annotated with VariableAttribute to represent the direction info.
        /// </summary>
        public enum Variables : int
        {
            [Variable(Direction.Input)]
            SessionIds = 0,

            [Variable(Direction.Output)]
            Count = 1,
        }
    }
}
