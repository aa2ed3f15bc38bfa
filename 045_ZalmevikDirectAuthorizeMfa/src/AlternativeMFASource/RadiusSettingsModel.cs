/*
 * Holds the RADIUS settings being edited, each wrapped in a ChangeValueContainer that tracks
 * pending changes and a lock flag. Refresh loads server IP, port, receive timeout and enabled from
 * AgentSettings, and marks each one locked when a machine registry value exists for it under the
 * agent key. The pre-shared secret is never read back: it starts as a fixed literal and is
 * written, DPAPI-encrypted, only when it changes. Comit writes unlocked values to AgentSettings,
 * while Discard drops pending edits.
 */
using System.Security;
using Zalmevik.Garratia;
using Zalmevik.DirectAuthorize.Agent.Client;
using Zalmevik.DirectAuthorize.Common;
using System;

namespace Zalmevik.DirectAuthorize.Mfa.AlternativeMFASource
{
    public class RadiusSettingsModel:IModel
    {
        public string SettingName { get { return "RADIUS authentication"; } }
        public bool OkEnabled { get; internal set; }
        public string Status
        {
            get
            {
                if (Enabled == true)
                    return "Enabled";
                else
                    return "Disabled";
            }
        }

        public ChangeValueContainer<string> RadiusServerIP { get; internal set; }

        public ChangeValueContainer<int> RadiusServerPort { get; internal set; }

        public ChangeValueContainer<string> PreSharedSecret { get; internal set; }

        public ChangeValueContainer<int> ReceiveTimeout { get; internal set; }

        public ChangeValueContainer<bool> Enabled { get; internal set; }

        /// <summary>
        /// Refresh runs first and does not touch PreSharedSecret, so the secret container is
        /// created here with the literal and lock flag false.
        /// </summary>
        public RadiusSettingsModel()
        {
            Refresh();
            PreSharedSecret = new ChangeValueContainer<string>("XXXXXXXXXXXX", false);
        }

        public void Comit()
        {
            if (PreSharedSecret.HasPendingChanges)
            {
                PreSharedSecret.Commit();
                // save preshared secret anyway, ignore not-enabled or read-only (due to GP policy) situation
                // in any case we may always save it and not lose it when user enables the feature
                SavePreSharedSecret(PreSharedSecret);
            }
            // Every container is committed whether locked or not, so the model holds the edited
            // values. The lock flag only decides whether AgentSettings is written below.
            RadiusServerIP.Commit();
            RadiusServerPort.Commit();
            ReceiveTimeout.Commit();
            Enabled.Commit();
            // update registry only when not locked (not a policy-managed setting)
            if (!Enabled.Locked)
                AgentSettings.RadiusEnabled = Enabled;
            if (!RadiusServerIP.Locked)
                AgentSettings.RadiusServerIP = RadiusServerIP;
            if (!RadiusServerPort.Locked)
                AgentSettings.RadiusServerPort = RadiusServerPort;
            if (!ReceiveTimeout.Locked)
                AgentSettings.RadiusReceiveTimeout = ReceiveTimeout;
        }

        /// <summary>
        /// Copies the text into a SecureString, with null treated as empty. It then encrypts it
        /// with DPAPI at local-machine scope, passing DPAPICrypt.Entropy for both entropy
        /// arguments. The SecureString is disposed on return.
        /// </summary>
        static string EncryptedString(string password)
        {
            using (var secure = new SecureString())
            {
                secure.ReadFrom(password ?? string.Empty);
                return DPAPICrypt.Encrypt(DPAPICrypt.KeyType.LocalMachine, secure, DPAPICrypt.Entropy, DPAPICrypt.Entropy);
            }
        }

        /// <summary>
        /// Save radius preshared secret to config file
        /// </summary>
        /// <param name="preSharedSecret"></param>
        /// <param name="dir">directory to config file, null for default</param>
        public static void SavePreSharedSecret(string preSharedSecret, string dir = null)
        {
            string encryptedpreSharedSecret = EncryptedString(preSharedSecret);
            // Any exception from the agent path is logged, and the same encrypted value is then
            // written through ConfigClient into dir. An exception from that fallback is not caught
            // here.
            try
            {
                Client.SaveRadiusPreSharedSecret(encryptedpreSharedSecret);
            }
            catch (Exception ex)
            {
                Log.Verbose("Failed to save pre-shared secret through agent. Reason: '{0}'",ex.Message);
                ConfigClient.SaveRadiusPreSharedSecret(encryptedpreSharedSecret, dir);
            }
        }

        /// <summary>
        /// Resets the pending values of all five containers, the secret included, without rereading
        /// settings; Refresh does the reread.
        /// </summary>
        public void Discard()
        {
            RadiusServerIP.Discard();
            RadiusServerPort.Discard();
            PreSharedSecret.Discard();
            ReceiveTimeout.Discard();
            Enabled.Discard();
        }
        /// <summary>
        /// Replaces four containers with fresh ones built from AgentSettings, so any pending edits
        /// on them are lost. Each lock flag is true when the machine registry holds that value
        /// under AGENT_KEY.
        /// </summary>
        public void Refresh()
        {
            RadiusServerIP = new ChangeValueContainer<string>(
                AgentSettings.RadiusServerIP,
                RegistryReader.MachineValueExists(Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.AGENT_KEY, 
                                                    Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.RADIUS_SVR_IP, true));
            RadiusServerPort = new ChangeValueContainer<int>(AgentSettings.RadiusServerPort,
                RegistryReader.MachineValueExists(Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.AGENT_KEY,
                                                    Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.RADIUS_SVR_PORT, true));
            ReceiveTimeout = new ChangeValueContainer<int>(AgentSettings.RadiusReceiveTimeout,
                RegistryReader.MachineValueExists(Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.AGENT_KEY,
                                                    Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.RADIUS_RECEIVE_TIMEOUT, true));
            Enabled = new ChangeValueContainer<bool>(AgentSettings.RadiusEnabled,
                RegistryReader.MachineValueExists(Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.AGENT_KEY,
                                                    Zalmevik.DirectAuthorize.Common.RegistrySchema.Agent.RADIUS_CLIENT_ENABLED, true));
        }

        /// <summary>
        /// The secret is printed as "(hidden)" whatever its value.
        /// </summary>
        public override string ToString()
        {
            return string.Format("RADIUS Server IP: {0}, Port: {1}, Preshared secret: {2}, timeout: {3}", RadiusServerIP, RadiusServerPort, "(hidden)", ReceiveTimeout);
        }
    }
}
