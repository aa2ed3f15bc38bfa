namespace Zalmevik.DirectAudit.Common.Controls
{
    /// <summary>
    /// The SMTP settings control of the DirectAudit consoles: 076's control, kept in this part's
    /// own SmtpConfig store, which also holds the mail subject.
    /// </summary>
    public class SmtpConfigControl : Zalmevik.DirectControl.Util.UI.SmtpConfigControl
    {
        /// <summary>
        /// When false, ApplyData leaves the stored settings as they are.
        /// </summary>
        public bool SaveData { get; set; }

        public string Subject { get; set; }

        public new void LoadData()
        {
            SenderName = SmtpConfig.SenderName;
            SenderEmail = SmtpConfig.SenderEmail;
            RecipientName = SmtpConfig.RecipentName;
            RecipientEmail = SmtpConfig.RecipentEmail;
            SmtpServer = SmtpConfig.Server;
            SmtpPort = SmtpConfig.Port;
            if (!string.IsNullOrEmpty(SmtpConfig.Subject))
            {
                Subject = SmtpConfig.Subject;
            }
            IsAuthenticate = SmtpConfig.IsAuthenticate;
            if (IsAuthenticate)
            {
                AuthName = SmtpConfig.AuthName;
                IsEnabledSsl = SmtpConfig.IsEnableAuthSsl;
            }
        }

        public new void ApplyData()
        {
            if (!SaveData)
            {
                return;
            }
            SmtpConfig.SenderName = SenderName;
            SmtpConfig.SenderEmail = SenderEmail;
            SmtpConfig.RecipentName = RecipientName;
            SmtpConfig.RecipentEmail = RecipientEmail;
            SmtpConfig.Server = SmtpServer;
            SmtpConfig.Port = SmtpPort;
            SmtpConfig.Subject = Subject;
            if (IsAuthenticate)
            {
                SmtpConfig.AuthName = AuthName;
                SmtpConfig.IsEnableAuthSsl = IsEnabledSsl;
            }
            else
            {
                SmtpConfig.AuthName = string.Empty;
            }
        }
    }
}
