/*
 * SMTP option keys, numbered 0 to 4: SSL, delivery method, retries and credentials.
 */
namespace Zalmevik.Cloud.Core.Interfaces
{
    public enum SmtpOptionFields
    {
        EnableSsl = 0,
        SmtpDeliveryMethod = 1,
        MaxRetires = 2,
        UserName = 3,
        Password = 4
    }
}
