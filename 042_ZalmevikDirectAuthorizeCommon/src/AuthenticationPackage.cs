/*
 * Carries logon credentials (reader, card, provider, container, domain, user name and password
 * bytes) and turns them into an encrypted blob and back. EncryptAuthPackage serializes the package
 * and passes the bytes, with the caller's IV and RSA public exponent and modulus, to
 * DataProtector.Encrypt. It returns the ciphertext together with the session key that call hands
 * back. DecryptAuthPackage reverses this with the holder's RSAParameters and rebuilds the package
 * through Deserialize, so the Serialize and Deserialize overrides must keep the same field order.
 * Dispose zeroes the password array in place.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Common
{
    /// <summary>
    /// The password is a byte array rather than a string so that Dispose and the encrypt path can
    /// overwrite it with zeros once it is no longer needed.
    /// </summary>
    public class AuthenticationPackage : Serializable, IDisposable
    {
        ////
        //// Member Variables/Constants
        ////
        private bool m_disposed;

        ////
        //// Properties
        ////
        public LogonType Type { get; set; }
        public string Reader { get; set; }
        public string Card { get; set; }
        public string Csp { get; set; }
        public string Container { get; set; }
        public string Domain { get; set; }
        public string Username { get; set; }
        public byte[] Password { get; set; }

        ////
        //// Constructor/Destructor
        ////
        public AuthenticationPackage()
        {
            Reader = String.Empty;
            Card = String.Empty;
            Csp = String.Empty;
            Container = String.Empty;
            // Password starts as null rather than an empty array; Equals treats two null passwords
            // as equal but a null and an empty array as different.
            Password = null;
            Domain = String.Empty;
            Username = String.Empty;
        }

        ////===========================================================================
        //// Description: Encrypt the AuthenticationPackage with the given public key
        ////              and IV. Returns null if the encrypt properties are incomplete.
        ////===========================================================================
        public static EncryptedContent EncryptAuthPackage(AuthenticationPackage package,
                                                          EncryptProperty encryptProperty)
        {
            EncryptedContent encrypted = null;
            byte[] serialized;
            byte[] sessionKey;

            // If any of the four inputs is null, nothing is serialized and the method returns
            // null, so callers must check the result before sending it.
            if( encryptProperty != null
            &&  encryptProperty.IV != null
            &&  encryptProperty.PublicKeyExponent != null
            &&  encryptProperty.PublicKeyModulus  != null )
            {
                // Plaintext bytes of every field, password included; they are zeroed right after
                // encryption so only the ciphertext outlives this block.
                serialized = Serialize(package);

                // IV refers to the same array the caller supplied, not a copy, so the receiver
                // gets back exactly the IV that DataProtector.Encrypt was given.
                encrypted = new EncryptedContent
                {
                    CipherText = DataProtector.Encrypt(serialized,
                                                       encryptProperty.IV,
                                                       encryptProperty.PublicKeyExponent,
                                                       encryptProperty.PublicKeyModulus,
                                                       out sessionKey),
                    SessionKey = sessionKey,
                    IV = encryptProperty.IV,
                };

                // clean memory
                Array.Clear(serialized, 0, serialized.Length);
            }

            return encrypted;
        }

        ////===========================================================================
        //// Description: Decrypt the encrypted AuthenticationPackage
        ////===========================================================================
        public static AuthenticationPackage DecryptAuthPackage(EncryptedContent cipherContent, RSAParameters keyInfo)
        {
            AuthenticationPackage package = null;
            byte[] serialized = null;
            
            // The ciphertext, IV and session key all come from the received EncryptedContent, and
            // the private key comes from keyInfo; when Decrypt yields null, the method returns
            // null instead of a package.
            serialized = DataProtector.Decrypt(cipherContent.CipherText, cipherContent.IV, cipherContent.SessionKey, keyInfo);
            if (serialized != null)
            {
                package = Deserialize<AuthenticationPackage>(serialized);

                // clean memory
                Array.Clear(serialized, 0, serialized.Length);
            }
            
            return package;
        }

        ////
        //// Serialization
        ////
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The write order here (type as int, six strings, then the password bytes) must match
            // Deserialize exactly, because the reader relies on position alone.
            simpleBinaryWriter.Write((int)Type);
            simpleBinaryWriter.Write(Reader);
            simpleBinaryWriter.Write(Card);
            simpleBinaryWriter.Write(Csp);
            simpleBinaryWriter.Write(Container);
            simpleBinaryWriter.Write(Domain);
            simpleBinaryWriter.Write(Username);
            simpleBinaryWriter.Write(Password);
        }

        public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
        {
            // The cast does not check the value, so an int such as 5 becomes a LogonType with no
            // named member instead of failing.
            Type = (LogonType)simpleBinaryReader.ReadInt32();
            Reader = simpleBinaryReader.ReadString();
            Card = simpleBinaryReader.ReadString();
            Csp = simpleBinaryReader.ReadString();
            Container = simpleBinaryReader.ReadString();
            Domain = simpleBinaryReader.ReadString();
            Username = simpleBinaryReader.ReadString();
            Password = simpleBinaryReader.ReadByteArray();
        }

        ////============================================================================
        //// Class EncryptedContent
        ////========================================================================////
        public class EncryptedContent : Serializable
        {
            /// <summary>
            /// Output of EncryptAuthPackage and input of DecryptAuthPackage; its three arrays are
            /// written and read in the same order.
            /// </summary>
            public byte[] CipherText { get; set; }

            public byte[] SessionKey { get; set; }

            public byte[] IV { get; set; }

            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                simpleBinaryWriter.Write(CipherText);
                simpleBinaryWriter.Write(SessionKey);
                simpleBinaryWriter.Write(IV);
            }

            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                CipherText = simpleBinaryReader.ReadByteArray();
                SessionKey = simpleBinaryReader.ReadByteArray();
                IV = simpleBinaryReader.ReadByteArray();
            }

            public override string ToString()
            {
                // Shows only array lengths, never the bytes, and counts a null array as 0; for
                // example, a 256-byte ciphertext, a null session key and a 16-byte IV give
                // "(CipherText=256-len, SessionKey=0-len, IV=16-len)".
                return SafeFormat.Format(
                    "(CipherText={0}-len, SessionKey={1}-len, IV={2}-len)",
                    CipherText == null ? 0 : CipherText.Length,
                    SessionKey == null ? 0 : SessionKey.Length,
                    IV == null ? 0 : IV.Length);
            }
        }

        ////============================================================================
        //// Class EncryptProperty
        ////========================================================================////
        public class EncryptProperty : Serializable
        {
            /// <summary>
            /// Supplies the public key parts and IV that EncryptAuthPackage needs; all three must
            /// be non-null or encryption is skipped.
            /// </summary>
            public byte[] PublicKeyExponent { get; set; }

            public byte[] PublicKeyModulus { get; set; }

            public byte[] IV { get; set; }

            public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
            {
                simpleBinaryWriter.Write(PublicKeyExponent);
                simpleBinaryWriter.Write(PublicKeyModulus);
                simpleBinaryWriter.Write(IV);
            }

            public override void Deserialize(SimpleBinaryReader simpleBinaryReader)
            {
                PublicKeyExponent = simpleBinaryReader.ReadByteArray();
                PublicKeyModulus = simpleBinaryReader.ReadByteArray();
                IV = simpleBinaryReader.ReadByteArray();
            }

            public override string ToString()
            {
                // As with EncryptedContent, only lengths are shown, with null reported as 0.
                return SafeFormat.Format(
                    "(PublicKeyExponent={0}-len, PublicKeyModulus={1}-len, IV={2}-len)",
                    PublicKeyExponent == null ? 0 : PublicKeyExponent.Length,
                    PublicKeyModulus == null ? 0 : PublicKeyModulus.Length,
                    IV == null ? 0 : IV.Length);
            }
        }

        ////============================================================================
        //// LogonType
        ////========================================================================////
        public enum LogonType
        {
            /// <summary>
            /// The values are explicit and not consecutive (2, 6, 13) because the enum travels as
            /// its int value, so changing a number changes what an existing blob deserializes to.
            /// </summary>
            InteractiveLogon = 2,
            SmartCardLogon = 6,
            CertificateLogon = 13,
        }

        ////
        //// Equals/GetHashCode/ToString
        ////
        public override bool Equals(object obj)
        {
            // Anything that is not an AuthenticationPackage, including null, is unequal.
            if (null == obj || !(obj is AuthenticationPackage)) 
                return false;
            
            AuthenticationPackage right = (AuthenticationPackage) obj;
            // The six strings are compared case-insensitively with ordinal rules and the password
            // byte by byte; Type does not take part in equality.
            return ( String.Equals(right.Reader, this.Reader, StringComparison.OrdinalIgnoreCase) 
                	&& String.Equals(right.Card, this.Card, StringComparison.OrdinalIgnoreCase)
                	&& String.Equals(right.Csp, this.Csp, StringComparison.OrdinalIgnoreCase)
                	&& String.Equals(right.Container, this.Container, StringComparison.OrdinalIgnoreCase)
                	&& String.Equals(right.Domain, this.Domain, StringComparison.OrdinalIgnoreCase)
					&& String.Equals(right.Username, this.Username, StringComparison.OrdinalIgnoreCase) 
                	&& Equals(right.Password, this.Password));
        }

        /// <summary>
        /// Two null arrays are equal, one null array is unequal to anything, and otherwise the
        /// lengths and every byte must match.
        /// </summary>
        private bool Equals(byte[] left, byte[] right)
        {
            if (null == left || null == right)
                return left == right;

            return left.SequenceEqual(right);
        }

        /// <summary>
        /// XORs the lower-cased hash of each non-null string; Password and Type are left out,
        /// matching Equals, which does not use Type either. Fields with the same text cancel out,
        /// so Reader "a" and Card "a" together add 0 to the hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;

            if (null != Reader) 
                hash ^= Reader.ToLower().GetHashCode();

            if (null != Card) 
                hash ^= Card.ToLower().GetHashCode();

            if (null != Csp) 
            	hash ^= Csp.ToLower().GetHashCode();
			
            if (null != Container) 
            	hash ^= Container.ToLower().GetHashCode();
			
			if (null != Domain)
				hash ^= Domain.ToLower().GetHashCode();

            if (null != Username)
                hash ^= Username.ToLower().GetHashCode();
       
			return hash;
        }

        public override String ToString()
        {
            // Joins the six strings with slashes through Utilities.NoneIfNullOrEmpty; the password
            // is never part of the text.
            return SafeFormat.Format("{0}/{1}/{2}/{3}/{4}/{5}",
                                     Utilities.NoneIfNullOrEmpty(Reader),
                                     Utilities.NoneIfNullOrEmpty(Card),
                                     Utilities.NoneIfNullOrEmpty(Csp),
                                     Utilities.NoneIfNullOrEmpty(Container),
                                     Utilities.NoneIfNullOrEmpty(Domain),
                                     Utilities.NoneIfNullOrEmpty(Username));
        }

        ////
        //// Implements IDispose interface
        ////
        public void Dispose()
        {
            // The finalizer is suppressed after this call because the password has already been
            // cleared here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
       
        protected virtual void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                // Only this path zeroes the password; the finalizer passes false and only sets the
                // flag, so callers must call Dispose to clear the bytes.
                if (disposing)
                {
                    // Clear the password
                    if (Password != null)
                    {
                        // Clears the existing array in place, so any other reference to the same
                        // array also sees zeros, and a later Serialize writes zeros.
                        Array.Clear(Password, 0, Password.Length);
                    }
                }
                // Set on both paths, so repeated Dispose calls do nothing after the first.
                m_disposed = true;
            }
        }

        ~AuthenticationPackage()
        {
            Dispose(false);
        }

        private void ThrowIfDisposed()
        {
            if (m_disposed)
            {
                // Once Dispose has run, this throws with the class name as the object name.
                throw new ObjectDisposedException(typeof(AuthenticationPackage).Name);
            }
        }
    }
}
