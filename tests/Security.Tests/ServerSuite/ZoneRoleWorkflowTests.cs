using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;
using Zalmevik.Server.ADEdit;
using Zalmevik.Server.Interface;
using static Security.Tests.Cloud.ConnectorRpcTests;

namespace Security.Tests.ServerSuite
{
    /// <summary>
    /// 084's zone role workflow as the cloud calls it, against a directory server (slapd)
    /// this test starts on loopback with a few zones in it.
    /// </summary>
    public sealed class ZoneRoleWorkflowTests : IDisposable
    {
        private const string Suffix = "dc=example,dc=test";
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "zonerole-slapd-" + Guid.NewGuid().ToString("N"));
        private readonly int m_port;
        private readonly Process m_slapd;

        public ZoneRoleWorkflowTests()
        {
            Directory.CreateDirectory(Path.Combine(m_dir, "db"));
            // AD's container class, as far as zones use it.
            File.WriteAllText(Path.Combine(m_dir, "zone.schema"),
                "objectclass ( 1.2.840.113556.1.3.23 NAME 'container' SUP top STRUCTURAL MUST cn MAY ( displayName $ description ) )\n");
            File.WriteAllText(Path.Combine(m_dir, "slapd.conf"), string.Join("\n",
                "include /etc/ldap/schema/core.schema", "include /etc/ldap/schema/cosine.schema",
                "include /etc/ldap/schema/inetorgperson.schema", $"include {m_dir}/zone.schema",
                "modulepath /usr/lib/ldap", "moduleload back_mdb", "database mdb", $"suffix \"{Suffix}\"",
                $"rootdn \"cn=admin,{Suffix}\"", "rootpw secret", $"directory {m_dir}/db", ""));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            m_port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            m_slapd = Process.Start(new ProcessStartInfo("/usr/sbin/slapd", $"-d 0 -f {m_dir}/slapd.conf -h ldap://127.0.0.1:{m_port}/") { UseShellExecute = false });
            File.WriteAllText(Path.Combine(m_dir, "zones.ldif"), string.Join("\n",
                $"dn: {Suffix}", "objectClass: dcObject", "objectClass: organization", "o: example", "dc: example", "",
                $"dn: cn=Zones,{Suffix}", "objectClass: container", "cn: Zones", "",
                $"dn: cn=Global,cn=Zones,{Suffix}", "objectClass: container", "cn: Global", "displayName: $CimsZoneVersion7", "",
                $"dn: cn=Classic,cn=Zones,{Suffix}", "objectClass: container", "cn: Classic", "displayName: $CimsZoneVersion4", ""));
            try
            {
                // slapd may still be opening its port.
                for (int attempt = 0; ; attempt++)
                {
                    var add = Process.Start(new ProcessStartInfo("ldapadd", $"-x -H ldap://127.0.0.1:{m_port} -D cn=admin,{Suffix} -w secret -f {m_dir}/zones.ldif") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                    string error = add.StandardError.ReadToEnd();
                    add.StandardOutput.ReadToEnd();
                    add.WaitForExit();
                    if (add.ExitCode == 0)
                        break;
                    Assert.True(attempt < 20, error);
                    Thread.Sleep(250);
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            m_slapd.Kill();
            m_slapd.WaitForExit();
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void GetAllHierarchicalZones_ListsTheHierarchicalZonesOfTheDomain()
        {
            // The registrar finds controllers among the assemblies loaded when it is first used.
            GC.KeepAlive(typeof(ZoneRoleWorkflow));
            var conn = new Connection { Server = $"127.0.0.1:{m_port}", Domain = "example.test", User = $"cn=admin,{Suffix}", Password = "secret" };

            var reply = Call(typeof(IZoneRoleWorkflow).FullName, "GetAllHierarchicalZones", FromCloud(), conn);

            Assert.True(reply["Exception"].Type == JTokenType.Null, reply.ToString());
            Assert.Equal(new[] { $"cn=Global,cn=Zones,{Suffix}" }, reply["Result"]["$values"].Select(z => (string)z).ToArray());
        }
    }
}
