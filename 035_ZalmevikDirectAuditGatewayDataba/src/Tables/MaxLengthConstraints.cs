/*
 * Holds fixed maximum lengths for string columns of the Session, SessionDetail, Status and
 * WashSession tables as compile-time constants, named by table and column.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
    public class MaxLengthConstraints
    {
        #region Session Table

        public const int Session_MachineName = 255;
        public const int Session_MachinePrincipal = 255;
        public const int Session_AgentSid = 85;
        public const int Session_TimeZone = 64;
        public const int Session_UserName = 511;
        public const int Session_UnixName = 50;
        public const int Session_DisplayName = 255;
        public const int Session_AdUserSid = 85;
        public const int Session_Tty = 128;
        public const int Session_ClientName = 255;
        public const int Session_AuditStoreName = 64;
        public const int Session_Thumbprint = 40;
        public const int Session_Signature = 255;

        #endregion

        #region SessionDetail Table
        /// <summary>
        /// Unlike the other constants, -1 is not a usable length, so any code that compares a
        /// string length against it must handle it separately. Status_Comment below works the same
        /// way.
        /// </summary>
        public const int SessionDetail_Comment = -1;
        #endregion

        #region EventSessionComment Table
        public const int Status_Comment = -1;
        #endregion

        #region EventSessionComment Table
        public const int Status_Auditor = 255;
        #endregion

        #region WashSession
        /// <summary>
        /// Larger than any Session limit here, since a color map value can be much longer than a
        /// name.
        /// </summary>
        public const int WashSession_ColorMap = 2048;
        #endregion

    }
}
