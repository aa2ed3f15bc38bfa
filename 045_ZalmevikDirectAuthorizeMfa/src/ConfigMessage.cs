/*
 * Frames a family of configuration request and reply messages as a 16-bit type id followed by
 * fields that each derived class writes itself. On the write side, a derived Serialize calls the
 * base Serialize first, which writes MessageType, and then appends its own fields. On the read
 * side, DeserializeMessage reads the id, CreateMessage maps it to a new empty instance of the
 * matching class, and that instance's Deserialize reads only the remaining fields. MessageType is
 * the one piece of state the base and derived classes share: each derived constructor sets it, and
 * nothing else assigns it. FromByteArray runs the same read path over an in-memory buffer.
 */
using System;
using System.Linq;
using System.IO;
using Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// A base message class which will wrap all derived messages, hiding the original serialization process
    /// , and expose new rules to encapsulate all derived messages to a stream, or deserialize the messages
    /// from a stream. The supported messages are defined in derived messages via a unique id value.
    /// </summary>
    public abstract class ConfigMessage : Serializable
    {
        /// <summary>
        /// Wire ids, written and read as an unsigned 16-bit value. Request ids run from 1 to 21,
        /// and each reply id is its request id with bit 0x8000 set, so AutoEnrollReply is 0x8000 |
        /// 2 = 0x8002 (32770). Renumbering a member changes both the bytes Serialize writes and the
        /// cases CreateMessage accepts.
        /// </summary>
        protected enum MessageID : ushort
        {
            UseConfigServiceRequest = 1,
            AutoEnrollRequest = 2,
            UnenrollRequest = 3,
            SaveProxyCredentialsRequest = 4,
            RemoveProxyCredentialsRequest = 5,
            GetConnectorNamesRequest = 6,
            DiagnosticsIdentityCertRequest = 7,
            DiagnosticsIdentityConnRequest = 8,
            DiagnosticsRolePermRequest = 9,
            DiagnosticsConnectorRequest = 10,
            DiagnosticsEndpointPermRequest = 11,
            DiagnosticsOfflineMfaRequest = 12,
            GetHierarchicalZoneInfoRequest = 13,
            GetDAInstallationInfoRequest = 14,
            GetAvailableConnectorRequest =15,
            GetValidConnectorRequest =16,
            CheckClientCertAuthRequest = 17,
            SaveRadiusSharedSecretRequest = 18,
            RemoveRadiusSettingsRequest = 19,
            DiagnosticSharedSecretRequest = 20,
            DiagnosticRadiusConnectionRequest = 21,

            /// <summary>
            /// Only a marker bit. 0x8000 on its own has no case in CreateMessage, so a message
            /// whose id reads as exactly 0x8000 throws in the default branch.
            /// </summary>
            ReplyFlag = 0x8000,

            UseConfigServiceReply = ReplyFlag | 1,
            AutoEnrollReply = ReplyFlag | 2,
            UnenrollReply = ReplyFlag | 3,
            SaveProxyCredentialsReply = ReplyFlag | 4,
            RemoveProxyCredentialsReply = ReplyFlag | 5,
            GetConnectorNamesReply = ReplyFlag | 6,
            DiagnosticsIdentityCertReply = ReplyFlag | 7,
            DiagnosticsIdentityConnReply = ReplyFlag | 8,
            DiagnosticsRolePermReply = ReplyFlag | 9,
            DiagnosticsConnectorReply = ReplyFlag | 10,
            DiagnosticsEndpointPermReply = ReplyFlag | 11,
            DiagnosticsOfflineMfaReply = ReplyFlag | 12,
            GetHierarchicalZoneInfoReply = ReplyFlag | 13,
            GetDAInstallationInfoReply = ReplyFlag | 14,
            GetAvailableConnectorReply = ReplyFlag|15,
            GetValidConnectorReply = ReplyFlag|16,
            CheckClientCertAuthReply = ReplyFlag | 17,
            SaveRadiusSharedSecretReply = ReplyFlag | 18,
            RemoveRadiusSettingsReply = ReplyFlag | 19,
            DiagnosticSharedSecretReply = ReplyFlag | 20,
            DiagnosticRadiusConnectionReply = ReplyFlag | 21,
        }

        /// <summary>
        /// By the unique message id, construct the corresponding message instance.
        /// </summary>
        /// <param name="messageID"> The message id.</param>
        /// <returns>A message instance.</returns>
        private static ConfigMessage CreateMessage(MessageID messageID)
        {
            // Every id that has a case returns a fresh instance with only its constructor
            // defaults. The fields stay unset until DeserializeMessage calls Deserialize on the
            // instance.
            switch (messageID)
            {
                case MessageID.UseConfigServiceRequest:
                    return new UseConfigServiceRequest();
                case MessageID.UseConfigServiceReply:
                    return new UseConfigServiceReply();
                case MessageID.AutoEnrollRequest:
                    return new AutoEnrollRequest();
                case MessageID.AutoEnrollReply:
                    return new AutoEnrollReply();
                 case MessageID.GetConnectorNamesRequest:
                    return new GetConnectorNamesRequest();
                case MessageID.GetConnectorNamesReply:
                    return new GetConnectorNamesReply();
                case MessageID.DiagnosticsIdentityCertRequest:
                    return new DiagnosticsIdentityCertRequest();
                case MessageID.DiagnosticsIdentityCertReply:
                    return new DiagnosticsIdentityCertReply();
                case MessageID.DiagnosticsIdentityConnRequest:
                    return new DiagnosticsIdentityConnRequest();
                case MessageID.DiagnosticsIdentityConnReply:
                    return new DiagnosticsIdentityConnReply();
                case MessageID.DiagnosticsRolePermRequest:
                    return new DiagnosticsRolePermRequest();
                case MessageID.DiagnosticsRolePermReply:
                    return new DiagnosticsRolePermReply();
                case MessageID.DiagnosticsConnectorRequest:
                    return new DiagnosticsConnectorRequest();
                case MessageID.DiagnosticsConnectorReply:
                    return new DiagnosticsConnectorReply();
                case MessageID.DiagnosticsEndpointPermRequest:
                    return new DiagnosticsEndpointPermRequest();
                case MessageID.DiagnosticsEndpointPermReply:
                    return new DiagnosticsEndpointPermReply();
                case MessageID.DiagnosticsOfflineMfaRequest:
                    return new DiagnosticsOfflineMfaRequest();
                case MessageID.DiagnosticsOfflineMfaReply:
                    return new DiagnosticsOfflineMfaReply();
                // Id 4 and its reply build classes whose names differ from the enum members. The
                // class named here is the one that gets deserialized.
                case MessageID.SaveProxyCredentialsRequest:
                    return new OfflineSaveProxyCredentialsRequest();
                case MessageID.SaveProxyCredentialsReply:
                    return new OfflineSaveProxyCredentialsReply();
                case MessageID.RemoveProxyCredentialsRequest:
                    return new RemoveProxyCredentialsRequest();
                case MessageID.RemoveProxyCredentialsReply:
                    return new RemoveProxyCredentialsReply();
                case MessageID.UnenrollRequest:
                    return new UnenrollRequest();
                case MessageID.UnenrollReply:
                    return new UnenrollReply();
                case MessageID.GetHierarchicalZoneInfoRequest:
                    return new GetHierarchicalZoneInfoRequest();
                case MessageID.GetHierarchicalZoneInfoReply:
                    return new GetHierarchicalZoneInfoReply();
                case MessageID.GetDAInstallationInfoRequest:
                    return new GetDAInstallationInfoRequest();
                case MessageID.GetDAInstallationInfoReply:
                    return new GetDAInstallationInfoReply();
                case MessageID.GetAvailableConnectorRequest:
                    return new GetAvailableConnectorRequest();
                case MessageID.GetAvailableConnectorReply:
                    return new GetAvailableConnectorReply();
                case MessageID.GetValidConnectorRequest:
                    return new GetValidConnectorRequest();
                case MessageID.GetValidConnectorReply:
                    return new GetValidConnectorReply();
                case MessageID.CheckClientCertAuthRequest:
                    return new CheckClientCertAuthRequest();
                case MessageID.CheckClientCertAuthReply:
                    return new CheckClientCertAuthReply();
                case MessageID.SaveRadiusSharedSecretRequest:
                    return new SaveRadiusSharedSecretRequest();
                case MessageID.SaveRadiusSharedSecretReply:
                    return new SaveRadiusSharedSecretReply();
                case MessageID.RemoveRadiusSettingsRequest:
                    return new RemoveRadiusSettingsRequest();
                case MessageID.RemoveRadiusSettingsReply:
                    return new RemoveRadiusSettingsReply();
                case MessageID.DiagnosticSharedSecretRequest:
                    return new DiagnosticSharedSecretRequest();
                case MessageID.DiagnosticSharedSecretReply:
                    return new DiagnosticSharedSecretReply();
                case MessageID.DiagnosticRadiusConnectionRequest:
                    return new DiagnosticRadiusConnectionRequest();
                case MessageID.DiagnosticRadiusConnectionReply:
                    return new DiagnosticRadiusConnectionReply();
                // Any id without a case throws before any field is read. This includes 0,
                // ReplyFlag alone, and anything above 21 in either half. For an undefined value
                // the enum prints as a number, so id 22 gives "Unknown message type 22".
                default:
                    throw new Exception(SafeFormat.Format("Unknown message type {0}",messageID));
            }
        }

        /// <summary>
        /// Deserialize a message from a stream. The procedure assumes the starting two bytes in the
        /// stream hold the message id.
        /// </summary>
        /// <param name="stream">The stream hosting the serialized message.</param>
        /// <returns>A new instance deserialized from the stream.</returns>
        public static ConfigMessage DeserializeMessage(Stream stream)
        {
            // Reading starts at the stream's current position, so the caller must have the stream
            // positioned at the first byte of the id.
            SimpleBinaryReader reader = new SimpleBinaryReader(stream);
            // The raw value is cast to MessageID without a range check. An unknown value is
            // rejected only by the default case in CreateMessage.
            MessageID messageID = (MessageID)reader.ReadUInt16();
            ConfigMessage message = CreateMessage(messageID);
            // The derived Deserialize must read its fields in the same order its Serialize wrote
            // them, after the id. If the orders differ, every later field is read from the wrong
            // bytes.
            message.Deserialize(reader);
            return message;
        }

        /// <summary>
        /// Deserialize a message from a byte array. The procedure assumes the starting two bytes in the
        /// array hold the message id.
        /// </summary>
        /// <param name="serializedMessage">The byte array hosting the serialized message.</param>
        /// <returns>A new instance deserialized from the byte array.</returns>
        public static ConfigMessage FromByteArray(byte[] serializedMessage)
        {
            // The stream is opened read-only over the caller's array without copying it. The
            // array's first two bytes must be the id.
            MemoryStream messageStream = new MemoryStream(serializedMessage, false);
            return DeserializeMessage(messageStream);
        }

        #region Serialize
        /// <summary>
        /// Writes only the id. Each derived override calls this before writing its own fields, so
        /// the id comes first, which is where DeserializeMessage expects it.
        /// </summary>
        public override void Serialize(SimpleBinaryWriter simpleBinaryWriter)
        {
            // The cast writes the raw enum value. For example, CheckClientCertAuthReply is 0x8000
            // | 17 = 0x8011.
            simpleBinaryWriter.Write((UInt16)MessageType);
        }

        /// <summary>
        /// Derived constructors are expected to set MessageType. If one does not, the field keeps
        /// the default value 0, which CreateMessage has no case for, so that message could be
        /// written but not read back.
        /// </summary>
        protected ConfigMessage() { }

        /// <summary>
        /// Set by each derived constructor and written by Serialize. Deserialize never assigns it,
        /// so on a message that has been read, the value comes from the constructor that
        /// CreateMessage chose for the id.
        /// </summary>
        protected MessageID MessageType;
        #endregion
    }
}
