using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// Kinds of stored credential (the Windows credential manager's CRED_TYPE values).
    /// </summary>
    public enum CredentialType
    {
        Generic = 1,
        UserName = 2
    }

    /// <summary>
    /// A user name and password stored for a target (a proxy URL or host). Disposing clears the
    /// password.
    /// </summary>
    public class Credential : IDisposable
    {
        public Credential(CredentialType type, string target, string userName, SecureString password)
        {
            Type = type;
            Target = target;
            UserName = userName;
            Password = password;
        }

        public CredentialType Type { get; private set; }
        public string Target { get; private set; }
        public string UserName { get; private set; }
        public SecureString Password { get; private set; }

        public void Dispose()
        {
            if (Password != null)
                Password.Dispose();
        }
    }

    /// <summary>
    /// Reads credentials from the Windows credential manager of the calling account.
    /// </summary>
    public static class CredentialManager
    {
        /// <summary>
        /// The generic credential stored for the target, or null when there is none.
        /// </summary>
        public static Credential ReadCredential(string target)
        {
            IntPtr credPtr;
            if (!CredRead(target, CredentialType.Generic, 0, out credPtr))
            {
                int error = Marshal.GetLastWin32Error();
                if (error == ERROR_NOT_FOUND)
                    return null;
                throw new Win32Exception(error);
            }
            try
            {
                var cred = (CREDENTIAL)Marshal.PtrToStructure(credPtr, typeof(CREDENTIAL));
                var password = new SecureString();
                password.ReadFromMarshalByteUnicode(cred.CredentialBlob, cred.CredentialBlobSize);
                return new Credential(cred.Type, cred.TargetName, cred.UserName, password);
            }
            finally
            {
                CredFree(credPtr);
            }
        }

        /// <summary>
        /// Stores (or replaces) the generic credential of the credential's target.
        /// </summary>
        public static void WriteCredential(Credential credential)
        {
            byte[] blob = Encoding.Unicode.GetBytes(credential.Password == null ? string.Empty : credential.Password.ConvertToString());
            IntPtr blobPtr = Marshal.AllocHGlobal(blob.Length);
            try
            {
                Marshal.Copy(blob, 0, blobPtr, blob.Length);
                var cred = new CREDENTIAL
                {
                    Type = CredentialType.Generic,
                    TargetName = credential.Target,
                    UserName = credential.UserName,
                    CredentialBlob = blobPtr,
                    CredentialBlobSize = blob.Length,
                    Persist = CRED_PERSIST_LOCAL_MACHINE
                };
                if (!CredWrite(ref cred, 0))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            finally
            {
                Array.Clear(blob, 0, blob.Length);
                Marshal.FreeHGlobal(blobPtr);
            }
        }

        /// <summary>
        /// Deletes the generic credential of the target; no error when there is none.
        /// </summary>
        public static void DeleteCredential(string target)
        {
            if (!CredDelete(target, CredentialType.Generic, 0))
            {
                int error = Marshal.GetLastWin32Error();
                if (error != ERROR_NOT_FOUND)
                    throw new Win32Exception(error);
            }
        }

        private const int ERROR_NOT_FOUND = 1168;
        private const int CRED_PERSIST_LOCAL_MACHINE = 2;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct CREDENTIAL
        {
            public int Flags;
            public CredentialType Type;
            public string TargetName;
            public string Comment;
            public System.Runtime.InteropServices.ComTypes.FILETIME LastWritten;
            public int CredentialBlobSize;
            public IntPtr CredentialBlob;
            public int Persist;
            public int AttributeCount;
            public IntPtr Attributes;
            public string TargetAlias;
            public string UserName;
        }

        [DllImport("advapi32.dll", EntryPoint = "CredReadW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredRead(string target, CredentialType type, int reservedFlag, out IntPtr credentialPtr);

        [DllImport("advapi32.dll", EntryPoint = "CredWriteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredWrite(ref CREDENTIAL credential, int flags);

        [DllImport("advapi32.dll", EntryPoint = "CredDeleteW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CredDelete(string target, CredentialType type, int flags);

        [DllImport("advapi32.dll")]
        private static extern void CredFree(IntPtr buffer);
    }
}
