/*
 * Holds the maximum lengths of table columns as constants, each named by table and column joined
 * with an underscore.
 */
namespace Zalmevik.DirectAudit.GatewayDatabase.Tables
{
	public class MaxLengthConstraints
	{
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
		/// <summary>
		/// A value of -1 is the size SqlClient uses for (max) columns, so these columns carry no
		/// fixed limit.
		/// </summary>
		public const int SessionDetail_Comment = -1;
		public const int Status_Comment = -1;
		public const int Status_Auditor = 255;
		public const int WashSession_ColorMap = 2048;
		public const int X11CaptureFormat_ColorMap = 2048;
		public const int X11Data_Data = -1;
		public const int X11Data_Thumbprint = 40;
		public const int X11Event_Module = 512;
		public const int X11Event_Text = -1;
		public const int X11Event_Thumbprint = 40;
	}
}
