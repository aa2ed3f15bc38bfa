using System.Security.Cryptography;
using System.Text;

namespace Zalmevik.DirectAudit.Common.Logic
{
    /// <summary>
    /// Secrets kept in the machine registry (the collector's SQL login and password), protected
    /// with the machine's data protection key.
    /// </summary>
    public static class DataProtector
    {
        public static byte[] MachineEncrypt(string plainText)
        {
            return ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.LocalMachine);
        }

        public static string MachineDecrypt(byte[] encrypted)
        {
            return Encoding.UTF8.GetString(ProtectedData.Unprotect(encrypted, null, DataProtectionScope.LocalMachine));
        }
    }
}
