/// <summary>
/// Store and retrieve SMTP server information.
/// </summary>
namespace Zalmevik.DirectAudit.Common
{
    using Zalmevik.Garratia;
    using Zalmevik.DirectAudit.Common.Logic;

    /// <summary>
    /// Keeps the SMTP mail settings as registry values under RegistrySchema.Common.AUDIT_KEY, read
    /// through RegistryReader and written through RegistryWriter. Every property touches the
    /// registry on each access with no cached field, so a write is seen by the next read.
    /// </summary>
    public static class SmtpConfig
    {
        /// <summary>
        /// These strings are the registry value names; if one is renamed, the getter no longer
        /// finds values stored under the old name.
        /// </summary>
        const string SENDER_NAME = "SmtpSenderName";
        const string SENDER_EMAIL = "SmtpSenderEmail";
        const string RECIPENT_NAME = "SmtpRecipentName";
        const string RECIPENT_EMAIL = "SmtpRecipentEmail";
        const string SMTP_SERVER = "SmtpServer";
        const string SMTP_PORT = "SmtpPort";
        const string AUTH_NAME = "SmtpAuthName";
        const string AUTH_SSL = "SmtpAuthSsl";
        const string SUPPORT_EMAIL = "SmtpZalmevikSupport";
        const string SUPPORT_DEFAULT = "support@vendor.example";
        const string SUBJECT = "Subject";

        /// <summary>
        /// Serializes every registry read and write in this class within the process. A group of
        /// several property reads is still not one consistent snapshot, because each read takes and
        /// releases the lock separately.
        /// </summary>
        static readonly object g_lock = new object();

        public static string SenderName
        {
            get 
            {
                lock (g_lock)
                {
                    return RegistryReader.GetUserString(RegistrySchema.Common.AUDIT_KEY, SENDER_NAME, false, string.Empty);
                }
            }
            set
            {
                lock (g_lock)
                {
                    // The value is handed to the writer as given; no null or empty check is made
                    // here.
                    RegistryWriter.WriteUserString(RegistrySchema.Common.AUDIT_KEY, SENDER_NAME, value);
                }
            }
        }

        public static string SenderEmail
        {
            get
            {
                lock (g_lock)
                {
                    return RegistryReader.GetUserString(RegistrySchema.Common.AUDIT_KEY, SENDER_EMAIL, false, string.Empty);
                }
            }
            set
            {
                lock (g_lock)
                {
                    RegistryWriter.WriteUserString(RegistrySchema.Common.AUDIT_KEY, SENDER_EMAIL, value);
                }
            }
        }

        public static string RecipentName
        {
            get
            {
                lock (g_lock)
                {
                    return RegistryReader.GetUserString(RegistrySchema.Common.AUDIT_KEY, RECIPENT_NAME, false, string.Empty);
                }
            }
            set
            {
                lock (g_lock)
                {
                    RegistryWriter.WriteUserString(RegistrySchema.Common.AUDIT_KEY, RECIPENT_NAME, value);
                }
            }
        }

        public static string RecipentEmail
        {
            get
            {
                lock (g_lock)
                {
                    return RegistryReader.GetUserString(RegistrySchema.Common.AUDIT_KEY, RECIPENT_EMAIL, false, string.Empty);
                }
            }
            set
            {
                lock (g_lock)
                {
                    RegistryWriter.WriteUserString(RegistrySchema.Common.AUDIT_KEY, RECIPENT_EMAIL, value);
                }
            }
        }

        public static string Server
        {
            get
            {
                lock (g_lock)
                {
                    return RegistryReader.GetUserString(RegistrySchema.Common.AUDIT_KEY, SMTP_SERVER, false, string.Empty);
                }
            }
            set
            {
                lock (g_lock)
                {
                    RegistryWriter.WriteUserString(RegistrySchema.Common.AUDIT_KEY, SMTP_SERVER, value);
                }
            }

        }

        /// <summary>
        /// Uses the plain value name Subject rather than an Smtp-prefixed name like the other
        /// settings.
        /// </summary>
        public static string Subject
        {
            get
            {
                lock (g_lock)
                {
                    return RegistryReader.GetUserString(RegistrySchema.Common.AUDIT_KEY, SUBJECT, false, string.Empty);
                }
            }
            set
            {
                lock (g_lock)
                {
                    RegistryWriter.WriteUserString(RegistrySchema.Common.AUDIT_KEY, SUBJECT, value);
                }
            }
        }

        public static ushort Port
        {
            get
            {
                lock (g_lock)
                {
                    // 25 is passed as the fallback argument. The stored int is cast to ushort, so
                    // only stored values from 0 to 65535 come back unchanged.
                    return (ushort)RegistryReader.GetUserInt(RegistrySchema.Common.AUDIT_KEY, SMTP_PORT, false, 25);
                }
            }
            set
            {
                lock (g_lock)
                {
                    // The ushort widens to int for storage, so any value written here reads back
                    // unchanged.
                    RegistryWriter.WriteUserInt(RegistrySchema.Common.AUDIT_KEY, SMTP_PORT, value);
                }
            }
        }

        public static string AuthName
        {
            get
            {
                lock (g_lock)
                {
                    return RegistryReader.GetUserString(RegistrySchema.Common.AUDIT_KEY, AUTH_NAME, false, string.Empty);
                }
            }
            set
            {
                lock (g_lock)
                {
                    RegistryWriter.WriteUserString(RegistrySchema.Common.AUDIT_KEY, AUTH_NAME, value);
                }
            }
        }

        public static bool IsAuthenticate
        {
            get
            {
                // Takes no lock itself; the AuthName getter does the locking. A non-empty stored
                // name alone turns authentication on.
                return !string.IsNullOrEmpty(AuthName);
            }
        }

        public static bool IsEnableAuthSsl
        {
            get
            {
                lock (g_lock)
                {
                    // Only a stored 1 reads as true; 0, any other number, or the fallback 0 reads
                    // as false.
                    return 1 == RegistryReader.GetUserInt(RegistrySchema.Common.AUDIT_KEY, AUTH_SSL, false, 0);
                }
            }
            set
            {
                lock (g_lock)
                {
                    // Writes 1 or 0, the two values the getter tells apart.
                    RegistryWriter.WriteUserInt(RegistrySchema.Common.AUDIT_KEY, AUTH_SSL, value ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Has no setter, so this class only ever reads this value and never writes it.
        /// </summary>
        public static string SupportEmail
        {
            get
            {
                lock (g_lock)
                {
                    return RegistryReader.GetUserString(RegistrySchema.Common.AUDIT_KEY, SUPPORT_EMAIL, false, string.Empty);
                }
            }
        }
    }
}
