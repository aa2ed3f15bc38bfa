using System;
using System.Security;
using Microsoft.Win32;
using Xunit;
using Zalmevik.DirectAuthorize.Common;
using Zalmevik.DirectAuthorize.Mfa;

namespace Security.Tests.DirectAuthorize
{
    /// <summary>
    /// The RADIUS shared secret as the config service keeps it (045 CloudConfig): encrypted by the
    /// caller with the machine's DPAPI key, read back in clear for the RADIUS client.
    /// </summary>
    [Collection("Registry")]
    public class CloudConfigTests : IDisposable
    {
        private const string AgentKey = @"Software\Zalmevik\DirectAuthorize\Agent";

        public CloudConfigTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(AgentKey, false);
        }

        [Fact]
        public void RadiusSecretIsReadBackInClearAndRemoved()
        {
            using (var secret = new SecureString())
            {
                secret.ReadFrom("s3cret");
                CloudConfig.WriteRadiusSharedSecret(DPAPICrypt.Encrypt(DPAPICrypt.KeyType.LocalMachine, secret, DPAPICrypt.Entropy, DPAPICrypt.Entropy));
            }
            Assert.NotEqual("s3cret", AgentSettings.RadiusServerPreSharedSecret);
            Assert.Equal("s3cret", CloudConfig.ReadRadiusSharedSecret());

            CloudConfig.RemoveRadiusSharedSecret();
            Assert.Equal(string.Empty, CloudConfig.ReadRadiusSharedSecret());
        }

        [Fact]
        public void SecretThatCannotBeDecryptedReadsAsNone()
        {
            CloudConfig.WriteRadiusSharedSecret(Convert.ToBase64String(new byte[] { 1, 2, 3 }));
            Assert.Equal(string.Empty, CloudConfig.ReadRadiusSharedSecret());
        }
    }
}
