using Zalmevik.Garratia;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Text;

namespace Zalmevik.DirectAuthorize.Agent.Common
{
    /// <summary>
    /// Collection of POST requests for REST service
    /// </summary>
    public class RestPost
    {
        #region StartImpersonate

        /// <summary>
        /// Start impersonation. A JSON representation of this struct is POSTed
        /// to the pod.
        /// </summary>
        public class StartImpersonate
        {
            /// <summary>
            /// User name
            /// </summary>
            [JsonProperty("username")]
            public string UserName { get; set; }

            /// <summary>
            /// GUID of mobile device
            /// </summary>
            [JsonProperty("uuid", NullValueHandling = NullValueHandling.Ignore)]
            public string Uuid { get; set; }

            /// <summary>
            /// Returns a string that represents the current object.
            /// </summary>
            /// <returns>
            /// A string that represents the current object.
            /// </returns>
            public override string ToString()
            {
                // Empty or null values print as a placeholder so the log line keeps its shape.
                return SafeFormat.Format(
                    "(UserName='{0}', Uuid='{1}')",
                    UserName.NoneIfNullOrEmpty(),
                    Uuid.NoneIfNullOrEmpty());
            }
        }

        #endregion StartImpersonate

        #region StartAuthentication

        /// <summary>
        /// Start authentication. A JSON representation of this struct is POSTed
        /// to the pod.
        /// </summary>
        public class StartAuthentication
        {
            /// <summary>
            /// Version
            /// </summary>
            public string Version { get; set; }

            /// <summary>
            /// User name
            /// </summary>
            public string User { get; set; }

            /// <summary>
            /// Tenant ID
            /// </summary>
            public string TenantId { get; set; }
        }

        #endregion StartAuthentication

        #region StartChallenge

        /// <summary>
        /// Start challenge. A JSON representation of this struct is POSTed
        /// to the pod.
        /// </summary>
        public class StartChallenge
        {
            /// <summary>
            /// Gets or sets the challenge state identifier.
            /// </summary>
            /// <value>
            /// The challenge state identifier.
            /// </value>
            public string ChallengeStateId { get; set; }

            /// <summary>
            /// Gets or sets the version number.
            /// </summary>
            /// <value>
            /// The version.
            /// </value>
            public string Version { get; set; }

            /// <summary>
            /// Returns a string that represents the current object.
            /// </summary>
            /// <returns>
            /// A string that represents the current object.
            /// </returns>
            public override string ToString()
            {
                // string.Format with raw values, so null fields show as empty text here.
                return string.Format("ChallengeStateId='{0}', Version='{1}'",
                    ChallengeStateId,
                    Version);
            }
        }

        #endregion StartChallenge

        #region AdvanceAuthentication

        /// <summary>
        /// Advance authentication. A JSON representation of this struct is POSTed
        /// to the tenant.
        /// </summary>
        public class AdvanceAuthentication : Serializable, IDisposable
        {
            /// <summary>
            /// Action for sending OOB challenge
            /// </summary>
            public const string START_OOB = "StartOOB";

            /// <summary>
            /// Action for polling OOB response
            /// </summary>
            public const string POLL = "Poll";

            /// <summary>
            /// Action for answer
            /// </summary>
            public const string ANSWER = "Answer";

            /// <summary>
            /// We must use the same value upon Encode and Decode, so treat this as a constant.
            /// </summary>
            private readonly byte[] OPTIONAL_ENTROPY = Encoding.ASCII.GetBytes("DZWin");

            /// <summary>
            /// A secure container for the Answer, to hold the password securely in memory
            /// </summary>
            private SecureString m_secureAnswer;

            /// <summary>
            /// A flag to track whether this has been disposed.
            /// </summary>
            private bool m_disposed;

            /// <summary>
            /// Encrypted Answer, should not show in the JSON HTTP message
            /// </summary>
            [JsonIgnore]
            private EncryptedData EncryptedAnswer
            {
                // Each read encrypts the current answer afresh with DPAPI, bound to this machine;
                // the result is only usable on the same machine with the same entropy.
                get
                {
                    // With no answer there is nothing to protect, so Data is null while the
                    // entropy is still set.
                    if (Answer == null)
                    {
                        return new EncryptedData { Data = null, OptionalEntropy = OPTIONAL_ENTROPY };
                    }

                    EncryptedData encryptedData = new EncryptedData();
                    // The answer is encoded as UTF-16; the setter decodes with the same encoding,
                    // so both must change together.
                    byte[] clearData = Encoding.Unicode.GetBytes(Answer);
                    encryptedData.OptionalEntropy = OPTIONAL_ENTROPY;
                    try
                    {
                        // LocalMachine scope lets any account on this machine decrypt, which lets
                        // another process on the host read what this one wrote.
                        encryptedData.Data = ProtectedData.Protect(
                            clearData,
                            encryptedData.OptionalEntropy,
                            DataProtectionScope.LocalMachine);
                    }
                    catch (Exception e)
                    {
                        // On failure Data stays null and the error is only logged, so Serialize
                        // then writes a null answer.
                        Log.Error("ProtectedData.Protect failure: {0}", e.Message);
                    }

                    return encryptedData;
                }

                // Setting decrypts and stores the clear answer; a null value leaves the current
                // answer untouched.
                set
                {
                    try
                    {
                        if (value == null)
                        {
                            // nothing needs to be done since no data to decrypt
                            return;
                        }

                        // Unprotect needs the same entropy used in Protect, which is why
                        // OPTIONAL_ENTROPY is fixed per instance.
                        byte[] clearData = ProtectedData.Unprotect(
                            value.Data,
                            value.OptionalEntropy,
                            DataProtectionScope.LocalMachine);
                        Answer = Encoding.Unicode.GetString(clearData);
                    }
                    catch (Exception e)
                    {
                        // A decrypt failure is only logged, leaving the answer as it was before.
                        Log.Error("ProtectedData.Unrotect failure: {0}", e.Message);
                    }
                }
            }

            /// <summary>
            /// The action to perform
            /// </summary>
            public string Action { get; set; }

            /// <summary>
            /// Password
            /// </summary>
            [JsonProperty("Answer", NullValueHandling = NullValueHandling.Ignore)]
            public string Answer
            {
                // Each read copies the secret out of the SecureString into an ordinary string.
                get
                {
                    string answer = null;
                    if (m_secureAnswer != null)
                    {
                        answer = GetString(m_secureAnswer);
                    }

                    return answer;
                }

                // The previous SecureString is disposed before being replaced so its memory is
                // cleared; a null value leaves no answer.
                set
                {
                    // dispose of the prior secure answer if present
                    if (m_secureAnswer != null)
                    {
                        m_secureAnswer.Dispose();
                    }

                    // A null value clears the answer; otherwise it is copied into a new
                    // SecureString.
                    m_secureAnswer = GetSecureString(value);
                }
            }

            /// <summary>
            /// Password
            /// </summary>
            [JsonIgnore]
            public SecureString SecureAnswer
            {
                // Returns a copy, so the caller owns and must dispose it, and disposing it does
                // not affect this object.
                get
                {
                    SecureString secureString = null;
                    if (m_secureAnswer != null)
                    {
                        secureString = m_secureAnswer.Copy();
                    }

                    return secureString;
                }

                // Takes ownership of the given SecureString; this object disposes it later, so the
                // caller must not.
                set
                {
                    // dispose of the prior secure answer if present
                    if (m_secureAnswer != null)
                    {
                        m_secureAnswer.Dispose();
                    }

                    m_secureAnswer = value;
                }
            }

            /// <summary>
            /// Mechanism identifier
            /// </summary>
            public string MechanismId { get; set; }

            /// <summary>
            /// Session identifier
            /// </summary>
            public string SessionId { get; set; }

            /// <summary>
            /// Tenant ID
            /// </summary>
            public string TenantId { get; set; }

            /// <summary>
            /// Gets a string from the specified secure string.
            /// </summary>
            /// <param name="secure">The secure string.</param>
            /// <returns>A normal string holding the contexts of the secure string, or null if the secure string is null.</returns>
            private static string GetString(SecureString secure)
            {
                if (secure == null)
                {
                    return null;
                }

                // Starts at zero so the finally block can run even if marshalling throws before a
                // pointer is assigned.
                IntPtr ptr = IntPtr.Zero;
                try
                {
                    ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
                    return Marshal.PtrToStringUni(ptr);
                }
                finally
                {
                    // Zeroes the unmanaged copy before freeing so the secret does not linger in
                    // native memory.
                    Marshal.ZeroFreeGlobalAllocUnicode(ptr);
                }
            }

            /// <summary>
            /// Gets a secure string from the specified normal string.
            /// </summary>
            /// <param name="answer">The answer.</param>
            /// <returns>A secure string containing the contents of the specified string</returns>
            private static SecureString GetSecureString(string answer)
            {
                // Null in gives null out, keeping "no answer" distinct from an empty answer.
                SecureString secureString = null;

                if (answer != null)
                {
                    secureString = new SecureString();

                    foreach (char c in answer)
                    {
                        secureString.AppendChar(c);
                    }
                }

                return secureString;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="AdvanceAuthentication"/> class.
            /// </summary>
            public AdvanceAuthentication() : base() { }

            /// <summary>
            /// Finalizes an instance of the <see cref="AdvanceAuthentication"/> class.
            /// </summary>
            ~AdvanceAuthentication()
            {
                // Called from the finalizer with false, so managed members are not touched.
                Dispose(false);
            }

            /// <summary>
            /// Serializes the specified binary writer.
            /// </summary>
            /// <param name="simpleBinaryWriter">The binary writer.</param>
            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                simpleBinaryWriter.Write(Action);
                // The getter always returns an object, so this branch is taken every time;
                // EncryptedAnswer is also encrypted anew on each access.
                if (EncryptedAnswer != null)
                {
                    simpleBinaryWriter.Write(EncryptedAnswer.Data);
                }
                else
                {
                    // Typed cast selects the byte-array overload so a null is written in the same
                    // shape Deserialize reads.
                    simpleBinaryWriter.Write((byte[])null);
                }
                simpleBinaryWriter.Write(MechanismId);
                simpleBinaryWriter.Write(SessionId);
                simpleBinaryWriter.Write(TenantId);
            }

            /// <summary>
            /// Deserializes the specified binary reader.
            /// </summary>
            /// <param name="simpleBinaryReader">The binary reader.</param>
            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                Action = simpleBinaryReader.ReadString();
                // The old answer is disposed first; the setter below replaces it only when
                // decryption succeeds.
                if (m_secureAnswer != null)
                {
                    m_secureAnswer.Dispose();
                }
                // Entropy is supplied locally instead of read from the stream, so only Data
                // travels in the binary form.
                EncryptedAnswer = new EncryptedData
                {
                    Data = simpleBinaryReader.ReadByteArray(),
                    OptionalEntropy = OPTIONAL_ENTROPY
                };
                MechanismId = simpleBinaryReader.ReadString();
                SessionId = simpleBinaryReader.ReadString();
                TenantId = simpleBinaryReader.ReadString();
            }

            /// <summary>
            /// Returns a string that represents the current object.
            /// </summary>
            /// <returns>
            /// A string that represents the current object.
            /// </returns>
            public override string ToString()
            {
                // The answer is never printed.
                return string.Format("(Action='{0}', Answer=hidden, MechanismId='{1}', SessionId='{2}', TenantId='{3}')",
                    Action.NoneIfNullOrEmpty(),
                    MechanismId.NoneIfNullOrEmpty(),
                    SessionId.NoneIfNullOrEmpty(),
                    TenantId.NoneIfNullOrEmpty());
            }

            /// <summary>
            /// Returns clone
            /// </summary>
            /// <returns>Returns clone</returns>
            public object Clone()
            {
                // The secret is copied so the clone and the original can be disposed
                // independently.
                return new AdvanceAuthentication
                {
                    Action = Action,
                    m_secureAnswer = m_secureAnswer == null ? null : m_secureAnswer.Copy(),
                    MechanismId = MechanismId,
                    SessionId = SessionId,
                    TenantId = TenantId
                };
            }

            /// <summary>
            /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Releases unmanaged and - optionally - managed resources.
            /// </summary>
            /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
            protected virtual void Dispose(bool disposing)
            {
                // A second Dispose call does nothing.
                if (m_disposed)
                {
                    return;
                }

                // Managed SecureString is released only on explicit Dispose, never from the
                // finalizer.
                if (disposing)
                {
                    // Free any other managed objects here.
                    if (m_secureAnswer != null)
                    {
                        m_secureAnswer.Dispose();
                        m_secureAnswer = null;
                    }
                }

                m_disposed = true;
            }

            /// <summary>
            /// Data encrypted by DPAPI
            /// </summary>
            private class EncryptedData
            {
                /// <summary>
                /// Encrypted data
                /// </summary>
                public byte[] Data { get; set; }

                /// <summary>
                /// Entropy that used to encrypt and decrypt data
                /// </summary>
                public byte[] OptionalEntropy { get; set; }
            }
        }

        #endregion AdvanceAuthentication
    }
}
