using System;
using System.IO;
using System.Reflection;
using System.Security;
using Microsoft.Win32;
using Xunit;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;
using Zalmevik.Garratia;

namespace Security.Tests.DirectAuthorizeAgent
{
    /// <summary>
    /// The MFA config service (046): requests as ConfigClient sends them, read off the bytes of the
    /// pipe and handed to the service's dispatcher, and the replies written back. (Under Mono the
    /// service's pipe itself cannot be opened: its ACL and message mode are Windows-only.)
    /// </summary>
    [Collection("Registry")]
    public class MfaConfigServiceTests : IDisposable
    {
        private const string AgentKey = @"Software\Zalmevik\DirectAuthorize\Agent";
        private static readonly Type s_serverType = Type.GetType("Zalmevik.DirectAuthorize.Mfa.Config.ConfigServer, Zalmevik.DirectAuthorize.Mfa.Config", true);
        private readonly object m_server = Activator.CreateInstance(s_serverType, true);

        public MfaConfigServiceTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
        }

        /// <summary>
        /// One request and reply, through their wire form.
        /// </summary>
        private T Exchange<T>(ConfigMessage request) where T : ConfigMessage
        {
            ConfigMessage received = ConfigMessage.DeserializeMessage(new MemoryStream(request.ToByteArray()));
            var reply = (ConfigMessage)s_serverType.GetMethod("ClassifyRequestMessage", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(m_server, new object[] { received, null });
            return (T)ConfigMessage.DeserializeMessage(new MemoryStream(reply.ToByteArray()));
        }

        [Fact]
        public void RadiusSecretIsSavedCheckedAndRemovedWithTheSettings()
        {
            string encrypted;
            using (var secret = new SecureString())
            {
                secret.ReadFrom("s3cret");
                encrypted = DPAPICrypt.Encrypt(DPAPICrypt.KeyType.LocalMachine, secret, DPAPICrypt.Entropy, DPAPICrypt.Entropy);
            }
            AgentSettings.RadiusServerPort = 1645;

            Exchange<SaveRadiusSharedSecretReply>(new SaveRadiusSharedSecretRequest { EncryptedSecret = encrypted });
            Assert.True(Exchange<DiagnosticSharedSecretReply>(new DiagnosticSharedSecretRequest()).Configured);
            Assert.Equal("s3cret", CloudConfig.ReadRadiusSharedSecret());

            Exchange<RemoveRadiusSettingsReply>(new RemoveRadiusSettingsRequest());
            Assert.False(Exchange<DiagnosticSharedSecretReply>(new DiagnosticSharedSecretRequest()).Configured);
            Assert.Equal(RegistrySchema.Agent.RADIUS_SVR_PORT_DEFAULT, AgentSettings.RadiusServerPort);
        }

        [Fact]
        public void AnEmptySecretRemovesTheSavedOne()
        {
            CloudConfig.WriteRadiusSharedSecret(Convert.ToBase64String(new byte[] { 1, 2, 3 }));
            Assert.False(string.IsNullOrEmpty(AgentSettings.RadiusServerPreSharedSecret));

            Exchange<SaveRadiusSharedSecretReply>(new SaveRadiusSharedSecretRequest { EncryptedSecret = string.Empty });
            Assert.True(string.IsNullOrEmpty(AgentSettings.RadiusServerPreSharedSecret));
        }
    }
}
