using System;
using System.Collections.Generic;
using System.Security;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Common;
using Cfw = Zalmevik.Garratia;

namespace Zalmevik.DirectAuthorize.Mfa
{
    /// <summary>
    /// Carries a single string, Tenant. CreateMessage builds this class for id 17 and
    /// CheckClientCertAuthReply for 0x8011.
    /// </summary>
    public class CheckClientCertAuthRequest : ConfigMessage
    {
        public string Tenant { get; set; }

        public CheckClientCertAuthRequest()
        {
            MessageType = MessageID.CheckClientCertAuthRequest;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            // base.Serialize must run first so that the id comes before Tenant, which is the order
            // DeserializeMessage relies on.
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Tenant);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            // No id is read here, because DeserializeMessage has already consumed the first two
            // bytes before calling this method.
            Tenant = simpleBinaryReader.ReadString();
        }

        public override string ToString() => Cfw.SafeFormat.Format("(MessageType='{0}', Tenant='{1}')",
            MessageType.ToString(), Cfw.Utilities.NoneIfNullOrEmpty(Tenant));
    }

    public class CheckClientCertAuthReply : ConfigMessage
    {
        public bool Success { get; set; }

        public CheckClientCertAuthReply()
        {
            MessageType = MessageID.CheckClientCertAuthReply;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            // The payload is just the id followed by one bool, and Deserialize reads that bool
            // back.
            simpleBinaryWriter.Write(Success);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            Success = simpleBinaryReader.ReadBool();
        }

        public override string ToString() => Cfw.SafeFormat.Format("(MessageType='{0}', Success='{1}')",
            MessageType.ToString(), Success);
    }

    /// <summary>
    /// Has no fields, so the serialized message is only the 16-bit value 21.
    /// </summary>
    public class DiagnosticRadiusConnectionRequest : ConfigMessage
    {
        public DiagnosticRadiusConnectionRequest()
        {
            MessageType = MessageID.DiagnosticRadiusConnectionRequest;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        /// <summary>
        /// Reads nothing, which matches a Serialize that writes only the id. Any field added later
        /// must be added to both methods in the same position.
        /// </summary>
        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }
    }

    public class DiagnosticRadiusConnectionReply : ConfigMessage
    {
        public DiagnosticsData.RadiusConnection Data { get; set; }

        public DiagnosticRadiusConnectionReply()
        {
            MessageType = MessageID.DiagnosticRadiusConnectionReply;
            // Data starts as a default instance, so a reply that is built but not filled still
            // serializes an object rather than null. ToString still checks for null because the
            // setter is public and Deserialize replaces the value with whatever Read returns.
            Data = new DiagnosticsData.RadiusConnection();
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Data);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            // The whole RadiusConnection object is read with Read<T> in the position where
            // Serialize wrote it, straight after the id.
            Data = simpleBinaryReader.Read<DiagnosticsData.RadiusConnection>();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}', Data='{1}')",
                MessageType.ToString(), Data == null ? "<none>" : Data.ToString());
        }
    }

    /// <summary>
    /// Like the RADIUS connection request, this has no fields: the payload is the id 20 alone, and
    /// Deserialize reads nothing.
    /// </summary>
    public class DiagnosticSharedSecretRequest : ConfigMessage
    {

        public DiagnosticSharedSecretRequest()
        {
            MessageType = MessageID.DiagnosticSharedSecretRequest;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }
    }

    public class DiagnosticSharedSecretReply : ConfigMessage
    {
        /// <summary>
        /// The reply carries only this flag, so the layout is the id 0x8014 followed by one bool.
        /// </summary>
        public bool Configured { get; set; }

        public DiagnosticSharedSecretReply()
        {
            MessageType = MessageID.DiagnosticSharedSecretReply;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Configured);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            Configured = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}', Configured='{1}')",
                MessageType.ToString(), Configured.ToString());
        }
    }

    public class DiagnosticsOfflineMfaRequest : ConfigMessage
    {
        public Cfw.SerializableSid User { get; set; }

        public DiagnosticsOfflineMfaRequest()
        {
            MessageType = MessageID.DiagnosticsOfflineMfaRequest;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(User);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            User = simpleBinaryReader.Read<Cfw.SerializableSid>();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}', User='{1}')",
                MessageType.ToString(), User == null ? "<none>" : User.ToString());
        }
    }

    public class DiagnosticsOfflineMfaReply : ConfigMessage
    {
        public List<OfflineMfaDiagnostics.EntryData> Data { get; set; }

        public DiagnosticsOfflineMfaReply()
        {
            MessageType = MessageID.DiagnosticsOfflineMfaReply;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.WriteList(Data);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            // ReadList must see the same list layout that WriteList produced on the sending side,
            // with each EntryData read in turn.
            Data = simpleBinaryReader.ReadList<OfflineMfaDiagnostics.EntryData>();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}', Data='{1}')",
                MessageType.ToString(), Data == null ? "<none>" : Data.ListToString());
        }
    }

    /// <summary>
    /// The payload order is DomainName, then Tenant, then ConnectorType as a 32-bit integer.
    /// Deserialize reads them back in exactly that order.
    /// </summary>
    public class GetValidConnectorRequest : ConfigMessage
    {
        public string DomainName { get; set; }
        public string Tenant { get; set; }
        public ConnectorType ConnectorType { get; set; }

        public GetValidConnectorRequest()
        {
            MessageType = MessageID.GetValidConnectorRequest;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(DomainName);
            simpleBinaryWriter.Write(Tenant);
            // The enum is sent as its integer value and cast back on read without any check. A
            // number that ConnectorType does not define still becomes a ConnectorType value on the
            // receiving side.
            simpleBinaryWriter.Write((int)ConnectorType);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            DomainName = simpleBinaryReader.ReadString();
            Tenant = simpleBinaryReader.ReadString();
            ConnectorType = (ConnectorType)simpleBinaryReader.ReadInt32();
        }

        public override string ToString() => Cfw.SafeFormat.Format(
            "(MessageType='{0}', DomainName='{1}', Tenant='{2}', ConnectorType='{3}')",
            MessageType.ToString(), Cfw.Utilities.NoneIfNullOrEmpty(DomainName),
            Cfw.Utilities.NoneIfNullOrEmpty(Tenant), ConnectorType);
    }

    public class GetValidConnectorReply : ConfigMessage
    {
        public Connector Connector { get; set; }
        public bool HttpsCertIssue { get; set; }

        public GetValidConnectorReply()
        {
            MessageType = MessageID.GetValidConnectorReply;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(Connector);
            // HttpsCertIssue is written after Connector, so Deserialize must read the Connector
            // object before the bool.
            simpleBinaryWriter.Write(HttpsCertIssue);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            Connector = simpleBinaryReader.Read<Connector>();
            HttpsCertIssue = simpleBinaryReader.ReadBool();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}', Connector='{1}', HttpsCertIssue='{2}')",
                MessageType.ToString(), Connector == null ? "<none>" : Connector.ToString(), HttpsCertIssue);
        }
    }

    /// <summary>
    /// The payload is the id 19 alone. The reply below is the same shape with id 0x8013.
    /// </summary>
    public class RemoveRadiusSettingsRequest : ConfigMessage
    {
        public RemoveRadiusSettingsRequest()
        {
            MessageType = MessageID.RemoveRadiusSettingsRequest;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }
    }

    public class RemoveRadiusSettingsReply : ConfigMessage
    {
        public RemoveRadiusSettingsReply()
        {
            MessageType = MessageID.RemoveRadiusSettingsReply;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }
    }

    public class SaveRadiusSharedSecretRequest : ConfigMessage
    {
        /// <summary>
        /// The string is written and read exactly as given. No encryption or decryption happens in
        /// this class.
        /// </summary>
        public string EncryptedSecret { get; set; }

        public SaveRadiusSharedSecretRequest()
        {
            MessageType = MessageID.SaveRadiusSharedSecretRequest;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
            simpleBinaryWriter.Write(EncryptedSecret);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            EncryptedSecret = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            // Prints the fixed text (hidden) and never refers to EncryptedSecret, so formatting
            // the message does not include the secret string.
            return Cfw.SafeFormat.Format("(MessageType='{0}', Secret={1})",
                MessageType.ToString(), "(hidden)");
        }
    }

    /// <summary>
    /// Has no fields: the reply is the id 0x8012 alone, and Deserialize reads nothing.
    /// </summary>
    public class SaveRadiusSharedSecretReply : ConfigMessage
    {
        public SaveRadiusSharedSecretReply()
        {
            MessageType = MessageID.SaveRadiusSharedSecretReply;
        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            base.Serialize(simpleBinaryWriter);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(MessageType='{0}')", MessageType.ToString());
        }
    }

    /// <summary>
    /// Derives directly from Serializable rather than ConfigMessage, so no id is written. It cannot
    /// be read through DeserializeMessage and is framed only by whatever serializes it as a field.
    /// Sid is stored as a plain string, not as a SerializableSid.
    /// </summary>
    public class UserExplicitUPN : Cfw.Serializable
    {
        public string Sid { get; set; }
        public string ExplicitUPNName { get; set; }

        public UserExplicitUPN()
        {

        }

        public override void Serialize(Cfw.SimpleBinaryWriter simpleBinaryWriter)
        {
            // The layout is Sid, then ExplicitUPNName, with no prefix, and Deserialize reads the
            // two strings in the same order.
            simpleBinaryWriter.Write(Sid);
            simpleBinaryWriter.Write(ExplicitUPNName);
        }

        public override void Deserialize(Cfw.SimpleBinaryReader simpleBinaryReader)
        {
            Sid = simpleBinaryReader.ReadString();
            ExplicitUPNName = simpleBinaryReader.ReadString();
        }

        public override string ToString()
        {
            return Cfw.SafeFormat.Format("(Sid='{0}', ExplicitUPNName={1})", Sid, ExplicitUPNName);
        }
    }
}
