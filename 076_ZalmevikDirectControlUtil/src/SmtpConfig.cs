using System;
using Microsoft.Win32;

namespace Zalmevik.DirectControl.Util
{
	/// <summary>
	/// Mail settings stored as values under the current user's product key. Every read and write
	/// takes g_lock. Getters return null if the key or the value is missing, or if the value is not
	/// a string.
	/// </summary>
	public static class SmtpConfig
	{
        private const string SENDER_NAME = "SmtpSenderName";
        private const string SENDER_EMAIL = "SmtpSenderEmail";
        private const string RECIPENT_NAME = "SmtpRecipentName";
        private const string RECIPENT_EMAIL = "SmtpRecipentEmail";
        private const string SMTP_SERVER = "SmtpServer";
        private const string SMTP_PORT = "SmtpPort";
        private const string AUTH_NAME = "SmtpAuthName";
        private const string AUTH_SSL = "SmtpAuthSsl";
        private const string SUPPORT_EMAIL = "SmtpZalmevikSupport";
        private static string SUPPORT_DEFAULT = Zalmevik.Garratia.Windows.Branding.Resources.SupportMail;

        private static object g_lock = new object();

        public static string SenderName
        {
            get
            {
                string value = String.Empty;
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(false);
                    if (rLocal != null)
                    {
                        value = rLocal.GetValue(SENDER_NAME) as string;
                    }
                }
                return value;
            }
            set
            {
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(true);
                    if (rLocal != null)
                    {
                        rLocal.SetValue(SENDER_NAME, value, RegistryValueKind.String);
                    }
                }
            }
        }

        public static string SenderEmail
        {
            get
            {
                string value = String.Empty;
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(false);
                    if (rLocal != null)
                    {
                        value = rLocal.GetValue(SENDER_EMAIL) as string;
                    }
                }
                return value;
            }
            set
            {
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(true);
                    if (rLocal != null)
                    {
                        rLocal.SetValue(SENDER_EMAIL, value, RegistryValueKind.String);
                    }
                }
            }
        }
        
        public static string RecipentName
        {
            get
            {
                string value = String.Empty;
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(false);
                    if (rLocal != null)
                    {
                        value = rLocal.GetValue(RECIPENT_NAME) as string;
                    }
                }
                return value;
            }
            set
            {
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(true);
                    if (rLocal != null)
                    {
                        rLocal.SetValue(RECIPENT_NAME, value, RegistryValueKind.String);
                    }
                }
            }
        }
        
        public static string RecipentEmail
        {
            get
            {
                string value = String.Empty;
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(false);
                    if (rLocal != null)
                    {
                        value = rLocal.GetValue(RECIPENT_EMAIL) as string;
                    }
                }
                return value;
            }
            set
            {
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(true);
                    if (rLocal != null)
                    {
                        rLocal.SetValue(RECIPENT_EMAIL, value, RegistryValueKind.String);
                    }
                }
            }
        }
       
        public static string Server
        {
            get
            {
                string value = String.Empty;
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(false);
                    if (rLocal != null)
                    {
                        value = rLocal.GetValue(SMTP_SERVER) as string;
                    }
                }
                return value;
            }
            set
            {
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(true);
                    if (rLocal != null)
                    {
                        rLocal.SetValue(SMTP_SERVER, value, RegistryValueKind.String);
                    }
                }
            }
        }
        
        public static UInt16 Port
        {
            get
            {
                UInt16 value = 0;
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(false);
                    if (rLocal != null && rLocal.GetValue(SMTP_PORT) != null)
                    {
                        // A value that is not numeric, or is outside the 0 to 65535 range, parses
                        // to 0, and 0 then falls back to port 25.
                        UInt16.TryParse(rLocal.GetValue(SMTP_PORT).ToString(), out value);
                    }
                    if (value == 0) 
                    {
                        value = 25;
                    }
                }
                return value;
            }
            set
            {
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(true);
                    if (rLocal != null)
                    {
                        // Stored as a DWord; the getter reads it back as text and parses it.
                        rLocal.SetValue(SMTP_PORT, value, RegistryValueKind.DWord);
                    }
                }
            }
       }

        public static bool IsAuthenticate
        {
            get
            {
                // Authentication counts as enabled whenever a non-empty AuthName is stored.
                return !String.IsNullOrEmpty(AuthName);
            }
        }
        
        public static string AuthName
        {
            get
            {
                string value = String.Empty;
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(false);
                    if (rLocal != null)
                    {
                        value = rLocal.GetValue(AUTH_NAME) as string;
                    }
                }
                return value;
            }
            set
            {
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(true);
                    if (rLocal != null)
                    {
                        // Null removes the stored value rather than writing an empty string, so
                        // IsAuthenticate becomes false.
                        if (value == null)
                        {
                            if (Array.Exists(rLocal.GetValueNames(), AUTH_NAME.Equals))
                            {
                                rLocal.DeleteValue(AUTH_NAME);
                            }
                        }
                        else
                        {
                            rLocal.SetValue(AUTH_NAME, value, RegistryValueKind.String);
                        }
                    }
                }
            }
        }
        public static bool IsEnableSsl
        {
            get
            {
                bool value = false;
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(false);
                    if (rLocal != null && rLocal.GetValue(AUTH_SSL)!=null)
                    {
                        int intValue = 0;
                        // Any nonzero integer means SSL is on; text that does not parse counts as
                        // off.
                        Int32.TryParse(rLocal.GetValue(AUTH_SSL).ToString(), out intValue);
                        value = (intValue != 0);
                    }
                }
                return value;
            }
            set
            {
                lock (g_lock)
                {
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(true);
                    if (rLocal != null)
                    {
                        rLocal.SetValue(AUTH_SSL, value ? 1 : 0, RegistryValueKind.DWord);
                    }
                }
            }
        }


        public static string SupportEmail
        {
            get
            {
                string value = String.Empty;
                lock (g_lock)
                {
                    // Opens the key for writing even on read, because a missing value is first
                    // seeded with the branding default. This can therefore create the key and
                    // write to it.
                    RegistryKey rLocal = Registry.GetCurrentUserRegistryKey(true);
                    if (rLocal != null)
                    {
                        if (!Array.Exists(rLocal.GetValueNames(), SUPPORT_EMAIL.Equals))
                        {
                            rLocal.SetValue(SUPPORT_EMAIL, SUPPORT_DEFAULT, RegistryValueKind.String);
                        }
                        value = rLocal.GetValue(SUPPORT_EMAIL) as string;
                    }
                }
                return value;
            }
        }
    }
}
