using System;
using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Part of SessionUpdateComment partial class.
    /// 
    /// Define input parameters to simplify stored procedure invoking.
    /// Define output parameters to simplify mapping of reader objects.
    /// 
    /// </summary>
    public partial class SessionUpdateComment
    {
        /// <summary>
        /// Input properties are annotated with InputMappingAttribute.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Ordinals 0 and 1 line up with Variables.SessionId and Variables.Comment.
            /// </summary>
            [InputMapping(0)]
            public Guid SessionId;

            [InputMapping(1)]
            public string Comment;

            /// <summary>
            /// The constructor for input column values.
            /// </summary>
            public Input(Guid sessionId, string comment)
            {
                SessionId = sessionId;
                Comment = comment;
            }
        }

        /// <summary>
        /// Output properties are annotated with OutputMappingAttribute.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// Ordinal 2 lines up with Variables.Count. It holds the rows affected by whichever of
            /// the update or insert ran.
            /// </summary>
            [OutputMapping(2, SqlDbType.Int)]
            public int Count;
        }

        /// <summary>
        /// Parameters for T-SQL Statements associated with SessionUpdateComment.
        /// Each parameter is annotated with VariableAttribute to represent the direction info.
        /// </summary>
        public enum Variables : int
        {
            [Variable(Direction.Input)]
            SessionId = 0,

            [Variable(Direction.Input)]
            Comment = 1,

            [Variable(Direction.Output)]
            Count = 2,
        }
    }
}
