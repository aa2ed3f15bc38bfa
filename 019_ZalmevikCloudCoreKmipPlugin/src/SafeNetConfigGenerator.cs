using System;
using System.IO;
using System.Text;
using Zalmevik.Dravonex.Core.KMIP;

namespace Zalmevik.Cloud.Core.KmipPlugin
{
    /// <summary>
    /// Writes the properties file the native KMIP client library reads at I_C_Initialize, with the
    /// server's CA certificate and the client certificate and key beside it.
    /// </summary>
    public static class SafeNetConfigGenerator
    {
        public static string MakeConfigFile(SafeNetConfig config)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalmevik", "Kmip");
            Directory.CreateDirectory(folder);

            string caFile = Path.Combine(folder, "server-ca.pem");
            string certFile = Path.Combine(folder, "client-cert.pem");
            string keyFile = Path.Combine(folder, "client-key.pem");
            File.WriteAllText(caFile, config.ServerCaCert ?? string.Empty);
            File.WriteAllText(certFile, config.ClientCert ?? string.Empty);
            File.WriteAllText(keyFile, config.ClientKey ?? string.Empty);

            var properties = new StringBuilder();
            properties.AppendLine("Version=2.4");
            properties.AppendLine("NAE_IP.1=" + config.KAddress);
            properties.AppendLine("KMIP_Port=" + config.KPort);
            properties.AppendLine("Protocol=ssl");
            properties.AppendLine("Verify_SSL_Certificate=yes");
            properties.AppendLine("CA_File=" + caFile);
            properties.AppendLine("Cert_File=" + certFile);
            properties.AppendLine("Key_File=" + keyFile);
            properties.AppendLine("Passphrase=" + config.ClientKeyPass);
            properties.AppendLine("Connection_Timeout=" + config.ConnectionTimeoutMilliSeconds);
            properties.AppendLine("Log_Level=" + (config.LogLevel ?? "LOW"));
            properties.AppendLine("Log_File=" + Path.Combine(folder, "kmip.log"));

            string configFile = Path.Combine(folder, "IngrianNAE.properties");
            File.WriteAllText(configFile, properties.ToString());
            return configFile;
        }
    }
}
