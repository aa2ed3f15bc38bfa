/*
 * Collects maximum column lengths as integer constants, each named Prefix_Column. Being const,
 * each value is compiled into the code that uses it, so changing one means rebuilding those
 * callers.
 */
using System.Data.SqlClient;


namespace Zalmevik.DirectAudit.AuditDatabase.Tables
{
    public class MaxLengthConstraints
    {
        public const int Session_MachineName = 255;
        public const int Session_MachinePrincipal = 255;
        public const int Session_UserName = 511;
        public const int Session_UnixName = 50;
        public const int Session_DisplayName = 255;
        public const int Session_Tty = 128;
        /// <summary>
        /// 255 is the same size that WindowsSessionSetClientName passes with its client name
        /// parameter.
        /// </summary>
        public const int Session_ClientName = 255;

        public const int Command_Command = 2048;

        /// <summary>
        /// A value of -1 follows the SqlClient convention for a (max) column size rather than a
        /// fixed limit, and the other -1 entries below share that meaning.
        /// </summary>
        public const int RawData_Tag = -1;

        public const int Collector_CollectorName = 255;
        public const int Collector_StateDescription = 255;
        public const int Collector_CollectorVersion = 255;
        public const int Collector_AuditStoreDBVersion = 255;

        public const int Agent_AuditMachineName = 255;
        public const int Agent_StateDescription = 255;
        public const int Agent_AgentVersion = 255;

        public const int WashEvent_Module = 512;
        public const int WashEvent_Text = -1;

        public const int SessionDetail_Comment = -1;

        public const int Status_Comment = -1;
    }
}
