/*
 * Defines the data exchanged in the MFA protocol: the login session handle, a challenge, an
 * authentication result and a machine-protected secret. Each type writes its fields with
 * SimpleBinaryWriter and reads them back in the same order. Adding or reordering fields therefore
 * changes the wire format on both sides. The ToString overrides produce log text, and the
 * protected secret is always masked.
 */
using Zalmevik.Garratia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public class LoginSession : Serializable
    {
        public LoginSession()
        {
            // Each new session gets a fresh GUID string; Deserialize overwrites it with the
            // sender's value.
            SessionId = Guid.NewGuid().ToString();
        }

        public string SessionId { get; set; }

        /// <summary>
        /// Not serialized, so it is not carried across to the other side.
        /// </summary>
        protected System.Diagnostics.Stopwatch IdleStopWatch { get; set; }

        /// <summary>
        /// Serialize the specified simple binary writer.
        /// Do not modify this function!!!
        /// </summary>
        /// <param name="simpleBinaryWriter">Simple binary writer.</param>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(SessionId);
        }

        /// <summary>
        /// Deserialize the specified simple binary reader.
        /// Do not modify this function!!!
        /// </summary>
        /// <param name="simpleBinaryReader">Simple binary reader.</param>
        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            SessionId = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(SessionId={0})", Utilities.NoneIfNullOrEmpty(SessionId));
        }
    }

    public class Challenge : Serializable
    {
        public string ChallengeId { get; set; }

        public string Message { get; set; }

        public ChallengeType Type { get; set; }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(ChallengeId);
            simpleBinaryWriter.Write(Message);
            // The enum travels as its Int32 value and is cast back on read, so enum members must
            // keep their numeric values.
            simpleBinaryWriter.Write((int)Type);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            ChallengeId = simpleBinaryReader.ReadString();
            Message = simpleBinaryReader.ReadString();
            Type = (ChallengeType)simpleBinaryReader.ReadInt32();
        }

        public override string ToString()
        {
            return SafeFormat.Format("(ChallengeId={0}, Message={1}, ChallengeType={2})", Utilities.NoneIfNullOrEmpty(ChallengeId), Utilities.NoneIfNullOrEmpty(Message), Type.ToString());
        }
    }

    public class AuthenticationResult : Serializable
    {
        public ChallengeResult Result { get; private set; }

        public List<Challenge> NextChallenges { get; private set; }

        public string ErrorMessage { get; private set; }

        public AuthenticationResult()
        {
        }

        /// <summary>
        /// A null challenge list is replaced by an empty one, so NextChallenges can be counted or
        /// enumerated without a null check. The parameterless constructor leaves it null until
        /// Deserialize runs.
        /// </summary>
        public AuthenticationResult(ChallengeResult result, string errorMessage, List<Challenge> nextChallenges)
        {
            Result = result;
            if (nextChallenges != null)
                NextChallenges = nextChallenges;
            else
                NextChallenges = new List<Challenge>();
            ErrorMessage = errorMessage;
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write((int)Result);
            simpleBinaryWriter.WriteList<Challenge>(NextChallenges);
            simpleBinaryWriter.Write(ErrorMessage);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Result = (ChallengeResult)simpleBinaryReader.ReadInt32();
            NextChallenges = simpleBinaryReader.ReadList<Challenge>();
            ErrorMessage = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // Null entries in the challenge list print as <NONE>.
            return string.Format("(Result={0}, ErrorMessage={1}, NextChallenge=[{2}])", Result.ToString(), Utilities.NoneIfNullOrEmpty(ErrorMessage), string.Join(",", NextChallenges.Select(x => x == null ? "<NONE>" : x.ToString())));
        }
    }

    public class EncryptData : Serializable
    {
        /// <summary>
        /// A fixed ASCII value passed as extra entropy to both Protect and Unprotect; data
        /// protected with one entropy value cannot be unprotected with another.
        /// </summary>
        public static byte[] OptionalEntropy
        {
            get
            {
                return Encoding.ASCII.GetBytes("DZWin");
            }
        }

        public byte[] Data { get; set; }

        /// <summary>
        /// Decrypts with DPAPI at machine scope, so the bytes only open on the machine that
        /// protected them. The UTF-16 text is then copied char by char into a new SecureString.
        /// Null Data gives null.
        /// </summary>
        public static explicit operator SecureString(EncryptData data)
        {
            if (data.Data == null)
                return null;

            byte[] clear = ProtectedData.Unprotect(data.Data, OptionalEntropy, DataProtectionScope.LocalMachine);
            SecureString decryptedText = new SecureString();
            Encoding.Unicode.GetString(clear).ToList().ForEach(x => decryptedText.AppendChar(x));
            return decryptedText;
        }

        public static explicit operator EncryptData(SecureString secureString)
        {
            if (secureString == null)
                return null;

            // Copies the SecureString into an unmanaged UTF-16 buffer and then into a managed
            // string. The finally block zeroes and frees the buffer whether or not the copy
            // worked.
            IntPtr unmanagedString = IntPtr.Zero;
            String str = null;

            try
            {
                unmanagedString = System.Runtime.InteropServices.Marshal.SecureStringToGlobalAllocUnicode(secureString);
                str = System.Runtime.InteropServices.Marshal.PtrToStringUni(unmanagedString);
            }
            catch
            {
                Log.Error("Failed to copy content from SecureString to .NET String");
                // Returns null after logging, and the finally block still frees the buffer.
                return null;
            }
            finally
            {
                System.Runtime.InteropServices.Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }

            // Encoded as UTF-16 to match the Encoding.Unicode decode in the SecureString
            // conversion above.
            byte[] clear = Encoding.Unicode.GetBytes(str);
            return new EncryptData()
            {
                Data = ProtectedData.Protect(clear, OptionalEntropy, DataProtectionScope.LocalMachine)
            };
        }

        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            simpleBinaryWriter.Write(Data);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            Data = simpleBinaryReader.ReadByteArray();
        }

        public override string ToString()
        {
            return "(EncryptedData=***)";
        }
    }
}
