using System.Data;
using Zalmevik.DirectAudit.Common.SqlClr;

namespace Zalmevik.DirectAudit.AuditDatabase.StoredProcedures
{
    /// <summary>
    /// Part of session data integrity partial class.
    /// 
    /// Define input parameters to simplify stored procedure invoking.
    /// Define output parameters to simplify mapping of reader objects.
    /// 
    /// </summary>
    public partial class SessionDataIntegrityStatusGet
    {
        /// <summary>
        /// Input properties are annotated with InputMappingAttribute.
        /// </summary>
        public struct Input
        {
            /// <summary>
            /// Ordinal 0 lines up with Variables.SessionId.
            /// </summary>
            [InputMapping(0)]
            public System.Guid SessionId;

            /// <summary>
            /// The constructor for input column values.
            /// </summary>
            public Input(System.Guid sessionId)
            {
                SessionId = sessionId;
            }
        }

        /// <summary>
        /// Output properties are annotated with OutputMappingAttribute.
        /// </summary>
        public struct Output
        {
            /// <summary>
            /// The ordinals match the Variables values below; Status is 1 and Source is 2.
            /// </summary>
            [OutputMapping(1, SqlDbType.Int)]
            public int Status;

            /// <summary>
            /// Source holds strings such as "RawData (Id: 123)". It is capped at 64 characters.
            /// </summary>
            [OutputMapping(2, SqlDbType.NVarChar, 64)]
            public string Source;
        }

        /// <summary>
        /// Parameters for T-SQL Statements associated with SessionDataIntegrityStatusGet.
        /// Each parameter is annotated with VariableAttribute to represent the direction info.
        /// </summary>
        public enum Variables : int
        {
            [Variable(Direction.Input)]
            SessionId = 0,

            [Variable(Direction.Output)]
            Status = 1,

            [Variable(Direction.Output)]
            Source = 2,
        }
    }
}
